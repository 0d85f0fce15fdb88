// Stand-in for Unity's UnityEngine.EventSystems (holds values, no pointer input; raycasts hit the UI graphics' rects)
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour
	{
		// True once the component is destroyed (Unity's overloaded equality with null).
		public bool IsDestroyed() { return this == null; }
	}

	public class EventSystem : UIBehaviour
	{
		// The EventSystem most recently enabled, or null.
		public static EventSystem current { get; set; }
		protected virtual void OnEnable() { current = this; }
		protected virtual void OnDisable() { if (current == this) current = null; }
		protected virtual void OnDestroy() { if (current == this) current = null; }
		// No pointer is ever over a UI object: nothing is rendered.
		public bool IsPointerOverGameObject() { return false; }
		// The active raycast-target graphics whose rect holds the position, the top one (higher canvas sortingOrder, then later drawn) first.
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.AddRange(PlayerLoop.SceneComponents().OfType<Graphic>()
				.Where(g => g.raycastTarget && g.isActiveAndEnabled && RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position))
				.Select((g, i) => (g, i)).OrderByDescending(h => h.g.GetComponentInParent<Canvas>()?.sortingOrder ?? 0).ThenByDescending(h => h.i)
				.Select(h => new RaycastResult { gameObject = h.g.gameObject }));
		}
	}

	public abstract class BaseRaycaster : UIBehaviour { }

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
		public Vector2 position { get; set; }
		public bool dragging { get; set; }
	}

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
	}

	public interface IEventSystemHandler { }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
	public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
	public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
}
