using System.Collections.Generic;

using UnityEngine;

using Ralnorex.Paradigm;

/// <summary>
/// The shop: one ChickletShop chicklet per active "iaps" row. Premium scrolls to the first item
/// sold for a currency that is topped up in the shop, as ResolveCurrency sends players here for.
/// </summary>
public class ModalShop : MonoModal {

	public enum ScrollToBehaviour { None, Premium }

	[SerializeField]
	private MonoTray _tray;

	public static ModalShop Make ( int profileId = 1, ScrollToBehaviour scrollTo = ScrollToBehaviour.None )
	{
		return Helpers.create( "modals/ModalShop" ).GetComponent<ModalShop>().setup( profileId, scrollTo );
	}

	private ModalShop setup ( int profileId, ScrollToBehaviour scrollTo )
	{
		TypeTable items = TypeSelect.Select( "iaps" ).where( "active", 1, "=" );
		List<GameObject> chicklets = _tray.fillWith( items );

		if ( scrollTo == ScrollToBehaviour.Premium )
		{
			int i = 0;
			foreach ( TypeRow row in items )
			{
				if ( TypeSelect.Select( "currencies", row.getInt( "currency" ) ).getString( "top_up" ) == "shop" )
				{
					// As in ModalAchievements, the scroll waits a frame for the tray's layout.
					GameObject target = chicklets[i];
					Game.Singleton.WaitOneFrame( () => { _tray.scrollToChicklet( target ); } );
					break;
				}
				i++;
			}
		}

		return this;
	}
}
