// Stand-in for Unity's player loop (no rendering): a stand-in-only PlayerLoop.Step drives Start, Update, coroutines, tweens, destroys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		internal static readonly List<GameObject> roots = new List<GameObject>();
		internal static readonly List<Object> pendingDestroy = new List<Object>();
		static readonly List<Component> live = new List<Component>();
		internal static Action<float> TweenStep;
		internal static Action TweenReset;
		/// <summary>The last exception a Unity message, coroutine or callback threw (Unity logs them and goes on).</summary>
		public static Exception LastError;

		internal static void Track(Component c) { if (c is MonoBehaviour) live.Add(c); }
		internal static void Forget(Component c) { live.Remove(c); if (c is MonoBehaviour m) Coroutines.Stop(m, null); }
		internal static void Report(Exception e) { LastError = e; Debug.LogError(e); }
		internal static IEnumerable<GameObject> Roots() => roots.ToArray();
		internal static IEnumerable<Component> SceneComponents() => Roots().SelectMany(r => r.Tree(false)).SelectMany(g => g.comps).Where(c => !c.destroyed);

		/// <summary>One frame: the clock moves by deltaTime (seconds), then Start, Update, LateUpdate, coroutines, tweens, destroys.</summary>
		public static void Step(float deltaTime)
		{
			Time.Advance(deltaTime);
			var now = live.ToArray();
			foreach (var c in now)
				if (!c.started && Ready(c)) { c.started = true; Messages.Send(c, "Start", null); }
			foreach (var c in now) if (c.started && Ready(c)) Messages.Send(c, "Update", null);
			Coroutines.Step();
			foreach (var c in now) if (c.started && Ready(c)) Messages.Send(c, "LateUpdate", null);
			try { TweenStep?.Invoke(Time.deltaTime); } catch (Exception e) { Report(e); }
			FlushDestroys();
		}
		static bool Ready(Component c) => !c.destroyed && c is Behaviour b && b.isActiveAndEnabled && c.go.inScene;

		internal static void FlushDestroys()
		{
			while (pendingDestroy.Count > 0)
			{
				var all = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (var o in all) Object.DestroyImmediate(o);
			}
		}

		/// <summary>For tests: destroys every scene object at once, clears coroutines, tweens, caches and the clock.</summary>
		public static void Reset()
		{
			pendingDestroy.Clear();
			foreach (var r in Roots()) Object.DestroyImmediate(r);
			pendingDestroy.Clear();
			roots.Clear();
			live.Clear();
			Coroutines.Clear();
			Time.Reset();
			try { TweenReset?.Invoke(); } catch (Exception e) { Report(e); }
			Resources.Clear();
			PlayerPrefs.Unload();
			LastError = null;
			Application.LastOpenedURL = null;
		}

		/// <summary>Sends OnApplicationQuit to every behaviour in the scene (the player does it on exit).</summary>
		public static void Quit()
		{
			foreach (var c in SceneComponents().ToArray()) if (c is MonoBehaviour) Messages.Send(c, "OnApplicationQuit", null);
		}
	}

	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		internal static void Advance(float dt)
		{
			realtimeSinceStartup += dt;
			deltaTime = dt; time += deltaTime;
		}
		internal static void Reset() { time = deltaTime = realtimeSinceStartup = 0; }
	}

	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal float resumeAt;
		internal bool done;
	}

	static class Coroutines
	{
		static readonly List<Coroutine> running = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) return null;
			if (!owner.go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = owner, routine = routine };
			c.stack.Push(routine);
			running.Add(c);
			Advance(c);
			return c;
		}
		// Stops one coroutine (by itself or by its enumerator), or all of owner's when what is null.
		internal static void Stop(MonoBehaviour owner, object what)
		{
			foreach (var c in running.ToArray())
				if (c.owner == (object)owner && (what == null || what == c || what == c.routine)) Finish(c);
		}
		static void Finish(Coroutine c) { c.done = true; running.Remove(c); }
		internal static void Clear() { foreach (var c in running.ToArray()) Finish(c); }

		// Runs the coroutine up to its next wait (nested enumerators run as sub-coroutines).
		static void Advance(Coroutine c)
		{
			while (!c.done)
			{
				var top = c.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { PlayerLoop.Report(e); Finish(c); return; }
				if (!more)
				{
					c.stack.Pop();
					if (c.stack.Count == 0)
					{
						Finish(c);
						// A coroutine waiting on this one goes on in the same frame.
						foreach (var other in running.ToArray()) if (other.wait == c && !other.done) Advance(other);
						return;
					}
					continue;
				}
				var cur = top.Current;
				if (cur is IEnumerator sub) { c.stack.Push(sub); continue; }
				c.wait = cur;
				if (cur is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
				return;
			}
		}
		static bool Dead(Coroutine c) => c.owner.destroyed || !c.owner.go.activeInHierarchy;
		static bool Ready(Coroutine c) => c.wait switch
		{
			WaitForSeconds _ => Time.time >= c.resumeAt,
			WWW w => w.WaitDone(),
			Coroutine other => other.done,
			_ => true
		};

		internal static void Step()
		{
			foreach (var c in running.ToArray())
			{
				if (c.done) continue;
				if (Dead(c)) { Finish(c); continue; }
				if (Ready(c)) Advance(c);
			}
		}
	}
}
