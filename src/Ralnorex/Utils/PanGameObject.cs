/*
 * Drags a game object by the world-space change in the point under the pointer, then lets it
 * coast. Each screen position becomes a raycast hit on the control layer, and panTo shifts the
 * object by the last step. applyMoment turns that step and its timing into a velocity, which
 * stepMoment applies and damps once per frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Ralnorex.Utils {
	class PanGameObject{
		private int _controlLayerMask;
		private GameObject _panningTarget;
		private List<Vector3> _points = new List<Vector3> ();
		private DateTime _lastTime;
		private DateTime _secondLastTime;
		private Vector3 _moment;

		public PanGameObject(int controlLayerMask, GameObject panningTarget, Vector2 initialPosition){
			_controlLayerMask = controlLayerMask;
			_panningTarget = panningTarget;
			_lastTime = DateTime.Now;
			_secondLastTime = DateTime.Now;
			addPoint (initialPosition);
		}

		public void panTo(Vector2 position){
			addPoint (position);

			Vector3 l = _points [_points.Count - 2];
			Vector3 p = _points [_points.Count - 1];
			_panningTarget.transform.localPosition += p - l;
		}

		private void addPoint(Vector3 point){
			Ray ray = Camera.main.ScreenPointToRay (point);
			RaycastHit hit;
			// A miss has no hit point, so the last point is kept and the object does not move.
			if (!Physics.Raycast (ray, out hit, 10000, _controlLayerMask) && _points.Count > 0) {
				hit.point = _points [_points.Count - 1];
			}
			_points.Add (hit.point);
			_secondLastTime = _lastTime;
			_lastTime = DateTime.Now;
		}

		public void applyMoment(){
			Vector3 l = _points [_points.Count - 2];
			Vector3 p = _points [_points.Count - 1];
			Vector3 diff = p - l;
			if (diff.magnitude == 0) {
				return;
			}
			TimeSpan timeDiff = _lastTime - _secondLastTime;
			double ms = timeDiff.TotalMilliseconds;
			// Points recorded within one clock tick give no speed to go on.
			if (ms <= 0) {
				return;
			}

			// Speed scales inversely with the time the last step took: a step of 2 units over 30
			// ms becomes a first move of 2 × 15 / 30 = 1 unit.
			diff *= 15 / (float)ms;
			_moment = diff;
			stepMoment ();
		}
		
		private void stepMoment(){
			_panningTarget.transform.localPosition += _moment;
			// Each frame keeps 90% of the velocity, and stepping stops once every axis is at most
			// 0.5.
			_moment *= 0.9f;
			if (Math.Abs (_moment.x) > 0.5 || Math.Abs( _moment.y) > 0.5 || Math.Abs (_moment.z) > 0.5) {
				Game.Singleton.WaitOneFrame (stepMoment);
			}
		}
	}
}
