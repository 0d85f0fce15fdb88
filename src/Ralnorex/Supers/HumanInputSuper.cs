using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace Ralnorex.Supers
{
	public class HumanInputSuper : StateMachine, IModule
	{
		/*
		 * HumanInputSuper
		 * 
		 * Handles human input in a convenient way, separating mouse and touch into
		 * discrete states for specialized behaviour.
		 * 
		 * Also handles UI touches and blocks input if UI is touched (otherwise, a touch will
		 * be registered from a press on a UI button, and also raycasted through into the game).
		 * 
		 */

		private GameObject _gameObject;
		private bool _mouseMode = true;
		private bool _blockByUi = true;

		/// <summary>
		/// Keyed by Touch.fingerId. An entry is added on Began and updated in later phases. On
		/// Ended or Canceled it is removed only in afterUpdate, so a lifting finger can still be
		/// read during this frame's state update.
		/// </summary>
		private Dictionary<int, FingerTouch> _fingerTouches = new Dictionary<int, FingerTouch>();

		public HumanInputSuper(bool blockByUi = true) 
		{
			_blockByUi = blockByUi;
		}
		
		public virtual void start()
		{
			_gameObject = new GameObject();
			_gameObject.name = "Human Input";
			_gameObject.AddComponent<HumanInputMono>().updateCallback = update;

			_mouseMode = Helpers.isDesktop; // Since desktop sims touch with a fake finger
		}

		void update()
		{
			// The state is held so that the removals its beforeUpdate queued are done by its own
			// afterUpdate, even when its update switches state.
			StateHumanInput state = _state as StateHumanInput;
			state.beforeUpdate();
			// While the pointer is over UI only the state's update is skipped; the touch
			// bookkeeping still runs, so fingers beginning or ending over UI are tracked.
			if (!_blockByUi || !EventSystem.current.IsPointerOverGameObject())
			{
				state.update();
			}
			state.afterUpdate();
		}

		public override void dispose()
		{
			Object.Destroy(_gameObject);
		}
		
		public bool mouseMode
		{
			get { return _mouseMode; }
		}
		
		
		//////// State
		///
		protected class StateHumanInput : StateMachine.State
		{
			private MouseTouch _mouseTouch;
			private List<int> _toRemove;
			
			public void beforeUpdate() 
			{
				if (humanInputSuper.mouseMode)
				{
					if (_mouseTouch != null)
					{
						_mouseTouch.beforeUpdate();
					}
				}
				else 
				{
					foreach (Touch touch in Input.touches)
					{
						if (touch.phase == TouchPhase.Began)
						{
							// Began replaces any earlier entry with the same fingerId.
							machine<HumanInputSuper>()._fingerTouches[touch.fingerId] = new FingerTouch(touch);
						}
						else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
						{
							// Created on demand and set back to null in afterUpdate. Null means no
							// removals are pending this frame.
							if (_toRemove == null) _toRemove = new List<int>();

							_toRemove.Add(touch.fingerId);
						}
						else
						{
							machine<HumanInputSuper>()._fingerTouches[touch.fingerId].update(touch);
						}
					}
				}
			}

			public virtual void update()
			{}

			public void afterUpdate() 
			{
				if (_toRemove != null)
				{
					foreach (int key in _toRemove)
					{
						machine<HumanInputSuper>()._fingerTouches.Remove(key);
					}
					
					_toRemove = null;
				}

				// A released button ends the mouse touch; the next press makes a new one.
				if (humanInputSuper.mouseMode && touchCount == 0)
				{
					_mouseTouch = null;
				}
			}
			
			protected TouchWrapper getTouch(int i)
			{
				if (humanInputSuper.mouseMode)
				{
					// Creates the mouse touch only while the button is held and was not released
					// this frame. After that the same instance is returned until afterUpdate of the
					// frame the button is released.
					if (_mouseTouch == null &&
					    touchCount > 0 &&
					    !Input.GetMouseButtonUp(0))
					{
						_mouseTouch = new MouseTouch();
					}
					
					return _mouseTouch;
				}
				else
				{
					if (!machine<HumanInputSuper>()._fingerTouches.ContainsKey(i))
					{
						return null;
					}
						
					return machine<HumanInputSuper>()._fingerTouches[i];
				}
			}

			protected List<RaycastResult> castRay(Vector2 atLocation)
			{
				List<RaycastResult> results = new List<RaycastResult>();
				PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
				pointerEventData.position = atLocation;
				EventSystem.current.RaycastAll(pointerEventData, results);

				return results;
			}

			protected int newTouchCount
			{
				get
				{
					int count = 0;
					if (humanInputSuper.mouseMode)
					{
						count += Input.GetMouseButtonDown(0) ? 1 : 0;
					}
					else
					{
						foreach (Touch touch in Input.touches)
						{
							if (touch.phase == TouchPhase.Began)
							{
								count++;
							}
						}
					}
					
					return count;
				}
			}
			
			protected int touchCount
			{
				get
				{
					int count = 0;
					if (humanInputSuper.mouseMode)
					{
						count += Input.GetMouseButton(0) ? 1 : 0;
					}
					else
					{
						// Fingers that ended this frame stay in the dictionary until afterUpdate,
						// so they are subtracted here to count only live touches.
						count = machine<HumanInputSuper>()._fingerTouches.Count;
						
						if (_toRemove != null)
						{
							count -= _toRemove.Count;
						}
					}

					return count;
				}
			}

			private HumanInputSuper humanInputSuper
			{
				get { return _machine as HumanInputSuper; }
			}
		}


		protected class MouseTouch : TouchWrapper
		{
			public MouseTouch()
			{
				// Only the current location is set. lastLocation stays at zero until the first
				// beforeUpdate.
				_currentLocation = Input.mousePosition;
			}
			public void beforeUpdate()
			{
				_lastLocation = _currentLocation;
				_currentLocation = Input.mousePosition;
				
				var currentDelta = Vector2.Distance(_lastLocation, _currentLocation);
				// distance is the total path length since the touch began, while moved reflects
				// only this frame's step.
				_distance += currentDelta;
				_moved = currentDelta > 0;
			}
		}

		protected class FingerTouch : TouchWrapper
		{
			private Touch _touch;
			public FingerTouch(Touch touch)
			{
				_touch = touch;
				_currentLocation = _touch.position;
			}

			public void update(Touch touch)
			{
				_touch = touch;
				
				_lastLocation = _currentLocation;
				_currentLocation = _touch.position;

				var currentDelta = Vector2.Distance(_lastLocation, _currentLocation);
				_distance += currentDelta;
				_moved = currentDelta > 0;
			}
			
			public Touch touch
			{
				get
				{
					return _touch;
				}
			}
		}
		
		protected class TouchWrapper
		{
			protected Vector2 _lastLocation;
			protected Vector2 _currentLocation;
			protected float _distance;
			protected bool _moved;

			public TouchWrapper(){}
			
			public Vector2 lastLocation
			{
				get
				{
					return _lastLocation;
				}
			}
			
			public Vector2 currentLocation
			{
				get
				{
					return _currentLocation;
				}
			}

			public float distance
			{
				get
				{
					return _distance;
				}
			}

			public bool moved
			{
				get
				{
					return _moved;
				}
			}

			/// <summary>
			/// Needs an object named "Canvas" that has a CanvasScaler. Example: on a 1080x1920
			/// screen with a 720x1280 reference, a touch at (540,960) becomes (0.5,0.5) and then
			/// (360,640).
			/// </summary>
			public Vector2 uiLocation
			{
				get
				{
					// UI is confusing, to get the location, we need to transform the coordinates

					var cs = GameObject.Find("Canvas").GetComponent<UnityEngine.UI.CanvasScaler>();
					
					// Transform from 0->1 in both axes
					var d = new Vector2(_currentLocation.x / Screen.width, _currentLocation.y / Screen.height);
					
					// Push it to UI axis
					d.x *= cs.referenceResolution.x;
					d.y *= cs.referenceResolution.y;
				
					return d;
				}
			}
		}


		// Internal Mono

		private class HumanInputMono : MonoBehaviour
		{
			public System.Action updateCallback;
			
			void Update()
			{
				// Set in start right after AddComponent, so it is assigned before the first
				// Update.
				updateCallback.Invoke();
			}
		}
	}
}
