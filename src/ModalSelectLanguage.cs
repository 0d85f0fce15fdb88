using UnityEngine;
using UnityEngine.UI;

using Assets.Scripts;

using Ralnorex;
using Ralnorex.Paradigm;
using DG.Tweening;

using static TieIn;

using UnityEngine.EventSystems;

/// <summary>
/// Language picker: one ChickletLanguage per allowed "languages" row. Callers react through
/// onClose, as ModalOptions does.
/// </summary>
public class ModalSelectLanguage : MonoModal {

	[SerializeField]
	private MonoTray _tray;

	public static GameObject Make ()
	{
    	var go = Helpers.create ( "modals/ModalSelectLanguage" );
		go.GetComponent<ModalSelectLanguage>().setup();
		
		return go;
	}

	private void setup ()
	{
		foreach ( TypeRow row in TypeSelect.Select( "languages" ) )
		{
			if ( System.Array.IndexOf( Stringuistics.AllowableLanguages, row.getString( "code" ) ) >= 0 ) _tray.addDefaultChicklet( new DataSource( row ) );
		}
	}

}
