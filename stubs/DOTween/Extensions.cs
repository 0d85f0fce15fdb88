// Stand-in for DOTween (DG.Tweening): DOTween.To / Sequence, the settings and control extensions, and the Transform and UI shortcuts.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class DOTween
	{
		public static Sequence Sequence() { return new Sequence(); }
		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) { return F(null, getter, setter, endValue, duration); }
		public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) { return V(null, getter, setter, endValue, duration); }

		internal static TweenerOf<float> F(UnityEngine.Object target, DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return new TweenerOf<float>(target, getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b);
		}
		internal static TweenerOf<Vector3> V(UnityEngine.Object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
		{
			return new TweenerOf<Vector3>(target, getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b);
		}
		internal static TweenerOf<Color> C(UnityEngine.Object target, DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
		{
			return new TweenerOf<Color>(target, getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b);
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
		public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = t.delayLeft = delay; return t; }
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
		public static T SetLoops<T>(this T t, int loops) where T : Tween { return t.SetLoops(loops, t.loopType); }
		// -1 loops forever; 0 plays once, as 1 does.
		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
		{
			t.loops = loops < 0 ? -1 : Math.Max(1, loops);
			t.loopType = loopType;
			return t;
		}
		// The end value is added to the start value, taken when the tween starts.
		public static T SetRelative<T>(this T t) where T : Tween { return t.SetRelative(true); }
		public static T SetRelative<T>(this T t, bool isRelative) where T : Tween { t.relative = isRelative; return t; }
		// The stand-in has no time scale, so every tween already runs on the frame loop's clock.
		public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { return t; }
		// Each call replaces the callback set before.
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
		public static T From<T>(this T t) where T : Tweener { return t.From(false); }
		public static T From<T>(this T t, bool isRelative) where T : Tweener { t.SetFrom(isRelative); return t; }

		public static Sequence Append(this Sequence s, Tween t)
		{
			s.lastAt = s.duration;
			s.Insert(s.lastAt, t, null);
			return s;
		}
		// Starts with the last appended tween.
		public static Sequence Join(this Sequence s, Tween t) { s.Insert(s.lastAt, t, null); return s; }
		public static Sequence AppendInterval(this Sequence s, float interval) { s.duration += interval; return s; }
		public static Sequence AppendCallback(this Sequence s, TweenCallback callback) { s.Insert(s.duration, null, callback); return s; }
	}

	public static class TweenExtensions
	{
		// A killed tween has none: 0.
		public static float Duration(this Tween t, bool includeLoops = true) { return t.killed ? 0 : includeLoops ? t.Full : t.duration; }
		// How far the current loop is, 0..1, going back down on the way back of a yoyo.
		public static float ElapsedDirectionalPercentage(this Tween t) { return t.duration > 0 ? t.local / t.duration : 1; }
		// False once killed (a finished autokill tween is killed too).
		public static bool IsActive(this Tween t) { return !t.killed; }
		// With complete, the tween jumps to its end and runs OnComplete first (not for infinite loops).
		public static void Kill(this Tween t, bool complete = false) { t.DoKill(complete); }
		public static T Pause<T>(this T t) where T : Tween { t.playing = false; return t; }
		public static T Play<T>(this T t) where T : Tween
		{
			if (!t.killed && !t.complete && t.parent == null)
				t.playing = true;
			return t;
		}
		public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1)
		{
			if (t.killed || t.parent != null)
				return;
			if (changeDelayTo >= 0)
				t.delay = changeDelayTo;
			t.DoRewind(includeDelay);
			t.playing = true;
		}
		// Back to the start values, paused.
		public static void Rewind(this Tween t, bool includeDelay = true) { t.DoRewind(includeDelay); }
	}

	public static class ShortcutExtensions
	{
		static Vector3 Snap(Vector3 v, bool snapping)
		{
			return snapping ? new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)) : v;
		}
		static float Snap(float f, bool snapping) { return snapping ? (float)Math.Round(f) : f; }

		public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false)
		{
			return DOTween.V(t, () => t.position, v => t.position = Snap(v, snapping), endValue, duration);
		}
		public static Tweener DOMoveX(this Transform t, float endValue, float duration, bool snapping = false)
		{
			return DOTween.F(t, () => t.position.x, x => { Vector3 p = t.position; p.x = Snap(x, snapping); t.position = p; }, endValue, duration);
		}
		public static Tweener DOMoveY(this Transform t, float endValue, float duration, bool snapping = false)
		{
			return DOTween.F(t, () => t.position.y, y => { Vector3 p = t.position; p.y = Snap(y, snapping); t.position = p; }, endValue, duration);
		}
		public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false)
		{
			return DOTween.V(t, () => t.localPosition, v => t.localPosition = Snap(v, snapping), endValue, duration);
		}
		public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false)
		{
			return DOTween.F(t, () => t.localPosition.y, y => { Vector3 p = t.localPosition; p.y = Snap(y, snapping); t.localPosition = p; }, endValue, duration);
		}
		public static Tweener DOScale(this Transform t, Vector3 endValue, float duration)
		{
			return DOTween.V(t, () => t.localScale, v => t.localScale = v, endValue, duration);
		}
		public static Tweener DOScale(this Transform t, float endValue, float duration)
		{
			return t.DOScale(new Vector3(endValue, endValue, endValue), duration);
		}
		/// <summary>
		/// This stub interpolates the raw localEulerAngles straight toward the end value, and Unity
		/// reads them back in the range 0 to 360, so turning from 350 to 10 sweeps 340 degrees the
		/// long way round. DOTween's DOLocalRotate defaults to RotateMode.Fast, which takes the
		/// 20-degree shortest path.
		/// </summary>
		public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration)
		{
			return DOTween.V(t, () => t.localEulerAngles, v => t.localEulerAngles = v, endValue, duration);
		}

		// Swings toward punch and back, vibrato times, dying out to the start value; elasticity scales the swings back past it.
		static Func<Vector3, float, Vector3> Punch(Vector3 punch, int vibrato, float elasticity)
		{
			return (start, r) =>
			{
				float s = (float)Math.Sin(r * Math.PI * Math.Max(1, vibrato));
				return start + punch * ((s < 0 ? s * elasticity : s) * (1 - r));
			};
		}
		public static Tweener DOPunchPosition(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1, bool snapping = false)
		{
			var tw = DOTween.V(t, () => t.localPosition, v => t.localPosition = Snap(v, snapping), Vector3.zero, duration);
			tw.shape = Punch(punch, vibrato, elasticity);
			return tw;
		}
		public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
		{
			var tw = DOTween.V(t, () => t.localScale, v => t.localScale = v, Vector3.zero, duration);
			tw.shape = Punch(punch, vibrato, elasticity);
			return tw;
		}

		static readonly System.Random _random = new System.Random();
		// Random offsets up to strength on each axis, vibrato a second, fading out to the start value.
		static Func<Vector3, float, Vector3> Shake(float duration, float strength, int vibrato)
		{
			int n = Math.Max(2, (int)(vibrato * duration));
			var points = new Vector3[n + 1];
			for (int i = 1; i < n; i++)
			{
				float f = strength * (1 - (float)i / n);
				points[i] = new Vector3(f * R(), f * R(), f * R());
			}
			return (start, r) =>
			{
				float at = r * n;
				int i = Math.Min((int)at, n - 1);
				return start + points[i] + (points[i + 1] - points[i]) * (at - i);
			};
		}
		static float R() { return (float)(_random.NextDouble() * 2 - 1); }

		public static Tweener DOShakePosition(this Transform t, float duration, float strength = 1, int vibrato = 10)
		{
			var tw = DOTween.V(t, () => t.localPosition, v => t.localPosition = v, Vector3.zero, duration);
			tw.shape = Shake(duration, strength, vibrato);
			return tw;
		}
		public static Tweener DOShakeRotation(this Transform t, float duration, float strength = 90, int vibrato = 10)
		{
			var tw = DOTween.V(t, () => t.localEulerAngles, v => t.localEulerAngles = v, Vector3.zero, duration);
			tw.shape = Shake(duration, strength, vibrato);
			return tw;
		}
	}

	// The uGUI shortcuts (DOTween's ShortcutExtensions46 module).
	public static class ShortcutExtensions46
	{
		public static Tweener DOFade(this CanvasGroup g, float endValue, float duration)
		{
			return DOTween.F(g, () => g.alpha, a => g.alpha = a, endValue, duration);
		}
		public static Tweener DOFade(this Graphic g, float endValue, float duration)
		{
			return DOTween.F(g, () => g.color.a, a => { Color c = g.color; c.a = a; g.color = c; }, endValue, duration);
		}
		public static Tweener DOColor(this Graphic g, Color endValue, float duration)
		{
			return DOTween.C(g, () => g.color, c => g.color = c, endValue, duration);
		}
		public static Tweener DOFillAmount(this Image image, float endValue, float duration)
		{
			return DOTween.F(image, () => image.fillAmount, f => image.fillAmount = f, endValue, duration);
		}
	}
}
