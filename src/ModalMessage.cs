/*
 * Shows a plain message modal: setup passes the message, the button label (default "Okay") and
 * whether the button shows to the TieInDispatcher as one data source, and returns the modal.
 */
using System.Collections.Generic;

using Assets.Scripts;

using UnityEngine;
using UnityEngine.UI;

using Ralnorex;
using Ralnorex.Paradigm;

using static TieIn;
using DG.Tweening;

public class ModalMessage : MonoModal {

	public static MonoModal Make( string message, bool showButton = true, string buttonText = "Okay" )
	{
		return Helpers.create( "modals/ModalMessage" ).GetComponent<ModalMessage>().setup( message, showButton, buttonText );
	}

	private ModalMessage setup( string message, bool showButton, string buttonText  )
	{
		Dictionary<string, object> d = new Dictionary<string,object>();

		d["message"] = message;
		d["okay"] = buttonText;
		d["button"] = showButton;

		GetComponent<TieInDispatcher>().dispatch( new DataSource( d ) );
		return this;
	}
}
