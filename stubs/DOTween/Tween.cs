// Stand-in for DOTween (DG.Tweening): the tween types and the manager that the engine stand-in's frame loop steps.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);

	public enum Ease { Unset, Linear, InQuad, OutQuad, InCubic, OutCubic, OutBack, OutCirc, OutElastic }
	public enum LoopType { Restart, Yoyo }

	// A tween plays its timeline of `duration` seconds `loops` times (-1: forever) after `delay`.
	public abstract class Tween
	{
		internal float duration, delay, delayLeft, elapsed, local;
		internal int loops = 1;
		internal LoopType loopType;
		internal Ease ease = Ease.OutQuad;
		internal bool autoKill = true, playing = true, started, complete, killed, relative, rewinding;
		public TweenCallback onComplete;
		internal TweenCallback onUpdate;
		internal Sequence parent;

		internal Tween() { TweenManager.Add(this); }

		internal bool Infinite { get { return loops < 0; } }
		internal float Full { get { return Infinite ? float.PositiveInfinity : duration * loops; } }
		internal virtual bool TargetDead { get { return false; } }

		// Captures start values, once, when the tween first runs.
		internal virtual void Startup() { }
		// Shows the timeline at `to` seconds, coming from `from`.
		internal abstract void Apply(float to, float from);

		internal void Update(float dt)
		{
			if (delayLeft > 0)
			{
				delayLeft -= dt;
				if (delayLeft > 0)
					return;
				dt = -delayLeft;
				delayLeft = 0;
			}
			Goto(elapsed + dt);
			if (complete)
			{
				playing = false;
				if (autoKill)
					DoKill(false);
			}
		}

		// Moves to `t` seconds from the start (loops included), running OnUpdate and, on reaching the end, OnComplete.
		internal void Goto(float t)
		{
			if (!started)
			{
				started = true;
				Startup();
			}
			t = Math.Max(0, Math.Min(t, Full));
			if (duration <= 0)
				Show(0, 0);
			else
			{
				int oldLoop = LoopOf(elapsed), newLoop = LoopOf(t);
				if (newLoop > oldLoop && !rewinding)
					for (int l = Math.Max(oldLoop, newLoop - 2); l < newLoop; l++)
					{
						Show(l, duration);
						Show(l + 1, 0);
					}
				Show(newLoop, t - newLoop * duration);
			}
			elapsed = t;
			if (rewinding)
			{
				complete = false;
				return;
			}
			if (onUpdate != null)
				onUpdate();
			if (!complete && !Infinite && t >= Full)
			{
				complete = true;
				if (onComplete != null)
					onComplete();
			}
		}

		int LoopOf(float t)
		{
			int l = (int)(t / duration);
			return !Infinite && l >= loops ? loops - 1 : l;
		}

		void Show(int loop, float pos)
		{
			float to = loopType == LoopType.Yoyo && loop % 2 == 1 ? duration - pos : pos;
			Apply(to, local);
			local = to;
		}

		internal void DoRewind(bool includeDelay)
		{
			if (killed)
				return;
			playing = false;
			if (started)
			{
				rewinding = true;
				Goto(0);
				rewinding = false;
			}
			elapsed = 0;
			complete = false;
			if (includeDelay)
				delayLeft = delay;
		}

		internal void DoKill(bool complete)
		{
			if (killed)
				return;
			if (complete && !Infinite && !this.complete)
				Goto(Full);
			killed = true;
			playing = false;
			if (this is Sequence s)
				s.KillChildren();
		}

		internal static float Eased(Ease e, float t)
		{
			switch (e)
			{
				case Ease.Linear: return t;
				case Ease.InQuad: return t * t;
				case Ease.InCubic: return t * t * t;
				case Ease.OutCubic: t -= 1; return t * t * t + 1;
				case Ease.OutBack: t -= 1; return t * t * (2.70158f * t + 1.70158f) + 1;
				case Ease.OutCirc: t -= 1; return (float)Math.Sqrt(1 - t * t);
				case Ease.OutElastic:
					return t <= 0 || t >= 1 ? t : (float)(Math.Pow(2, -10 * t) * Math.Sin((t - 0.075) * 2 * Math.PI / 0.3) + 1);
				default: return t * (2 - t);
			}
		}
	}

	public abstract class Tweener : Tween
	{
		internal bool isFrom;
		internal abstract void SetFrom(bool isRelative);
	}

	// Tweens one value of type T between a start and an end, through a getter and a setter.
	internal sealed class TweenerOf<T> : Tweener
	{
		readonly UnityEngine.Object _target;
		readonly DOGetter<T> _get;
		readonly DOSetter<T> _set;
		readonly Func<T, T, float, T> _lerp;
		readonly Func<T, T, T> _add;
		T _start, _end, _endInput;
		// Punch and shake: the value at a point of the timeline (0..1) from the start value; they end back at the start.
		internal Func<T, float, T> shape;

		internal TweenerOf(UnityEngine.Object target, DOGetter<T> get, DOSetter<T> set, T end, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add)
		{
			_target = target;
			_get = get;
			_set = set;
			_endInput = end;
			this.duration = duration;
			_lerp = lerp;
			_add = add;
		}

		internal override bool TargetDead { get { return !ReferenceEquals(_target, null) && _target == null; } }

		internal override void Startup()
		{
			if (isFrom || TargetDead)
				return;
			_start = _get();
			_end = relative ? _add(_start, _endInput) : _endInput;
		}

		// Goes from the given value (added to the current one if relative) to the current one, showing the given value at once.
		internal override void SetFrom(bool isRelative)
		{
			if (started)
				return;
			isFrom = started = true;
			_end = _get();
			_start = isRelative ? _add(_end, _endInput) : _endInput;
			_set(_start);
		}

		internal override void Apply(float to, float from)
		{
			if (TargetDead)
				return;
			float r = duration > 0 ? to / duration : 1;
			_set(shape != null ? shape(_start, r) : _lerp(_start, _end, Eased(ease, r)));
		}
	}

	public sealed class Sequence : Tween
	{
		class Item
		{
			public float at;
			public Tween tween;
			public TweenCallback callback;
			public bool fired;
		}
		readonly List<Item> _items = new List<Item>();
		internal float lastAt;

		internal Sequence() { ease = Ease.Linear; }

		internal void Insert(float at, Tween t, TweenCallback callback)
		{
			if (t != null)
			{
				if (t.parent != null || t.killed)
					return;
				t.parent = this;
				t.playing = false;
				at += t.delay;
				t.delay = t.delayLeft = 0;
				duration = Math.Max(duration, at + t.duration * Math.Max(1, t.loops));
			}
			_items.Add(new Item { at = at, tween = t, callback = callback });
		}

		internal override void Apply(float to, float from)
		{
			bool forward = to >= from && !rewinding;
			for (int k = 0; k < _items.Count; k++)
			{
				Item i = _items[forward ? k : _items.Count - 1 - k];
				if (i.tween != null)
				{
					Tween t = i.tween;
					if (forward ? to >= i.at && !t.complete : t.started)
					{
						t.rewinding = !forward;
						t.Goto(to - i.at);
						t.rewinding = false;
					}
				}
				else if (forward && !i.fired && to >= i.at)
				{
					i.fired = true;
					i.callback();
				}
				else if (!forward && (to < i.at || to == 0))
					i.fired = false;
			}
		}

		internal void KillChildren()
		{
			foreach (Item i in _items)
				if (i.tween != null)
					i.tween.killed = true;
		}
	}

	// Keeps the playing tweens and steps them once a frame from the engine stand-in's frame loop.
	internal static class TweenManager
	{
		static readonly List<Tween> _tweens = new List<Tween>();

		static TweenManager()
		{
			PlayerLoop.TweenStep = Step;
			PlayerLoop.TweenReset = Reset;
		}

		// Kills every tween, without callbacks.
		static void Reset()
		{
			foreach (Tween t in _tweens)
				t.killed = true;
			_tweens.Clear();
		}

		internal static void Add(Tween t) { _tweens.Add(t); }

		static void Step(float dt)
		{
			foreach (Tween t in _tweens.ToArray())
			{
				if (t.parent != null || t.killed || !t.playing)
					continue;
				if (t.TargetDead)
				{
					t.killed = true;
					continue;
				}
				try
				{
					t.Update(dt);
				}
				catch (Exception e)
				{
					PlayerLoop.Report(e);
				}
			}
			_tweens.RemoveAll(t => t.killed || t.parent != null);
		}
	}
}
