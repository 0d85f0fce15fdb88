// Stand-in for Unity's UI layout and canvas components (layout groups, CanvasScaler, GraphicRaycaster): hold values, lay out nothing
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class RectOffset
	{
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }
	}

	public abstract class LayoutGroup : UIBehaviour
	{
		public RectOffset padding { get; set; } = new RectOffset();
		public TextAnchor childAlignment { get; set; }
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing { get; set; }
		public bool childForceExpandWidth { get; set; } = true;
		public bool childForceExpandHeight { get; set; } = true;
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public class GridLayoutGroup : LayoutGroup
	{
		public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
		public Vector2 spacing { get; set; }
		public int constraintCount { get; set; } = 2;
	}

	// -1 means "not set", as in Unity's layout system.
	public class LayoutElement : UIBehaviour
	{
		public bool ignoreLayout { get; set; }
		public float minWidth { get; set; } = -1f;
		public float minHeight { get; set; } = -1f;
		public float preferredWidth { get; set; } = -1f;
		public float preferredHeight { get; set; } = -1f;
		public float flexibleWidth { get; set; } = -1f;
		public float flexibleHeight { get; set; } = -1f;
	}

	public class CanvasScaler : UIBehaviour
	{
		public enum ScaleMode { ScaleWithScreenSize }
		public enum ScreenMatchMode { MatchWidthOrHeight }
		/// <summary>
		/// Defaults to ScaleWithScreenSize, the only mode here; Unity's default is
		/// ConstantPixelSize.
		/// </summary>
		public ScaleMode uiScaleMode { get; set; }
		public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
		public ScreenMatchMode screenMatchMode { get; set; }
		public float matchWidthOrHeight { get; set; }
		public float referencePixelsPerUnit { get; set; } = 100f;
	}

	public class GraphicRaycaster : BaseRaycaster
	{
		/// <summary>
		/// Only None here; Unity also offers TwoD, ThreeD and All.
		/// </summary>
		public enum BlockingObjects { None }
		public bool ignoreReversedGraphics { get; set; } = true;
		public BlockingObjects blockingObjects { get; set; }
	}
}
