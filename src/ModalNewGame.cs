/*
 * Lets the player name a new game, pick genre, studio and boosts, see its cost, then create it.
 * setup picks a random name and dispatches an empty data source. Start then selects a genre and
 * studio 1, and each studio or boost change recomputes the shown time and money. tabCreate charges
 * the studio cost, or hands it to ResolveCurrency, then builds the games row with stats scaled by
 * studio factors and a random leader, closes and schedules a notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using Assets.Scripts;

using Ralnorex;
using Ralnorex.Paradigm;
using DG.Tweening;

using static TieIn;

public class ModalNewGame : MonoModal {
	
    [SerializeField]
	private InputField _gameName;
    [SerializeField]
	private Text _dollarCost;
    [SerializeField]
	private Text _timeCost;

	private int _genre = 1;
	private int _studio = 1;
	private int _profileId = 1;

	private Dictionary<int,bool> _boosts = new Dictionary<int, bool>();		

	public static GameObject Make ( int profile = 1 )
	{
    	var go = Helpers.create ( "modals/ModalNewGame" );
		go.GetComponent<ModalNewGame>().setup( profile );
		
		return go;
	}

	void setup ( int profile )
	{
		_profileId = profile;
		tapRandomName();
		
		Dictionary<string,object> d = new Dictionary<string,object>();
		GetComponent<TieInDispatcher>().dispatch( new DataSource( d ) );
	}

	void Awake()
	{

	}

	void Start()
	{

		// A profile's first game always gets genre 1; later games get a random genre.
		if ( Game.Me["games"].count > 0 )
		{
			tapGenre( TypeSelect.Select("genres").random().id );
		}
		else
		{
			tapGenre(1);
		}

		tapStudio( 1) ;
	}

	public void tapRandomName()
	{
		_gameName.text = TypeSelect.Select("game_names").random().getString("name");
	}

	public void tapGenre( int id )
	{
		_genre =  id;

		// Every ChickletGenre under this modal receives the chosen id.
		foreach ( ChickletGenre g in GetComponentsInChildren<ChickletGenre>() )
		{
			g.setCheckmark( id );
		}
	}

	public void tapStudio( int id )
	{
		_studio = id;

		foreach ( ChickletStudio g in GetComponentsInChildren<ChickletStudio>() )
		{
			g.setStudio( _studio );
		}

		updateTotalCosts();
	}

	public void tabCreate ()
	{
		// first find out the amount we need to pay for the game ( also find out if we can afford it )
		int id = Game.Me["games"].where("profile_id","=",_profileId).count + 1;
		// The new game's id is one past the profile's game count, so two existing games give id 3;
		// it picks the games type row and feeds the cost and time functions.
		TypeRow gameType = TypeSelect.Select( "games", id );
		TypeRow studio = TypeSelect.Select( "studios", _studio );

		CostML<BigInteger> cost = studio.getCostML<BigInteger>( "cost_func", id, null, _profileId );
		int time = studio.runFunctionInt( "time_func", id );

		// check to see if we can afford it
		if ( !cost.canAfford )
		{
			// ResolveCurrency is given tabCreate itself as its callback.
			new ResolveCurrency( cost, tabCreate );
		}
		else
		{
			// charge for the game
			cost.charge();

			// now find out which boosts were selected
			List<int> boosts = new List<int>( _boosts.Keys );

			Dictionary<string,object> d = new Dictionary<string,object>();

			// now create the game
			d["studio"] = _studio;
			d["dd_level"] = 1;
			d["genre"] = _genre;

			BigInteger dpsBase = new BigInteger(gameType.getString("dps_base"));
			// Studio factors become thousandths so scaling stays in BigInteger: 1.25 becomes 1250,
			// and a base of 4000 becomes 4000*1250/1000 = 5000. The ulong conversion rounds to a
			// whole thousandth, the division truncates, and a negative factor makes Convert throw.
			BigInteger dpsBaseFactor = new BigInteger( Convert.ToUInt64(studio.getFloat("dps_base_factor") * 1000) );

			dpsBase = (dpsBase * dpsBaseFactor) / (BigInteger)1000;

			d["dps_base"] = dpsBase;
			
			// dst_base and dps_incr use the same thousandths scaling with their own studio
			// factors.
			BigInteger dstBase = new BigInteger(gameType.getString("dst_base"));
			BigInteger dstBaseFactor = new BigInteger( Convert.ToUInt64(studio.getFloat("dst_base_factor") * 1000) );

			dstBase = (dstBase * dstBaseFactor) / (BigInteger)1000;
			
			d["dst_base"] = dstBase;

			BigInteger dpsIncr = new BigInteger(gameType.getString("dps_incr"));
			BigInteger dpsIncrFactor = new BigInteger( Convert.ToUInt64(studio.getFloat("dps_incr_factor") * 1000) );

			dpsIncr = (dpsIncr * dpsIncrFactor) / (BigInteger)1000;

			d["dps_incr"] = dpsIncr;

			d["dps_mult"] = 1.0f;
			d["dst_mult"] = 1.0f;
			d["create_time"] = ServerTime.getAccurate();
			d["version"] = 1;

			d["create_time_cost"] = time;

			d["profile_id"] = _profileId;

			d["game_name"] = _gameName.text;
			d["state"] = "dev";
			d["show_hierarchy"] = 1;
			d["dd_enabled"] = 0;

			TypeRow leader = TypeSelect.Select("leader_flats").random();
			d["leader_flat"] = leader.getString("flat");

			string leaderName;

			// The first name follows the flat's male flag. The nickname and last name come from
			// separate random rows, giving First "Nick" Last.
			if ( leader.getInt("male") == 1 )
			{
				leaderName = TypeSelect.Select("leader_names").random().getString("first_name_male");
			}
			else
			{
				leaderName = TypeSelect.Select("leader_names").random().getString("first_name_female");
			}

			leaderName += " \"" + TypeSelect.Select("leader_names").random().getString("nick_name") + "\" ";
			leaderName += TypeSelect.Select("leader_names").random().getString("last_name");

			d["leader_name"] = leaderName;

			// because we need to know the id of the game, we need to pass this in as an instance
			ParadigmRow newGame = Game.Me["games"].create(d, _profileId, id );

			// The schedule callback writes the returned notifId onto the captured new game row,
			// not onto this modal.
			close();

			new ServerBase.NotifSchedule( 2, time, new Dictionary<string,object>{ {"G",_gameName.text} }, s => { newGame["notif"] = s.parsed["notifId"]; } );
		}
	}

	/// <summary>
	/// Unchecking stores false rather than removing the key.
	/// </summary>
	public void boostChanged( int boost, bool isChecked )
	{
		// the box is checked
		_boosts[boost] = isChecked;
		updateTotalCosts();
	}

	private void updateTotalCosts()
	{
		int time = 0;
		// count is the number of the game being priced, one past the existing count. The time
		// function's result is rounded up, so 12.2 shows as 13.
		int count = Game.Me["games"].where( "profile", ParadigmRowSet.Operator.Equals, _profileId ).count + 1;

		time += Mathf.CeilToInt( Ralnorex.Paradigm.Functions.run( TypeSelect.Select("studios", _studio).getString("time_func"), count ) );

		// the amount to buy a new game is governed by the studio selected and the amount of games we currently own.
		CostML<BigInteger> cost = CostML<BigInteger>.Make( TypeSelect.Select("studios",_studio).getString("cost_func"), count, null, _profileId );

		_timeCost.text = Helpers.TimeToHuman( time );
		// Only the first cost token's target is shown, prefixed with "x".
		_dollarCost.text = "x" + Helpers.NumberToHuman( cost.getToken(0).absoluteTarget.ToString() );
	}

	private void afterCreate( ServerRequest obj )
	{
		close();
	}

	public int profile
	{
		get { return _profileId; }
	}

}
