using UnityEngine;
using UnityEngine.UI;

using Assets.Scripts;

using Ralnorex;
using Ralnorex.Paradigm;
using Tweening;

using static TieIn;

using UnityEngine.EventSystems;

/// <summary>
/// Language picker. Callers react through onClose, as ModalOptions does, since setup binds nothing.
/// </summary>
public class ModalSelectLanguage : MonoModal {

	public static GameObject Make ()
	{
    	var go = Helpers.create ( "modals/ModalSelectLanguage" );
		go.GetComponent<ModalSelectLanguage>().setup();
		
		return go;
	}

	private void setup ()
	{
	}

}
