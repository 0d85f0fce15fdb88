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
public class ServerTests : SceneTest
{
	// The server runs from the start: a test changes its tables before the boot.
	public ServerTests() { Online(); }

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
		Boot(true);

		GameServer.Account user = Assert.Single(Server.Users);
		Assert.Equal(user.Auth, ParadigmAuthorityServer.Singleton.auth);
		Assert.Equal(user.Id.ToString(), ParadigmAuthorityServer.Singleton.me.id);
		Assert.True(user.Platforms.ContainsKey("DeviceID"));
		string[] signedIn = { "CloudLoad", "PESaveKeys", "GetMe" };
		Assert.Equal(signedIn, Server.Received.Select(r => r.Command).Where(signedIn.Contains));
		Assert.All(Server.Received, r => Assert.True(r.SignatureOk));
		Assert.All(Server.Received.Where(r => signedIn.Contains(r.Command)), r => Assert.Equal(user.Auth, r.Fields["auth"]));
		Assert.Equal("en", user.Lang);
		Assert.Contains(Server.Received, r => r.Path.EndsWith("/en/json/en1"));
		Assert.Null(PlayerLoop.LastError);
	}

	[Fact]
	public void CloudSaveComesBackOnAReinstallsBoot()
	{
		Boot(true);
		Game.Me["currencies"][1, 1]["amount"] = "777000000000000000000";
		Game.Me["users"].getOrCreate(string.Empty)["cs_seq"] = 3;

		Assert.Equal(1, Reply(done => new ServerBase.CloudSave(0, done)).code);
		Assert.Equal(3, Server.Users[0].Sequence);

		Scene.Reset();
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Dir + "-reinstall");
		Boot(true);

		Assert.Equal("777000000000000000000", Game.Me["currencies"][1, 1]["amount"].ToString());
		Assert.Equal(3, Game.Me.valInt("cs_seq"));
		Assert.Single(Server.Users);
		// Once the device holds the server's sequence, a load leaves its data alone.
		Game.Me["currencies"][1, 1]["amount"] = "5";
		Assert.Equal(0, Reply(done => new ServerBase.CloudLoad(done)).code);
		Assert.Equal("5", Game.Me["currencies"][1, 1]["amount"].ToString());
	}

	[Fact]
	public void TypesGetCachableReplacesATableTheServerChanged()
	{
		JsonObject games = (JsonObject)Server.Types["games"];
		games["data"]["2"]["dps_base"] = "45";
		games["hash"] = "2";

		Boot(true);

		Assert.Equal("45", TypeSelect.Select("games", 2).getString("dps_base"));
		Assert.Equal("4", TypeSelect.Select("games", 1).getString("dps_base"));
		JsonNode cache = JsonNode.Parse(File.ReadAllText(Path.Combine(Dir, "typeData.json")));
		Assert.Equal("2", cache["type"]["games"]["hash"].ToString());
		Assert.Equal("45", cache["type"]["games"]["data"]["2"]["dps_base"].ToString());
		Assert.Equal("1", Server.Received.Single(r => r.Command == "TypesGetCachable").Fields["games_hash"]);
	}

	[Fact]
	public void ARequestAlteredAfterSigningIsRefusedToTheCaller()
	{
		Boot(true);
		using (HttpListener tamper = Tamper(Server.BaseUrl, "rating=4", "rating=5", out string url))
		{
			Hosts(url);
			ServerRequest reply = Reply(done => new ServerBase.RatingSave(4, done));

			Assert.Equal(0, reply.code);
			Assert.Equal("bad signature", reply.parsed["error"]);
			Assert.False(Server.Received.Last().SignatureOk);
			Assert.Equal(0, Server.Users[0].Rating);
			Hosts(Server.BaseUrl);
			// The queue goes on: the next request is sent and answered.
			Assert.Equal(1, Reply(done => new ServerBase.RatingSave(4, done)).code);
			Assert.Equal(4, Server.Users[0].Rating);
		}
		// A request sent again after a socket error is signed afresh.
		Hosts(null);
		ServerRequest.SOCKET_ERROR_CALLBACK = retry => { Hosts(Server.BaseUrl); retry(); };
		Assert.Equal(1, Reply(done => new ServerBase.RatingSave(3, done)).code);
		Assert.Equal(3, Server.Users[0].Rating);
	}

	[Fact]
	public void BootGoesOnFromBrokenCachesAndKeepsCachedTranslationsWhenTheirEndpointFails()
	{
		File.WriteAllText(Path.Combine(Dir, "typeData.json"), "{\"type\":{\"games\":");
		PlayerPrefs.SetString("curLang", "es");
		Environment.SetEnvironmentVariable("UNITY_HOSTS", "game-server.example=" + Server.BaseUrl);
		Scene.Build();
		Assert.True(Run(() => BootStrap.Complete && Game.Context != null, 20), "" + PlayerLoop.LastError);

		Assert.Equal("4", TypeSelect.Select("games", 1).getString("dps_base"));
		Assert.NotNull(JsonNode.Parse(File.ReadAllText(Path.Combine(Dir, "typeData.json")))["type"]["games"]);
		Assert.Equal("Música sí", Stringuistics.Get("ModalOptions", "music_on"));
		Assert.Equal("Acción", TypeSelect.Select("genres", 1).getString("name"));

		// A broken translations cache: the endpoint's strings replace it.
		File.WriteAllText(Path.Combine(Dir, "stringuistics.es.json"), "{\"actual_data\":");
		Scene.Reset();
		Boot(true);
		Assert.Equal("Música sí", Stringuistics.Get("ModalOptions", "music_on"));
		Assert.Null(PlayerLoop.LastError);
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
