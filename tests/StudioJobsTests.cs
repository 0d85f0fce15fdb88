using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Ralnorex.Paradigm;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The studio jobs of the main screen (make, develop, rush, launch, collect, direct deposit, version up,
// upgrade, unaffordable costs, session stats), booted offline on the shipped type data.
public class StudioJobsTests : IDisposable
{
	readonly string _dir = Path.Combine(Path.GetTempPath(), "studio-" + Guid.NewGuid().ToString("N"));
	readonly string _oldPath = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
	readonly string _oldNet = Environment.GetEnvironmentVariable("UNITY_INTERNET");
	string _state;

	public StudioJobsTests()
	{
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", _dir);
		Environment.SetEnvironmentVariable("UNITY_INTERNET", "off");
		Scene.Reset();
		Scene.Build();
		Assert.True(Scene.Run(() => BootStrap.Complete, 5), "" + PlayerLoop.LastError);
		// The shop prefab's tray holds its grid.
		Resources.Load<GameObject>("modals/ModalShop").transform.Find("_tray").gameObject.AddComponent<VerticalLayoutGroup>();
	}

	public void Dispose()
	{
		Scene.Reset();
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", _oldPath);
		Environment.SetEnvironmentVariable("UNITY_INTERNET", _oldNet);
		if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
	}

	static ParadigmRow Cash { get { return Game.Me["currencies"]["1|1"]; } }

	static void Step(float seconds) { Scene.Run(() => false, seconds, 0.05f); }

	static T Open<T>() where T : MonoModal { return MonoModal.OpenModals.OfType<T>().LastOrDefault(); }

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

	static void Set(object o, string field, object value)
	{
		o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, value);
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
		Assert.Null(PlayerLoop.LastError);
	}
}
