// Stand-in for Unity's UI controls (Selectable, Button, Toggle, InputField, ScrollRect): hold values, render nothing
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public struct ColorBlock
	{
		public Color normalColor { get; set; }
		public Color highlightedColor { get; set; }
		public Color pressedColor { get; set; }
		public Color disabledColor { get; set; }
	}

	public struct SpriteState
	{
		public Sprite highlightedSprite { get; set; }
		public Sprite pressedSprite { get; set; }
		public Sprite disabledSprite { get; set; }
	}

	public class Selectable : UIBehaviour
	{
		public enum Transition { None, ColorTint, SpriteSwap, Animation }
		public bool interactable { get; set; } = true;
		public Transition transition { get; set; } = Transition.ColorTint;
		/// <summary>
		/// All four colors are white here, while Unity's default block has greyer highlighted,
		/// pressed and disabled colors.
		/// </summary>
		public ColorBlock colors { get; set; } = new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.white, disabledColor = Color.white };
		public SpriteState spriteState { get; set; }
		public Graphic targetGraphic { get; set; }
		public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }
		// Clicks reach a control only while it is interactable and active.
		protected bool IsClickable() { return interactable && this != null && gameObject.activeInHierarchy; }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
		public virtual void OnPointerClick(PointerEventData eventData) { if (IsClickable()) onClick.Invoke(); }
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		public enum ToggleTransition { None, Fade }
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged = new ToggleEvent();
		public ToggleTransition toggleTransition = ToggleTransition.Fade;
		bool _isOn;
		// Setting a different value tells the listeners.
		public bool isOn
		{
			get { return _isOn; }
			set { if (_isOn == value) return; _isOn = value; onValueChanged.Invoke(value); }
		}
		public virtual void OnPointerClick(PointerEventData eventData) { if (IsClickable()) isOn = !isOn; }
	}

	public class InputField : Selectable
	{
		/// <summary>
		/// A plain property: setting it raises no event, while Unity's InputField tells
		/// onValueChanged.
		/// </summary>
		public string text { get; set; } = "";
	}

	public class ScrollRect : UIBehaviour, IDragHandler
	{
		public RectTransform content { get; set; }
		public bool horizontal { get; set; } = true;
		public bool vertical { get; set; } = true;
		public float scrollSensitivity { get; set; } = 1f;
		public float verticalNormalizedPosition { get; set; } = 1f;
		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual void SetLayoutHorizontal() { }
		public virtual void SetLayoutVertical() { }
		/// <summary>
		/// Empty here, so dragging moves no content, unlike Unity's ScrollRect.
		/// </summary>
		public virtual void OnDrag(PointerEventData eventData) { }
	}
}
