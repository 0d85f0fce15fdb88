using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using Ralnorex.Paradigm;
using UnityEngine;
using Xunit;

// The game against its server (the stand-in, in-process): the online boot's sign-in, cloud save and load, the type
// table refresh, and a refused request, through the game's own ServerBase commands and authorities.
public class ServerTests : IDisposable
{
	readonly string _dir = Path.Combine(Path.GetTempPath(), "server-" + Guid.NewGuid().ToString("N"));
	readonly string[] _env = { "UNITY_PERSISTENT_DATA_PATH", "UNITY_INTERNET", "UNITY_HOSTS" };
	readonly string[] _old;
	readonly GameServer _server = GameServer.Start(0, Path.Combine(Application.dataPath, "Resources"));

	public ServerTests()
	{
		_old = _env.Select(Environment.GetEnvironmentVariable).ToArray();
		Environment.SetEnvironmentVariable("UNITY_INTERNET", null);
		Hosts(_server.BaseUrl);
		Scene.Reset();
	}

	public void Dispose()
	{
		Scene.Reset();
		_server.Stop();
		for (int i = 0; i < _env.Length; i++) Environment.SetEnvironmentVariable(_env[i], _old[i]);
		foreach (string d in Directory.GetDirectories(Path.GetTempPath(), Path.GetFileName(_dir) + "*")) Directory.Delete(d, true);
	}

	static void Hosts(string url)
	{
		Environment.SetEnvironmentVariable("UNITY_HOSTS", "game-server.example=" + url + ",stringuistics.io=" + url);
	}

	// Builds the scene and boots online to the first context, the save folder named by run (a new one is a reinstall).
	void Boot(string run = "")
	{
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", _dir + run);
		Scene.Build();
		Assert.True(Run(() => BootStrap.Complete && Game.Context != null), "" + PlayerLoop.LastError);
	}

	// Frames of game time, each waiting a little real time too (the game gives up on a reply after 15 s of frames).
	static bool Run(Func<bool> done, float seconds = 30)
	{
		return Scene.Run(() => { Thread.Sleep(5); return done(); }, seconds);
	}

	static ServerRequest Reply(Action<Action<ServerRequest>> send)
	{
		ServerRequest reply = null;
		send(r => reply = r);
		Assert.True(Run(() => reply != null), "no reply");
		return reply;
	}

	[Fact]
	public void OnlineBootSignsInAndSendsEveryCommandAsThatUser()
	{
		Boot();

		GameServer.Account user = Assert.Single(_server.Users);
		Assert.Equal(user.Auth, ParadigmAuthorityServer.Singleton.auth);
		Assert.Equal(user.Id.ToString(), ParadigmAuthorityServer.Singleton.me.id);
		Assert.True(user.Platforms.ContainsKey("DeviceID"));
		string[] signedIn = { "CloudLoad", "PESaveKeys", "GetMe" };
		Assert.Equal(signedIn, _server.Received.Select(r => r.Command).Where(signedIn.Contains));
		Assert.All(_server.Received, r => Assert.True(r.SignatureOk));
		Assert.All(_server.Received.Where(r => signedIn.Contains(r.Command)), r => Assert.Equal(user.Auth, r.Fields["auth"]));
		Assert.Equal("en", user.Lang);
		Assert.Contains(_server.Received, r => r.Path.EndsWith("/en/json/en1"));
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void CloudSaveComesBackOnAReinstallsBoot()
	{
		Boot();
		Game.Me["currencies"][1, 1]["amount"] = "777000000000000000000";
		Game.Me["users"].getOrCreate(string.Empty)["cs_seq"] = 3;

		Assert.Equal(1, Reply(done => new ServerBase.CloudSave(0, done)).code);
		Assert.Equal(3, _server.Users[0].Sequence);

		Scene.Reset();
		Boot("-reinstall");

		Assert.Equal("777000000000000000000", Game.Me["currencies"][1, 1]["amount"].ToString());
		Assert.Equal(3, Game.Me.valInt("cs_seq"));
		Assert.Single(_server.Users);
		// Once the device holds the server's sequence, a load leaves its data alone.
		Game.Me["currencies"][1, 1]["amount"] = "5";
		Assert.Equal(0, Reply(done => new ServerBase.CloudLoad(done)).code);
		Assert.Equal("5", Game.Me["currencies"][1, 1]["amount"].ToString());
	}

	[Fact]
	public void TypesGetCachableReplacesATableTheServerChanged()
	{
		JsonObject games = (JsonObject)_server.Types["games"];
		games["data"]["2"]["dps_base"] = "45";
		games["hash"] = "2";

		Boot();

		Assert.Equal("45", TypeSelect.Select("games", 2).getString("dps_base"));
		Assert.Equal("4", TypeSelect.Select("games", 1).getString("dps_base"));
		JsonNode cache = JsonNode.Parse(File.ReadAllText(Path.Combine(_dir, "typeData.json")));
		Assert.Equal("2", cache["type"]["games"]["hash"].ToString());
		Assert.Equal("45", cache["type"]["games"]["data"]["2"]["dps_base"].ToString());
		Assert.Equal("1", _server.Received.Single(r => r.Command == "TypesGetCachable").Fields["games_hash"]);
	}

	[Fact]
	public void ARequestAlteredAfterSigningIsRefusedToTheCaller()
	{
		Boot();
		using (HttpListener tamper = Tamper(_server.BaseUrl, "rating=4", "rating=5", out string url))
		{
			Hosts(url);
			ServerRequest reply = Reply(done => new ServerBase.RatingSave(4, done));

			Assert.Equal(0, reply.code);
			Assert.Equal("bad signature", reply.parsed["error"]);
			Assert.False(_server.Received.Last().SignatureOk);
			Assert.Equal(0, _server.Users[0].Rating);
			Hosts(_server.BaseUrl);
			// The queue goes on: the next request is sent and answered.
			Assert.Equal(1, Reply(done => new ServerBase.RatingSave(4, done)).code);
			Assert.Equal(4, _server.Users[0].Rating);
		}
	}

	// A network path that changes a field of the signed form, then forwards it to the server.
	static HttpListener Tamper(string target, string from, string to, out string url)
	{
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add(url + "/");
		listener.Start();
		new Thread(() =>
		{
			using HttpClient client = new HttpClient();
			while (true)
			{
				HttpListenerContext c;
				try { c = listener.GetContext(); } catch (Exception) { return; }
				string body = new StreamReader(c.Request.InputStream).ReadToEnd().Replace(from, to);
				StringContent form = new StringContent(body, Encoding.UTF8, "application/x-www-form-urlencoded");
				byte[] reply = client.PostAsync(target + c.Request.Url.AbsolutePath, form).Result.Content.ReadAsByteArrayAsync().Result;
				c.Response.OutputStream.Write(reply, 0, reply.Length);
				c.Response.Close();
			}
		}) { IsBackground = true }.Start();
		return listener;
	}
}
