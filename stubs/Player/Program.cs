// Stand-in for the Unity player: builds the scene (Scene.cs), steps frames in real time (about 30 a second)
// until stopped or for the seconds given, then sends OnApplicationQuit. Console output is the log.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		double seconds = 0;
		bool server = true;
		foreach (string a in args)
		{
			if (a == "--no-server") server = false;
			else if (!double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
			{
				Console.WriteLine("usage: Player [seconds] [--no-server]   (env UNITY_INTERNET=off, UNITY_PERSISTENT_DATA_PATH)");
				return 2;
			}
		}

		// The game server stand-in on a free loopback port; the game keeps its URLs, UNITY_HOSTS maps them here.
		GameServer gameServer = null;
		if (server && Application.internetReachability != NetworkReachability.NotReachable)
		{
			gameServer = GameServer.Start();
			gameServer.Verbose = true;
			Environment.SetEnvironmentVariable("UNITY_HOSTS", "game-server.example=" + gameServer.BaseUrl + ",stringuistics.io=" + gameServer.BaseUrl);
			Console.WriteLine("Player: game server stand-in at " + gameServer.BaseUrl);
		}
		Console.WriteLine("Player: internet " + Application.internetReachability + ", data in " + Application.persistentDataPath);

		bool stop = false;
		Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop = true; };
		using PosixSignalRegistration term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop = true; });

		// The boot's events have no subscriber in the game; the player logs them.
		int layers = 0, layer = 0;
		SharedLoading loading = null;
		BootStrap.OnBegin += () =>
		{
			layers = BootStrap.Singleton.layerCount;
			loading = UnityEngine.Object.FindObjectOfType<SharedLoading>();
			Console.WriteLine("BootStrap: begin, " + layers + " layers" + (loading ? ", loading overlay made" : ""));
		};
		BootStrap.OnLayerComplete += () => Console.WriteLine("BootStrap: layer " + ++layer + "/" + layers);
		BootStrap.OnOperationsChanged += ops => Console.WriteLine("BootStrap: running [" + string.Join(", ", ops) + "]");
		BootStrap.OnComplete += () => Console.WriteLine("BootStrap.OnComplete");

		Game game = Scene.Build();
		game.onContextChange += (from, to) => Console.WriteLine("Game: context " + (to ? to.name : "none"));

		Stopwatch clock = Stopwatch.StartNew();
		double last = 0;
		while (!stop && (seconds <= 0 || last < seconds))
		{
			double now = clock.Elapsed.TotalSeconds;
			PlayerLoop.Step((float)(now - last));
			last = now;
			if (loading is object && !loading)
			{
				Console.WriteLine("Player: loading overlay disposed");
				loading = null;
			}
			int wait = (int)((now + 1 / 30.0 - clock.Elapsed.TotalSeconds) * 1000);
			if (wait > 0) Thread.Sleep(wait);
		}

		Console.WriteLine("Player: quit");
		PlayerLoop.Quit();
		if (gameServer != null) gameServer.Stop();
		return 0;
	}
}
