/*
 * A Graphic that renders no geometry: it ignores dirty notifications and always clears its mesh.
 */
using UnityEngine;
using UnityEngine.UI;


public class NonDrawingGraphic : Graphic {
	public NonDrawingGraphic() {
	}
	
	public override void SetMaterialDirty() { return; }
	public override void SetVerticesDirty() { return; }
	
	protected override void OnPopulateMesh(VertexHelper vh) {
		vh.Clear();
		return;
	}
}
