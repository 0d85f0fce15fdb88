/*
 * Offers a promo reward, possibly behind a rewarded video ad. make stores the success and fail
 * callbacks and fills the view with the next payout, the multiplier increase, a random investor
 * and company, and a promo event. It teletypes the description with the payout hidden and picks a
 * state. Accepting plays an ad when one is available and otherwise rewards at once; an unwatched
 * ad leads to the failed state.
 */
using UnityEngine;
using UnityEngine.UI;

using static TieIn;
using DG.Tweening;
using Ralnorex;
using Ralnorex.Paradigm;

using static PublishingEngine;

using System;
using System.Collections.Generic;

public class ModalPromo : MonoModal {

    [SerializeField]
	private Teletype _teletype;
    [SerializeField]
	private GameObject _payoutContainer;
    [SerializeField]
	private GameObject _rewardAmount;

    private Dictionary<string,object> _d = new Dictionary<string,object >();
	private DataSource _dataSource;
	private bool _multIncreased;
	private bool _adFailed;
	private Action _successCallback;
	private Action _failCallback;

	public static ModalPromo Make ( Action successCallback, Action failCallback )
	{
		return Helpers.create( "modal/modalPromo" ).GetComponent<ModalPromo>().make( successCallback, failCallback );
	}

	public void tapAccept()
	{
		if ( VideoAds.Available(VideoAds.Placement.Rewarded) )
		{
			VideoAds.Play( VideoAds.Placement.Rewarded, afterVideo );
		}
		else
		{
			// Without an ad the animation starts before the success callback, the reverse of
			// afterVideo's order.
			successAnimation();
			_successCallback();
			
			close();
		}
	}

	public void tapCancel()
	{
		_failCallback();
		close();
	}

	private void successAnimation()
	{
		var t = Helpers.findByPath( "currencyContainer/money" ).transform;

		// Coins fly to the pig only when the promo raises the multiplier; bills always fly to the
		// money icon.
		if ( _multIncreased )
		{
			new ExplodeAndSuck( "flats/currencies/coin", GetComponent<Transform>().position, t.FindChild("sharedPig") );
		}
		new ExplodeAndSuck( "flats/currencies/bills", GetComponent<Transform>().position, t.FindChild( "moneyIcon" ) );
	}

	private void afterVideo( VideoAds.ViewResult result )
	{
		if ( result.Equals( VideoAds.ViewResult.Watched ) )
		{
			_successCallback();
			successAnimation();
			close();
		}
		else
		{
			// _adFailed stays set, so detectState now picks StateFailed, which hides the reward
			// amount; the payout stays hidden until tapText.
			_adFailed = true;

    		showBalance( false );
    		_teletype.play( Stringuistics.Get( "ModalPromo", "ad_failed" ), tapText );

            detectState();
		}
	}

	/// <summary>
	/// Skips the teletype to its end and reveals the payout; it is also handed to each teletype
	/// play call.
	/// </summary>
	public void tapText()
	{
		_teletype.endNow();
        showBalance( true );
	}

	private void showBalance( bool show )
	{
		CanvasGroup cg = _payoutContainer.GetComponent<CanvasGroup>();

		// Interactable follows visibility, so the hidden payout takes no input.
		cg.alpha = show ? 1 : 0;
		cg.interactable = show;
	}

	public ModalPromo make( Action success, Action fail )
	{
		_successCallback = success;
		_failCallback = fail;

		transform.SetCanvasLayer( CanvasManager.Layer.Modal );

		_d["payout"] = Helpers.NumberToHuman( PromoManager.NextPayout.ToString(), Helpers.NumberToHumanFormat.Standard, 60, 3 );
		// NextMultIncr is a fraction shown as a rounded percent, e.g. 0.25 gives "+25%"; any value
		// above zero turns on show_mult and the coin animation.
		_d["mult_incr"] = "+" + Math.Round( PromoManager.NextMultIncr * 100 ) + "%";

		_multIncreased = PromoManager.NextMultIncr > 0.0f;

		_d["show_mult"] = _multIncreased;

		// Randomize the investor.
		var row = TypeSelect.Select( "ceo_flats" ).random();

		_d["investor_flat"] = row.getString( "flat" );
		_d["investor_name"] = TypeSelect.Select( "ceo_names" ).random().getString( "first_name_"+(row.getInt("male")==1?"male":"female") ) + " " + TypeSelect.Select( "ceo_names" ).random().getString( "last_name" );
		_d["company_name"] = TypeSelect.Select( "promo_companies" ).random().getString( "name" );

		// Randomize the Promo.
		var type = TypeSelect.Select( "promo_events" ).where( "advertise", VideoAds.Available(VideoAds.Placement.Rewarded)?"1":"0","=" ).random();

		// The event was drawn from rows whose advertise column is "1" when a rewarded ad was
		// available at make time, "0" otherwise.
		_d["description"] = type.getString( "description" );
		_d["cancel_button_text"] = type.getString( "cancel_button_text" );
		_d["confirm_button_text"] = type.getString( "confirm_button_text" );

		showBalance( false );

		_teletype.play( type.getString( "description" ), tapText );

		_dataSource = new DataSource( _d );
		GetComponent<TieInDispatcher>().dispatch( _dataSource );

		detectState();

		return this;
	}

    /// <summary>
    /// A failed ad wins over availability; otherwise the state follows whether a rewarded ad is
    /// available now.
    /// </summary>
    private void detectState()
    {
    	if ( _adFailed )
    	{
    		toState<StateFailed>();
    	}
    	else if ( VideoAds.Available( VideoAds.Placement.Rewarded ) )
    	{
    		toState<StateAdvertisement>();
    	}
    	else
    	{
    		toState<StateReward>();
    	}
    }

    public class StateAdvertisement : MonoState
    {
    	public override void enter()
    	{
			base.enter();
    	}
    }

    public class StateReward : MonoState
    {
    	public override void enter()
    	{
			base.enter();
    	}
    }

    public class StateFailed : MonoState
    {
    	public override void enter()
    	{
			machine<ModalPromo>()._rewardAmount.SetActive( false );
			
			base.enter();
    	}
    }


}
