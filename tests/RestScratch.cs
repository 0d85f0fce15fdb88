using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Xunit;
public class RestScratch : IDisposable
{
	readonly string _dir = Path.Combine(Path.GetTempPath(), "rs-" + Guid.NewGuid().ToString("N"));
	public RestScratch() { Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", _dir); Environment.SetEnvironmentVariable("UNITY_INTERNET", "off"); Scene.Reset(); }
	public void Dispose() { Scene.Reset(); Environment.SetEnvironmentVariable("UNITY_INTERNET", null); }
	public class Mod : MonoBehaviour { public UnityEvent dragged = new UnityEvent(); }
	[Fact]
	public void Drag()
	{
		Scene.Build();
		Assert.True(Scene.Run(() => BootStrap.Complete, 5), "" + PlayerLoop.LastError);
		var a = new GameObject("a"); var b = new GameObject("b"); b.transform.position = new Vector3(100, 0, 0);
		bool done = false;
		var ml = ParadigmML.Make("[{\"type\":\"cell\",\"rowSet\":\"stats\",\"rowKey\":\"collects\",\"column\":\"c\",\"operator\":\">=\",\"target\":2}]");
		new Dragigator(a, b, Resources.Load<GameObject>("shared/sharedArrow"), new Dragigator.DragTerminatorML(ml), () => done = true);
		for (int i = 0; i < 10; i++) PlayerLoop.Step(0.1f);
		var arrow = GameObject.Find("sharedArrow(Clone)");
		Console.WriteLine("arrow " + (arrow != null) + " " + (arrow != null ? arrow.transform.position.ToString() : "") + " done " + done);
		Game.Me["stats"].getOrCreate("collects")["c"] = 2;
		for (int i = 0; i < 3; i++) PlayerLoop.Step(0.1f);
		Console.WriteLine("done " + done + " arrow " + (GameObject.Find("sharedArrow(Clone)") != null));
		var m = new GameObject("m").AddComponent<Mod>();
		bool done2 = false;
		new Dragigator(a, b, Resources.Load<GameObject>("shared/sharedArrow"), new Dragigator.DragTerminatorEvent(m, "dragged"), () => done2 = true);
		PlayerLoop.Step(0.1f);
		m.dragged.Invoke();
		PlayerLoop.Step(0.1f);
		Console.WriteLine("done2 " + done2 + " arrow " + (GameObject.Find("sharedArrow(Clone)") != null));
		Console.WriteLine("LastError " + PlayerLoop.LastError);
	}
}
