// What the test classes share: a fresh save folder per test, offline; the scene (stubs/Player/Scene.cs) booted
// offline or online with the game server stand-in; frames that wait for its replies. Dispose stops the server and
// puts the settings back. Scene's part that only the tests use (Run, Reset) is at the end.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Ralnorex.Paradigm;
using UnityEngine;
using Xunit;

public abstract class SceneTest : IDisposable
{
	static readonly string[] Env = { "UNITY_PERSISTENT_DATA_PATH", "UNITY_INTERNET", "UNITY_HOSTS" };
	readonly string[] _old = Env.Select(Environment.GetEnvironmentVariable).ToArray();

	/// <summary>The test's save folder (UNITY_PERSISTENT_DATA_PATH); folders named from it are deleted too.</summary>
	protected readonly string Dir = Path.Combine(Path.GetTempPath(), "scene-" + Guid.NewGuid().ToString("N"));

	/// <summary>The game server stand-in once Online() has started it, else null.</summary>
	protected static GameServer Server;

	/// <summary>Offline, in a fresh save folder, statics reset; booted to the first context when boot.</summary>
	protected SceneTest(bool boot = false)
	{
		Directory.CreateDirectory(Dir);
		Environment.SetEnvironmentVariable(Env[0], Dir);
		Environment.SetEnvironmentVariable(Env[1], "off");
		Environment.SetEnvironmentVariable(Env[2], null);
		Scene.Reset();
		if (boot) Boot();
	}

	public void Dispose()
	{
		Scene.Reset();
		if (Server != null) Server.Stop();
		Server = null;
		for (int i = 0; i < Env.Length; i++) Environment.SetEnvironmentVariable(Env[i], _old[i]);
		foreach (string d in Directory.GetDirectories(Path.GetTempPath(), Path.GetFileName(Dir) + "*")) Directory.Delete(d, true);
	}

	/// <summary>Starts the game server stand-in (once a test) and points the game's hosts at it.</summary>
	protected static GameServer Online()
	{
		if (Server == null) Server = GameServer.Start();
		Environment.SetEnvironmentVariable(Env[1], null);
		Hosts(Server.BaseUrl);
		return Server;
	}

	/// <summary>The game's server hosts mapped to url (null: no mapping).</summary>
	protected static void Hosts(string url)
	{
		Environment.SetEnvironmentVariable(Env[2], url == null ? null : "game-server.example=" + url + ",stringuistics.io=" + url);
	}

	/// <summary>Builds the scene as the player does and runs the boot to the first context, offline or online.</summary>
	protected static User Boot(bool online = false)
	{
		if (online) Online();
		else
		{
			Environment.SetEnvironmentVariable(Env[1], "off");
			Hosts(null);
		}
		Scene.Build();
		Assert.True(Run(() => BootStrap.Complete && Game.Context != null, 20), "" + PlayerLoop.LastError);
		return Game.Me;
	}

	/// <summary>
	/// Frames of game time until done; once the server runs, each frame also waits 5 ms of real time so its replies
	/// come before the game gives up on them (after 15 s of frame time).
	/// </summary>
	protected static bool Run(Func<bool> done, float seconds = 30, float dt = 1 / 30f)
	{
		return Scene.Run(() => { if (Server != null) Thread.Sleep(5); return done(); }, seconds, dt);
	}

	protected static void Step(float seconds, float dt = 0.05f) { Run(() => false, seconds, dt); }

	/// <summary>A component as the scene holds it: its fields (name, value, ...) set before it wakes, Start on the next frame.</summary>
	protected static T Rig<T>(params object[] fields) where T : MonoBehaviour
	{
		GameObject go = new GameObject(typeof(T).Name);
		go.SetActive(false);
		T c = go.AddComponent<T>();
		for (int i = 0; i < fields.Length; i += 2) Scene.Set(c, (string)fields[i], fields[i + 1]);
		go.SetActive(true);
		return c;
	}

	/// <summary>The device sign-in as BootStrap's deviceAuth does it: Game.Me is the session's user.</summary>
	protected static User SignIn()
	{
		PublishingSession session = null;
		Paradigm.GetAuthority(Paradigm.AuthorityType.Device).authenticate(s => session = s);
		Assert.True(Scene.Run(() => session != null, 5));
		Config.UserID = session.userId;
		Config.Auth = session.auth;
		Game.Me = Paradigm.DefaultAuthority.get(Config.UserID, "user") as User;
		return Game.Me;
	}

	/// <summary>The last open modal of type T, or null.</summary>
	protected static T Open<T>() where T : MonoModal { return MonoModal.OpenModals.OfType<T>().LastOrDefault(); }
}

public static partial class Scene
{
	/// <summary>
	/// Steps frames of dt seconds until done() or until seconds of game time have passed; true when done.
	/// </summary>
	public static bool Run(Func<bool> done, float seconds = 30, float dt = 1 / 30f)
	{
		for (float t = 0; t < seconds; t += dt)
		{
			PlayerLoop.Step(dt);
			if (done()) return true;
		}
		return false;
	}

	/// <summary>
	/// After a test: PlayerLoop.Reset(), then every static field of the game's classes back to what it held
	/// when Scene was first used (lists and dictionaries refilled in place, other collections emptied).
	/// </summary>
	public static void Reset()
	{
		PlayerLoop.Reset();
		foreach (Tuple<FieldInfo, object, ICollection> s in Statics)
		{
			object now = s.Item1.GetValue(null);
			if (s.Item3 != null && now == s.Item2)
			{
				now.GetType().GetMethod("Clear", Type.EmptyTypes).Invoke(now, null);
				if (s.Item3 is Hashtable h) foreach (DictionaryEntry e in h) ((IDictionary)now).Add(e.Key, e.Value);
				else if (now is IList l) foreach (object e in s.Item3) l.Add(e);
			}
			else if (!s.Item1.IsInitOnly) s.Item1.SetValue(null, s.Item2);
		}
	}

	static readonly List<Tuple<FieldInfo, object, ICollection>> Statics = new List<Tuple<FieldInfo, object, ICollection>>();

	static Scene()
	{
		foreach (Type t in typeof(Game).Assembly.GetTypes())
		{
			if (t.ContainsGenericParameters) continue;
			foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (f.IsLiteral) continue;
				object v = f.GetValue(null);
				ICollection copy = v is IDictionary d ? new Hashtable(d) : v is ICollection c && !(v is Array) ? new ArrayList(c) : null;
				Statics.Add(Tuple.Create(f, v, copy));
			}
		}
	}
}
