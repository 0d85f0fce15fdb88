using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Modal framing: a modal made by its Make pops in on the Modal layer inside its blocker, closes on a
// blocker tap, and MonoModal.CloseAll() closes every open one.
public class ModalTests : SceneTest
{
	public ModalTests()
	{
		new GameObject("Canvas").AddComponent<CanvasScaler>();
		new GameObject("CanvasManager").AddComponent<CanvasManager>();
		// The modal prefab holds a ModalBlocker closing on a tap, as the game's modal prefabs do.
		Scene.Set(Resources.Load<GameObject>("modals/ModalMessage").AddComponent<ModalBlocker>(), "_closeOnBlockerTap", true);
	}

	[Fact]
	public void ModalPopsInAndClosesOnABlockerTap()
	{
		MonoModal modal = ModalMessage.Make("hello");
		GameObject blocker = modal.transform.parent.gameObject;
		Assert.Equal(new[] { modal }, MonoModal.OpenModals);
		Assert.Same(CanvasManager.GetLayer(CanvasManager.Layer.Modal), blocker.transform.parent);
		// It pops in while its blocker fades in.
		Step(0.05f);
		Assert.InRange(modal.transform.localScale.x, 0.01f, 0.9f);
		Step(0.35f);
		Assert.Equal(1, blocker.GetComponent<Image>().color.a);

		int closed = 0;
		MonoModal announced = null;
		int openWhenAnnounced = -1;
		Action<MonoModal> listener = m => { announced = m; openWhenAnnounced = MonoModal.OpenModals.Count; };
		modal.onClose += () => closed++;
		MonoModal.OnModalClose += listener;
		try { blocker.GetComponent<Button>().onClick.Invoke(); }
		finally { MonoModal.OnModalClose -= listener; }

		Assert.Equal(1, closed);
		Assert.Same(modal, announced);
		Assert.Equal(0, openWhenAnnounced);
		Step(0.5f);
		Assert.True(modal == null);
		Assert.True(blocker == null);
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void CloseAllClosesEveryOpenModal()
	{
		MonoModal first = ModalMessage.Make("one");
		MonoModal second = ModalMessage.Make("two", false);
		GameObject firstBlocker = first.transform.parent.gameObject;
		int closed = 0;
		first.onClose += () => closed++;
		second.onClose += () => closed++;

		MonoModal.CloseAll();

		Assert.Equal(2, closed);
		Assert.Empty(MonoModal.OpenModals);
		Step(0.5f);
		Assert.True(first == null && second == null);
		Assert.True(firstBlocker == null);
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void TutorialWaitingForNoModalsGoesOnWhenTheLastCloses()
	{
		MonoModal first = ModalMessage.Make("one");
		MonoModal second = ModalMessage.Make("two");
		bool done = false;
		new TutorialObject.TutorialStepWaitForNoModals(null).play(() => done = true);

		first.close();
		Assert.False(done);
		second.close();
		Assert.True(done);
	}
}
