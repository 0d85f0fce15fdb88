using System;
using System.IO;
using Ralnorex.Paradigm;
using UnityEngine;
using Xunit;

// The start (J1): Game.Start runs BootStrap through every layer to the first context, offline.
public class BootTests : IDisposable
{
	readonly string _dir = Path.Combine(Path.GetTempPath(), "boot-" + Guid.NewGuid().ToString("N"));
	readonly string _oldPath = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
	readonly string _oldNet = Environment.GetEnvironmentVariable("UNITY_INTERNET");

	public BootTests()
	{
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", _dir);
		Environment.SetEnvironmentVariable("UNITY_INTERNET", "off");
		Scene.Reset();
	}

	public void Dispose()
	{
		Scene.Reset();
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", _oldPath);
		Environment.SetEnvironmentVariable("UNITY_INTERNET", _oldNet);
		Directory.Delete(_dir, true);
	}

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
		Assert.True(File.Exists(Path.Combine(_dir, "typeData.json")));
		Assert.Null(PlayerLoop.LastError);
	}
}
