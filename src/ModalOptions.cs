/*
 * Runs the options modal. setup mirrors the mute flags into the toggles and shows the server user
 * id when a user exists. It hides the Facebook button on Kongregate and otherwise labels its
 * connection state. The toggles write mute flags and profile 1 fields; other taps open language
 * selection, support, a reset confirm, Facebook login or a settings URL.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Assets.Scripts;

using Ralnorex;
using Ralnorex.Paradigm;
using DG.Tweening;

using static TieIn;

using static PublishingEngine;

public class ModalOptions : MonoModal {
	
    [SerializeField]
	private Text _userId;
    public Toggle soundButton;
	public Toggle musicButton;
	public Button facebookButton;

	private TieInDispatcher _dispatcher;

	public static GameObject Make ()
	{
    	var go = Helpers.create ( "modals/ModalOptions" );
		go.GetComponent<ModalOptions>().setup();
		
		return go;
	}

	private void setup ()
	{
		_dispatcher = GetComponent<TieInDispatcher>();

		soundButton.isOn = !SoundPlayer.SoundMute;
		musicButton.isOn = !MusicPlayer.MusicMute;

		User me = Paradigm.GetAuthority( Paradigm.AuthorityType.Server ).me;

		if ( me != null )
		{
			_userId.gameObject.SetActive(true);
			_userId.text = Stringuistics.Get( "ModalOptions","user",me.id );
		}
		else
		{
			_userId.gameObject.SetActive(false);
		}
		
		if ( Config.DistributionPlatform == DistributionPlatform.Kongregate )
		{
			facebookButton.gameObject.SetActive(false);
		}
		else
		{
			facebookButton.GetComponentInChildren<Text>().text = AuthenticationFacebook.Connected ? "Connected" : "Not Connected";
		}
	}

	public void tapChangeLanguage()
	{
		MonoModal modal = ModalSelectLanguage.Make().GetComponent<MonoModal>();
		// languageSwitch runs when the picker closes; it refreshes this modal's language text and
		// then closes this modal too.
		modal.onClose += languageSwitch;
	}

	private void languageSwitch()
	{
		// get the current language name
		Dictionary<string,object> d = new Dictionary<string,object>();

		// The shown name comes from the languages row whose code equals the current language.
		d["language_text"] = Stringuistics.Get( "ModalOptions","language" ) + " " + TypeSelect.Select("languages").where("code",Stringuistics.CurrentLanguage()).first.getString("name");
		
		_dispatcher.dispatch( new DataSource( d ) );

		close();
	}
	
	public void musicToggle()
	{
		MusicPlayer.MusicMute = !musicButton.isOn;
		// The profile stores the inverse of the toggle as 0 or 1, so turning music off stores
		// music_disabled = 1.
		Game.Me["profiles"][new object[]{1}]["music_disabled"] = Convert.ToInt32(!musicButton.isOn);

		musicButton.GetComponentInChildren<Text>().text = musicButton.isOn ? Stringuistics.Get( "ModalOptions","music_on" ) : Stringuistics.Get( "ModalOptions","music_off" );
	}
	
	public void soundToggle()
	{
		SoundPlayer.SoundMute = !soundButton.isOn;
		Game.Me["profiles"][new object[]{1}]["sound_disabled"] = Convert.ToInt32(!soundButton.isOn);

		soundButton.GetComponentInChildren<Text>().text = soundButton.isOn ? Stringuistics.Get( "ModalOptions","sound_on" ) : Stringuistics.Get( "ModalOptions","sound_off" );
	}

	public void openFAQ ()
	{
		openURLFromType( 2 );
	}

	public void openTOS ()
	{
		openURLFromType( 4 );
	}

	public void openPrivacy ()
	{
		openURLFromType(3);
	}

	public void tapSupport()
	{
		ModalSupport.Make();
	}

	public void tapResetProgress()
	{
		// Yes stays disabled for 1.5 seconds; confirming closes this modal and switches to context
		// 1.
		ModalConfirm.Make( Stringuistics.Get("ModalOptions","reset_confirm"),  resetConfirmCB, 1.5f );
	}

	public void connectToFacebook()
	{
		Paradigm.GetAuthority( Paradigm.AuthorityType.Server ).authenticate( authDone, new List<AuthenticationPlatform>{AuthenticationPlatform.Facebook} );
	}

	/// <summary>
	/// A fresh modal is made so setup relabels the Facebook button with the new connection state.
	/// </summary>
	private void authDone ( PublishingSession obj )
	{
		close();
		Make();
	}

	private void resetConfirmCB()
	{
		close();
		Game.Singleton.toContext(1);
	}

	private void openURLFromType(int id)
	{
		// openFAQ, openPrivacy and openTOS pass settings ids 2, 3 and 4, and the row's value is
		// opened as the URL.
		string url = TypeSelect.Select("settings", id).getString("value");
		Application.OpenURL( url );
	}
}
