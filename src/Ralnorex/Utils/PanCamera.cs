/*
 * Drags the main camera so that the world point under the pointer follows it. Each panTo records a
 * screen position and raycasts both the previous and the new position against the control layer
 * mask.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Ralnorex.Utils {
	public class PanCamera {
		private int _controlLayerMask;

		private List<Vector2> _positions = new List<Vector2> ();

		public PanCamera(int controlLayerMask, Vector2 initialPosition){
			_controlLayerMask = controlLayerMask;
			_positions.Add (initialPosition);
		}

		public void panTo(Vector2 newPosition){
			_positions.Add (newPosition);
			Vector2 p = _positions [_positions.Count - 1];
			Vector2 l = _positions [_positions.Count - 2];
			RaycastHit h;
			// A missed raycast leaves the hit point at zero, so the camera moves only when both hit.
			bool hit = Physics.Raycast (Camera.main.ScreenPointToRay (l), out h, 10000, _controlLayerMask);
			Vector3 pp = h.point;
			hit &= Physics.Raycast (Camera.main.ScreenPointToRay (p), out h, 10000, _controlLayerMask);
			Vector3 pe = h.point;
			if (hit) {
				// Moving by the old hit minus the new hit brings the old world point back under
				// the pointer.
				Camera.main.transform.Translate (pp - pe, Space.World);
			}
		}
	}
}
