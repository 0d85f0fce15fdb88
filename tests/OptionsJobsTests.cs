using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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
		Assert.True(Run(() => BootStrap.Complete && Game.Context != null, 20), "" + PlayerLoop.LastError);
	}

	// Frames of game time; with the server, each frame also waits a little real time for its replies.
	bool Run(Func<bool> done, float seconds)
	{
		return Scene.Run(() => { if (_server != null) System.Threading.Thread.Sleep(5); return done(); }, seconds, 0.05f);
	}

	void Restart(bool online = false)
	{
		Scene.Reset();
		Boot(online);
	}

	void Step(float seconds)
	{
		Run(() => false, seconds);
	}

	static void Set(object o, string name, object value)
	{
		Type t = o as Type ?? o.GetType();
		FieldInfo f = null;
		for (; f == null; t = t.BaseType) f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
		f.SetValue(o is Type ? null : o, value);
	}

	static void Platform(PublishingEngine.DistributionPlatform platform)
	{
		Set(typeof(Config), "_DistributionPlatformSet", true);
		Set(typeof(Config), "_DistributionPlatform", platform);
	}

	// A component as a prefab in the scene holds it: fields set before it wakes, Start on the next frame.
	static T Rig<T>(params object[] fields) where T : MonoBehaviour
	{
		GameObject go = new GameObject(typeof(T).Name);
		go.SetActive(false);
		T c = go.AddComponent<T>();
		for (int i = 0; i < fields.Length; i += 2) Set(c, (string)fields[i], fields[i + 1]);
		go.SetActive(true);
		return c;
	}

	// A placeholder prefab holding T.
	static GameObject Prefab<T>(string path) where T : Component
	{
		return Resources.Load<GameObject>(path).GetComponent<T>().gameObject;
	}

	static ParadigmRow Row(string rowSet, params object[] keys)
	{
		return Game.Me[rowSet].getOrCreate(keys);
	}

	// Runs until the server stand-in has received the command (signed), and returns its fields.
	System.Collections.Generic.Dictionary<string, string> Received(string command)
	{
		Assert.True(Run(() => _server.Received.Any(r => r.Command == command), 10), command + " not received");
		GameServer.Request req = _server.Received.Last(r => r.Command == command);
		Assert.True(req.SignatureOk);
		return req.Fields;
	}

	// The modal prefab's tray holds its layout grid, as the prefab would.
	static MonoTray TrayGrid<T>(string path) where T : MonoModal
	{
		Transform tray = Prefab<T>(path).transform.Find("_tray");
		tray.Find("grid").gameObject.AddComponent<VerticalLayoutGroup>();
		return tray.GetComponent<MonoTray>();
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

	[Fact]
	public void OptionsKeepMuteAcrossARestartAndOpenTheHelpLinks()
	{
		Boot();
		AudioSource music = MusicPlayer.Singleton.GetComponent<AudioSource>();
		ModalOptions options = ModalOptions.Make().GetComponent<ModalOptions>();
		Assert.True(options.musicButton.isOn && options.soundButton.isOn && music.isPlaying);
		options.musicButton.isOn = false;
		options.musicToggle();
		options.soundButton.isOn = false;
		options.soundToggle();
		Assert.False(music.isPlaying);
		Assert.Equal("Music Off", options.musicButton.GetComponentInChildren<Text>().text);
		options.openFAQ();
		Assert.Equal("https://game-server.example/faq.html", Application.LastOpenedURL);
		options.openPrivacy();
		Assert.Equal("https://game-server.example/privacy.html", Application.LastOpenedURL);
		options.openTOS();
		Assert.Equal("https://game-server.example/tos.html", Application.LastOpenedURL);

		Restart();
		music = MusicPlayer.Singleton.GetComponent<AudioSource>();
		options = ModalOptions.Make().GetComponent<ModalOptions>();
		Assert.False(options.musicButton.isOn || options.soundButton.isOn || music.isPlaying);
		SoundPlayer.PlaySound("coinDrop");
		Assert.Null(GameObject.Find("soundPersistantPool"));
		options.musicButton.isOn = true;
		options.musicToggle();
		Assert.True(music.isPlaying);
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void ChangingLanguageReloadsStringsAndTypesAndRebuildsMain()
	{
		Boot(true);
		MonoTray tray = TrayGrid<ModalSelectLanguage>("modals/ModalSelectLanguage");
		tray.ChickletPrefabDefault.AddComponent<ChickletLanguage>();
		GameObject main = Game.Context;
		ModalOptions.Make().GetComponent<ModalOptions>().tapChangeLanguage();
		ChickletLanguage[] rows = Open<ModalSelectLanguage>().GetComponentInChildren<MonoTray>().chicklets.GetComponentsInChildren<ChickletLanguage>();
		Assert.Equal(new[] { "en", "es" }, rows.Select(r => r.GetComponent<TieInDispatcher>().lastDataSource.getString("code")));

		rows[1].tapLanguage();
		Assert.Empty(MonoModal.OpenModals);
		Assert.True(Run(() => Game.Context != null && Game.Context != main, 10));
		Assert.Equal("ContextMain", Game.Context.name);
		Assert.Equal("Música sí", Stringuistics.Get("ModalOptions", "music_on"));
		Assert.Equal("Acción", TypeSelect.Select("genres", 1).getString("name"));

		Restart();
		Assert.Equal("Música sí", Stringuistics.Get("ModalOptions", "music_on"));
		Assert.Equal("Acción", TypeSelect.Select("genres", 1).getString("name"));
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void ResetProgressWipesReseedsCloudSavesAndReturnsToMain()
	{
		Boot(true);
		Row("currencies", 1, 1)["amount"] = "99999";
		Row("stats", "collects")["c"] = 5;
		int seq = Game.Me.valInt("cs_seq");
		ModalOptions.Make().GetComponent<ModalOptions>().tapResetProgress();
		TieIn.DataSource confirm = Open<ModalConfirm>().GetComponent<TieInDispatcher>().lastDataSource;
		Assert.Equal("Erase all progress and start over?", confirm.getString("message"));

		((Action)confirm.getObject("callback"))();
		Assert.Equal("ContextReset", Game.Context.name);
		Assert.Equal("1", Received("CloudSave")["force"]);
		Assert.True(Run(() => Game.Context.name == "ContextMain", 10));
		Assert.Equal("130", Row("currencies", 1, 1).getString("amount"));
		Assert.Null(Game.Me["stats"]["collects"]);
		Assert.Equal(seq + 1, Game.Me.valInt("cs_seq"));
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void SupportFormReachesTheServerFromOptionsAndTheLoadingHelp()
	{
		Boot(true);
		ModalOptions.Make().GetComponent<ModalOptions>().tapSupport();
		ModalSupport support = Open<ModalSupport>();
		support.transform.Find("_title").GetComponent<InputField>().text = "Stuck";
		support.transform.Find("_message").GetComponent<InputField>().text = "My game froze";
		support.transform.Find("_replyEmail").GetComponent<InputField>().text = "me@example.com";
		support.tapSend();
		Dictionary<string, string> sent = Received("SendSupportEmail");
		Assert.Equal(new[] { "Stuck", "My game froze", "me@example.com" }, new[] { sent["title"], sent["message"], sent["replyEmail"] });
		Assert.Null(Open<ModalSupport>());

		SharedLoading.Make().tapHelp();
		Step(0.1f);
		Assert.NotNull(Open<ModalSupport>());
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void ConnectingFacebookCancelledShowsNotConnected()
	{
		Boot(true);
		ModalOptions options = ModalOptions.Make().GetComponent<ModalOptions>();
		options.connectToFacebook();
		Assert.True(Run(() => Open<ModalOptions>() != null && Open<ModalOptions>() != options, 10), "" + PlayerLoop.LastError);
		options = Open<ModalOptions>();
		Assert.Equal("Not Connected", options.facebookButton.GetComponentInChildren<Text>().text);
		Assert.Equal("User ID: " + _server.Users.Single().Id, options.transform.Find("_userId").GetComponent<Text>().text);
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void MusicFollowsItsPlaylistAndSoundsKeepTheVoiceLimit()
	{
		Boot();
		AudioSource music = MusicPlayer.Singleton.GetComponent<AudioSource>();
		AudioClip a = new AudioClip { name = "a", length = 10 }, b = new AudioClip { name = "b", length = 10 };
		List<MusicPlayList.MusicTrack> tracks = new List<MusicPlayList.MusicTrack>();
		foreach (AudioClip clip in new[] { a, b })
		{
			MusicPlayList.MusicTrack track = new MusicPlayList.MusicTrack();
			Set(track, "_clip", clip);
			tracks.Add(track);
		}
		Rig<MusicPlayList>("_tracks", tracks);
		Step(3);
		Assert.Same(a, music.clip);
		Assert.True(music.isPlaying);
		MusicPlayer.MusicMute = true;
		Step(1);
		MusicPlayer.MusicMute = false;
		Step(11);
		Assert.Same(b, music.clip);

		AudioClip pop = new AudioClip { name = "pop", length = 1 };
		GameObject button = new GameObject("button");
		button.SetActive(false);
		button.AddComponent<Button>();
		button.AddComponent<SoundComponent>().onClick.clip = pop;
		button.SetActive(true);
		for (int i = 0; i < 12; i++) button.GetComponent<Button>().onClick.Invoke();
		Transform pool = GameObject.Find("soundPersistantPool").transform;
		Assert.Equal(10, pool.childCount);
		Assert.All(pool.GetComponentsInChildren<AudioSource>(), s => Assert.True(s.isPlaying && s.clip == pop));
		Step(1.2f);
		Assert.All(pool.GetComponentsInChildren<AudioSource>(), s => Assert.False(s.isPlaying));
		Game.Singleton.toContext(0);
		Step(0.1f);
		Assert.True(pool == null);
		Assert.Null(PlayerLoop.LastError);
	}
}
