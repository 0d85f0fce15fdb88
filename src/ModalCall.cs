/*
 * Shows a caller's message from a type row and pays its reward once the player accepts. make
 * prices the reward_ml cost for profile 1, adds currency_flat and amount text to the row, hides
 * the accept button and money, starts the teletype and dispatches the row to the view.
 */
using System.Collections.Generic;
using UnityEngine;
using Ralnorex.Paradigm;
using static Ralnorex.Paradigm.TypeSelect;

public class ModalCall : MonoModal {

    [SerializeField]
    private Teletype _teletype;
    [SerializeField]
    private GameObject _moneyContainer;
    [SerializeField]
    private GameObject _button;

    private TieIn.DataSource _dataSource;
    private TypeRow _row;
    private CostML<BigInteger> _payout;
    private Dictionary<string, object> _d = new Dictionary<string, object>();
    private int _profileId = 1;

    public static ModalCall Make(TypeRow call) {
        return Helpers.create("modal/modalCall").GetComponent<ModalCall>().make(call);
    }

    public ModalCall make(TypeRow call) {
        _row = call;
        transform.SetCanvasLayer(CanvasManager.Layer.Modal);
        _payout = _row.getCostML<BigInteger>("reward_ml", 1, profileId: _profileId);
        var payout_json = _row.getJson("reward_ml");
        // The reward's typeId selects the currency whose flat field is shown beside the amount.
        _row.Add("currency_flat", Select("currencies", _payout.getInt("typeId")).getString("flat"));
        _row.Add("amount", Helpers.NumberToHuman(_payout.absoluteTarget.ToString(), Helpers.NumberToHumanFormat.Standard, 60, 3));

        setButton(false);
        // tapText, passed to the teletype, stops it and reveals the button and money, so
        // acceptance waits until the text ends or is tapped.
        _teletype.play(_row.getString("caller_text"), tapText);
        _dataSource = new TieIn.DataSource(_row);
        GetComponent<TieInDispatcher>().dispatch(_dataSource);

        return this;
    }

    void setButton(bool active) {
        _button.SetActive(active);
        _moneyContainer.SetActive(active);
    }

    public void tapText() {
        _teletype.endNow();
        setButton(true);
    }

    /// <summary>
    /// Hides the accept button, pays the reward, then closes, so each modal pays only once.
    /// </summary>
    public void tapAccept() {
        _button.SetActive(false);
        _payout.pay();
        SoundPlayer.PlaySound("coinDrop");
        close();
    }
}
