/*
 * Covers a canvas layer with an invisible, stretched image that catches pointer input and forwards
 * only chosen events to one target object. Before forwarding, each handler raycasts at the pointer
 * position and checks whether the target is among the hits. Down, drag, up and click each have
 * their own allow flag, and clicks also raise OnHit or OnMiss. setTarget supplies the object that
 * events are tested against and sent to.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

using System.Collections.Generic;

public class TutorialBlock : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler, IDropHandler, IInitializePotentialDragHandler, IPointerExitHandler, IScrollHandler {

  public static GameObject Make(CanvasManager.Layer layer) {
    GameObject result = new GameObject();
    RectTransform t = result.AddComponent<RectTransform>();
    //3 steps to stretching a RectTransform
    t.anchorMin = Vector2.zero;
    t.anchorMax = Vector2.one;
    t.sizeDelta = Vector2.zero;

    Image i = result.AddComponent<Image>();
    // A clear Image is invisible but is still a raycast target, which lets the block catch input
    // over the whole layer.
    i.color = Color.clear;

    result.AddComponent<TutorialBlock>();

    // Passing false keeps the stretched anchors relative to the layer rather than preserving a
    // world position.
    result.transform.SetParent(CanvasManager.GetLayer(layer), false);
    return result;
  }

  public event System.Action OnHit;
  public event System.Action OnMiss;

  GameObject _target;
  public bool allowUp = false;
  public bool allowDown = false;
  public bool allowClick = true;
  public bool allowDrag = false;

  public void OnBeginDrag(PointerEventData eventData)
  {
    
  }

  /// <summary>
  /// Drag and down are gated on allowDown and up on allowUp; allowDrag is not read by these
  /// handlers.
  /// </summary>
  public void OnDrag(PointerEventData eventData) {
    if(allowDown && isOnTarget(eventData)) {
      _target.SendMessage("OnDrag", eventData);
    }
  }

  public void OnEndDrag(PointerEventData eventData)
  {
    
  }

  public void OnDrop(PointerEventData eventData)
  {
    
  }

  public void OnInitializePotentialDrag(PointerEventData eventData)
  {
    
  }

  public void OnPointerDown(PointerEventData eventData)
  {
    if(allowDown && isOnTarget(eventData)) {
      _target.SendMessage("OnPointerDown", eventData);
    }
  }

  public void OnPointerEnter(PointerEventData eventData)
  {
    
  }

  public void OnPointerExit(PointerEventData eventData)
  {
    
  }

  public void OnPointerUp(PointerEventData eventData)
  {
    if(allowUp && isOnTarget(eventData)) {
      _target.SendMessage("OnPointerUp", eventData);
    }
  }

  public void OnScroll(PointerEventData eventData)
  {
    
  }

  void passAlong(string message, PointerEventData eventData)
  {
    List<RaycastResult> results = new List<RaycastResult>();
    EventSystem.current.RaycastAll(eventData, results);
    foreach(RaycastResult result in results) {
      if(result.gameObject.GetComponent<TutorialBlock>() == null) {
        result.gameObject.SendMessage(message, eventData, SendMessageOptions.DontRequireReceiver);
      }
    }
  }

  public void OnPointerClick(PointerEventData eventData) {
    if(allowClick) {
      // A click that ends a drag is ignored, raising neither OnHit nor OnMiss.
      if(eventData.dragging) {
        return;
      }
      if(isOnTarget(eventData)) {
        // SendMessage here uses Unity's default option, which requires the target to have a
        // receiver for that method name.
        _target.SendMessage("OnPointerClick", eventData);
        if(OnHit != null) {
          OnHit();
        }
      } else {
        if(OnMiss != null) {
          OnMiss();
        }
      }
    }
  }

  /// <summary>
  /// RaycastAll returns every hit under the pointer, including this block, so the target counts as
  /// hit even though the block lies over it.
  /// </summary>
  bool isOnTarget(PointerEventData eventData)
  {
    List<RaycastResult> results = new List<RaycastResult>();
    EventSystem.current.RaycastAll(eventData, results);
    foreach(RaycastResult result in results) {
      if(result.gameObject == _target) {
        return true;
      }
    }
    return false;
  }
  internal void setTarget(GameObject target)
  {
    _target = target;
  }
}
