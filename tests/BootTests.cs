using System.IO;
using Ralnorex.Paradigm;
using UnityEngine;
using Xunit;

// The start: Game.Start runs BootStrap through every layer to the first context, offline.
public class BootTests : SceneTest
{
	[Fact]
	public void StartRunsEveryLayerToTheFirstContext()
	{
		int layers = 0;
		SharedLoading loading = null;
		BootStrap.OnBegin += () => loading = UnityEngine.Object.FindObjectOfType<SharedLoading>();
		BootStrap.OnLayerComplete += () => layers++;
		Scene.Build();

		Assert.True(Scene.Run(() => BootStrap.Complete, 5), "" + PlayerLoop.LastError);

		Assert.Equal(5, layers);
		Assert.NotNull(loading);
		Assert.False(loading);
		Assert.Equal("ContextMain", Game.Context.name);
		Assert.NotNull(Game.Context.GetComponent<PromoManager>());
		Assert.Equal("130", Game.Me["currencies"]["1|1"].getString("amount"));
		Assert.Equal(new[] { "en", "es" }, Stringuistics.AllowableLanguages);
		Assert.Equal("Music On", Stringuistics.Get("ModalOptions", "music_on"));
		Assert.True(File.Exists(Path.Combine(Dir, "typeData.json")));
		Assert.Null(PlayerLoop.LastError);
	}
}
