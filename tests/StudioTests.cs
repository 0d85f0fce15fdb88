using System;
using System.Collections.Generic;
using System.Linq;
using Ralnorex.Paradigm;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Scene;

// The studio work of the main screen (make, develop, rush, launch, collect, direct deposit, version up,
// upgrade, unaffordable costs, session stats), on the shipped type data; the main screen's button and game
// list are built as the scene holds them.
public class StudioTests : SceneTest
{
	string _state;

	// The game started as the player starts it, offline or with the game server stand-in.
	static new void Boot(bool online = false)
	{
		SceneTest.Boot(online);
		// The shop prefab's tray holds its grid.
		Resources.Load<GameObject>("modals/ModalShop").transform.Find("_tray").gameObject.AddComponent<VerticalLayoutGroup>();
	}

	static ParadigmRow Cash { get { return Game.Me["currencies"]["1|1"]; } }

	static TieIn.DataSource Shown(Component c) { return c.GetComponent<TieInDispatcher>().lastDataSource; }

	static string Text(Component c, string child) { return c.transform.Find(child).GetComponent<Text>().text; }

	// The confirm's yes button runs the callback it was given.
	static void Yes(ModalConfirm confirm) { ((Action)Shown(confirm).getObject("callback"))(); }

	// As the prefabs hold them: buttons drawn by an image and carrying their two-sprite list.
	static void Draw(GameObject prefab)
	{
		foreach (Button b in prefab.GetComponentsInChildren<Button>(true))
		{
			b.image = b.gameObject.AddComponent<Image>();
			b.gameObject.AddComponent<SpriteList>().sprites = TwoSprites();
		}
	}

	static SpriteList.SpriteProperty[] TwoSprites() { return new[] { new SpriteList.SpriteProperty(), new SpriteList.SpriteProperty() }; }

	static ChickletNewGame NewGameButton()
	{
		// The prefab, kept from waking while it is dressed.
		GameObject prefab = Resources.Load<GameObject>("chicklets/chickletNewGame");
		prefab.SetActive(false);
		prefab.AddComponent<ChickletNewGame>();
		Draw(prefab);
		prefab.GetComponent<ChickletNewGame>()._makeGameSprites.sprites = TwoSprites();
		prefab.SetActive(true);
		return Helpers.create("chicklets/chickletNewGame").GetComponent<ChickletNewGame>();
	}

	// The main screen's game list: screen/scrollView holding a tray of game cards, filled from the
	// player's games and listening for new ones.
	MonoTray GameList()
	{
		GameObject card = Resources.Load<GameObject>("chicklets/chickletGame");
		card.AddComponent<ChickletGame>();
		Draw(card);
		GameObject view = new GameObject("scrollView");
		view.AddComponent<ScrollRect>();
		view.transform.SetParent(new GameObject("screen").transform, false);
		GameObject list = new GameObject("list");
		list.SetActive(false);
		list.transform.SetParent(view.transform, false);
		GameObject grid = new GameObject("grid");
		grid.AddComponent<VerticalLayoutGroup>();
		grid.transform.SetParent(list.transform, false);
		MonoTray tray = list.AddComponent<MonoTray>();
		tray.ChickletPrefabDefault = card;
		MonotrayFiller filler = list.AddComponent<MonotrayFiller>();
		Set(filler, "_fillType", MonotrayFiller.FillType.RowSet);
		Set(filler, "_tableName", "games");
		Set(filler, "_listenForRecords", true);
		tray.OnAdd = new MonoTrayEvent();
		tray.OnAdd.AddListener(c => c.GetComponent<ChickletGame>().onStateChanged += (now, before) => _state = now.GetType().Name);
		list.SetActive(true);
		return tray;
	}

	// A game made through the new-game dialog with the given studio ticked.
	static ParadigmRow MakeGame(int studio = 1)
	{
		ModalNewGame modal = ModalNewGame.Make(1).GetComponent<ModalNewGame>();
		Step(0.1f);
		modal.tapStudio(studio);
		modal.tabCreate();
		return Game.Me["games"].where("profile", "=", 1).sort("type", true).FirstOrDefault();
	}

	// The first game made (studio 1: $100, 5 s), developed and launched on its card.
	ChickletGame LiveCard(MonoTray list)
	{
		MakeGame();
		ChickletGame card = list.chicklets.GetChild(0).GetComponent<ChickletGame>();
		Assert.True(Scene.Run(() => _state == "StateReadyToLaunch", 6), "" + PlayerLoop.LastError);
		card.tapLaunch();
		Assert.True(Scene.Run(() => _state == "StateLive", 2), "" + PlayerLoop.LastError);
		return card;
	}

	[Fact]
	public void MakeGameOpensTheDialogOrOffersTheShop()
	{
		Boot();
		ChickletNewGame button = NewGameButton();
		Step(0.5f);
		Assert.True(button.gameObject.activeSelf);
		button.tapMakeGame();
		Assert.NotNull(Open<ModalNewGame>());

		MonoModal.CloseAll();
		Cash["amount"] = 99;
		Step(0.5f);
		button.tapMakeGame();
		ModalConfirm confirm = Open<ModalConfirm>();
		Assert.Equal("Not enough cash for a new game. Visit the shop?", Shown(confirm).getString("message"));
		Assert.Equal("100", Shown(confirm).getString("cost_amount"));
		Yes(confirm);
		Assert.NotNull(Open<ModalShop>());
		Assert.Null(Open<ModalNewGame>());
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void DialogPicksGenreStudioAndNameWithLockedStudiosShown()
	{
		Boot();
		ModalNewGame modal = ModalNewGame.Make(1).GetComponent<ModalNewGame>();
		var genres = new List<ChickletGenre>();
		var studios = new List<ChickletStudio>();
		var states = new string[3];
		foreach (TypeRow genre in TypeSelect.Select("genres"))
		{
			GameObject g = Helpers.create("chicklets/chickletGenre");
			g.transform.SetParent(modal.transform, false);
			genres.Add(g.GetComponent<ChickletGenre>());
			g.GetComponent<TieInDispatcher>().dispatch(new TieIn.DataSource(genre));
		}
		foreach (TypeRow studio in TypeSelect.Select("studios"))
		{
			GameObject s = Helpers.create("chicklets/chickletStudio");
			s.transform.SetParent(modal.transform, false);
			ChickletStudio card = s.GetComponent<ChickletStudio>();
			card.onStateChanged += (now, before) => states[studio.id] = now.GetType().Name;
			studios.Add(card);
			s.GetComponent<TieInDispatcher>().dispatch(new TieIn.DataSource(studio));
		}
		Step(0.1f);

		// The first game is an Action game from the garage; the office needs $500 in hand.
		Assert.Equal(new[] { true, false, false }, genres.Select(g => g.transform.Find("_checkmark").gameObject.activeSelf));
		Assert.Equal(new[] { true, false }, studios.Select(s => s.transform.Find("_checkmark").gameObject.activeSelf));
		Assert.Equal(new[] { null, "StateUnlocked", "StateLocked" }, states);
		Assert.Equal("x100", Text(modal, "_dollarCost"));
		Assert.Equal("$300", Text(studios[1], "_dollarCost"));

		genres[2].TapCheckmark();
		studios[1].tapCheckbox();
		Assert.Equal(new[] { false, false, true }, genres.Select(g => g.transform.Find("_checkmark").gameObject.activeSelf));
		Assert.Equal(new[] { false, true }, studios.Select(s => s.transform.Find("_checkmark").gameObject.activeSelf));
		Assert.Equal("x300", Text(modal, "_dollarCost"));
		Assert.Equal("3s", Text(modal, "_timeCost"));
		modal.tapRandomName();
		Assert.Contains(modal.transform.Find("_gameName").GetComponent<InputField>().text,
			TypeSelect.Select("game_names").Select(r => r.getString("name")));

		// With $500 in hand the office opens; with a game of the profile made, the next costs ten times as much.
		Cash["amount"] = 500;
		Game.Me["games"].getOrCreate(1, 1)["profile"] = 1;
		studios[1].GetComponent<TieInDispatcher>().dispatch(new TieIn.DataSource(TypeSelect.Select("studios", 2)));
		Assert.Equal("StateUnlocked", states[2]);
		Assert.Equal("$3 <size=60>thousand</size>", Text(studios[1], "_dollarCost"));
		Assert.Equal("6s", Text(studios[1], "_timeCost"));
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void CreateChargesTheStudioAndStartsTheGameOnItsCard()
	{
		Boot(true);
		ChickletNewGame button = NewGameButton();
		MonoTray list = GameList();
		Cash["amount"] = 1000;
		ParadigmRow game = MakeGame(2);

		// The office's $300 and 3 s; the first game type's stats times the office's factor 1.5.
		Assert.Equal("700", Cash.getString("amount"));
		Assert.Equal(new object[] { "dev", 2, 1, 1, 3, "6", "30", "3", 1 },
			new object[] { game.getString("state"), game.getInt("studio"), game.getInt("genre"), game.getInt("version"), game.getInt("create_time_cost"),
				game.getString("dps_base"), game.getString("dst_base"), game.getString("dps_incr"), game.getInt("profile_id") });
		Assert.Contains(game.getString("game_name"), TypeSelect.Select("game_names").Select(r => r.getString("name")));
		Assert.Matches("^(Sam|Max|Ada|Zoe) \"(Code|Bug)\" (Lee|Park)$", game.getString("leader_name"));
		Assert.Null(Open<ModalNewGame>());
		// The game's notification, with the build time and the name, is scheduled on the server.
		Assert.True(Run(() => game.getString("notif") == "1", 20));
		GameServer.Request sent = Server.Received.Find(r => r.Command == "NotifSchedule");
		Assert.True(sent.SignatureOk);
		Assert.Equal(new[] { "2", "3", "{\"G\":\"" + game.getString("game_name") + "\"}" }, new[] { sent.Fields["notifTypeId"], sent.Fields["sendTime"], sent.Fields["params"] });
		Assert.Equal(1, list.chicklets.childCount);
		Step(0.1f);
		Assert.Equal("StateDev", _state);
		// The profile's one slot is taken.
		Assert.False(button.gameObject.activeSelf);
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void DevelopmentCountsDownAndRushFinishesItForDiamonds()
	{
		Boot();
		MonoTray list = GameList();
		ParadigmRow game = MakeGame();
		ChickletGame card = list.chicklets.GetChild(0).GetComponent<ChickletGame>();
		Step(2);
		Assert.Equal("StateDev", _state);
		Assert.InRange(card.transform.Find("_devProgressBar").GetComponent<Image>().fillAmount, 0.3f, 0.5f);

		// The garage's rush is a tenth of a diamond a second of the 5 s, rounded up.
		card.tapRush();
		ModalConfirm confirm = Open<ModalConfirm>();
		Assert.Equal("1", Shown(confirm).getString("cost_amount"));
		Yes(confirm);
		Assert.Equal("24", Game.Me["currencies"]["6|1"].getString("amount"));
		Assert.Equal(0, game.getInt("create_time_cost"));
		Assert.Equal("StateReadyToLaunch", _state);
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void LaunchTakesTheGameLive()
	{
		Boot();
		int launched = 0;
		ChickletGame.GameLaunchedEvent += () => launched++;
		MonoTray list = GameList();
		ParadigmRow game = MakeGame();
		ChickletGame card = list.chicklets.GetChild(0).GetComponent<ChickletGame>();
		Assert.True(Scene.Run(() => _state == "StateReadyToLaunch", 6));
		card.tapLaunch();
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<SharedLaunch>());
		Assert.Equal("StateLaunching", _state);
		Assert.Equal("dev", game.getString("state"));
		Step(1.1f);
		Assert.Equal("live", game.getString("state"));
		Assert.InRange(ServerTime.getAccurate() - game.getDouble("last_collect"), 0, 0.2);
		Assert.Equal(1, launched);
		Assert.Equal("StateLive", _state);
		Assert.Equal("$4/sec", Text(card, "_profitProgressText"));
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void CollectPaysAFullBarTimesTheProfileAndPromoMultipliers()
	{
		Boot();
		Resources.Load<GameObject>("etc/cashExplosion").GetComponent<SpriteList>().sprites = TwoSprites();
		ChickletGame card = LiveCard(GameList());
		// A profile upgrade's x1.5 and a promo's +0.1: the $20 stack fills at $6/s and pays $32 (x1.6, rounded, not x1.599).
		Game.Me["profiles"][1]["dps_mult"] = 1.5;
		Set(typeof(PromoManager), "_CurMult", 1.1f);
		Button collect = card.transform.Find("_profitButton").GetComponent<Button>();
		Step(3);
		Assert.False(collect.interactable);
		Step(0.4f);
		Assert.True(collect.interactable);

		card.tapCollect();
		Assert.Equal("62", Cash.getString("amount"));
		Assert.Equal(1, Game.Me["stats"]["collects"].getInt("c"));
		Step(0.1f);
		Assert.False(collect.interactable);
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void DirectDepositIsBoughtOnceThenCollectsByItself()
	{
		Boot();
		ChickletGame card = LiveCard(GameList());
		ParadigmRow game = Game.Me["games"]["1|1"];
		Cash["amount"] = 230;
		card.tapBuyDirectDeposits();
		Assert.Equal(1, game.getInt("dd_enabled"));
		Assert.Equal("130", Cash.getString("amount"));
		Assert.False(card.transform.Find("_profitButton").gameObject.activeSelf);

		// A full bar of the $4/s game is paid in without a tap, about every 5 s.
		Step(10.2f);
		Assert.InRange(int.Parse(Cash.getString("amount")), 170, 172);
		Assert.Equal(2, Game.Me["stats"]["collects"].getInt("c"));
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void VersionUpByTapAndWhileHeld()
	{
		Boot();
		ChickletGame card = LiveCard(GameList());
		ParadigmRow game = Game.Me["games"]["1|1"];
		Cash["amount"] = 1000;
		// Version 1 to 2 costs 5*1.2 and adds the $2/s increment.
		card.tapVersion();
		Assert.Equal(2, game.getInt("version"));
		Assert.Equal("994", Cash.getString("amount"));
		Assert.Equal("6", game.getString("dps_base"));
		Assert.Equal("$6/sec", Text(card, "_profitProgressText"));
		TieInDispatcher next = card.transform.Find("_nextUpgradeDispatcher").GetComponent<TieInDispatcher>();
		Assert.Equal("2/10", next.lastDataSource.getString("progress_text"));

		card.tapBuyDown();
		Step(1);
		card.tapBuyUp();
		int held = game.getInt("version");
		Assert.InRange(held, 6, 10);
		Step(1);
		Assert.Equal(held, game.getInt("version"));
		Assert.Equal((4 + 2 * (held - 1)).ToString(), game.getString("dps_base"));
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void UpgradeAppliesItsEntriesToTheGameAndProfile()
	{
		Boot();
		ChickletNewGame button = NewGameButton();
		ChickletGame card = LiveCard(GameList());
		ParadigmRow game = Game.Me["games"]["1|1"];
		TieInDispatcher next = card.transform.Find("_nextUpgradeDispatcher").GetComponent<TieInDispatcher>();
		Assert.Equal("Profit x2", next.lastDataSource.getString("upgrade_description"));
		Assert.False(button.gameObject.activeSelf);
		Cash["amount"] = 250;

		// Better Graphics: the game's profit x2 and one more game slot for the profile.
		card.tapBuyUpgrade();
		Assert.Equal(1, game.getInt("upgrade"));
		Assert.Equal("0", Cash.getString("amount"));
		Assert.Equal("$8/sec", Text(card, "_profitProgressText"));
		Assert.Equal(2, Game.Me["profiles"][1].getInt("max_games"));
		Assert.True(button.gameObject.activeSelf);
		Assert.Equal("Cash stack x2", next.lastDataSource.getString("upgrade_description"));
		Assert.Equal("1/25", next.lastDataSource.getString("progress_text"));

		// The next ($1000) can't be afforded: the shop is offered.
		card.tapBuyUpgrade();
		Assert.Equal(1, game.getInt("upgrade"));
		Yes(Open<ModalConfirm>());
		Assert.NotNull(Open<ModalShop>());

		// At the last tier (the cap raised to 4 finds no 4th) and at the cap (3) none is offered any more, also after a version up.
		Cash["amount"] = 5100;
		card.tapBuyUpgrade();
		TypeRow cap = TypeSelect.Select("settings").where("name", "game_upgrade_cap").first;
		cap["value"] = 4;
		card.tapBuyUpgrade();
		Assert.Equal(3, game.getInt("upgrade"));
		Assert.False((bool)next.lastDataSource.getObject("available"));
		card.tapVersion();
		Assert.False((bool)next.lastDataSource.getObject("available"));
		cap["value"] = 3;
		card.tapVersion();
		Assert.False((bool)next.lastDataSource.getObject("available"));
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void UnaffordableCostOffersTheShopThenRunsItsCallback()
	{
		Boot();
		Cash["amount"] = 40;
		ModalNewGame modal = ModalNewGame.Make(1).GetComponent<ModalNewGame>();
		Step(0.1f);
		modal.tabCreate();
		ModalConfirm confirm = Open<ModalConfirm>();
		Assert.Equal("Not enough Dollars. Get more in the shop?", Shown(confirm).getString("message"));
		Yes(confirm);
		ModalShop shop = Open<ModalShop>();
		Assert.Equal(0, Game.Me["games"].count);

		// A purchase in the shop brings the cash; when the shop closes the game is made.
		Cash["amount"] = 140;
		shop.close();
		Assert.Equal("40", Cash.getString("amount"));
		Assert.Equal("dev", Game.Me["games"]["1|1"].getString("state"));

		// A currency the shop doesn't sell gets a plain message, and the callback doesn't run.
		bool ran = false;
		CostML<BigInteger> five = CostML<BigInteger>.Make("[{\"type\":\"currency\",\"typeId\":4,\"rarity\":1,\"amount\":5}]");
		new ResolveCurrency(five, () => ran = true);
		Assert.NotNull(Open<ModalMessage>());
		Assert.False(ran);
		// Nor does it when the cost handed over is its single token; an affordable one runs at once.
		MonoModal.CloseAll();
		new ResolveCurrency(five.getToken(0), () => ran = true);
		Assert.NotNull(Open<ModalMessage>());
		Assert.False(ran);
		new ResolveCurrency(CostML<BigInteger>.Make("[{\"type\":\"currency\",\"typeId\":1,\"rarity\":1,\"amount\":5}]").getToken(0), () => ran = true);
		Assert.True(ran);
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void SessionTrackerCountsSessionsAndTimeOnContextStart()
	{
		Boot();
		// Last run: a 75 s session, and an upgraded game that earned a slot.
		Game.Me["stats"].getOrCreate("session_length")["c"] = 75;
		Game.Me["games"].create(new Dictionary<string, object> { { "upgrade", 1 } }, 1, 1);
		Resources.Load<GameObject>("contexts/ContextMain").AddComponent<SessionTracker>();
		Game.Singleton.toContext("ContextMain");
		Step(3.05f);

		Assert.Equal(1, Game.Me["stats"]["sessions"].getInt("c"));
		Assert.Equal(3, Game.Me["stats"]["session_length"].getInt("c"));
		Assert.Equal(3, Game.Me["stats"]["time_played"].getInt("c"));
		Assert.Equal(2, Game.Me["profiles"][1].getInt("max_games"));

		// A later context start in the same run, a minute on, goes on with the session.
		Step(60);
		Game.Singleton.toContext("ContextMain");
		Step(1.05f);
		Assert.Equal(1, Game.Me["stats"]["sessions"].getInt("c"));
		Assert.Equal(64, Game.Me["stats"]["session_length"].getInt("c"));
		Assert.Equal(64, Game.Me["stats"]["time_played"].getInt("c"));
		Assert.Null(PlayerLoop.LastError);
	}
}
