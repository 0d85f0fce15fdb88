/*
 * Flies one or more copies of an object from a start point to an end point with a DOTween
 * sequence, destroys each copy when its flight ends, and runs the registered callbacks once every
 * copy has finished. Make and the chained setters only store settings; nothing moves until play.
 * play resolves both points once, then for each copy calls getTarget, passes it to SetCanvasLayer
 * with TopMost, places it at the start and hands it to playSingle, optionally staggered in time.
 * The _threads counter, reset by play and decremented by endThread as each sequence ends, is how
 * the last copy to finish is detected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Ralnorex;


public class PolishingAtoB
{
	private enum SourceType
	{
		NotSet,
		GameObject,
		Prefab,
		PrefabPath ,
		PrefabPathSprite
	}
	public enum Animation
	{
		LiftMovePlace,
		BurstSuck,
		FadeAway
	}
	private enum PositionType
	{
		GameObject,
		GameObjectName ,
		Vector
	}
	/// <summary>
	/// Defaults to LiftMovePlace, the first enum value, when setAnimation is never called.
	/// </summary>
	private Animation _animation;
	private object _source = null;
	private SourceType _sourceType = SourceType.NotSet;
	/// <summary>
	/// Used only for sprite-path sources, where it replaces the sprite's native size.
	/// </summary>
	private Vector2 _imageSize = new Vector2(64f, 64f);
	/// <summary>
	/// Holds a boxed Vector3, a GameObject or a name string; _fromType says which, and each setFrom
	/// overload sets both together so they stay in step.
	/// </summary>
	private object _from = Vector3.zero;
	private PositionType _fromType = PositionType.Vector;
	private Vector3 _fromOffset = Vector3.zero;
	private object _to = Vector3.zero;
	private PositionType _toType = PositionType.Vector;
	private Vector3 _toOffset = Vector3.zero;
	private int _amount = 1;
	private float _interval = 0.0f;
	private float _duration = 1f;
	private List< Action > _callbacks = null;
	/// <summary>
	/// Number of copies whose sequence has not yet reached endThread.
	/// </summary>
	private int _threads = 0;
	/// <summary>
	/// Copies handed out by getTarget during the current play, used to decide which copy is the
	/// object itself.
	/// </summary>
	private int _made = 0;
	/// <summary>
	/// Multiplies the lift growth even when setScale was never called (default 1), but is written
	/// to localScale only when _scaleSet is true.
	/// </summary>
	private float _scale = 1f;
	private bool _scaleSet = false;
	
	public static PolishingAtoB Make()
	{
		return new PolishingAtoB();
	}
	
	public void play()
	{
		// Points are read once here, so copies launched later still fly between the positions as
		// they were when play was called, even if the objects named move meanwhile.
		Vector3 from = getFrom();
		Vector3 to = getTo();
		_threads = _amount;
		_made = 0;
		
		// With an amount of 0 or less nothing spawns, endThread never runs and the callbacks never
		// fire.
		for(int i = 0; i < _amount; ++i)
		{
			// The first copy starts at once; later copy i waits i * _interval seconds, so amount 3
			// with interval 0.2 starts copies at 0, 0.2 and 0.4 s, and interval 0 starts them all
			// in this frame.
			if(i == 0 || _interval == 0f)
			{
				GameObject target = getTarget();
				target.transform.SetCanvasLayer(CanvasManager.Layer.TopMost, false);
				target.transform.position = from;
				playSingle(target, to);
			}
			else
			{
				Game.Singleton.DelayedCallback(() =>
				{
				    GameObject target = getTarget();
					target.transform.SetCanvasLayer(CanvasManager.Layer.TopMost, false);
					target.transform.position = from;
					playSingle(target, to);
				}
				, i * _interval);
			}
		}
	}
	
	private void endThread()
	{
		 // Called as the last step of every copy's sequence; when the count reaches zero the
		 // callbacks run in the order they were added.
		 --_threads;
		
		if(_threads == 0 && _callbacks != null)
		{
			foreach(Action a in _callbacks)
			{
				a();
			}
		}
	}
	
	private void playSingle(GameObject target, Vector3 to)
	{
		Sequence sequence = DOTween.Sequence();
		
		if(_animation ==  PolishingAtoB.Animation.LiftMovePlace)
		{
			// SetRelative adds the scale target to the current scale, so a copy at scale 1 with
			// _scale 1 grows to 2.5, moves, then shrinks to an absolute 0.5; the steps take 33%,
			// 33% and 10% of _duration, so a duration of 1 ends the flight after 0.76 s.
			sequence.Append(target.transform.DOScale(1.5f * _scale, _duration * 0.33f).SetRelative(true));
			sequence.Append(target.transform.DOMove(to, _duration * 0.33f));
			sequence.Append(target.transform.DOScale(0.5f, _duration * 0.1f).SetRelative(false));
		}
		else
			if(_animation == PolishingAtoB.Animation.BurstSuck)
		{
			// A random offset of up to 100 units on x and y is joined to the growth step, so the
			// copy bursts sideways while growing before heading to the target.
			Vector3 offset = new Vector3(UnityEngine.Random.Range(-100.0f, 100.0f), UnityEngine.Random.Range(-100.0f, 100.0f));
			sequence.Append(target.transform.DOScale(1.5f * _scale, _duration * 0.33f).SetRelative(true));
			sequence.Join(target.transform.DOMove(offset, _duration * 0.33f ).SetRelative(true));
			sequence.Append(target.transform.DOMove(to, _duration * 0.33f));
			sequence.Append(target.transform.DOScale(0.5f, _duration * 0.1f).SetRelative(false));
		}
		else
			if(_animation == PolishingAtoB.Animation.FadeAway)
		{
			// Shrinking to zero and moving run together over the whole duration; the fade is
			// joined only when the copy has an Image.
			sequence.Append(target.transform.DOScale(0f, _duration ).SetEase(Ease.Linear));
			sequence.Join(target.transform.DOMove(to, _duration));
			
			if(target.GetComponent<Image>() != null)
			{
				sequence.Join(target.GetComponent<Image>().DOFade(0f, _duration).SetEase(Ease.Linear));
			}
		}
		
		// Destroy runs before endThread in each sequence; with setArt the last copy is the object
		// passed in, so that object is destroyed too.
		sequence.AppendCallback(() => {
			UnityEngine.Object.Destroy(target);
			}
		);
		
		sequence.AppendCallback(
			endThread
		);
	}
	
	/// <summary>
	/// Returns the object to fly: the given object itself (clones of it for all but the last of
	/// several copies), a prefab clone, a prefab loaded from a resource path, or a new Image from a
	/// sprite path. With no source it returns an empty GameObject.
	/// </summary>
	public GameObject getTarget()
	{
		GameObject target = null;
		
		if(_sourceType == SourceType.GameObject)
		{
			// The given object flies last, so it is still there to be cloned for the others.
			target = ++_made < _amount ? GameObject.Instantiate(_source as GameObject) : _source as GameObject;
		}
		else
			if(_sourceType == SourceType.Prefab)
		{
			target = GameObject.Instantiate( _source as GameObject  );
		}
		else
			if(_sourceType == SourceType.PrefabPathSprite)
		{
			target = new GameObject();
			Image image = target.AddComponent<Image>();
			image.sprite = Helpers.resourceLoad<Sprite>(_source as string);
			// SetNativeSize is then overridden by _imageSize, and preserveAspect keeps the
			// sprite's ratio inside that box; raycastTarget off keeps the copy from catching
			// pointer input.
			image.SetNativeSize();
			image.raycastTarget = false;
			(target.transform as RectTransform).sizeDelta = _imageSize;
			image.preserveAspect = true;
		}
		else
			if(_sourceType == SourceType.PrefabPath)
		{
			target = Helpers.create<GameObject>(_source as string);
		}
		else
		{
			// With no source set, an empty GameObject flies with nothing visible.
			target = new GameObject();
		}
		
		// A prefab's own scale is kept unless setScale was called.
		if(_scaleSet)
		{
			target.transform.localScale = Vector3.one * _scale;
		}
		
		return target;
	}
	
	public Vector3 getFrom()
	{
		Vector3 from = Vector3.zero;
		
		if(_fromType == PositionType.Vector)
		{
			from = (Vector3)_from;
		}
		else
			if(_fromType == PositionType.GameObject)
		{
			from = (_from as GameObject).transform.position;
		}
		else
			if(_fromType == PositionType.GameObjectName)
		{
			// GameObject.Find only sees active objects.
			from = (GameObject.Find((string)_from).transform.position);
		}
		
		from += _fromOffset;
		
		return from;
	}
	
	public Vector3 getTo()
	{
		Vector3 to = Vector3.zero;
		
		if(_toType == PositionType.Vector)
		{
			to = (Vector3)_to;
		}
		else
			if(_toType == PositionType.GameObject)
		{
			to = (_to as GameObject).transform.position;
		}
		else
			if(_toType == PositionType.GameObjectName)
		{
			GameObject go = GameObject.Find((string)_to);
			
			if(go == null)
			{
				Vector2 pointOut;
				// When no object has the name, the target falls back to the screen's top-left
				// corner (0, Screen.height), turned into a local point of the TopMost layer with
				// no camera and then into world space.
				RectTransformUtility.ScreenPointToLocalPointInRectangle(CanvasManager.GetLayer(CanvasManager.Layer.TopMost).GetComponent<RectTransform>(), new Vector2(0f, Screen.height), null, out pointOut);
				to = CanvasManager.GetLayer(CanvasManager.Layer.TopMost).GetComponent<RectTransform>().TransformPoint(pointOut);
			}
			else
			{
				to = go.transform.position;
			}
		}
		
		// The offset is added in every case, including the fallback corner.
		to += _toOffset;	
		
		return to;
	}
	
	/// <summary>
	/// Each call adds one more callback; they stay registered, so playing the same instance again
	/// runs them again.
	/// </summary>
	public PolishingAtoB setCallback(Action callback)
	{
		if(_callbacks == null)
		{
			_callbacks = new List< Action>();
		}
		
		_callbacks.Add(callback);
		
		return this;
	}
	
	public PolishingAtoB setDuration(float duration)
	{
		_duration = duration;
		return this;
	}
	
	public PolishingAtoB setAnimation(PolishingAtoB.Animation animation)
	{
		_animation = animation;
		return this;
	}
	
	public PolishingAtoB setAmount(int amount, float interval = 0.0f)
	{
		_amount = amount;
		_interval = interval;
		return this;
	}
	
	/// <summary>
	/// The given object itself makes the last flight and is destroyed at its end; any earlier
	/// copies are clones of it.
	/// </summary>
	public PolishingAtoB setArt(GameObject gameObject)
	{
		_source = gameObject;
		_sourceType = SourceType.GameObject;
		return this;
	}
	
	public PolishingAtoB setArtSource(GameObject prefab)
	{
		_source = prefab;
		_sourceType = SourceType.Prefab;
		return this;
	}
	
	public PolishingAtoB setArtSource(string prefabPath) //ex: Singleton/UI/Common/PolishingAtoB
	{
		_source = prefabPath;
		_sourceType = SourceType.PrefabPath;
		return this;
	}
	
	public PolishingAtoB setArtSourceSprite(string prefabPath) //ex: Singleton/UI/Common/PolishingAtoB/test_sprite
	{
		_source = prefabPath;
		_sourceType = SourceType.PrefabPathSprite;
		return this;
	}
	
	public PolishingAtoB setImageSize(Vector2 size)
	{
		_imageSize = size;
		return this;
	}
	
	public PolishingAtoB setFrom(Vector3 from)
	{
		_from = from;
		_fromType = PositionType.Vector;
		return this;
	}
	
	public PolishingAtoB setFrom(GameObject gameObject)
	{
		_from = gameObject;
		_fromType = PositionType.GameObject;
		return this;
	}
	
	public PolishingAtoB setFrom(string gameObjectName)
	{
		_from = gameObjectName;
		_fromType = PositionType.GameObjectName;
		return this;
	}
	
	public PolishingAtoB setFromOffset(Vector3 fromOffset)
	{
		_fromOffset = fromOffset;
		return this;
	}
	
	public PolishingAtoB setTo(Vector3 to)
	{
		_to = to;
		_toType = PositionType.Vector;
		return this;
	}
	
	public PolishingAtoB setTo(GameObject gameObject)
	{
		_to = gameObject;
		_toType = PositionType.GameObject;
		return this;
	}
	
	public PolishingAtoB setTo(string gameObjectName)
	{
		_to = gameObjectName;
		_toType = PositionType.GameObjectName;
		return this;
	}
	
	public PolishingAtoB setToOffset(Vector3 toOffset)
	{
		_toOffset = toOffset;
		return this;
	}
	
	public PolishingAtoB setScale(float scale)
	{
		_scale = scale;
		_scaleSet = true;
		return this;
	}
}
