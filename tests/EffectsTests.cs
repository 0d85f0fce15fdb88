using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Ralnorex.Paradigm;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Scene;
using Object = UnityEngine.Object;

// What prefabs carry: pooling, remote images, the effects from their Make or
// Unity message to their end and cleanup, the polish tweens and the small utilities, on a booted game.
public class EffectsTests : SceneTest
{
	public EffectsTests() : base(true) { }

	// CashExplosion and CodeExplosion are internal to the game: made as the game card makes them.
	static void New(string type, params object[] args) { Activator.CreateInstance(typeof(Game).Assembly.GetType(type), args); }

	static GameObject Make(string name, float x = 0, float y = 0)
	{
		GameObject g = new GameObject(name);
		g.transform.SetParent(GameObject.Find("Canvas").transform, false);
		g.transform.localPosition = new Vector3(x, y);
		return g;
	}

	[Fact]
	public void PoolerAndInvokerLiveAndDieWithTheirObjects()
	{
		// A pool hands back what it was given, first in first out, kept under an inactive holder.
		MonoPooler pooler = new GameObject("pooler").AddComponent<MonoPooler>();
		Set(pooler, "_prefab", Resources.Load<GameObject>("etc/cashExplosion"));
		GameObject a = pooler.unpool(), b = pooler.unpool();
		Assert.NotSame(a, b);
		pooler.pool(a);
		pooler.pool(b);
		Assert.False(a.activeInHierarchy);
		Assert.Same(a, pooler.unpool());
		Assert.Same(b, pooler.unpool());
		Assert.NotSame(a, pooler.unpool());

		// An invoker makes its prefab when it wakes and takes it along when destroyed.
		GameObject host = new GameObject("host");
		host.SetActive(false);
		Set(host.AddComponent<PrefabInvoker>(), "_prefab", Resources.Load<GameObject>("shared/sharedPow"));
		host.SetActive(true);
		GameObject made = host.GetComponent<PrefabInvoker>().target;
		Assert.Equal("sharedPow(Clone)", made.name);
		Object.Destroy(host);
		Step(0.1f);
		Assert.True(made == null);
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void RemoteImagesDownloadOnceFromTheServerAndComeBackFromTheCache()
	{
		GameServer server = Online();
		Image first = Make("first").AddComponent<Image>(), second = Make("second").AddComponent<Image>();
		int Gets() { return server.Received.Count(r => r.Path == "/images/logo.png"); }

		// Not on the server yet: nothing is shown, and the next request tries again.
		RemoteImageLoader.LoadImage(first, "images/logo.png", true);
		Step(0.5f);
		Assert.Null(first.sprite);

		// A tiny PNG, 8x6 (its header is all the stand-in texture reads).
		server.Files["/images/logo.png"] = new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 0, 8, 0, 0, 0, 6, 8, 6, 0, 0, 0 };
		RemoteImageLoader.LoadImage(first, "images/logo.png", true);
		RemoteImageLoader.LoadImage(second, "https://game-server.example/images/logo.png", true);
		Assert.True(Scene.Run(() => first.sprite != null && second.sprite != null, 5));
		Assert.Same(first.sprite, second.sprite);
		Assert.Equal(8, first.sprite.texture.width);
		Assert.Equal(1, Gets());
		Image third = Make("third").AddComponent<Image>();
		RemoteImageLoader.LoadImage(third, "images/logo.png");
		Assert.Same(first.sprite, third.sprite);

		// After a restart the disk cache answers, with no request.
		Scene.Reset();
		Image again = new GameObject().AddComponent<Image>();
		RemoteImageLoader.LoadImage(again, "images/logo.png", true);
		Assert.Equal(6, again.sprite.texture.height);
		Assert.Equal(1, Gets());
	}

	[Fact]
	public void EffectsPlayFromTheirMakeToTheirEndAndCleanUp()
	{
		Transform top = CanvasManager.GetLayer(CanvasManager.Layer.TopMost);
		GameObject button = Make("button", 100, 100);

		// Coins fly from the button and go back to the pool; the next collect reuses them.
		Resources.Load<GameObject>("etc/cashExplosion").GetComponent<SpriteList>().sprites = new[] { new SpriteList.SpriteProperty { size = new Vector2(30, 20) } };
		New("CashExplosion", button, 3, "");
		Assert.Equal(new Vector2(30, 20), ((RectTransform)button.transform.GetChild(0)).sizeDelta);
		Step(0.6f);
		Assert.Equal(Vector3.zero, button.transform.GetChild(0).localScale);
		New("CashExplosion", button, 3, "");
		Assert.Equal(3, button.transform.childCount);

		// Code lines burst on the top layer; the highlighted one (green) goes back to the pool too.
		New("CodeExplosion", button, 2, new[] { "+2$/s" });
		Text extra = top.GetComponentsInChildren<Text>().Single(t => t.text == "+2$/s");
		Assert.Equal(Color.green, extra.color);
		Assert.Equal(3, top.GetComponentsInChildren<Text>().Length);
		Step(0.8f);
		Assert.Empty(top.GetComponentsInChildren<Text>());
		New("CodeExplosion", button, 3, null);
		Assert.Equal(3, top.GetComponentsInChildren<Text>().Length);
		Assert.Equal(Color.yellow, extra.color);
		Step(0.8f);

		// Diamonds explode from a point and are sucked into the target, which punches and settles.
		GameObject target = Make("diamonds", -200, 300);
		new ExplodeAndSuck("flats/currencies/diamonds", Vector3.zero, target.transform);
		Assert.Equal(10, top.Cast<Transform>().Count(t => t.name == "explodeAndSuck(Clone)"));
		Step(1.7f);
		Assert.Equal(0, top.Cast<Transform>().Count(t => t.name == "explodeAndSuck(Clone)"));
		Assert.Equal(Vector3.one, target.transform.localScale);

		// Bursts, launches, one-ups and pows show on their layer and clean up on time.
		int launched = 0;
		Canvas topCanvas = top.GetComponentInParent<Canvas>();
		SharedBurst.Make("Upgraded!");
		SharedLaunch.Make(Game.Me["games"].getOrCreate(1, 1), "shared/sharedLaunch", () => launched++);
		SharedOneUp oneUp = SharedOneUp.Make("+1");
		SharedPow.Make();
		Assert.Equal(RenderMode.ScreenSpaceCamera, topCanvas.renderMode);
		Assert.Equal(2, top.Cast<Transform>().Count(t => t.name == "sharedScreenDarken(Clone)"));
		Step(0.4f);
		Assert.InRange(oneUp.transform.localPosition.y, 30, 79);
		Step(0.7f);
		Assert.True(oneUp == null);
		Assert.Null(GameObject.Find("sharedPow(Clone)"));
		Step(2.2f);
		Assert.Equal(1, launched);
		Assert.Null(GameObject.Find("sharedLaunch(Clone)"));
		Assert.NotNull(GameObject.Find("sharedBurst(Clone)"));
		Step(1.3f);
		Assert.Null(GameObject.Find("sharedBurst(Clone)"));
		Assert.Equal(0, top.Cast<Transform>().Count(t => t.name == "sharedScreenDarken(Clone)"));
		Assert.Equal(RenderMode.ScreenSpaceOverlay, topCanvas.renderMode);
		// The camera keeps drawing the UI layer while lower layers still render through it.
		CanvasManager.WorldSpaceOn(CanvasManager.Layer.UI);
		SharedBurst.Make("Again!");
		Step(5);
		Assert.Null(GameObject.Find("sharedBurst(Clone)"));
		Assert.NotEqual(0, Camera.main.cullingMask & 1 << 5);
		CanvasManager.WorldSpaceOff(CanvasManager.Layer.UI);
		Assert.Equal(0, Camera.main.cullingMask & 1 << 5);

		// A dropped line of code pops out and flies to the lines-of-code counter.
		GameObject counter = Make("linesOfCode", 50, -300);
		new GameObject("image").transform.SetParent(counter.transform, false);
		bool dropped = false;
		SharedCodeDrop drop = Helpers.create("shared/sharedCodeDrop").GetComponent<SharedCodeDrop>();
		drop.play(() => dropped = true);
		Step(1.2f);
		Assert.True(dropped);
		// (From its random pop-out point: float rounding leaves it within a thousandth.)
		Assert.True((drop.transform.position - new Vector3(50, -300)).magnitude < 1e-3f, "" + drop.transform.position);
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void PolishTweensRunToTheirEnd()
	{
		Transform top = CanvasManager.GetLayer(CanvasManager.Layer.TopMost);
		// A reward flies from A to B in three copies; the callback runs once, when the last has landed.
		int landed = 0;
		PolishingAtoB.Make().setArtSourceSprite("flats/currencies/coin").setFrom(Make("from", -100)).setTo(Make("to", 200, 300))
			.setAnimation(PolishingAtoB.Animation.FadeAway).setAmount(3, 0.1f).setCallback(() => landed++).play();
		Step(0.5f);
		Assert.Equal(3, top.GetComponentsInChildren<Image>().Length);
		Step(0.8f);
		Assert.Equal(1, landed);
		Assert.Empty(top.GetComponentsInChildren<Image>());
		// Given art flies in three copies too: two clones of it, then itself.
		GameObject coin = Make("coin");
		coin.AddComponent<Image>();
		PolishingAtoB.Make().setArt(coin).setTo(Make("bank", 200, 300)).setAmount(3).setCallback(() => landed++).play();
		Assert.Equal(3, top.GetComponentsInChildren<Image>().Length);
		Step(0.9f);
		Assert.Equal(2, landed);
		Assert.True(coin == null);
		Assert.Empty(top.GetComponentsInChildren<Image>());

		// A number counts to each new value of its ParadigmML while it listens.
		Game.Me["stats"].getOrCreate("earned")["c"] = 1000;
		GameObject cash = Make("cash");
		Text shown = cash.AddComponent<Text>();
		cash.SetActive(false);
		PolishingTextTween counter = cash.AddComponent<PolishingTextTween>();
		ParadigmMLString source = new ParadigmMLString();
		Set(source, "_ml", "[{\"type\":\"cell\",\"rowSet\":\"stats\",\"rowKey\":\"earned\",\"column\":\"c\",\"operator\":\">=\",\"target\":0}]");
		Set(counter, "_paradigmMLSource", source);
		Set(counter, "_prefix", "$");
		cash.SetActive(true);
		Step(0.05f);
		Assert.Equal("$1,000", shown.text);
		Game.Me["stats"]["earned"]["c"] = 2500;
		Step(0.1f);
		Assert.NotEqual("$1,000", shown.text);
		Step(0.2f);
		Assert.Equal("$2,500", shown.text);
		counter.pmlAutoUpdateOff();
		Game.Me["stats"]["earned"]["c"] = 3000;
		Step(0.3f);
		Assert.Equal("$2,500", shown.text);
		counter.pmlAutoUpdateOn();
		Step(0.3f);
		Assert.Equal("$3,000", shown.text);

		// A tagged sequence scales every child; playing the tag calls back when they are done.
		GameObject list = Make("list");
		for (int i = 0; i < 3; i++) new GameObject("item" + i).transform.SetParent(list.transform, false);
		list.SetActive(false);
		PolishingSequence sequence = list.AddComponent<PolishingSequence>();
		Set(sequence, "_target", PolishingSequence.Target.Children);
		Set(sequence, "_trigger", PolishingSequence.Trigger.Manual);
		Set(sequence, "_tags", "intro,rewards");
		Type stepType = typeof(PolishingSequence).GetNestedType("Step", BindingFlags.NonPublic);
		object step = Activator.CreateInstance(stepType, true);
		Set(step, "_tweenType", 2); // Scale
		Set(step, "_vector3_1", new Vector3(2, 2, 2));
		Set(step, "_duration", 0.5f);
		((IList)Get(sequence, "_steps")).Add(step);
		list.SetActive(true);
		int played = 0;
		PolishingSequence.PlayTag("rewards", () => played++);
		Step(0.25f);
		Assert.InRange(list.transform.GetChild(2).localScale.x, 1.1f, 1.9f);
		Step(0.3f);
		Assert.Equal(1, played);
		Assert.All(list.transform.Cast<Transform>(), t => Assert.Equal(new Vector3(2, 2, 2), t.localScale));
		// Played again by its tag (its first tweens are killed by now), it calls back again.
		PolishingSequence.PlayTag("rewards", () => played++);
		Step(0.55f);
		Assert.Equal(2, played);
		// Stopped halfway and played again, it runs afresh and calls back when that run ends.
		PolishingSequence.PlayTag("rewards", () => played++);
		Step(0.25f);
		PolishingSequence.StopTag("rewards");
		PolishingSequence.PlayTag("rewards", () => played++);
		Step(0.3f);
		Assert.Equal(2, played);
		Step(0.25f);
		Assert.Equal(3, played);

		// A leveling bar fills level by level to the new XP (levels by the games table's dps_base: 4, 40, 400 ...).
		GameObject barObject = Make("bar");
		barObject.SetActive(false);
		PolishingLevelingBar bar = barObject.AddComponent<PolishingLevelingBar>();
		Image fill = Make("fill").AddComponent<Image>();
		Text levelText = Make("level").AddComponent<Text>();
		Text xpText = Make("xp").AddComponent<Text>();
		Set(bar, "_typeTableName", "games");
		Set(bar, "_typeTableXPColumn", "dps_base");
		Set(bar, "_foreground", fill);
		Set(bar, "_levelText", levelText);
		Set(bar, "_internalText", xpText);
		barObject.SetActive(true);
		bar.tweenTo(50);
		Assert.Equal("0", levelText.text);
		Step(0.25f);
		Assert.InRange(fill.fillAmount, 0.2f, 0.8f);
		Step(1.4f);
		Assert.Equal("2", levelText.text);
		Assert.Equal("50/400", xpText.text);
		Assert.Equal(10f / 360, fill.fillAmount, 3);
		// A new value mid-way stops the running fill, which goes on from the value it was heading to.
		bar.tweenTo(500);
		Step(0.25f);
		bar.tweenTo(600);
		Step(0.55f);
		Assert.Equal("600/4000", xpText.text);
		Assert.Equal(200f / 3600, fill.fillAmount, 3);

		// A scroll item grows to full size at the view's lower edge and shrinks away from it.
		ScrollRect view = Make("view").AddComponent<ScrollRect>();
		view.horizontal = false;
		GameObject item = new GameObject("item");
		item.transform.SetParent(view.transform, false);
		item.AddComponent<MonoChicklet>();
		GameObject art = new GameObject("art");
		art.transform.SetParent(item.transform, false);
		art.SetActive(false);
		PolishingChicklet polish = art.AddComponent<PolishingChicklet>();
		Set(polish, "_vector3Min", new Vector3(0.5f, 0.5f, 1));
		Set(polish, "_vector3Max", Vector3.one);
		Set(polish, "_distanceThresold", 200f);
		art.SetActive(true);
		item.transform.localPosition = new Vector3(0, -50);
		Step(0.05f);
		Assert.Equal(Vector3.one, art.transform.localScale);
		item.transform.localPosition = new Vector3(0, 500);
		Step(0.05f);
		Assert.Equal(new Vector3(0.5f, 0.5f, 1), art.transform.localScale);
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void UtilitiesAndSkinsDoWhatTheirCallersSay()
	{
		Assert.Equal(new AspectRatio("16:9"), new AspectRatio(1920, 1080));
		Assert.Equal(new AspectRatio("4:3"), new AspectRatio(1024, 768));
		Bounds view = Camera.main.OrthographicBounds();
		Assert.Equal(new Vector3(10 * 1080f / 1920, 10), view.size);

		// Parallax layers move by their number in thousandths, the other way; other children stay.
		GameObject scene = new GameObject("scene");
		Transform near = new GameObject("layer_100").transform, far = new GameObject("layer_500").transform, sky = new GameObject("sky").transform;
		foreach (Transform t in new[] { near, far, sky }) t.SetParent(scene.transform, false);
		Parallaxer parallax = scene.AddComponent<Parallaxer>();
		Step(0.05f);
		parallax.pan(new Vector3(10, 20));
		Assert.Equal(new Vector3(-1, -2), near.position);
		Assert.Equal(new Vector3(-5, -10), far.position);
		Assert.Equal(Vector3.zero, sky.position);
		parallax.setPan(new Vector3(20, 0));
		Assert.Equal(new Vector3(-10, 0), far.position);

		// Local type data: the tables of a Resources JSON file are registered on the device authority.
		string local = Path.Combine(Application.dataPath, "Resources", "localTest-" + Guid.NewGuid().ToString("N") + ".json");
		File.WriteAllText(local, "{\"tips\":{\"1\":{\"text\":\"Collect often!\"}}}");
		bool loaded = false;
		try { LocalTypeDataLoader.LoadLocal(() => loaded = true, Path.GetFileNameWithoutExtension(local)); }
		finally { File.Delete(local); }
		Assert.True(loaded);
		Assert.Equal("Collect often!", Paradigm.GetAuthority(Paradigm.AuthorityType.Device).typeSelect.select("tips")[1].getString("text"));

		// A skin applies its named style (its required components, then its properties), then its own
		// properties, which win.
		Sprite frame = Resources.Load<Sprite>("flats/frames/gold");
		SkinnerScriptableObject title = Resources.Load<SkinnerScriptableObject>("skins/title");
		SkinnerRequiredComponent outline = new SkinnerRequiredComponent();
		Set(outline, "_componentType", SkinnerDefinitions.ComponentType.Outline);
		title.requirements.Add(outline);
		title.properties.Add(new SkinnerProperty(SkinnerDefinitions.ComponentType.Image, 0, frame));
		title.properties.Add(new SkinnerProperty(SkinnerDefinitions.ComponentType.Image, 1, new Color(0, 0, 1, 1)));
		title.properties.Add(new SkinnerProperty(SkinnerDefinitions.ComponentType.Image, 3, false));
		GameObject label = Make("label");
		Image image = label.AddComponent<Image>();
		SkinnerComponent skin = label.AddComponent<SkinnerComponent>();
		skin.styles.Add("skins/title");
		skin.localProperties.Add(new SkinnerProperty(SkinnerDefinitions.ComponentType.Image, 1, new Color(1, 0, 0, 1)));
		SkinnerComponent.apply(skin);
		Assert.NotNull(label.GetComponent<Outline>());
		Assert.Same(frame, image.sprite);
		Assert.False(image.raycastTarget);
		Assert.Equal(new Color(1, 0, 0, 1), image.color);
		SkinnerComponent.apply(skin, "skins/title");
		Assert.Equal(new Color(1, 0, 0, 1), image.color);

		// With a width-limited middle column, a layer's scale is the layer's own, read without showing it.
		CanvasManager wide = Rig<CanvasManager>("maxWidth", 750f);
		Transform modal = (Transform)((IDictionary)Get(wide, "_layers"))[CanvasManager.Layer.Modal];
		modal.localScale = new Vector3(0.5f, 0.5f, 1);
		Assert.Equal(2, CanvasManager.LayerScale(CanvasManager.Layer.Modal));
		Assert.False(modal.gameObject.activeSelf);
		Assert.Null(PlayerLoop.LastError);
	}
}
