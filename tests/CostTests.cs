using System.Collections.Generic;
using MiniJSON;
using Ralnorex.Paradigm;
using UnityEngine;
using Xunit;

// Costs and requirements, through the type tables and the signed-in player.
public class CostTests : SceneTest
{
	// Studio 1 as the type data holds it: a cost in cash (currency 1) of the profile, doubling per
	// game, a build time, and a requirement of one game of the profile.
	const string TypeData = @"{
		""studios"": {""hash"": ""h"", ""data"": {""1"": {""id"": 1,
			""cost_func"": ""[{\""type\"":\""currency\"",\""typeId\"":1,\""rarity\"":\""%VAR1%\"",\""amount\"":\""1500000*2^(x-1)\""}]"",
			""time_func"": ""3600+60*x+5"",
			""req_func"": ""[{\""type\"":\""rowSet\"",\""rowSet\"":\""games\"",\""test\"":\""count\"",\""where\"":[{\""column\"":\""profile\"",\""operator\"":\""=\"",\""value\"":\""%VAR1%\""}],\""operator\"":\"">=\"",\""value\"":1}]""}}}
	}";

	public CostTests()
	{
		// Registered as TypeDataLoader registers the server's type data.
		Dictionary<string, object> tables = Json.Deserialize(TypeData) as Dictionary<string, object>;
		foreach (KeyValuePair<string, object> pair in tables)
		{
			Dictionary<string, object> table = pair.Value as Dictionary<string, object>;
			Paradigm.GetAuthority(Paradigm.AuthorityType.Server).typeSelect.register(pair.Key,
				new TypeTable(pair.Key, table["data"] as Dictionary<string, object>, table["hash"].ToString()));
		}
		// The scene's Game object, kept from starting the boot.
		Game.Singleton = new GameObject("Game").AddComponent<Game>();
		Game.Singleton.enabled = false;
		SignIn();
	}

	static ParadigmRow Cash
	{
		get { return Game.Me["currencies"]["1|1"]; }
	}

	[Fact]
	public void StudioCostIsPricedByLevelAndChargedFromTheProfilesCash()
	{
		TypeRow studio = TypeSelect.Select("studios", 1);
		CostML<BigInteger> first = studio.getCostML<BigInteger>("cost_func", 1, profileId: 1);
		CostML<BigInteger> third = CostML<BigInteger>.Make(studio.getString("cost_func"), 3, profileId: 1);
		Assert.Equal("1500000", first.absoluteTarget.ToString());
		Assert.Equal("6000000", third.absoluteTarget.ToString());

		// The new player's seed cash (130) affords neither, until the cash row grows.
		int progress = 0;
		third.activateEvents();
		third.OnProgress += c => progress++;
		Assert.False(first.canAfford);
		Cash["amount"] = new BigInteger("6000000");
		Assert.True(progress > 0);
		Assert.True(first.canAfford);
		Assert.True(third.canAfford);
		Assert.Equal(4, first.affordCount);

		third.charge();
		Assert.Equal("0", Cash.getString("amount"));
		Assert.False(first.canAfford);
		first.pay();
		Assert.Equal("1500000", Cash.getString("amount"));
		Assert.True(first.canAfford);
		Assert.False(third.canAfford);

		// A leaf hands itself out as any of its cost types; a similar token merged in after the
		// target was read adds its amount.
		Assert.Same(first.getToken(0), first.getToken(0).getTokenCasted<CostMLLeaf<BigInteger>>(0));
		first.getTokenCasted<CostMLCurrency<BigInteger>>(0).merge(third.getTokenCasted<CostMLCurrency<BigInteger>>(0));
		Assert.Equal("7500000", first.absoluteTarget.ToString());
		Assert.False(first.canAfford);
	}

	[Fact]
	public void PlainAmountsStayExactAndOtherProfilesPayFromTheirOwnCash()
	{
		CostML<BigInteger> big = CostML<BigInteger>.Make(
			"[{\"type\":\"currency\",\"typeId\":1,\"rarity\":\"%VAR1%\",\"amount\":\"123456789012345678901234567890\"}]", 1, profileId: 2);
		Assert.Equal("123456789012345678901234567890", big.absoluteTarget.ToString());
		Game.Me["currencies"].getOrCreate(1, 2)["amount"] = "123456789012345678901234567890";
		Assert.True(big.canAfford);
		big.charge();
		Assert.Equal("0", Game.Me["currencies"]["1|2"].getString("amount"));
		Assert.Equal("130", Cash.getString("amount"));
	}

	[Fact]
	public void RequirementsTurnTrueAsThePlayersRowsChange()
	{
		// Tutorial's wait for five collects.
		CostML<BigInteger> collects = CostML<BigInteger>.Make("[{\"type\":\"row\",\"rowSet\":\"stats\",\"rowKey\":\"collects\",\"column\":\"c\",\"operator\":\">=\",\"value\":5}]");
		bool met = false;
		collects.activateEvents();
		collects.OnProgress += c => met = c.canAfford;
		// The same rule as a ParadigmML cell whose target is a function of the level: 2*3.
		ParadigmML six = ParadigmML.Make("[{\"type\":\"cell\",\"rowSet\":\"stats\",\"rowKey\":\"collects\",\"column\":\"c\",\"operator\":\">=\",\"target\":\"2*x\"}]", 3);
		Assert.False(collects.canAfford);
		Assert.False(six.canAfford<int>());

		Game.Me["stats"].getOrCreate("collects")["c"] = 5;
		Assert.True(met);
		Assert.True(collects.canAfford);
		Assert.False(six.canAfford<int>());
		Game.Me["stats"]["collects"]["c"] = 6;
		Assert.True(six.canAfford<int>());

		// A requirement is checked, never charged.
		collects.charge();
		Assert.Equal(6, Game.Me["stats"]["collects"].getInt("c"));
	}
}
