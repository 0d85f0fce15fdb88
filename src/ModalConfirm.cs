/*
 * Builds a yes/no confirmation modal and feeds its view through a TieInDispatcher as one
 * dictionary. One Make shows a cost in a currency and, depending on CostFormat, the player's
 * balance in profile 1. The other shows only the message with the currency-1 icon. Both can keep
 * the yes button disabled for yesDelay seconds until a delayed callback runs enableButton.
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

public class ModalConfirm : MonoModal {

	public enum CostFormat { NumberToHuman, Standard, NumberToHumanNoBalance };

    [SerializeField]
	private Button _yesButton;
	private int _profileId = 1;

	/// <summary>
	/// These defaults win over setup's own, since Make always passes format and yesDelay; a cost
	/// confirm with no delay argument gets no delay.
	/// </summary>
	public static GameObject Make( string message, CostML cost, Action yesCallback, CostFormat format = CostFormat.NumberToHuman, float yesDelay = 0.0f )
	{
    	var go = Helpers.create( "modals/ModalConfirm" );
		go.GetComponent<ModalConfirm>().setup( message, cost, yesCallback, format, yesDelay );
		
		return go;
	}

	public static GameObject Make( string message, Action yesCallback, float yesDelay = 0.0f )
	{
    	var go = Helpers.create( "modals/ModalConfirm" );
		go.GetComponent<ModalConfirm>().setup( message, yesCallback, yesDelay );
		
		return go;
	}

	private void setup( string message, CostML cost, Action yesCallback, CostFormat format = CostFormat.NumberToHuman, float yesDelay = 0.3f )
	{
		int currencyTypeId = cost.getInt("typeId");
		TypeRow currency = TypeSelect.Select( "currencies", currencyTypeId );
		Dictionary<string,object> d = new Dictionary<string,object>();

		d["message"] = message;
		d["icon"] = currency.getString( "flat" );

		string costString = string.Empty;

		// BigInteger costs print their absolute target in full. Any other cost is cast to
		// CostML<FloatNumeric>, and its first token's target is truncated to an int, so 12.9
		// becomes "12".
		if ( cost.getGenericType == typeof(BigInteger) )
		{
			costString = cost.absTarget.ToString();
		}
		else
		{
			costString = ((int)(cost as CostML<FloatNumeric>).getToken(0).absoluteTarget.value).ToString();
		}

		// The balance row key joins type and profile, e.g. "2|1", and the amount is read as a
		// string so every format can use it.
		string balanceString = Game.Me["currencies"][ currencyTypeId+"|"+_profileId ].getString( "amount" );

		if ( format == CostFormat.NumberToHuman )
		{
			d["cost_amount"] = Helpers.NumberToHuman( costString, Helpers.NumberToHumanFormat.Standard, 60 );
			d["balance_amount"] = Helpers.NumberToHuman( balanceString, Helpers.NumberToHumanFormat.Standard, 60 );
			d["show_balance"] = true;
		}
		else if ( format == CostFormat.Standard )
		{
			d["cost_amount"] = costString;
			d["balance_amount"] = balanceString;
			d["show_balance"] = true;
		}
		else if ( format == CostFormat.NumberToHumanNoBalance )
		{
			// This branch leaves balance_amount unset and sets show_balance to false.
			d["cost_amount"] = Helpers.NumberToHuman( costString, Helpers.NumberToHumanFormat.Standard, 60 );
			d["show_balance"] = false;
		}

		d["show_amount"] = 1;
		d["callback"] = yesCallback;

		// A zero or negative delay leaves the button as the prefab set it.
		if ( yesDelay > 0.0f )
		{
			_yesButton.interactable = false;
			Game.Singleton.DelayedCallback( enableButton, yesDelay );
		}

		GetComponent<TieInDispatcher>().dispatch( new DataSource( d ) );
	}

	private void enableButton()
	{
		// we might have closed and still received a DelayedCallback
		if (_yesButton != null)
			_yesButton.interactable = true;
	}

	private void setup( string message, Action yesCallback, float yesDelay )
	{
		Dictionary<string,object> d = new Dictionary<string,object>();

		// We always run off Flats currency for this "type" of confirm.
		d["message"] = message;
		d["icon"] = TypeSelect.Select( "currencies", 1 ).getString( "flat" );
		d["amount"] = string.Empty;
		d["show_amount"] = 0;
		d["callback"] = yesCallback;

		if ( yesDelay > 0.0f )
		{
			_yesButton.interactable = false;
			Game.Singleton.DelayedCallback( enableButton, yesDelay );
		}

		GetComponent<TieInDispatcher>().dispatch( new DataSource( d ) );
	}
}
