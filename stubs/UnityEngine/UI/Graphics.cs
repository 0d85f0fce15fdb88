// Stand-in for Unity's UI graphics (Graphic, Image, Text, TextMeshPro, mesh effects): holds values, renders nothing
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour, ICanvasElement
	{
		public virtual Color color { get; set; } = Color.white;
		public virtual Material material { get; set; }
		public virtual bool raycastTarget { get; set; } = true;
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		/// <summary>
		/// Empty in this stub: Unity marks the graphic dirty and registers it with
		/// CanvasUpdateRegistry for a rebuild, but here nothing queues it.
		/// </summary>
		public virtual void SetMaterialDirty() { }
		public virtual void SetVerticesDirty() { }
		protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }
		/// <summary>
		/// Does nothing here, while Unity's Graphic regenerates its mesh and material on PreRender.
		/// </summary>
		public virtual void Rebuild(CanvasUpdate update) { }
		public virtual void LayoutComplete() { }
		public virtual void GraphicUpdateComplete() { }
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
		public enum OriginHorizontal { Left, Right }
		public enum OriginVertical { Bottom, Top }
		public enum Origin90 { BottomLeft, TopLeft, TopRight, BottomRight }
		public enum Origin180 { Bottom, Left, Top, Right }
		public enum Origin360 { Bottom, Right, Top, Left }

		public Sprite sprite { get; set; }
		public Type type { get; set; }
		public float fillAmount { get { return _fill; } set { _fill = Mathf.Clamp01(value); } }
		float _fill = 1f;
		public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
		public int fillOrigin { get; set; }
		public bool fillClockwise { get; set; } = true;
		public bool fillCenter { get; set; } = true;
		public bool preserveAspect { get; set; }
		// Sizes the rect to the sprite's own size.
		public void SetNativeSize()
		{
			if (sprite != null && rectTransform != null) rectTransform.sizeDelta = sprite.rect.size;
		}
	}

	public class Text : MaskableGraphic
	{
		public virtual string text { get; set; } = "";
		public Font font { get; set; }
		public int fontSize { get; set; } = 14;
		public FontStyle fontStyle { get; set; }
		public float lineSpacing { get; set; } = 1f;
		public bool supportRichText { get; set; } = true;
		public TextAnchor alignment { get; set; }
		public bool alignByGeometry { get; set; }
		public HorizontalWrapMode horizontalOverflow { get; set; }
		public VerticalWrapMode verticalOverflow { get; set; }
		public bool resizeTextForBestFit { get; set; }
		public int resizeTextMinSize { get; set; } = 10;
		public int resizeTextMaxSize { get; set; } = 40;
	}

	/// <summary>
	/// Only PreRender exists here, while Unity's enum also has the layout stages and LatePreRender.
	/// </summary>
	public enum CanvasUpdate { PreRender }

	public interface ICanvasElement
	{
		void Rebuild(CanvasUpdate executing);
		Transform transform { get; }
		void LayoutComplete();
		void GraphicUpdateComplete();
		bool IsDestroyed();
	}

	public class VertexHelper : IDisposable
	{
		public void Clear() { }
		public void Dispose() { }
	}

	public abstract class BaseMeshEffect : UIBehaviour { }

	public class Shadow : BaseMeshEffect
	{
		public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
		public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
		public bool useGraphicAlpha { get; set; } = true;
	}

	public class Outline : Shadow { }
}

namespace TMPro
{
	public abstract class TMP_Text : UnityEngine.UI.MaskableGraphic
	{
		public virtual string text { get; set; } = "";
		public void SetText(string sourceText) { text = sourceText; }
	}

	public class TextMeshProUGUI : TMP_Text { }
}

namespace UnityEngine.UI
{
	// Elements queued for a graphic rebuild get Rebuild(PreRender) then GraphicUpdateComplete once, after the
	// next frame's updates (a hidden scene object runs the pass in its LateUpdate), and leave the queue.
	public class CanvasUpdateRegistry
	{
		static readonly System.Collections.Generic.List<ICanvasElement> queue = new System.Collections.Generic.List<ICanvasElement>();
		static Runner runner;

		public static void RegisterCanvasElementForGraphicRebuild(ICanvasElement element)
		{
			if (element == null || queue.Contains(element)) return;
			queue.Add(element);
			if (runner == null) runner = new GameObject("CanvasUpdateRegistry").AddComponent<Runner>();
		}
		public static void UnRegisterCanvasElementForRebuild(ICanvasElement element) { queue.Remove(element); }

		class Runner : MonoBehaviour
		{
			void LateUpdate()
			{
				var now = queue.ToArray();
				queue.Clear();
				foreach (var e in now) if (!e.IsDestroyed()) e.Rebuild(CanvasUpdate.PreRender);
				foreach (var e in now) if (!e.IsDestroyed()) e.GraphicUpdateComplete();
			}
		}
	}
}
