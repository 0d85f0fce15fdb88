/*
 * Runs a guided sequence of tap steps. play creates a blocking layer on the topmost canvas layer,
 * places an arrow at the start position under it, then plays queued steps one at a time. Each step
 * resolves its target by path, retrying until found, points arrow and block at it, optionally
 * pulses its scale, and on a block hit detaches its handlers, restores the target and calls back
 * into doNext. With the queue empty, block and arrow are destroyed and the optional finish
 * callback runs.
 */
using System;
using DG.Tweening;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class Tapigator
{
	[Serializable]
	public class TapigatorStep
	{
		public enum Behaviour
		{
			Forced
		}

		[SerializeField]
		private string _path;
	
		[SerializeField]
		private bool _imageFlash;
		
		[SerializeField]
		private Behaviour _behaviour;

		private GameObject _arrow;
		private GameObject _block;
		private GameObject _target;
		private DG.Tweening.Tween _tween;

		private Action _callback;
		private Vector2 _offset;

		public TapigatorStep(Dictionary<string, object> def)
		{
			// Reads the keys written by toDictionary; a missing key throws, and imageFlash must be
			// a boxed bool for the cast. The offset is not read, so it stays zero.
			_path = def["path"].ToString();
			// Convert.ToInt32 also accepts other numeric types, such as a long produced by a
			// deserializer.
			_behaviour = (Behaviour)Convert.ToInt32(def["behaviour"]);
			_imageFlash = (bool)def["imageFlash"];
		}
		
		public TapigatorStep(string path, Behaviour behaviour = Behaviour.Forced, bool imageFlash = true, Vector2? offset = null)
		{
			_path = path;
			_behaviour = behaviour;
			_imageFlash = imageFlash;
			_offset = offset ?? Vector2.zero;
		}

		public TapigatorStep(GameObject target, Behaviour behaviour = Behaviour.Forced, bool imageFlash = true, Vector2? offset = null)
		{
			_target = target;
			_path = target.name;
			_behaviour = behaviour;
			_imageFlash = imageFlash;
			_offset = offset ?? Vector2.zero;
		}

		/// <summary>
		/// Neither the offset nor a directly supplied target is written, so a rebuilt step finds
		/// its target again by path and uses a zero offset.
		/// </summary>
		public Dictionary<string, object> toDictionary()
		{
			Dictionary<string, object> d = new Dictionary<string, object>();
			d["path"] = _path;
			d["behaviour"] = (int)_behaviour;
			d["imageFlash"] = _imageFlash;

			return d;
		}
		
		public void play(GameObject arrow, GameObject block, Action callback)
		{
			_arrow = arrow;
			_arrow.GetComponent<Arrow>().offsetPosition = _offset;
			_block = block;
			_callback = callback;

			// Both handlers are detached again in blockOnHit, so a block reused by the next step
			// does not call this step.
			_block.GetComponent<TutorialBlock>().OnHit += blockOnHit;
			_block.GetComponent<TutorialBlock>().OnMiss += blockOnMiss;
			
			go();
		}

		public void go()
		{
			if (_target == null)
			{
				// Looked up lazily and kept, so a step constructed from a GameObject skips the
				// lookup.
				_target = Helpers.findByPath(_path);
			}
			
			if (_target == null)
			{
				// Retries every 0.1 seconds until the path resolves; meanwhile the arrow and block
				// keep whatever target the previous step gave them.
				Game.Singleton.DelayedCallback(go, 0.1f);
			}
			else
			{
				_arrow.GetComponent<Arrow>().setTarget(_target);
				_block.GetComponent<TutorialBlock>().setTarget(_target);

				if (_imageFlash)
				{
					// Grows to 1.1 over one second and back, looping without end.
					_tween = _target.GetComponent<Transform>().DOScale(1.1f, 1f).SetLoops(-1, LoopType.Yoyo);	
				}
			}
		}

		public void OnGUI()
		{
			
		}
		
		private void blockOnMiss()
		{
			// Do not care.
		}

		private void blockOnHit()
		{
			_block.GetComponent<TutorialBlock>().OnHit -= blockOnHit;
			_block.GetComponent<TutorialBlock>().OnMiss -= blockOnMiss;
			
			if (_target != null)
			{
				if (_tween != null)
				{
					// An endless loop can't complete: rewound, the target is back at its own scale.
					_tween.Rewind();
					_tween.Kill();

					if (_target.GetComponent<UnityEngine.UI.Image>() != null)
					{
						_target.GetComponent<UnityEngine.UI.Image>().DOFade(1, 1);
					}
				}
			}
			
			// Tapigator passes doNext as this callback, so a hit immediately plays the next queued
			// step on the same arrow and block.
			_callback();
		}
	}
	
	private GameObject _block;
	private GameObject _arrow;

	private Vector3 _invokationPosition;
	private string _arrowPrefabName;
	private GameObject _arrowPrefab;
	private Action _callback;

	private Queue<TapigatorStep> _steps = new Queue<TapigatorStep>();

	public Tapigator(Vector3 invokationPosition, GameObject arrowPrefab, Action callback = null)
	{
		_invokationPosition = invokationPosition;
		_arrowPrefab = arrowPrefab;
		_callback = callback;
	}
	
	public Tapigator(Vector3 invokationPosition, string arrowPrefabName, Action callback = null)
	{
		_invokationPosition = invokationPosition;
		_arrowPrefabName = arrowPrefabName;
		_callback = callback;
	}

	public void addStep(TapigatorStep step)
	{
		_steps.Enqueue(step);
	}

	public void play ()
	{
		makeBlock();
		// The block is made first because the arrow is parented to it.
		makeArrow(_invokationPosition);
		
		doNext();
	}

	void doNext()
	{
		if (_steps.Count > 0)
		{
			// Next step
			_steps.Dequeue().play(_arrow, _block, doNext);
		}
		else
		{
			// Finish.
			finish();
		}
	}
	
	void finish()
	{
		MonoBehaviour.Destroy(_block);
		MonoBehaviour.Destroy(_arrow);
		
		if (_callback != null)
		{
			_callback();
		}
	}

	private void makeBlock()
	{
		_block = TutorialBlock.Make(CanvasManager.Layer.TopMost);
	}

	private void makeArrow(Vector3 invokationPosition)
	{
		// A supplied prefab is instantiated; otherwise the arrow is created by name.
		_arrow = _arrowPrefab == null ? Helpers.create(_arrowPrefabName) : MonoBehaviour.Instantiate(_arrowPrefab);
		_arrow.transform.SetParent(_block.transform, false);

		// Set after parenting, so this is the world position regardless of the block's transform.
		_arrow.transform.position = invokationPosition;
		
		_arrow.AddComponent<Arrow>();
	}

	class Arrow : MonoBehaviour
	{
		private GameObject _target;
		private Transform _rotator;
		private Vector2 _positionOffset;

		// Use this for initialization
		void Start ()
		{
			_rotator = transform.Find("rotator") ?? transform;
		}

		internal void setTarget(GameObject target)
		{
			_target = target;
		}

		public Vector2 offsetPosition
		{
			get { return _positionOffset; }
			set { _positionOffset = value; }
		}
		
		// Update is called once per frame
		void Update () 
		{
			moveCloser();
		}

		void moveCloser()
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

			// Always clamp to edge of screen
			targetLocation = new Vector2(
				Mathf.Clamp(targetLocation.x, 0f, Screen.width),
				Mathf.Clamp(targetLocation.y, 0f, Screen.height));

			Vector2 delta = (Vector2)transform.position - (targetLocation + _positionOffset);
			
			float moveDistance = Time.deltaTime * 2000f;
			
			// Clamp amount to move to avoid tearing
			delta = Vector2.ClampMagnitude(delta, moveDistance);
			
			// Moves at most 2000 units per second toward the clamped target plus the step's
			// offset.
			transform.position -= (Vector3)delta;
			
			if (delta.magnitude >= moveDistance)
			{
				Vector2 dir = (Vector2)transform.position - targetLocation;
				float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
				
				// Turns only while the arrow still moves a full step, so it stops rotating once it
				// has settled.
				_rotator.localRotation = Quaternion.Euler(0, 0, angle + 90);
			}
		}
	}
}
