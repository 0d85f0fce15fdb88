using System;
using System.Collections.Generic;
using System.Linq;
using Ralnorex.Paradigm;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Scene;

// The player's settings and the publishing services: main-interface buttons, options, language, reset,
// support, Facebook, music and sound, ratings, referrals, push, leaderboards, notifications, video-ad log.
public class OptionsTests : SceneTest
{
	// Frames of game time in steps of 0.05 s.
	static bool Run(Func<bool> done, float seconds) { return SceneTest.Run(done, seconds, 0.05f); }

	static void Restart(bool online = false)
	{
		Scene.Reset();
		Boot(online);
	}

	static void Platform(PublishingEngine.DistributionPlatform platform)
	{
		Set(typeof(Config), "_DistributionPlatformSet", true);
		Set(typeof(Config), "_DistributionPlatform", platform);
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

	// Runs until the server stand-in has received the command nth time (signed), and returns its fields.
	Dictionary<string, string> Received(string command, int nth = 1)
	{
		Assert.True(Run(() => Server.Received.Count(r => r.Command == command) >= nth, 10), command + " not received");
		GameServer.Request req = Server.Received.Where(r => r.Command == command).ElementAt(nth - 1);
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
		// Options, change language, the row picked: the main context is made anew.
		Action<int> pick = i =>
		{
			GameObject main = Game.Context;
			ModalOptions.Make().GetComponent<ModalOptions>().tapChangeLanguage();
			ChickletLanguage[] rows = Open<ModalSelectLanguage>().GetComponentInChildren<MonoTray>().chicklets.GetComponentsInChildren<ChickletLanguage>();
			Assert.Equal(new[] { "en", "es" }, rows.Select(r => r.GetComponent<TieInDispatcher>().lastDataSource.getString("code")));
			rows[i].tapLanguage();
			Assert.Empty(MonoModal.OpenModals);
			Assert.True(Run(() => Game.Context != null && Game.Context != main, 10));
			Assert.Equal("ContextMain", Game.Context.name);
		};

		pick(1);
		Assert.Equal("Música sí", Stringuistics.Get("ModalOptions", "music_on"));
		Assert.Equal("Acción", TypeSelect.Select("genres", 1).getString("name"));
		// English translates no types: the type data as it was.
		pick(0);
		Assert.Equal("Music On", Stringuistics.Get("ModalOptions", "music_on"));
		Assert.Equal("Action", TypeSelect.Select("genres", 1).getString("name"));
		pick(1);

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
		// The game clock follows the server's replies, which come in real time while the frame loop runs
		// faster, so "now" is checked to the half minute.
		Assert.InRange(Row("profiles", 1).getDouble("last_promo"), ServerTime.get() - 30, ServerTime.get() + 30);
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
		Assert.Equal("User ID: " + Server.Users.Single().Id, options.transform.Find("_userId").GetComponent<Text>().text);
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void MusicFollowsItsPlaylistAndSoundsKeepTheVoiceLimit()
	{
		Boot();
		AudioSource music = MusicPlayer.Singleton.GetComponent<AudioSource>();
		Assert.Same(Game.Context.GetComponent<MusicPlayList>()[0].clip, music.clip);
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
		Assert.False(MusicPlayer.Singleton.isPlaying);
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
		// Each voice sits where it is played, and a slowed one plays its clip to the end.
		SoundPlayer.PlaySound(pop, new Vector3(10, 0), pitchMin: 0.5f, pitchMax: 0.5f);
		SoundPlayer.PlaySound(pop, new Vector3(-10, 0), pitchMin: 0.5f, pitchMax: 0.5f);
		AudioSource[] slow = pool.GetComponentsInChildren<AudioSource>().Where(s => s.isPlaying).ToArray();
		Assert.Equal(new[] { 10f, -10f }, slow.Select(s => s.transform.position.x).OrderByDescending(x => x));
		Step(1.5f);
		Assert.All(slow, s => Assert.True(s.isPlaying));
		Step(0.6f);
		Assert.All(slow, s => Assert.False(s.isPlaying));
		Game.Singleton.toContext(0);
		Step(0.1f);
		Assert.True(pool == null);
		Assert.Null(PlayerLoop.LastError);
	}

	const string Qualify = "[{\"type\":\"cell\",\"rowSet\":\"profiles\",\"rowKey\":\"1\",\"column\":\"max_games\",\"operator\":\">=\",\"target\":1}]";

	[Fact]
	public void RatingGetAsksStarsThenShareAndWaitsOutLater()
	{
		Boot(true);
		int done = 0;
		RatingGet rating = Rig<RatingGet>("_qualifyParadigmML", Qualify, "_modalRatingMake", Prefab<ModalRatingMake>("modal/ratingMake"),
			"_modalRatingAskShare", Prefab<ModalRatingShareAsk>("modal/ratingShare"), "_modalRatingThankYou", Prefab<MonoModal>("modal/ratingThanks"));
		Step(0.1f);
		Open<ModalRatingMake>().tap(5);
		Open<ModalRatingShareAsk>().tapLater();
		ParadigmRow personal = Row("personal");
		Assert.Equal(5, personal.getInt("rating"));
		Assert.InRange(personal.getInt("rating_share_time") - ServerTime.get(), 20 * 3600 - 5, 20 * 3600);

		rating.run(() => done++);
		Assert.Equal(1, done);
		Assert.Empty(MonoModal.OpenModals);
		personal["rating_share_time"] = ServerTime.get() - 1;
		rating.run(() => done++);
		Open<ModalRatingShareAsk>().tapNo();
		Assert.Equal(0, personal.getInt("rating_share_time"));
		Assert.Equal(2, done);

		// A low rating gets the thank-you; on the server authority the answers go to the server.
		personal["rating"] = 0;
		Config.DefaultAuthorityType = Paradigm.AuthorityType.Server;
		rating.run(() => done++);
		Open<ModalRatingMake>().tap(2);
		Open<MonoModal>().close();
		Assert.Equal(3, done);
		Assert.Equal("2", Received("RatingSave")["rating"]);
		Assert.Equal(0, personal.getInt("rating"));

		// Not qualified yet: the callback runs at once, and not again after the prompt that comes on qualifying.
		Row("profiles", 1)["max_games"] = 0;
		rating.run(() => done++);
		Assert.Equal(4, done);
		Row("profiles", 1)["max_games"] = 1;
		Open<ModalRatingMake>().tap(2);
		Open<MonoModal>().close();
		Assert.Equal(4, done);
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void RatingGetNewAsksEnjoymentStarsFeedbackAndShare()
	{
		Boot(true);
		int done = 0;
		object[] fields = { "_qualifyParadigmML", Qualify, "_modalRatingEnjoying", Prefab<ModalRatingAnswer>("modal/ratingEnjoying"),
			"_modalRatingMake", Prefab<ModalRatingMake>("modal/ratingMake"), "_modalRatingAskShare", Prefab<ModalRatingShareAsk>("modal/ratingShare"),
			"_modalRatingGiveFeedback", Prefab<ModalRatingAnswer>("modal/ratingFeedback"), "_modalRatingSupport", Prefab<ModalSupport>("modal/ratingSupport") };
		RatingGetNew rating = Rig<RatingGetNew>(fields);
		Step(0.1f);
		Open<ModalRatingAnswer>().tapNo();
		Open<ModalRatingAnswer>().tapYes();
		ModalSupport support = Open<ModalSupport>();
		ParadigmRow personal = Row("personal");
		Assert.InRange(personal.getInt("rating_next_popup_time") - ServerTime.get(), 3 * 86400 - 5, 3 * 86400);

		support.close();
		rating.run(() => done++);
		Assert.Equal(1, done);
		Assert.Empty(MonoModal.OpenModals);
		personal["rating_next_popup_time"] = 0;
		rating.run(() => done++);
		Open<ModalRatingAnswer>().tapYes();
		Open<ModalRatingMake>().tap(5);
		Open<ModalRatingShareAsk>().tapLater();
		Assert.Equal(5, personal.getInt("rating"));
		Assert.Equal(0, personal.getInt("rating_done"));
		personal["rating_next_popup_time"] = 0;
		rating.run(() => done++);
		Open<ModalRatingShareAsk>().tapYes();
		Assert.Equal(1, personal.getInt("rating_done"));
		Assert.Equal(3, done);

		personal["rating"] = 0;
		Config.DefaultAuthorityType = Paradigm.AuthorityType.Server;
		Rig<RatingGetNew>(fields);
		Step(0.1f);
		Open<ModalRatingAnswer>().tapNo();
		Open<ModalRatingAnswer>().tapNo();
		Dictionary<string, string> sent = Received("RatingNextPopupTimeSave");
		Assert.InRange(int.Parse(sent["nextPopupTime"]) - ServerTime.get(), 3 * 86400 - 5, 3 * 86400);
		Assert.Empty(MonoModal.OpenModals);

		// Not qualified yet: the callback runs at once, and not again at the end of the prompt.
		Row("profiles", 1)["max_games"] = 0;
		rating.run(() => done++);
		Assert.Equal(4, done);
		Row("profiles", 1)["max_games"] = 1;
		Open<ModalRatingAnswer>().tapNo();
		Open<ModalRatingAnswer>().tapNo();
		Assert.Equal(4, done);
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void PublishingRatingsSendsOnlyTopRatersToTheStorePrompt()
	{
		Boot(true);
		Platform(PublishingEngine.DistributionPlatform.GooglePlay);
		Action<PublishingRatings.ExternalPromptResponse> answer = null;
		PublishingRatings.Start(made => Helpers.create("modal/ratingMake").GetComponent<ModalRatingMake>().make(made),
			respond => { answer = respond; ModalRatingSimple.Make(); }, null, r => Row("users", "")["rating"] = r,
			"https://apps.example/app", "https://play.example/app");

		Assert.True(PublishingRatings.getRatings());
		Open<ModalRatingMake>().tap(1);
		Assert.Equal("1", Received("PERatingMade")["rating"]);
		Step(0.5f);
		Assert.Null(answer);
		Assert.False(PublishingRatings.getRatings());

		Row("users", "")["rating"] = 0;
		Assert.True(PublishingRatings.getRatings());
		Open<ModalRatingMake>().tap(5);
		Assert.True(Run(() => answer != null, 5));
		Assert.NotNull(Open<ModalRatingSimple>());
		answer(PublishingRatings.ExternalPromptResponse.Later);
		Dictionary<string, string> status = Received("PERatingSaveStatus");
		Assert.Equal(new[] { "GooglePlay", "1", "1" }, new[] { status["distribution"], status["status"], status["wait_time"] });

		// What the server keeps comes back in users.rating_data: Later waits a day, then asks again.
		answer = null;
		Assert.True(Run(() => Game.Me.val("rating_data") is string, 5));
		Assert.False(PublishingRatings.getRatings());
		ServerTime.set(ServerTime.get() + 2 * 86400);
		Assert.True(PublishingRatings.getRatings());
		answer(PublishingRatings.ExternalPromptResponse.Okay);
		Assert.Equal("https://play.example/app", Application.LastOpenedURL);
		Assert.Equal("3", Received("PERatingSaveStatus", 2)["status"]);
		Assert.True(Run(() => Game.Me.val("rating_data").ToString().Contains("\"status\":3"), 5));
		Assert.False(PublishingRatings.getRatings());
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void ReferralsPushLeaderboardsNotificationsAndAdLogReachTheServer()
	{
		Boot(true);
		Row("users", "")["ref_by"] = 7;
		Referrals.Scan();
		Received("ReferralScan");
		Row("referral_rewards", 1)["paid"] = 1;
		Referrals.Scan();
		Step(0.5f);
		Assert.Single(Server.Received, r => r.Command == "ReferralScan");

		Row("users", "")["push"] = "[{\"id\":1},{\"id\":2}]";
		PushListener.start();
		Row("users", "")["push"] = "[]";
		Received("PushClear");
		Assert.Empty((System.Collections.IList)Get(typeof(PushListener), "_QUEUE"));

		Row("stats", "collects")["c"] = 42;
		new ServerBase.CloudSave(1);
		List<object> top = null;
		new ServerBase.PELeaderboardsTop(1, 10, s => top = s.parsed["top"] as List<object>);
		Assert.True(Run(() => top != null, 10));
		Assert.Equal(42L, ((Dictionary<string, object>)top.Single())["score"]);
		PublishingLeaderboards.ShowNativeLeaderboard();

		string notif = null;
		new ServerBase.NotifSchedule(2, ServerTime.get() + 60, new Dictionary<string, object> { { "G", "Space Plumber" } }, s => notif = s.parsed["notifId"] as string);
		Assert.True(Run(() => notif != null, 10));
		Assert.True(Server.Users.Single().Notifs.ContainsKey(notif));
		new ServerBase.NotifUnschedule(notif);
		Assert.True(Run(() => Server.Users.Single().Notifs.Count == 0, 10));

		UnityEngine.Advertisements.Advertisement.TestReady = true;
		VideoAds.ViewResult? result = null;
		try
		{
			Assert.True(VideoAds.Available(VideoAds.Placement.Rewarded));
			VideoAds.Play(VideoAds.Placement.Rewarded, r => result = r);
		}
		finally { UnityEngine.Advertisements.Advertisement.TestReady = false; }
		Assert.True(Run(() => result != null, 5));
		Assert.Equal(VideoAds.ViewResult.Watched, result);
		Assert.Equal("UnityAds", Received("VideoAdViewLog")["provider"]);
		Assert.Null(PlayerLoop.LastError);
	}
}
