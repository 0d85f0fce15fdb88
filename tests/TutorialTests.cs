using System;
using System.Collections.Generic;
using Ralnorex.Paradigm;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Scene;
using Object = UnityEngine.Object;

// The guided parts: the first-run, IPO and teaser tutorials, a scripted tutorial through
// TutorialPlayer, the pointers and the speech panel, on a game booted offline.
public class TutorialTests : SceneTest
{
	public TutorialTests() : base(true) { }

	static ParadigmRow Row(string rowSet, object key) { return Game.Me[rowSet].getOrCreate(key); }

	// A 20x20 button as the scene holds it (an Image and a Button) at path under the canvas, at (x, y).
	// (Layout groups lay nothing out here, so the layers' full-screen overlays stay 100x100 at the centre.)
	static Button Target(string path, float x, float y = 0)
	{
		Transform t = Place(path);
		t.localPosition = new Vector3(x, y);
		((RectTransform)t).sizeDelta = new Vector2(20, 20);
		t.gameObject.AddComponent<Image>();
		return t.gameObject.AddComponent<Button>();
	}

	static Transform Place(string path)
	{
		Transform t = GameObject.Find("Canvas").transform;
		foreach (string name in path.Split('/'))
		{
			Transform next = t.Find(name) ?? new GameObject(name).transform;
			next.SetParent(t, false);
			t = next;
		}
		return t;
	}

	// A tap as the EventSystem delivers it: the click goes to the top object under the pointer.
	static void Tap(Vector2 at)
	{
		PointerEventData data = new PointerEventData(EventSystem.current) { position = at };
		List<RaycastResult> hits = new List<RaycastResult>();
		EventSystem.current.RaycastAll(data, hits);
		hits[0].gameObject.SendMessage("OnPointerClick", data);
	}

	static void Tap(Component c) { Tap(c.transform.position); }

	static SharedTutorial Panel() { return Object.FindObjectOfType<SharedTutorial>(); }

	// Reads lines of the speech panel: a tap finishes a line still typing, the next goes on.
	static void Read(int lines = 1)
	{
		for (int i = 0; i < lines; i++)
		{
			Step(0.6f);
			SharedTutorial panel = Panel();
			if (panel.GetComponentInChildren<Teletype>().isTyping) panel.tapAnywhere();
			panel.tapAnywhere();
		}
	}

	static string Cell(string rowKey, string op, int target)
	{
		return "[{\"type\":\"cell\",\"rowSet\":\"stats\",\"rowKey\":\"" + rowKey + "\",\"column\":\"c\",\"operator\":\"" + op + "\",\"target\":" + target + "}]";
	}

	[Fact]
	public void SpeechPanelTypesItsLineAndATapFinishesItThenGoesOn()
	{
		int typed = 0, tapped = 0;
		SharedTutorial panel = SharedTutorial.Make("Welcome to your very own game studio!", () => typed++, () => tapped++, 5, 2);
		Teletype text = panel.GetComponentInChildren<Teletype>();
		Step(0.3f);
		Assert.Same(CanvasManager.GetLayer(CanvasManager.Layer.TopMost), panel.transform.parent);
		Assert.False(text.isTyping);
		Step(0.4f);
		string shown = text.GetComponent<Text>().text;
		Assert.True(text.isTyping);
		Assert.StartsWith("Welcome to", shown);
		Assert.EndsWith("<color=#00000000>" + "Welcome to your very own game studio!".Substring(shown.IndexOf('<')) + "</color>", shown);

		panel.tapAnywhere();
		Assert.Equal("Welcome to your very own game studio!", text.GetComponent<Text>().text);
		Assert.Equal(0, tapped);
		panel.tapAnywhere();
		Assert.Equal(1, tapped);

		panel.setText("Next.", () => typed++, null, 3);
		Step(0.05f);
		Assert.True(text.isTyping);
		Step(0.2f);
		Assert.Equal(1, typed);
		Assert.Equal("Next.", text.GetComponent<Text>().text.Replace("<color=#00000000></color>", ""));
		panel.close();
		Step(0.6f);
		Assert.True(panel == null);
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void PointersLeadToTheirTargetsUntilTappedOrDragged()
	{
		// A forced tap waits for its target to appear, lets only taps on it through, one step after another.
		Button first = Target("studio/buttonA", -30);
		first.gameObject.SetActive(false);
		Button second = Target("buttonB", 30);
		int clicks = 0, done = 0;
		first.onClick.AddListener(() => clicks++);
		Tapigator tap = new Tapigator(Vector3.zero, "shared/sharedArrow", () => done++);
		tap.addStep(new Tapigator.TapigatorStep("studio/buttonA"));
		tap.addStep(new Tapigator.TapigatorStep(second.gameObject, Tapigator.TapigatorStep.Behaviour.Forced, false));
		tap.play();
		TutorialBlock block = Object.FindObjectOfType<TutorialBlock>();
		Step(0.5f);
		first.gameObject.SetActive(true);
		Step(0.55f);
		Assert.True(first.transform.localScale.x > 1);
		Tap(second);
		Tap(new Vector2(0, 40));
		Assert.Equal(0, clicks);
		Tap(first);
		Assert.Equal(1, clicks);
		Assert.Equal(Vector3.one, first.transform.localScale);
		Assert.Equal(0, done);
		Tap(second);
		Assert.Equal(1, done);
		Step(0.1f);
		Assert.True(block == null);

		// A drag hint slides from one object to the other until its event is raised.
		MonoTray tray = Target("tray", 0, -40).gameObject.AddComponent<MonoTray>();
		Dragigator.DragTerminatorEvent end = new Dragigator.DragTerminatorEvent(tray, "OnChange");
		new Dragigator(first.gameObject, second.gameObject, Resources.Load<GameObject>("shared/sharedArrow"), end, () => done++);
		Step(0.5f);
		float x = GameObject.Find("sharedArrow(Clone)").transform.position.x;
		Assert.InRange(x, -29, 29);
		tray.OnChange.Invoke();
		Assert.Equal(2, done);
		Step(0.1f);
		Assert.Null(GameObject.Find("sharedArrow(Clone)"));
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void ScriptedTutorialPlaysItsStepsOnceThenTheNextInTheQueue()
	{
		Button make = Target("buttonMakeGame", -30), profit = Target("profitButton", 30);
		Target("ddRow/ddButton", -30, 30);
		Target("ddRow/ddSlot", 30, 30);
		int made = 0, profits = 0;
		make.onClick.AddListener(() => made++);
		profit.onClick.AddListener(() => profits++);
		TutorialPlayer Player(bool once, string payOnStart)
		{
			TutorialPlayer p = new GameObject("tutorialPlayer").AddComponent<TutorialPlayer>();
			Set(p, "_tutorial", Resources.Load<TextAsset>("tutorials/studioTour"));
			Set(p, "_playOnML", Cell("collects", ">=", 0));
			Set(p, "_playOnlyOnce", once);
			Set(p, "_payOnStart", payOnStart);
			Set(p, "_payOnComplete", Cell("tourDone", "+", 1));
			return p;
		}
		// The dialog prefab holds its panel, as the game's prefab does.
		Resources.Load<GameObject>("shared/sharedTutorial").AddComponent<SharedTutorial>();
		Player(true, Cell("tour", "+", 1));
		Player(true, Cell("tour", "+", 10));
		Player(false, Cell("queued", "+", 1));
		Step(0.05f);
		Assert.Null(PlayerLoop.LastError);
		Assert.Equal(1, Row("stats", "tour").getInt("c"));
		Assert.Equal(1, Game.Me.valInt("seen_studioTour"));
		Assert.Equal(0, Row("stats", "queued").getInt("c"));
		TutorialBlock blocker = Object.FindObjectOfType<TutorialBlock>();
		Assert.NotNull(blocker);

		SharedTutorial panel = Panel();
		Read(2);
		Assert.Same(panel, Panel());
		Read();
		Step(0.6f);
		Assert.True(panel == null);
		Assert.True(blocker == null);

		Tap(profit);
		Assert.Equal(0, profits);
		Tap(make);
		Assert.Equal(1, made);
		Assert.Equal(Vector3.one, make.transform.localScale);
		Step(0.1f);
		Row("stats", "collects")["c"] = 1;
		Step(0.6f);
		Tap(profit);
		Assert.Equal(1, profits);

		Step(0.5f);
		float x = GameObject.Find("sharedArrow(Clone)").transform.position.x;
		Assert.InRange(x, -29, 29);
		Row("stats", "collects")["c"] = 2;
		Step(0.1f);
		Assert.Null(GameObject.Find("sharedArrow(Clone)"));
		Assert.True(MusicPlayer.Singleton.isPlaying);

		MonoModal modal = ModalMessage.Make("hello");
		Assert.True(Scene.Run(() => PromoManager.AwaitingPromo, 400, 1));
		Step(0.1f);
		Assert.Equal(0, Row("stats", "tourDone").getInt("c"));
		modal.close();
		Assert.Equal(1, Row("stats", "tourDone").getInt("c"));
		Assert.Equal(1, Row("stats", "tour").getInt("c"));
		Assert.Equal(1, Row("stats", "queued").getInt("c"));
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void IpoAndTeaserTutorialsStepTheAlertStage()
	{
		ParadigmRow profile = Row("profiles", 1);
		for (int type = 1; type <= 2; type++) Game.Me["games"].getOrCreate(1, type)["state"] = "live";
		// Two live games: the new-IPO chicklet alerts; the alert button (the prefab's) views the alert.
		Button alert = Target("buttonAlert", -30);
		ChickletNewIpo newIpo = Helpers.create("chicklets/chickletNewIpo").GetComponent<ChickletNewIpo>();
		alert.onClick.AddListener(newIpo.tapViewAlert);
		Step(0.1f);
		Assert.False(alert.interactable);
		Assert.False(AchievementChecker.ShowToast);
		Read(2);
		Assert.True(alert.interactable);
		Step(0.6f);
		Tap(alert);
		Assert.Equal(1, profile.getInt("ipo_alert_seen"));
		Read();
		Step(0.6f);
		Assert.Null(Panel());
		Assert.True(AchievementChecker.ShowToast);

		// With the first IPO, on the portfolio: the upgrade, then back through the context button.
		Game.Me["ipos"].getOrCreate(1, 1)["dps"] = "1";
		Game.Singleton.toContext(2);
		Button upgrade = Target("buttonArea/upgradeButton", -30), back = Target("contextButton", 30);
		Game.Context.AddComponent<IpoTutorial2>();
		Read(2);
		Step(0.6f);
		Tap(upgrade);
		Assert.Equal(2, profile.getInt("ipo_alert_seen"));
		Read();
		Step(2);
		Tap(back);
		Assert.Equal("ContextMain", Game.Context.name);
		Step(0.6f);
		Assert.Null(Panel());

		// Three IPOs, on the portfolio: the stage teaser alerts, then its ready button tells of what comes;
		// the portfolio's music plays again after each.
		for (int type = 2; type <= 3; type++) Game.Me["ipos"].getOrCreate(1, type)["dps"] = "1";
		Game.Singleton.toContext("ContextPortfolio");
		ChickletStageTeaser teaser = Helpers.create("chicklets/chickletStageTeaser").GetComponent<ChickletStageTeaser>();
		Button teaserAlert = teaser.transform.Find("StateAlert/background/buttonAlert").GetComponent<Image>().GetComponent<Button>();
		teaserAlert.onClick.AddListener(teaser.tapAlert);
		Read(3);
		Step(0.6f);
		Tap(teaserAlert);
		Assert.Equal(3, profile.getInt("ipo_alert_seen"));
		Read();
		Step(0.6f);
		teaser.tapReady();
		Read(2);
		Assert.Single(MonoModal.OpenModals);
		Assert.Equal(4, profile.getInt("ipo_alert_seen"));
		Read(5);
		teaser.tapReady();
		Assert.Equal(2, MonoModal.OpenModals.Count);
		Step(0.6f);
		Assert.Null(Panel());
		Assert.True(AchievementChecker.ShowToast);
		Assert.Equal("portfolio", MusicPlayer.Singleton.GetComponent<AudioSource>().clip.name);
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void FirstRunTutorialGuidesTheFirstGameToItsUpgrade()
	{
		Button make = Target("buttonMakeGame", -30), summary = Target("summary/buttonContainer/button", 30);
		Button launch = Target("StateReadyToLaunch/button", -30, 30), profit = Target("profitButton", 30, 30);
		Button dd = Target("ddButton", -30, -30), version = Target("versionBar/right/upgradeButton", 30, -30);
		Button upgrade = Target("reqLevelBar/upgradeButton", 0, -40), toggle = Target("titleContainer/toggle", 200);
		ParadigmRow game = null;
		ChickletGame card = null;
		// The buttons open the make-game dialog and create the game in it; the game list shows its card.
		make.onClick.AddListener(() => ModalNewGame.Make());
		summary.onClick.AddListener(() =>
		{
			Object.FindObjectOfType<ModalNewGame>().tabCreate();
			game = Game.Me["games"].first;
			card = Helpers.create("chicklets/chickletGame").GetComponent<ChickletGame>();
			// The card's buttons show their own images and (can / can't afford) sprites, as the prefab's do.
			foreach (Button b in card.GetComponentsInChildren<Button>(true))
			{
				b.targetGraphic = b.GetComponent<Image>();
				b.GetComponent<SpriteList>().sprites = new[] { new SpriteList.SpriteProperty(), new SpriteList.SpriteProperty() };
			}
			card.GetComponent<TieInDispatcher>().dispatch(new TieIn.DataSource(game));
		});
		// The card's buttons: launch, collect, upgrade.
		launch.onClick.AddListener(() => card.tapLaunch());
		profit.onClick.AddListener(() => card.tapCollect());
		upgrade.onClick.AddListener(() => card.tapBuyUpgrade());
		Place("screen/scrollView").gameObject.AddComponent<ScrollRect>();
		Resources.Load<GameObject>("etc/cashExplosion").GetComponent<SpriteList>().sprites = new[] { new SpriteList.SpriteProperty() };
		Helpers.create("shared/sharedPig").GetComponent<SharedPig>(); // the main screen's promo badge
		Game.Context.AddComponent<Tutorial>();
		Step(0.1f);
		Assert.False(PromoManager.Active);
		Assert.False(AchievementChecker.ShowToast);
		Assert.Null(PlayerLoop.LastError);
		Read(3);
		Step(0.6f);
		Assert.Null(Panel());
		Tap(make);
		Tap(summary);
		Step(5.2f); // the first game takes 5 s to make
		Tap(launch);
		Assert.Null(PlayerLoop.LastError);
		Step(3.3f);
		Assert.Equal("live", game.getString("state"));
		Tap(profit);
		Assert.False(toggle.interactable);
		Row("stats", "collects")["c"] = 5;
		Step(0.6f);
		Tap(dd);
		Row("stats", "collects")["c"] = 8;
		Step(0.6f);
		Tap(version);
		game["version"] = 4;
		Step(0.6f);
		BigInteger cash = Game.Me["currencies"]["1|1"].get<BigInteger>("amount");
		game["version"] = 10;
		Step(0.6f);
		Assert.Null(PlayerLoop.LastError);
		Assert.Equal(cash + new BigInteger(250), Game.Me["currencies"]["1|1"].get<BigInteger>("amount"));
		Tap(upgrade);
		Assert.Equal(1, game.getInt("upgrade"));
		Assert.True(toggle.interactable);
		Read();
		Step(0.6f);
		Assert.Null(Panel());
		Assert.True(PromoManager.Active);
		Assert.True(AchievementChecker.ShowToast);
		Assert.Null(PlayerLoop.LastError);
	}
}
