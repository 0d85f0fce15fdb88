// What the test classes share: a fresh save folder per test, offline; the scene booted offline or online with the
// game server stand-in; frames that wait for its replies. Dispose stops the server and puts the settings back.
using System;
using System.IO;
using System.Linq;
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

	/// <summary>The last open modal of type T, or null.</summary>
	protected static T Open<T>() where T : MonoModal { return MonoModal.OpenModals.OfType<T>().LastOrDefault(); }
}
