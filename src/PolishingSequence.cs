/*
 * Builds DOTween animations from a serialized list of steps and plays them on this object, its
 * direct children or a chosen object. A sequence starts on Awake, on Start, one frame after Start,
 * after the first canvas graphic update, or when play is called. play discards the tweens of any
 * earlier run, lets prepare render one tween per target into _tweens, and then starts them all.
 * Sequences that list tags join a static registry, so PlayTag and StopTag can drive every live
 * sequence sharing a tag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;

public class PolishingSequence : MonoBehaviour, ICanvasElement
{
	// Serialized
	[SerializeField] Target _target;
	[SerializeField] GameObject _targetGameObject;
	[SerializeField] LoopType _loopType;
	[SerializeField] int _loops;
	[SerializeField] Trigger _trigger;
	[SerializeField] string _tags;
	[SerializeField] List<Step> _steps = new List<Step>();

	// Transient
	bool _inCanvasUpdateRegistry;
	List<Tween> _tweens = new List<Tween>();
	/// <summary>
	/// Shared by all instances and filled in Awake and emptied in OnDestroy. Keys are the
	/// comma-separated pieces of _tags exactly as written, with no trimming, so "a, b" registers
	/// "a" and " b".
	/// </summary>
	static Dictionary<string, List<PolishingSequence>> _Tagged = new Dictionary<string, List<PolishingSequence>>();
	/// <summary>
	/// Pauses the current tweens of each tagged sequence without killing them; an unknown tag does
	/// nothing.
	/// </summary>
	public static void StopTag(string tag)
	{
		if(_Tagged.ContainsKey(tag))
		{
			foreach(var s in _Tagged[tag])
				s.stop();
		}
	}
	public static void PlayTag(string tag, Action callback = null)
	{
		if(_Tagged.ContainsKey(tag))
		{
			// A fresh collection for each call tracks only the sequences tagged at this moment, so
			// the callback fires once, after the last of them finishes.
			var collection = new SequenceCollection();
			foreach(var s in _Tagged[tag])
				collection.add(s);
			collection.playAll(callback);
		}
	}

	void Awake()
	{
		if(!string.IsNullOrEmpty(_tags))
		{
			var tags = _tags.Split(',');
			foreach(var t in tags)
			{
				if(!_Tagged.ContainsKey(t))
					_Tagged[t] = new List<PolishingSequence>();
				_Tagged[t].Add(this);
			}
		}
		if(_trigger == Trigger.Awake)
			play();
	}
	void OnDestroy()
	{
		if(_inCanvasUpdateRegistry)
		{
			_inCanvasUpdateRegistry = false;
			CanvasUpdateRegistry.UnRegisterCanvasElementForRebuild(this);
		}
		foreach (var t in _tweens)
			t.Kill();
		if(!string.IsNullOrEmpty(_tags))
		{
			var tags = _tags.Split(',');
			foreach(var t in tags)
				_Tagged[t].Remove(this);
		}
	}
	void Start()
	{
		// LateStart defers play by one frame. AfterLayoutGroup waits until the canvas has finished
		// a graphic rebuild before the sequence starts.
		if(_trigger == Trigger.Start)
			play();
		else if(_trigger == Trigger.LateStart)
			Game.Singleton.WaitOneFrame(play);
		else if(_trigger == Trigger.AfterLayoutGroup)
		{
			_inCanvasUpdateRegistry = true;
			CanvasUpdateRegistry.RegisterCanvasElementForGraphicRebuild(this);
		}
	}
	Transform ICanvasElement.transform
	{
		get{return transform;}
	}
	public void Rebuild(CanvasUpdate executing){}
	public void LayoutComplete(){}
	/// <summary>
	/// Called by the canvas after its graphic update. The flag limits this to a single play, and
	/// unregistering is put off one frame instead of happening inside the registry's own callback.
	/// </summary>
	public void GraphicUpdateComplete()
	{
		if(_inCanvasUpdateRegistry)
		{
			_inCanvasUpdateRegistry = false;
			Game.Singleton.WaitOneFrame(()=>CanvasUpdateRegistry.UnRegisterCanvasElementForRebuild(this));
			play();
		}
	}
	public bool IsDestroyed()
	{
		// Unity's overloaded equality makes this true once the component has been destroyed.
		return this == null;
	}
	public void prepare()
	{
		// Children means direct children only, and each child gets its own tween.
		if(_target == Target.Self)
			prepareFor(gameObject);
		else if(_target == Target.Children)
		{
			foreach(Transform t in transform)
				prepareFor(t.gameObject);
		}
		else if(_target == Target.GameObject)
			prepareFor(_targetGameObject);
	}
	/// <summary>
	/// Each call adds new tweens to _tweens; play kills and drops those of an earlier play first,
	/// so stop, kill and rewind act on the last play's tweens.
	/// </summary>
	public void prepareFor(GameObject target)
	{
		// A single step is used as is, so the sequence-level _loops and _loopType are ignored and
		// only the step's own loops apply. Two or more steps go into a Sequence: Append places a
		// step after the steps before it, and Join starts it together with the previously appended
		// step.
		if(_steps.Count == 1)
		{
			var t = _steps[0].render(target);
			t.Pause();
			_tweens.Add(t);
		}
		else
		{
			var seq = DOTween.Sequence();
			foreach(var s in _steps)
			{
				if(s.attachMethod == Step.AttachMethod.Append)
					seq.Append(s.render(target));
				else if(s.attachMethod == Step.AttachMethod.Join)
					seq.Join(s.render(target));
			}
			seq.Pause();
			seq.SetLoops(_loops, _loopType);
			_tweens.Add(seq);
		}
	}
	public void stop()
	{
		foreach(var t in _tweens)
			t.Pause();
	}
	public void kill()
	{
		foreach(var t in _tweens)
			t.Kill();
	}
	// Opposite of play
	public void rewind()
	{
		foreach(var t in _tweens)
			t.Rewind();			
	}
	public void play()
	{
		play(null);
	}
	public void play(Action callback)
	{
		// Duration(true) includes loops, so the callback goes on the tween that runs longest
		// overall. For example, with tweens of 1s and 2.5s, OnComplete is attached to the 2.5s
		// one.
		Tween longestTween = null;
		// Old tweens are killed and dropped before new ones are rendered, so repeated plays don't
		// stack animations on the same target.
		kill();
		_tweens.Clear();
		prepare();
		foreach(var t in _tweens)
		{
			t.Play();
			if(callback != null)
			{
				if(longestTween == null || longestTween.Duration(true) < t.Duration(true))
					longestTween = t;
			}
		}
		if(longestTween != null)
			longestTween.OnComplete(()=>callback());
	}

	class SequenceCollection
	{
		List<PolishingSequence> _list = new List<PolishingSequence>();
		bool _played;
		int _threads;
		Action _callback;
		public void add(PolishingSequence s)
		{
			_list.Add(s);
		}
		public void playAll(Action callback)
		{
			if(_played)
				return;
			_played = true;
			_callback = callback;
			// Counts the sequences still running. For example, three sequences set _threads to 3;
			// each completion calls endThread, and the third brings it to 0 and invokes the
			// callback. _played makes playAll work only once per collection.
			_threads = _list.Count;
			foreach(var s in _list)
				s.play(endThread);
		}
		void endThread()
		{
			_threads--;
			if(_threads == 0 && _callback != null)
				_callback();
		}		
	}

	[Serializable]
	class Step
	{
		[SerializeField] Step.AttachMethod _attachMethod;
		[SerializeField] TweenType _tweenType;
		[SerializeField] DelayType _delayType;
		[SerializeField] float _delay;
		[SerializeField] float _delayFactor;
		[SerializeField] bool _ignoreTimeScale;
		[SerializeField] int _loops;
		[SerializeField] LoopType _loopType;
		[SerializeField] float _duration = 1;
		[SerializeField] Ease _ease = Ease.Linear;
		[SerializeField] MoveType _moveType;
		[SerializeField] bool _bool_1;
		[SerializeField] bool _bool_2;
		[SerializeField] Vector3 _vector3_1;
		[SerializeField] float _float_1;
		[SerializeField] Color _color_1 = Color.black;

		public AttachMethod attachMethod
		{
			get{return _attachMethod;}
		}
		/// <summary>
		/// Builds one tweener for the step's type, then applies the timing settings every type
		/// shares. _bool_1 is the relative flag: it is passed to From when _moveType is From and to
		/// SetRelative in the To case, and Color uses it only with From.
		/// </summary>
		public Tweener render(GameObject gameObject)
		{
			Tweener tweener = null;
			if(_tweenType == TweenType.Move)
			{
				tweener = gameObject.transform.DOMove(_vector3_1, _duration, _bool_2);			
				tweener.SetRelative(_bool_1);
				if(_moveType != MoveType.From)
					tweener.SetRelative(_bool_1);
				if(_moveType == MoveType.From)
					tweener.From(_bool_1);
			}
			else if(_tweenType == TweenType.LocalMove)
			{
				tweener = gameObject.transform.DOLocalMove(_vector3_1, _duration, _bool_2);			
				if(_moveType != MoveType.From)
					tweener.SetRelative(_bool_1);
				if(_moveType == MoveType.From)
					tweener.From(_bool_1);
			}
			else if(_tweenType == TweenType.Scale)
			{
				tweener = gameObject.transform.DOScale(_vector3_1, _duration);
				tweener.SetRelative(_bool_1);
				if(_moveType == MoveType.From)
					tweener.From(_bool_1);
			}
			else if(_tweenType == TweenType.Fade)
			{
				// Fade uses the first of CanvasGroup, Image or Text found on the object, in that
				// order, and _float_1 is the end alpha.
				if(gameObject.GetComponent<CanvasGroup>() != null)
					tweener = gameObject.GetComponent<CanvasGroup>().DOFade(_float_1, _duration);
				else if(gameObject.GetComponent<Image>() != null)
					tweener = gameObject.GetComponent<Image>().DOFade(_float_1, _duration);
				else if(gameObject.GetComponent<Text>() != null)
					tweener = gameObject.GetComponent<Text>().DOFade(_float_1, _duration);
				if(_moveType != MoveType.From)
					tweener.SetRelative(_bool_1);
				if(_moveType == MoveType.From)
					tweener.From(_bool_1);
			}
			else if(_tweenType == TweenType.Color)
			{
				if(gameObject.GetComponent<Image>() != null)
					tweener = gameObject.GetComponent<Image>().DOColor(_color_1, _duration);
				else if(gameObject.GetComponent<Text>() != null)
					tweener = gameObject.GetComponent<Text>().DOColor(_color_1, _duration);
				if(_moveType == MoveType.From)
					tweener.From(_bool_1);
			}
			// Index delays stagger siblings. With _delay 0.1, _delayFactor 0.05 and sibling index
			// 3, the delay is 0.1 + 0.15 = 0.25s. ChickletIndex takes the index of the nearest
			// MonoChicklet on the object or its ancestors.
			var delay = _delay;
			if(_delayType == DelayType.ChickletIndex)
			{
				var i = gameObject.GetComponentInParent<MonoChicklet>().transform.GetSiblingIndex();
				delay += _delayFactor * i;
			}
			else if(_delayType == DelayType.SiblingIndex)
				delay += _delayFactor * gameObject.transform.GetSiblingIndex();
			// _ignoreTimeScale goes to SetUpdate, so true keeps the step running while the time
			// scale is zero.
			tweener.SetUpdate(_ignoreTimeScale).SetLoops(_loops, _loopType).SetEase(_ease).SetDelay(delay);
			return tweener;
		}
		public enum AttachMethod
		{
			Append,
			Join
		}
		public enum Looping
		{
			None,
			Finite,
			Infinite
		}
		public enum DelayType
		{
			Time,
			ChickletIndex,
			SiblingIndex
		}
		public enum MoveType
		{
			To,
			From
		}
		public enum StepResponse
		{
			None,
			Delete,
			Insert
		}
		public enum TweenType
		{
			Move,
			LocalMove,
			Scale,
			Fade,
			Color
		}
	}
	public enum Looping
	{
		None,
		Finite,
		Infinite
	}
	public enum Target
	{
		Self,
		Children,
		GameObject
	}
	public enum Trigger
	{
		Start,
		Awake,
		Manual,
		LateStart,
		AfterLayoutGroup
	}
}
