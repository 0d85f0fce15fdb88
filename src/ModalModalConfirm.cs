/*
 * Creates the modalModalConfirm prefab and returns its GameObject; setup does nothing, so the
 * prefab alone decides what shows.
 */
using UnityEngine;
using UnityEngine.UI;

using Assets.Scripts;

using Ralnorex;
using Ralnorex.Paradigm;
using DG.Tweening;

using static TieIn;

public class ModalModalConfirm : MonoModal {

	public static GameObject Make()
	{
    	var go = Helpers.create( "modals/modalModalConfirm" );
		go.GetComponent<ModalModalConfirm>().setup();
		
		return go;
	}

	public void setup()
	{
	}
}
