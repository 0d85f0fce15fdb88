using Ralnorex.Paradigm;
using System;
using System.Collections.Generic;

public class User : ParadigmObject
{  	
	public User(string id,string type,ParadigmAuthority authority) : base(id,type,authority) {

	}

	internal void processPush(Dictionary<string, object> message, Action doneProcess)
	{
		doneProcess();
	}

	/// <summary>
	/// Runs its seeding only once per user, guarded by the "created" flag, so repeated create calls
	/// keep the existing balances.
	/// </summary>
	public override void create()
	{
	if(this["users"].getOrCreate(String.Empty).getInt("created") !=1)
		{
			UnityEngine.Debug.Log("Creating...");
			this["users"].getOrCreate(String.Empty)["created"] = 1;
			// The seed amount is stored as a string while the other currency amounts are ints;
			// keep each type as it is.
			this["currencies"].getOrCreate(1,1)["amount"] = "130"; //currency.seed is passed in as a string don't ask me why
			this["currencies"].getOrCreate(4,1)["amount"] = 1;   //currency.game is an int, go figure
			this["currencies"].getOrCreate(6,1)["amount"] = 25;	//currency.ipo_token is also apparently an int. so much for consistency
			// Uses getOrCreate for profile 1 first, so the plain indexer on the following lines
			// finds that entry.
			this["profiles"].getOrCreate(1)["max_games"] = 1;
			this["profiles"][1]["dps_mult"] = 1;
			this["profiles"][1]["dst_mult"] = 1;
			this["profiles"][1]["ipo_alert_seen"] = 0;
			this["profiles"][1]["last_promo"] = 0;
		}

	}



}
