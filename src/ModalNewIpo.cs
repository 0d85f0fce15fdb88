/*
 * Turns all of a profile's games into a new IPO row, resets the profile and plays a sendoff.
 * tapPressCreate derives the IPO dps from the games, creates the ipos row, deletes the games,
 * resets currencies and saves. It then hides this modal and destroys the game list chicklets one
 * at a time with delays. SharedLaunch shows the release, and finish moves to the portfolio context
 * on close.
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

public class ModalNewIpo : MonoModal {
	
    [SerializeField]
	private InputField _companyName;
	[SerializeField]
	private InputField _symbol;

	private bool _pressed;
	private ParadigmRow _lastIpo;
	private ScrollRect _rect;

	private int _genre = 1;
	private int _studio = 1;
	private int _profileId = 1;

	public static GameObject Make ( int profile = 1 )
	{
    	var go = Helpers.create ( "modals/ModalNewIpo" );
		go.GetComponent<ModalNewIpo>().setup( profile );
		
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

	}

	public void tapRandomName()
	{
		var row = TypeSelect.Select("companies").random();
		_companyName.text = row.getString("name");
		_symbol.text = row.getString("symbol");
	}

	public void tapPressCreate ()
	{
		// _pressed is never cleared, so later taps on this instance do nothing.
		if ( _pressed )
		{
			return;
		}

		_pressed = true;

		Dictionary<string,object> d = new Dictionary<string,object>();

		BigInteger totalDps = new BigInteger();

		ParadigmRowSet games = Game.Me["games"].where("profile_id","=",_profileId);
		foreach( ParadigmRow g in games )
		{
			// Each game's dps_mult is applied in thousandths: base 5000 with mult 1.5 adds
			// 5000*1500/1000 = 7500.
			totalDps += g.get<BigInteger>("dps_base") * (int)(g.get<float>("dps_mult") * 1000 ) / 1000;
		}

		// The IPO dps is the cube of the total's digit count, not the total: 7500 has 4 digits and
		// gives 64, and a zero total gives 1.
		double ipoDps = totalDps.ToString().Length;
		ipoDps = Math.Pow( ipoDps, 3 );

		// The first IPO always gets upgrade 1. Later ones draw from 1 to the ipo_upgrades row
		// count, since the int Range excludes its upper bound.
		int upgradeId = Game.Me["ipos"].count == 0 ? 1 : UnityEngine.Random.Range( 0, TypeSelect.Select("ipo_upgrades").count ) + 1;

		d["dps"] = new BigInteger( ipoDps.ToString() );
		d["create_time"] = ServerTime.getAccurate();
		d["upgrade"] = upgradeId;
		d["upgrade_count"] = 0;
		d["company_name"] = _companyName.text;
		d["company_symbol"] = _symbol.text;
		d["games"] = games.count;
		d["show_hierarchy"] = 1;
		d["last_collect"] = ServerTime.get();

		TypeRow flat = TypeSelect.Select("ceo_flats").random();
		d["ceo_flat"] = flat.getString("flat");

		string ceoName;

		if ( flat.getInt("male") == 1 )
		{
			ceoName = TypeSelect.Select("ceo_names").random().getString("first_name_male");
		}
		else
		{
			ceoName = TypeSelect.Select("ceo_names").random().getString("first_name_female");
		}

		d["ceo_name"] = ceoName + " " + TypeSelect.Select("ceo_names").random().getString("last_name");


		// The new row's id is one past the IPO count before creation.
		_lastIpo = Game.Me["ipos"].create( d, _profileId, Game.Me["ipos"].count + 1 );

		ParadigmRowSet deleteGames = Game.Me["games"].where("profile_id","=",_profileId);

		foreach( ParadigmRow g in deleteGames )
		{
			Game.Me["games"].delete( g );
		}

		// For the tutorial - maintain max games amount on the profile
		Game.Me["profiles"][new object[]{_profileId}]["max_games"] = 1;

		Game.Me["currencies"].getOrCreate( new object[]{1,_profileId} )["amount"] = "130";

		// Currency 2 is granted only when this is the profile's first IPO.
		if ( Game.Me["ipos"].count == 1 )
		{
			Game.Me["currencies"].getOrCreate( new object[]{2,_profileId} )["amount"] = "10000";
		}

		new ServerBase.CloudSave( 1 );

		MonoTray tray = Helpers.findByPath( "screen/scrollView/mask/container/gameList/list" ).GetComponent<MonoTray>();

		List<GameObject> children = new List<GameObject>();

		foreach ( Transform t in tray.chicklets )
		{
			children.Add( t.gameObject );
		}

		// Reversed so destruction starts from the last chicklet in the tray.
		children.Reverse();

		// Alpha 0 hides the modal while it stays alive to run the delayed chain.
		gameObject.GetComponent<CanvasGroup>().alpha = 0;

		_rect = Helpers.findByPath("screen/scrollView").GetComponent<ScrollRect>();

		destroyChicklets( children );

		// now get rid of our games
	}

	/// <summary>
	/// Each round scrolls to the bottom and plays a sound. After 0.2 s it explodes cash at the
	/// first remaining chicklet, and after 0.4 s more destroys it and recurses. An empty list goes
	/// straight to the launch.
	/// </summary>
	private void destroyChicklets( List<GameObject> chicklets )
	{
		if ( chicklets.Count > 0 )
		{
			_rect.verticalNormalizedPosition = 0;
			SoundPlayer.PlaySound( "payoutShort" );
			Game.Singleton.DelayedCallback( () => { playEffect( chicklets ); }, 0.2f );
		}
		else
		{
			beginAnimation();
		}
	}

	private void playEffect ( List<GameObject> chicklets )
	{
		new CashExplosion( _rect.gameObject, chicklets[0].transform.position, "flats/currencies/diamonds", 9 );
		Game.Singleton.DelayedCallback( () => { destroyChicklet( chicklets ); }, 0.4f );
	}

	private void destroyChicklet ( List<GameObject> chicklets )
	{
		 UnityEngine.Object.Destroy( chicklets[0] );
		 chicklets.RemoveAt(0);

		 destroyChicklets( chicklets );
	}

	private void beginAnimation()
	{
		// now open the launch modal
		SharedLaunch.Make( _lastIpo, "shared/sharedIpoRelease", finish );
	}

	/// <summary>
	/// On close this switches to the portfolio context and, one frame later, sets currency 1 to
	/// "130" again.
	/// </summary>
	private void finish()
	{
		onClose += () => 
		{
			Game.Singleton.toContext("ContextPortfolio");

			Game.Singleton.WaitOneFrame( () => 
			{
				Game.Me["currencies"].getOrCreate( new object[]{1,_profileId} )["amount"] = "130";
			});
		};
		
		IpoAwayPayer.LastPopUp = ServerTime.get() + 10;
		close();
	}

}
