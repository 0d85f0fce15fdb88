using System.Collections.Generic;
using System.IO;
using Ralnorex.Paradigm;
using UnityEngine;
using Xunit;

// The player's data and the type tables, through the device sign-in, the row sets, the save file and the type data loader.
public class DataLayerTests : SceneTest
{
	[Fact]
	public void FreshDeviceSignInSeedsThePlayer()
	{
		User me = SignIn();

		Assert.Equal(1, me["users"][string.Empty].getInt("created"));
		Assert.IsType<BigInteger>(me["currencies"][1, 1]["amount"]);
		Assert.Equal("130", me["currencies"]["1|1"]["amount"].ToString());
		Assert.Equal("25", me["currencies"].get(6, 1)["amount"].ToString());
		Assert.Equal(1, me["profiles"][1].getInt("max_games"));
		Assert.Equal(3, me["currencies"].count);
	}

	[Fact]
	public void RowsChangeThroughIndexerGetOrCreateAndWhere()
	{
		ParadigmRowSet games = SignIn()["games"];
		List<ParadigmRow> added = new List<ParadigmRow>(), updated = new List<ParadigmRow>();
		games.onAdd += added.Add;
		games.onUpdate += updated.Add;

		ParadigmRow game = games.getOrCreate(1, 2);
		game["dps_base"] = "12345678901234567890";
		game["state"] = "live";
		games.getOrCreate("1|3")["state"] = "dev";

		Assert.Same(game, games["1|2"]);
		Assert.Same(game, games.getOrCreate(1, 2));
		Assert.Null(games[1, 4]);
		Assert.IsType<BigInteger>(game["dps_base"]);
		Assert.Equal("12345678901234567890", game["dps_base"].ToString());
		Assert.Equal(2, added.Count);
		Assert.Equal(new[] { game, game, added[1] }, updated);
		Assert.Same(game, games.where("state", ParadigmRowSet.Operator.Equals, "live").first);
		Assert.Equal(2, games.where("profile", "=", 1).count);
		Assert.Same(added[1], games.where("profile", "=", 1).where("type", ">", 2).first);

		games.delete(game);
		Assert.Null(games[1, 2]);
		Assert.Equal(1, games.count);
	}

	[Fact]
	public void FlushedDataComesBackInANewRun()
	{
		User me = SignIn();
		me["currencies"][1, 1]["amount"] = "999999999999999999999";
		me["stats"].getOrCreate("sessions")["c"] = 7;
		Paradigm.OnApplicationQuit();

		Scene.Reset(); // a new run: no authorities, nothing in memory
		User again = SignIn();

		Assert.NotSame(me, again);
		Assert.IsType<BigInteger>(again["currencies"][1, 1]["amount"]);
		Assert.Equal("999999999999999999999", again["currencies"][1, 1]["amount"].ToString());
		Assert.Equal(7, again["stats"]["sessions"].getInt("c"));
		Assert.Equal(3, again["currencies"].count);
	}

	[Fact]
	public void ChangesAreWrittenWithoutAFlushWhileTheGameRuns()
	{
		User me = SignIn();
		Game game = new GameObject("Game").AddComponent<Game>();
		game.enabled = false;
		Game.Singleton = game;

		me["stats"].getOrCreate("collects")["c"] = 3;
		Scene.Run(() => false, 2);

		Scene.Reset();
		Assert.Equal(3, SignIn()["stats"]["collects"].getInt("c"));
	}

	[Fact]
	public void TypeDataLoaderLoadsTablesThatSelectFinds()
	{
		File.WriteAllText(Path.Combine(Dir, "typeData.json"),
			"{\"type\":{\"games\":{\"hash\":\"h1\",\"data\":{" +
			"\"2\":{\"name\":\"Pong\",\"dps_base\":\"50\"},\"3\":{\"name\":\"Tetris\",\"dps_base\":\"400\"}}}},\"defs\":{}}");
		bool loaded = false;
		new TypeDataLoader(() => loaded = true);

		Assert.True(loaded);
		Assert.Equal("Tetris", TypeSelect.Select("games", 3).getString("name"));
		Assert.Equal(2, TypeSelect.Select("games", "2").id);
		Assert.Equal(3, TypeSelect.Select("games").where("dps_base", 100, ">=").first.id);
		Assert.Equal(2, TypeSelect.Select("games").where("name", ParadigmRowSet.Operator.Equals, "Pong").first.id);
		Assert.Null(TypeSelect.Select("games", 9));
		Assert.Equal("h1", TypeSelect.DefaultTypeSelect.select("games").hash);
		// A player's row reads the columns it lacks from its type row.
		Assert.Equal("Pong", SignIn()["games"].getOrCreate(1, 2).getString("name"));
	}
}
