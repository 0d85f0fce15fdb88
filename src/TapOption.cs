/*
 * Points an arrow at a named scene object until the player taps it, then cleans up and calls back.
 * play finds the target, parents a new arrow to the target's canvas layer, sends the target a
 * message and attaches a click listener. onTapped sends the matching message, destroys the
 * listener and arrow, and only then runs the callback. Each frame the arrow eases toward the
 * target and, in edge mode, stays on screen.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TapOption
{
	public enum OffScreenBehaviour
	{
		ArrowEdgeOfScreen,
		ArrowOffScreen
	}
	
	private GameObject _arrow;
	private GameObject _arrowPrefab;
	private Action _callback;
	private string _target;
	private OffScreenBehaviour _offScreenBehaviour;
	
	public TapOption(string target, GameObject arrowPrefab, OffScreenBehaviour offScreenBehaviour)
	{
		_target = target;
		_arrowPrefab = arrowPrefab;
		_offScreenBehaviour = offScreenBehaviour;
	}

	public void play(Action callback)
	{
		_callback = callback;

		_targetObject = GameObject.Find(_target);
		
		_arrow = MonoBehaviour.Instantiate(_arrowPrefab);
		_arrow.transform.SetParent(CanvasManager.GetLayerOf(_targetObject), false);
		
		// DontRequireReceiver lets targets without an OnBecomeTapOption method ignore the message.
		_targetObject.SendMessage("OnBecomeTapOption", SendMessageOptions.DontRequireReceiver);
		
		_arrow.AddComponent<Arrow>().setTarget(_targetObject, _offScreenBehaviour);
		
		_tapListener = _targetObject.AddComponent<TapListener>();
		_tapListener.tapCallback = onTapped;
	}

	private TapListener _tapListener;
	private GameObject _targetObject;

	private void onTapped()
	{
		_targetObject.SendMessage("OnNoLongTapOption", SendMessageOptions.DontRequireReceiver);
		
		MonoBehaviour.Destroy(_tapListener);
		MonoBehaviour.Destroy(_arrow);
		
		_callback();
	}
	
	private class TapListener : MonoBehaviour, IPointerClickHandler
	{
		public Action tapCallback;
		
		public void OnPointerClick(PointerEventData eventData)
		{
 			// Only clicks that the event system routes to the target object reach here.
 			tapCallback();
		}
	}

	private class Arrow : MonoBehaviour
	{
		private GameObject _target;
		private Transform _rotator;
		private Vector2 _positionOffset;
		private TapOption.OffScreenBehaviour _offScreen;

		// Use this for initialization
		void Start()
		{
			_rotator = transform.Find("rotator") ?? transform;
		}

		internal void setTarget(GameObject target, TapOption.OffScreenBehaviour offScreen)
		{
			_offScreen = offScreen;
			_target = target;
		}

		public Vector2 offsetPosition
		{
			get { return _positionOffset; }
			set { _positionOffset = value; }
		}

		// Update is called once per frame
		void Update()
		{
			moveCloser();
		}

		private void moveCloser()
		{
			if (_target == null) 
			{
				return;
			}

			Vector2 targetLocation = Vector2.zero;
			// UI
			if (_target.GetComponent<CanvasRenderer>() != null)
			{
				Bounds targetBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(_target.transform);
				targetLocation = _target.transform.TransformPoint(targetBounds.center);
			}
			else // World Object
			{
				targetLocation = Camera.main.WorldToScreenPoint(_target.transform.position);
			}

			// If offscreen behaviour is set to keep the tutorial on screen, calculate ONSCREEN
			if (_offScreen == OffScreenBehaviour.ArrowEdgeOfScreen)
			{
				// A target at x = -300 on a 1080-wide screen is pinned to x = 0, so the arrow
				// waits at the left edge.
				targetLocation = new Vector2(
					Mathf.Clamp(targetLocation.x, 0f, Screen.width),
					Mathf.Clamp(targetLocation.y, 0f, Screen.height));
			}

			Vector2 delta = (Vector2)transform.position - (targetLocation + _positionOffset);
			
			// At most 2000 units per second: at 60 fps this is about 33, so a 100-unit gap closes
			// over three frames.
			float moveDistance = Time.deltaTime * 2000f;
			
			// Clamp amount to move to avoid tearing
			delta = Vector2.ClampMagnitude(delta, moveDistance);
			
			transform.position -= (Vector3)delta;
			
			// Rotation updates only while the arrow still moves a full step; once it is within one
			// step it keeps its last facing. The angle is taken from the target to the arrow, plus
			// 90 degrees.
			if (delta.magnitude >= moveDistance)
			{
				Vector2 dir = (Vector2)transform.position - targetLocation;
				float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
				
				_rotator.localRotation = Quaternion.Euler(0, 0, angle + 90);
			}
		}
	}
}
