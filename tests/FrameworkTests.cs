using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Scene;

// The framework the game rests on: MonoStateMachine (its fade swap, the deferred Start through Game.WaitOneFrame,
// states driven by the frame loop), Game.DelayedCallback, and Game's context switch.
public class FrameworkTests : SceneTest
{
	public FrameworkTests() : base(true) { }

	[Fact]
	public void EndGameIntroFadesItsStatePanelsTypesTheStoryAndShowsThePrompts()
	{
		// The prefab's machine swaps its two state panels by fading them.
		GameObject prefab = Resources.Load<GameObject>("shared/sharedEndGameIntro");
		SharedEndGameIntro p = prefab.GetComponent<SharedEndGameIntro>();
		Set(p, "_automaticStateSwap", true);
		Set(p, "_stateTransition", MonoStateMachine.StateTransition.Fade);
		Set(p, "_stateObjects", new List<GameObject> { prefab.transform.Find("StateText").gameObject, prefab.transform.Find("StateAnimation").gameObject });

		SharedEndGameIntro intro = SharedEndGameIntro.Make();
		List<string> states = new List<string>();
		intro.onStateChanged += (now, before) => states.Add(now.GetType().Name);
		CanvasGroup text = intro.transform.Find("StateText").GetComponent<CanvasGroup>(), anim = intro.transform.Find("StateAnimation").GetComponent<CanvasGroup>();
		Text typed = ((Teletype)Get(intro, "_text")).GetComponent<Text>(), prompt = (Text)Get(intro, "_continueText"), prompt2 = (Text)Get(intro, "_continueText2");
		Step(0.3f);
		Assert.Same(CanvasManager.GetLayer(CanvasManager.Layer.BottomMost), intro.transform.parent);
		Assert.True(text.alpha == 1 && text.interactable && text.blocksRaycasts && text.gameObject.activeSelf);
		Assert.True(anim.alpha == 0 && !anim.interactable && !anim.blocksRaycasts && anim.gameObject.activeSelf);
		Assert.Equal(0, prompt.color.a);

		// StateText's Start (a frame after enter) waits 3 s, then the story is typed; a tap before it ends does nothing.
		Step(2.5f);
		Assert.Equal("", typed.text);
		Assert.True(Scene.Run(() => typed.text.Length > 0, 1));
		intro.tapAnywhere();
		Assert.Empty(states);
		Assert.True(Scene.Run(() => prompt.color.a == 1, 15), "" + PlayerLoop.LastError);
		Assert.Equal(Get(intro, "_text1") + "<color=#00000000></color>", typed.text);

		// A tap once typed: the animation panel fades in, and its prompt 3 s later.
		intro.tapAnywhere();
		Assert.Equal(new[] { "StateAnimation" }, states);
		Step(0.3f);
		Assert.True(text.alpha == 0 && !text.interactable && anim.alpha == 1 && anim.interactable && anim.blocksRaycasts);
		Assert.Equal(0, prompt2.color.a);
		Step(2.5f);
		Assert.Equal(0, prompt2.color.a);
		Step(1.1f);
		Assert.Equal(1, prompt2.color.a);
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void WaitOneFrameRunsNextFrameAndAContextChangeDestroysTheOldAtTheFrameEnd()
	{
		Game game = Game.Singleton;
		List<string> log = new List<string>();
		game.WaitOneFrame(() => { log.Add("a"); game.WaitOneFrame(() => log.Add("b")); });
		Assert.Empty(log);
		PlayerLoop.Step(0.01f);
		Assert.Equal(new[] { "a" }, log);
		PlayerLoop.Step(0.01f);
		Assert.Equal(new[] { "a", "b" }, log);

		// The handler still sees the old context; it is gone once the frame ends.
		GameObject main = Game.Context, from = null, to = null;
		bool oldAlive = false;
		int events = 0;
		game.onContextChange += (o, n) => { events++; from = o; to = n; oldAlive = o != null; };
		GameObject fresh = game.toContext(0);
		Assert.True(from == main && oldAlive && to == fresh && Game.Context == fresh && fresh != main);
		Assert.Equal("ContextMain", fresh.name);
		Assert.Same(game.transform, fresh.transform.parent);
		Assert.True(main != null);
		PlayerLoop.Step(0.01f);
		Assert.True(main == null);

		// -1 only clears (no event); the next switch reports no old context.
		Assert.Null(game.toContext(-1));
		Assert.Null(Game.Context);
		Assert.Equal(1, events);
		GameObject back = game.toContext("ContextMain");
		Assert.True(events == 2 && from == null && to == back && Game.Context == back);
		PlayerLoop.Step(0.01f);
		Assert.True(fresh == null);
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void TieInWidgetsRunACallbackOncePerClickAndLetGoWhenDestroyed()
	{
		// A yes button bound to its dispatcher's "callback" and refilled on a timer, as a confirm's is.
		TieInDispatcher dispatcher = new GameObject("dispatcher").AddComponent<TieInDispatcher>();
		TieInCustom.PostProcess callback = new TieInCustom.PostProcess();
		Set(callback, "_prop1", "callback");
		TieInCustom yes = Rig<TieInCustom>("dispatcher", dispatcher, "_applyTo", TieInCustom.ApplyTo.ButtonCallback,
			"_postProcesses", new List<TieInCustom.PostProcess> { callback }, "_refreshRate", 0.5f);
		Button button = yes.gameObject.AddComponent<Button>();
		int said = 0;
		Dictionary<string, object> d = new Dictionary<string, object> { { "callback", (Action)(() => said++) } };
		dispatcher.dispatch(new TieIn.DataSource(d));
		Step(1.1f);
		dispatcher.dispatch(new TieIn.DataSource(d));
		button.onClick.Invoke();
		Assert.Equal(1, said);

		// A title on the same dispatcher, destroyed while the dispatcher lives on, is filled no more.
		TieInCustom.PostProcess title = new TieInCustom.PostProcess();
		Set(title, "_prop1", "title");
		TieInCustom label = Rig<TieInCustom>("dispatcher", dispatcher, "_postProcesses", new List<TieInCustom.PostProcess> { title });
		Text text = label.gameObject.AddComponent<Text>();
		d["title"] = "Sure?";
		dispatcher.dispatch(new TieIn.DataSource(d));
		UnityEngine.Object.Destroy(label);
		Step(0.1f);
		d["title"] = "Really?";
		dispatcher.dispatch(new TieIn.DataSource(d));
		Assert.Equal("Sure?", text.text);
		Assert.Null(PlayerLoop.LastError);
	}
}
