using System;
using System.IO;
using System.Linq;
using Ralnorex.Paradigm;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The player's settings and the publishing services: main-interface buttons, options, language, reset,
// support, Facebook, music and sound, ratings, referrals, push, leaderboards, notifications, video-ad log.
public class OptionsJobsTests : IDisposable
{
	readonly string _dir = Path.Combine(Path.GetTempPath(), "options-" + Guid.NewGuid().ToString("N"));
	readonly string[] _env = { "UNITY_PERSISTENT_DATA_PATH", "UNITY_INTERNET", "UNITY_HOSTS" };
	readonly string[] _old;
	GameServer _server;

	public OptionsJobsTests()
	{
		_old = _env.Select(Environment.GetEnvironmentVariable).ToArray();
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", _dir);
		Scene.Reset();
	}

	public void Dispose()
	{
		Scene.Reset();
		if (_server != null) _server.Stop();
		for (int i = 0; i < _env.Length; i++) Environment.SetEnvironmentVariable(_env[i], _old[i]);
		Directory.Delete(_dir, true);
	}

	// Builds the scene and runs the boot to the first context, offline or with the game server stand-in.
	void Boot(bool online = false)
	{
		if (online && _server == null) _server = GameServer.Start();
		Environment.SetEnvironmentVariable("UNITY_INTERNET", online ? null : "off");
		Environment.SetEnvironmentVariable("UNITY_HOSTS", online ? "game-server.example=" + _server.BaseUrl + ",stringuistics.io=" + _server.BaseUrl : null);
		Scene.Build();
		Assert.True(Scene.Run(() => BootStrap.Complete && Game.Context != null, 20), "" + PlayerLoop.LastError);
	}

	void Restart(bool online = false)
	{
		Scene.Reset();
		Boot(online);
	}

	static void Step(float seconds)
	{
		Scene.Run(() => false, seconds, 0.05f);
	}

	// Runs until the server stand-in has received the command (signed), and returns its fields.
	System.Collections.Generic.Dictionary<string, string> Received(string command)
	{
		Assert.True(Scene.Run(() => _server.Received.Any(r => r.Command == command), 10), command + " not received");
		GameServer.Request req = _server.Received.Last(r => r.Command == command);
		Assert.True(req.SignatureOk);
		return req.Fields;
	}

	// The modal prefab's tray holds its layout grid, as the prefab would.
	static void TrayGrid<T>(string path) where T : MonoModal
	{
		Resources.Load<GameObject>(path).GetComponent<T>().transform.Find("_tray").gameObject.AddComponent<VerticalLayoutGroup>();
	}

	static T Open<T>() where T : MonoModal
	{
		return MonoModal.OpenModals.OfType<T>().LastOrDefault();
	}

	[Fact]
	public void MainInterfaceButtonsOpenTheirModals()
	{
		Boot();
		TrayGrid<ModalShop>("modals/ModalShop");
		TrayGrid<ModalAchievements>("modals/ModalAchievements");
		MainInterface ui = Helpers.create("ui/MainInterface").GetComponent<MainInterface>();

		ui.tapShop();
		ui.tapAchievements();
		ui.tapOptions();
		Assert.NotNull(Open<ModalShop>());
		Assert.NotNull(Open<ModalAchievements>());
		Assert.NotNull(Open<ModalOptions>());
		MonoModal.CloseAll();
		ui.tapAchievement();
		Assert.NotNull(Open<ModalAchievements>());

		ui.enableButtons(false);
		Assert.All(ui.GetComponentsInChildren<Button>(), b => Assert.False(b.interactable));
		ui.enableButtons(true);
		Assert.All(ui.GetComponentsInChildren<Button>(), b => Assert.True(b.interactable));
		Assert.Null(PlayerLoop.LastError);
	}
}
