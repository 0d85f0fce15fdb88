/*
 * Shows the time and currency price of one boost on a new-game modal, priced for its next use, and
 * lets the player toggle it on or off. The modal is notified of every toggle.
 */
using UnityEngine;
using UnityEngine.UI;

using Ralnorex.Paradigm;

public class ChickletBoost : MonoBehaviour
{
	[SerializeField]
	private GameObject _checkmark;
	[SerializeField]
	private Text _timeCost;
	[SerializeField]
	private Text _dollarCost;

	private int _profileId = 1;

	private void Awake()
	{
		_checkmark.SetActive(false);
		GetComponent<TieInDispatcher>().register(onDispatch);
	}

	private void onDispatch(TieIn.DataSource dataSource)
	{
		int uses = 0;
		// Purchases are keyed by the modal's profile and the boost id joined with "|". A missing
		// row leaves uses at 0, so the first use is priced at 1.
		ParadigmRow boostPurchask = Game.Me["boosts"][GetComponentInParent<ModalNewGame>().profile + "|" + dataSource.getInt("id")];
		if(boostPurchask != null) uses = boostPurchask.getInt("uses");
		int nextUses = uses + 1;
		int timeCost = Mathf.CeilToInt(Functions.run(dataSource.getString("time"), nextUses));
		CostML<FloatNumeric> dollarCost = CostML<FloatNumeric>.Make(dataSource.getString("cost"), nextUses, null, _profileId);
		int dollarAmount = (int)dollarCost.getToken(0).absoluteTarget.value;
		_timeCost.text = Helpers.TimeToHuman(timeCost, 2);
		_dollarCost.text = "x" + dollarAmount.ToString();
	}

	public void tapCheckmark()
	{
		_checkmark.SetActive(!_checkmark.activeSelf);
		// The id comes from the data source dispatched most recently, so a tap before any dispatch
		// has no id to report.
		GetComponentInParent<ModalNewGame>().boostChanged(GetComponent<TieInDispatcher>().lastDataSource.getInt("id"), _checkmark.activeSelf);
	}
}
