using System;
using System.Collections.Generic;
using System.Reflection;
using Ralnorex.Paradigm;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using static Scene;

// The economy (IPOs and portfolio, shop, promo and piggy bank, achievements, incoming calls,
// adventurers), each from its start through the game's own classes, on the booted game and its data files.
public class EconomyTests : SceneTest
{
	// Steps of a tenth of a second.
	static new void Step(float seconds, float dt = 0.1f) { SceneTest.Step(seconds, dt); }

	// Launched games of profile 1, as ModalNewGame makes them and ChickletGame launches them.
	static void LiveGames(int count, string dpsBase = "1000")
	{
		for (int i = Game.Me["games"].count + 1; count > 0; i++, count--)
			Game.Me["games"].create(new Dictionary<string, object> { { "profile_id", 1 }, { "dps_base", dpsBase },
				{ "dps_mult", 1.0f }, { "state", "dev" } }, 1, i)["state"] = "live";
	}

	static BigInteger Amount(int currency)
	{
		return Game.Me["currencies"].getOrCreate(currency, 1).get<BigInteger>("amount");
	}

	// A chicklet from its placeholder prefab; Start runs on the next frame. Its states are recorded.
	static T Make<T>(string path, List<string> states) where T : MonoStateMachine
	{
		T c = Helpers.create(path).GetComponent<T>();
		c.onStateChanged += (now, before) => states.Add(now.GetType().Name);
		return c;
	}

	// The texts of the open message boxes.
	static List<string> Messages()
	{
		List<string> l = new List<string>();
		foreach (MonoModal m in MonoModal.OpenModals)
			if (m is ModalMessage) l.Add(m.GetComponent<TieInDispatcher>().lastDataSource.getString("message"));
		return l;
	}

	static string Last(List<string> l) { return l.Count == 0 ? null : l[l.Count - 1]; }

	[Fact]
	public void IpoCardAndStageTeaserFollowGamesIposAndTheAlertSeen()
	{
		User me = Boot();
		List<string> states = new List<string>();
		Make<ChickletNewIpo>("chicklets/chickletNewIpo", states);
		Step(0.2f);
		Assert.Equal("StateNotReady", Last(states));

		// One live game of the 2 the alert needs (settings ipo_teaser_teaser_req 1, ipo_teaser_req 2).
		LiveGames(1);
		ChickletNewIpo card = Make<ChickletNewIpo>("chicklets/chickletNewIpo", states);
		Step(0.2f);
		Assert.Equal("StateTeaser", Last(states));
		Assert.Equal("Launch 2 games to unlock IPOs", card.transform.Find("StateTeaser").GetComponent<TieInDispatcher>().lastDataSource.getString("teaser_text"));

		// 2 games: the alert (its tutorial points at the card's alert button); once viewed, 2 of the 3
		// games the first IPO needs: in progress.
		LiveGames(1);
		new GameObject("buttonAlert").AddComponent<Button>();
		card = Make<ChickletNewIpo>("chicklets/chickletNewIpo", states);
		Step(0.2f);
		Assert.Equal("StateAlert", Last(states));
		card.tapViewAlert();
		Assert.Equal(1, me["profiles"][1].getInt("ipo_alert_seen"));
		Assert.Equal("StateInProgress", Last(states));
		TieIn.DataSource shown = card.transform.Find("StateInProgress").GetComponent<TieInDispatcher>().lastDataSource;
		Assert.Equal("2/3 games", shown.getString("barText"));
		card.tapLaunchIpo();
		Assert.Null(UnityEngine.Object.FindObjectOfType<ModalNewIpo>());

		LiveGames(1);
		card = Make<ChickletNewIpo>("chicklets/chickletNewIpo", states);
		Step(0.2f);
		Assert.Equal("StateReady", Last(states));
		card.tapLaunchIpo();
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<ModalNewIpo>());

		// The stage teaser: no IPOs, then 2 (soon), then the 3 of setting teaser_req: the alert, and once
		// tapped, ready.
		List<string> stage = new List<string>();
		ChickletStageTeaser teaser = Make<ChickletStageTeaser>("chicklets/chickletStageTeaser", stage);
		Step(0.2f);
		Assert.Equal("StateNotReady", Last(stage));
		me["ipos"].create(new Dictionary<string, object> { { "dps", "1" } }, 1, 1);
		me["ipos"].create(new Dictionary<string, object> { { "dps", "1" } }, 1, 2);
		Assert.Equal("StateSoon", Last(stage));
		Assert.Equal("Release 3 IPOs to unlock", teaser.transform.Find("StateSoon").GetComponent<TieInDispatcher>().lastDataSource.getString("message"));
		me["ipos"].create(new Dictionary<string, object> { { "dps", "1" } }, 1, 3);
		Assert.Equal("StateAlert", Last(stage));
		teaser.tapAlert();
		Assert.Equal(3, me["profiles"][1].getInt("ipo_alert_seen"));
		Assert.Equal("StateReady", Last(stage));
		Assert.Null(PlayerLoop.LastError);
	}

	// The main screen's game list (a tray whose grid holds a card per game), as ContextMain's prefab has it.
	static Transform GameList(int cards)
	{
		Transform list = Game.Context.transform.Find("screen/scrollView/mask/container/gameList/list");
		GameObject grid = new GameObject("grid");
		grid.transform.SetParent(list, false);
		grid.AddComponent<VerticalLayoutGroup>();
		for (int i = 0; i < cards; i++)
			new GameObject("chickletGame").transform.SetParent(grid.transform, false);
		list.GetComponent<MonoTray>();
		return grid.transform;
	}

	[Fact]
	public void NewIpoRollsTheGamesIntoAnIpoAndOpensThePortfolio()
	{
		User me = Boot();
		// 3 games of 1234567 dps: 3703701 in all, 7 digits, so the IPO earns 7^3 = 343 a second. Another
		// profile's game counts for nothing and stays.
		LiveGames(3, "1234567");
		me["games"].create(new Dictionary<string, object> { { "profile_id", 2 }, { "dps_base", "99999999" }, { "dps_mult", 1.0f } }, 2, 1);
		me["currencies"][1, 1]["amount"] = "99999";
		Transform cards = GameList(3);

		ModalNewIpo modal = ModalNewIpo.Make(1).GetComponent<ModalNewIpo>();
		string company = ((InputField)Get(modal, "_companyName")).text;
		Assert.NotNull(TypeSelect.Select("companies").where("name", company).first);
		modal.tapPressCreate();
		modal.tapPressCreate();

		ParadigmRow ipo = me["ipos"][1, 1];
		Assert.Equal(1, me["ipos"].count);
		Assert.Equal("343", ipo.getString("dps"));
		Assert.Equal(1, ipo.getInt("upgrade"));
		Assert.Equal(3, ipo.getInt("games"));
		Assert.Equal(company, ipo.getString("company_name"));
		Assert.Equal(1, me["games"].count);
		Assert.Equal(1, me["profiles"][1].getInt("max_games"));
		Assert.Equal("130", Amount(1).ToString());
		Assert.Equal("10000", Amount(2).ToString());

		// The cards go one by one, the release banner shows, then the portfolio opens.
		Assert.True(Scene.Run(() => Game.Context.name == "ContextPortfolio", 10), "" + PlayerLoop.LastError);
		Assert.Equal(0, cards.childCount);
		Step(0.2f);
		Assert.Equal("130", Amount(1).ToString());
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void IposPayWhileAwayAndEverySecondOnThePortfolio()
	{
		User me = Boot();
		List<string> states = new List<string>();
		IpoContextButton button = Make<IpoContextButton>("shared/ipoContextButton", states);
		Step(0.2f);
		Assert.Equal("StateDisabled", Last(states));

		// Two IPOs, last collected 100 s ago.
		me["ipos"].create(new Dictionary<string, object> { { "dps", "300" }, { "last_collect", ServerTime.getAccurate() - 100 } }, 1, 1);
		me["ipos"].create(new Dictionary<string, object> { { "dps", "43" } }, 1, 2);
		Assert.Equal("StateEnabled", Last(states));
		me["currencies"].getOrCreate(2, 1)["amount"] = "10000";

		button.tapSwitchContext();
		Step(0.1f);
		Assert.Equal("ContextPortfolio", Game.Context.name);
		Assert.Equal("44300", Amount(2).ToString());
		Assert.Equal(new[] { "Your companies earned 34.3 <size=60>thousand</size> while you were away!" }, Messages());

		Step(3.5f);
		Assert.Equal("45329", Amount(2).ToString());
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void IpoUpgradeChargesAppliesItsEffectAndRerollsAnotherNext()
	{
		User me = Boot();
		ParadigmRow ipo = me["ipos"].create(new Dictionary<string, object> { { "dps", "343" }, { "upgrade", 1 },
			{ "upgrade_count", 0 }, { "games", 3 }, { "ceo_flat", "flats/heads/ceo_01" } }, 1, 1);
		me["currencies"].getOrCreate(2, 1)["amount"] = "100000000";
		// The portfolio's card for the IPO, filled as its tray fills it.
		ChickletIpo card = Helpers.create("chicklets/chickletIpo").GetComponent<ChickletIpo>();
		card.GetComponent<TieInDispatcher>().dispatch(new TieIn.DataSource(ipo));
		Step(0.2f);
		Assert.Equal("343/sec", card.GetComponent<TieInDispatcher>().lastDataSource.getObject("dps_text"));
		TieIn.DataSource next = ((TieInDispatcher)Get(card, "_upgradeDispatcher")).lastDataSource;
		Assert.Equal("Ad Blitz", next.getString("name"));
		Assert.Equal("Income x2", next.getString("ability_description"));

		// Upgrade 1 (ipos[1].upgrade_cost at level 1: 5000 IPO dollars), here with a second effect x1.5,
		// multiplies the income by both, adds a game and rerolls the next upgrade, each once; the pop-up
		// names the upgrade bought.
		TypeSelect.Select("ipo_upgrades", 1)["apply"] = "[[\"ipo\",\"dps\",\"*\",2],[\"ipo\",\"dps\",\"*\",1.5]]";
		int listeners = ((Delegate)Get(me["currencies"][2, 1], "onUpdate")).GetInvocationList().Length;
		card.tapUpgrade();
		Assert.Equal("99995000", Amount(2).ToString());
		Assert.Equal("1029", ipo.getString("dps"));
		Assert.Equal(1, ipo.getInt("upgrade_count"));
		Assert.Equal(4, ipo.getInt("games"));
		SharedDiamonds pop = UnityEngine.Object.FindObjectOfType<SharedDiamonds>();
		Assert.Equal("Ad Blitz", ((Text)Get(pop, "_text")).text);
		Assert.Equal("+1 GAMES", ((Text)Get(pop, "_altText")).text);

		// The next upgrade is never the one just bought; the price doubles each time.
		for (int i = 2; i <= 10; i++)
		{
			int before = ipo.getInt("upgrade");
			card.tapUpgrade();
			Assert.NotEqual(before, ipo.getInt("upgrade"));
			Assert.Equal(i, ipo.getInt("upgrade_count"));
		}
		Assert.Equal("94885000", Amount(2).ToString());
		// Only the next upgrade's cost listens to the IPO dollars.
		Assert.Equal(listeners, ((Delegate)Get(me["currencies"][2, 1], "onUpdate")).GetInvocationList().Length);
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void ShopListsTheProductsAndCreditsOnlyAPaidPurchase()
	{
		try
		{
			User me = Boot(true);
			LiveGames(2, "1000");
			me["ipos"].create(new Dictionary<string, object> { { "dps", "343" } }, 1, 1);
			// The shop prefab's tray: its grid and its card, which holds ChickletShop.
			MonoTray tray = Resources.Load<GameObject>("modals/ModalShop").GetComponent<ModalShop>().GetComponentInChildren<MonoTray>();
			new GameObject("grid").AddComponent<VerticalLayoutGroup>().transform.SetParent(tray.transform, false);
			tray.ChickletPrefabDefault.AddComponent<ChickletShop>();

			ModalShop shop = ModalShop.Make();
			List<TieIn.DataSource> cards = new List<TieIn.DataSource>();
			foreach (Transform c in shop.GetComponentInChildren<VerticalLayoutGroup>().transform)
				cards.Add(c.GetComponent<TieInDispatcher>().lastDataSource);
			// 2 hours of the games' profit in cash, 50 diamonds, 2 hours of the IPO's income.
			Assert.Equal(new[] { "14.4 <size=60>million</size>", "50", "2.46 <size=60>million</size>" },
				cards.ConvertAll(c => c.getString("payout")));
			Assert.Equal("2 hours of profit", cards[0].getString("description"));
			Assert.Equal("7.2 <size=60>million</size>", cards[0].getString("payout_no_sale"));

			// Unpaid: refused, nothing credited, nothing sent.
			((Action)cards[0].getObject("buy"))();
			Step(0.5f);
			Assert.Equal("130", Amount(1).ToString());
			Assert.Contains("You were not billed.\n\nPaymentDeclined.", Messages());
			Assert.DoesNotContain(Server.Received, r => r.Command == "IAPProcess");

			// Paid (the test's own call): the IPO dollars, never held before, are credited and the receipt goes to the server.
			Assert.Null(me["currencies"][2, 1]);
			UnityPurchasing.TestPayNext = true;
			((Action)cards[2].getObject("buy"))();
			Assert.Equal("2469600", Amount(2).ToString());
			Assert.True(Run(() => Server.Received.Exists(r => r.Command == "IAPProcess") && !Messages().Contains("Processing..."), 20));
			GameServer.Request sent = Server.Received.Find(r => r.Command == "IAPProcess");
			Assert.True(sent.SignatureOk);
			Assert.Equal("3", sent.Fields["typeId"]);
			Assert.Contains("Thank you for your purchase!", Messages());
			Assert.DoesNotContain("Processing...", Messages());

			// Purchases the store brings back unasked (restored, or approved late) leave the shop ready for the next
			// buy: on Google Play one with no row for its store id, then, with no server check, one with its row.
			IStoreListener store = PublishingIAP.Initialize();
			object New(Type t, params object[] args) { return Activator.CreateInstance(t, BindingFlags.Instance | BindingFlags.NonPublic, null, args, null); }
			PurchaseEventArgs Restored(string storeId) { return (PurchaseEventArgs)New(typeof(PurchaseEventArgs), New(typeof(Product), new ProductDefinition("1", storeId))); }
			Set(typeof(Config), "_DistributionPlatformSet", true);
			Set(typeof(Config), "_DistributionPlatform", PublishingEngine.DistributionPlatform.GooglePlay);
			Assert.Equal(PurchaseProcessingResult.Pending, store.ProcessPurchase(Restored("com.example.gamestudio.none")));
			Config.IAPServerValidation = PublishingIAP.ServerValidation.None;
			Assert.Equal(PurchaseProcessingResult.Complete, store.ProcessPurchase(Restored("com.example.gamestudio.cash")));
			((Action)cards[0].getObject("buy"))();
			Assert.Equal("You were not billed.\n\nPaymentDeclined.", Last(Messages()));
			Assert.Null(PlayerLoop.LastError);
		}
		finally
		{
			UnityPurchasing.TestPayNext = false;
		}
	}

	static string StateOf(MonoStateMachine m) { return Get(m, "_state").GetType().Name; }

	[Fact]
	public void PromoPaysAndRaisesTheMultiplierWithOrWithoutAnAdAndCancelPaysNothing()
	{
		User me = Boot();
		LiveGames(2, "1000");
		// The main interface's money display, where the promo's coins fly.
		Transform money = new GameObject("money").transform;
		money.SetParent(new GameObject("currencyContainer").transform, false);
		new GameObject("sharedPig").transform.SetParent(money, false);
		new GameObject("moneyIcon").transform.SetParent(money, false);
		List<string> pig = new List<string>();
		SharedPig badge = Make<SharedPig>("shared/sharedPig", pig);
		Step(1);
		Assert.Equal("StateEmpty", Last(pig));
		BigInteger cash = Amount(1);
		BigInteger told = null;
		PromoManager.OnUpdate += () => { if (PromoManager.AwaitingPromo) told = PromoManager.NextPayout; };
		try
		{
			// After the wait of setting 16 (300 s) the pig is excited; no ad is ready, so accepting pays at once:
			// the games' 2000 dps x setting 18 (60) x 1.0-1.5, and the multiplier rises 0.05-0.15.
			Step(300, 1);
			Assert.Equal("StateExcited", Last(pig));
			badge.tapExicted();
			ModalPromo promo = UnityEngine.Object.FindObjectOfType<ModalPromo>();
			Assert.Equal("StateReward", StateOf(promo));
			Assert.Equal("We want your games in our campaign. Deal?", promo.GetComponent<TieInDispatcher>().lastDataSource.getString("description"));
			BigInteger payout = PromoManager.NextPayout;
			float incr = PromoManager.NextMultIncr;
			// Listeners told of the offer see its payout.
			Assert.Equal(payout.ToString(), "" + told);
			Assert.InRange(int.Parse(payout.ToString()), 120000, 180000);
			Assert.InRange(incr, 0.04f, 0.16f);
			promo.tapAccept();
			Assert.Equal((cash + payout).ToString(), Amount(1).ToString());
			Assert.Equal(1 + incr, PromoManager.CurMult);
			Assert.Equal("StateBonus", Last(pig));
			cash = Amount(1);

			// With an ad ready (the test's own call) the offer plays it: a failed ad pays nothing and leaves
			// the offer open; a watched one pays.
			UnityEngine.Advertisements.Advertisement.TestReady = true;
			Step(301, 1);
			badge.tapExicted();
			promo = UnityEngine.Object.FindObjectOfType<ModalPromo>();
			Assert.Equal("StateAdvertisement", StateOf(promo));
			UnityEngine.Advertisements.Advertisement.TestResult = UnityEngine.Advertisements.ShowResult.Failed;
			promo.tapAccept();
			Assert.Equal("StateFailed", StateOf(promo));
			Assert.Equal(cash.ToString(), Amount(1).ToString());
			Assert.Contains(promo, MonoModal.OpenModals);
			UnityEngine.Advertisements.Advertisement.TestResult = UnityEngine.Advertisements.ShowResult.Finished;
			payout = PromoManager.NextPayout;
			promo.tapAccept();
			Assert.Equal((cash + payout).ToString(), Amount(1).ToString());
			Assert.DoesNotContain(promo, MonoModal.OpenModals);
			cash = Amount(1);
			float mult = PromoManager.CurMult;

			// Cancel pays nothing and restarts the wait.
			Step(301, 1);
			badge.tapExicted();
			UnityEngine.Object.FindObjectOfType<ModalPromo>().tapCancel();
			Assert.Equal(cash.ToString(), Amount(1).ToString());
			Assert.Equal(mult, PromoManager.CurMult);
			Assert.Equal("StateBonus", Last(pig));

			// Turned off, as the first-run tutorial does, the promo stays away when the wait runs out.
			PromoManager manager = UnityEngine.Object.FindObjectOfType<PromoManager>();
			manager.setActive(false);
			Step(301, 1);
			Assert.Equal("StateRegular", StateOf(manager));
			Assert.Null(PlayerLoop.LastError);
		}
		finally
		{
			UnityEngine.Advertisements.Advertisement.TestReady = false;
			UnityEngine.Advertisements.Advertisement.TestResult = UnityEngine.Advertisements.ShowResult.Finished;
		}
	}

	static SharedAchievementToast[] Toasts()
	{
		return CanvasManager.GetLayer(CanvasManager.Layer.TopMost).GetComponentsInChildren<SharedAchievementToast>();
	}

	[Fact]
	public void AchievementsAreClaimedWithAToastAndShownByGroup()
	{
		User me = Boot();
		me["stats"].getOrCreate("collects")["c"] = 25;
		// The claimer, as the scene holds it, with the toast as its claim view.
		GameObject toast = Resources.Load<GameObject>("shared/sharedAchievementToast");
		toast.GetComponent<SharedAchievementToast>();
		Rig<AchievementClaimer>("_onClaimPrefab", toast);
		Step(0.2f);

		// Achievements 1 and 2 (1 and 25 collects) are met: the first is claimed with its toast, the second
		// waits for it.
		Assert.Equal(1, me["achievements"][1].getInt("claimed"));
		Assert.Null(me["achievements"][2]);
		SharedAchievementToast[] shown = Toasts();
		Assert.Single(shown);
		Assert.Equal("First Paycheck", shown[0].GetComponent<TieInDispatcher>().lastDataSource.getString("title"));
		Step(7);
		Assert.Equal(1, me["achievements"][2].getInt("claimed"));
		Assert.Equal("Regular", UnityEngine.Object.FindObjectOfType<SharedAchievementToast>().GetComponent<TieInDispatcher>().lastDataSource.getString("title"));
		Step(7);
		Assert.Empty(Toasts());

		// While a tutorial turns the toasts off, a newly met achievement (a first game, made) is claimed unshown.
		AchievementChecker.ShowToast = false;
		me["games"].create(new Dictionary<string, object> { { "profile_id", 1 }, { "state", "dev" } }, 1, 1);
		Step(0.2f);
		Assert.Equal(1, me["achievements"][5].getInt("claimed"));
		Assert.Empty(Toasts());
		AchievementChecker.ShowToast = true;

		// The achievements modal: its tray fills a card per group (the prefab's filler), each showing
		// where its group stands.
		Transform tray = Resources.Load<GameObject>("modals/ModalAchievements").GetComponent<ModalAchievements>().transform.Find("_tray");
		tray.Find("grid").gameObject.AddComponent<VerticalLayoutGroup>();
		tray.GetComponent<MonoTray>().ChickletPrefabDefault.AddComponent<ChickletAchievement>();
		MonotrayFiller filler = tray.gameObject.AddComponent<MonotrayFiller>();
		Set(filler, "_tableName", "achievement_groups");
		Set(filler, "waitOneFrame", true);
		ModalAchievements modal = ModalAchievements.Make();
		Step(0.2f);
		List<string> groups = new List<string>();
		foreach (Transform card in modal.GetComponentInChildren<VerticalLayoutGroup>().transform)
			groups.Add(card.GetComponent<TieInDispatcher>().lastDataSource.getString("category_progress"));
		Assert.Equal(new[] { "2 of 4", "1 of 4" }, groups);
		Assert.Equal("Achievements 3/8", ((Text)Get(modal, "_counter")).text);
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void IncomingCallRingsOnceItsRequirementIsMetAndPaysOnce()
	{
		User me = Boot();
		// The alert prefab with its three phone frames, and the triggerable as the scene sets it up.
		GameObject prefab = Resources.Load<GameObject>("shared/sharedCallAlert");
		SpriteList frames = (SpriteList)Get(prefab.GetComponent<SharedCallAlert>(), "_spriteList");
		frames.sprites = new[] { new SpriteList.SpriteProperty(), new SpriteList.SpriteProperty(), new SpriteList.SpriteProperty() };
		object[] fields = { "_typeTableName", "call_events", "_paradigmMLColumn", "req", "_rowSetName", "call_events", "_prefab", prefab };
		Rig<ParadigmMLTriggerable>(fields);
		Step(0.5f);
		Assert.Null(UnityEngine.Object.FindObjectOfType<SharedCallAlert>());

		// 10 collects meet the publisher's call: the alert rings, and picking up shows the call.
		me["stats"].getOrCreate("collects")["c"] = 10;
		SharedCallAlert alert = UnityEngine.Object.FindObjectOfType<SharedCallAlert>();
		Assert.Equal(1, me["call_events"][1].getInt("triggered"));
		Assert.False(((Button)Get(alert, "_button")).interactable);
		Step(2.5f);
		Assert.True(((Button)Get(alert, "_button")).interactable);
		alert.tapPickUp();
		ModalCall call = UnityEngine.Object.FindObjectOfType<ModalCall>();
		Assert.Equal("500", call.GetComponent<TieInDispatcher>().lastDataSource.getString("amount"));
		Assert.False(((GameObject)Get(call, "_button")).activeSelf);
		call.tapText();
		Assert.True(((GameObject)Get(call, "_button")).activeSelf);
		call.tapAccept();
		Assert.Equal("630", Amount(1).ToString());
		Step(0.5f);
		Assert.Null(UnityEngine.Object.FindObjectOfType<ModalCall>());
		Assert.Null(UnityEngine.Object.FindObjectOfType<SharedCallAlert>());

		// A call already made doesn't ring again in a later scene.
		Rig<ParadigmMLTriggerable>(fields);
		me["stats"]["collects"]["c"] = 11;
		Step(0.5f);
		Assert.Null(UnityEngine.Object.FindObjectOfType<SharedCallAlert>());
		Assert.Equal("630", Amount(1).ToString());
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void InceptionBuysASlotLevelsAnAdventurerAndPaysForAKill()
	{
		User me = Boot();
		// The inception context, with its parts, as the scene's context prefab holds them.
		GameObject inception = Resources.Load<GameObject>("contexts/ContextInception");
		foreach (Type t in new[] { typeof(InceptionTeamSpawner), typeof(InceptionLevel), typeof(InceptionKiller), typeof(InceptionCodeDropper), typeof(InceptionOneUpText) })
			inception.AddComponent(t);
		((List<GameObject>)Get(Game.Singleton, "_contexts")).Add(inception);
		Game.Singleton.toContext("ContextInception");
		Game.Context.transform.Find("linesOfCode/text");
		Game.Context.transform.Find("linesOfCode/image");
		Step(0.2f);

		// Slot 1 shows once adventurers[1].req (1000 cash) is met, priced by setting 10 at its index.
		SharedAdventurerSlot slot = SharedAdventurerSlot.Make(1);
		Assert.Equal("StateHidden", StateOf(slot));
		me["currencies"][1, 1]["amount"] = "5000";
		Assert.Equal("StateVisible", StateOf(slot));
		Assert.Equal("x1\n<size=32>thousand</size>", slot.transform.Find("StateVisible").GetComponent<TieInDispatcher>().lastDataSource.getString("cost"));
		slot.tapBuy();
		Assert.Equal("4000", Amount(1).ToString());
		Assert.Equal(1, me["adventurers"][1, 1].getInt("level"));

		// Its upgrade panel: 500 at level 1, then level 2 with twice the dps.
		SharedAdventurerUpgrade upgrade = UnityEngine.Object.FindObjectOfType<SharedAdventurerUpgrade>();
		Assert.Equal("StateSmallAfford", StateOf(upgrade));
		upgrade.tapExpand();
		upgrade.tapUpgrade();
		Assert.Equal("3500", Amount(1).ToString());
		Assert.Equal(2, me["adventurers"][1, 1].getInt("level"));
		TieIn.DataSource full = upgrade.transform.Find("StateFull").GetComponent<TieInDispatcher>().lastDataSource;
		Assert.Equal("DPS: 20", full.getString("dps"));
		Assert.Equal("1\n<size=32>thousand</size>", full.getString("cost"));

		// An enemy of 100 health: 30 damage leaves 70%, the killing blow pays setting 9 (10 x level 1) once.
		InceptionCharacter enemy = Helpers.create("inception/enemy").GetComponent<InceptionCharacter>();
		Step(0.1f);
		enemy.acceptDamage(new BigInteger(30));
		Assert.Equal(0.7f, ((GameObject)Get(enemy, "_healthbar")).transform.Find("foreground").GetComponent<Image>().fillAmount, 3);
		enemy.acceptDamage(new BigInteger(80));
		enemy.acceptDamage(new BigInteger(80));
		Assert.Equal("3510", Amount(1).ToString());
		Step(0.1f);
		Assert.True(enemy == null);

		Assert.Null(PlayerLoop.LastError);
	}
}
