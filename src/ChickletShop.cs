/*
 * Turns a shop type row into display data and runs its in-app purchase for profile 1. process
 * computes the currency payout from the row's context, formats texts and prices, and stores the
 * payout and product id in fields. The buy action it hands out reads those fields, so it buys
 * whichever row was processed last. A successful purchase adds the payout to the profile's
 * currency row.
 */
using System.Collections.Generic;
using UnityEngine;
using Ralnorex.Paradigm;
using static Ralnorex.Paradigm.TypeSelect;
using System;

public class ChickletShop : MonoChicklet, IDispatchInterceptor {

    private int _profileId = 1;
    private BigInteger _payout;
    private TypeRow _row;
    private int _typeId;
    

    public TieIn.DataSource process(TieIn.DataSource d) {

        _typeId = d.getInt("id");
        _row = d.type();
        var time = new BigInteger(d.getInt("time"));

        var payout = new BigInteger();
        bool isConstant = false;
        var ds = new Dictionary<string, object>();

        if (_row.getString("context").Equals("main")) {
            var set = Game.Me["games"].where("profile", "=", _profileId);
            foreach (var row in set) {
                // The main context sums time * dps_base * dps_mult over the profile's games: 3600,
                // 5 and 2 give 36000 for one game.
                payout += time * new BigInteger(row.getString("dps_base")) * new BigInteger(row.getString("dps_mult"));
            }
        }
        else if (_row.getString("context").Equals("ipo")) {
            var set = Game.Me["ipos"].where("profile", "=", _profileId);
            foreach (var row in set) {
                // The IPO context sums time * dps over the profile's IPOs.
                payout += time * new BigInteger(row.getString("dps"));
            }
        }
        else if (_row.getString("context").Equals(string.Empty)) {
            // An empty context pays the fixed const_payout, which the description then shows.
            payout = new BigInteger(_row.getString("const_payout"));
            isConstant = true;
        }

        

        _payout = payout;



        int timeNoSale = 1;
        if (d.getInt("time") != 0) {
            // The no-sale payout is scaled in thousandths of time: time 3600 with time_no_sale
            // 1800 gives 500, so payout_no_sale is half; time 0 keeps 1.
            timeNoSale = Convert.ToInt32(1000 * d.getFloat("time_no_sale") / d.getFloat("time"));
        }
        BigInteger payoutNoSale = payout * timeNoSale / 1000;
        var currencyRow = Select("currencies", _row.getInt("currency"));
        ds["flat"] = _row.getString("flat");
        ds["icon"] = currencyRow.getString("flat");
        ds["name"] = d.getString("name");
        // Descriptions take the payout for constant rows, or whole hours otherwise, e.g. 7200
        // seconds gives 2.
        ds["description"] = isConstant ? string.Format(d.getString("description"), _payout) : string.Format(d.getString("description"), d.getInt("time") / 3600);
        // The buy action travels in the data so the view's control can start the purchase.
        ds["buy"] = new Action(buy);
        ds["payout"] = currencyRow.getInt("numberToHumanFormat") == 1 ? Helpers.NumberToHuman(_payout.ToString(), Helpers.NumberToHumanFormat.Standard, 60, 3) : _payout.ToString();
        ds["payout_no_sale"] = currencyRow.getInt("numberToHumanFormat") == 1 ? Helpers.NumberToHuman(payoutNoSale.ToString(), Helpers.NumberToHumanFormat.Standard, 60, 3) : payoutNoSale.ToString();
        ds["d_price"] = PublishingIAP.FormattedPrice(_typeId);
        ds["show_sale"] = d.getInt("time") > 0 && Helpers.settingBool(19);

        return new TieIn.DataSource(ds);
    }

    
    /// <summary>
    /// Maps purchase callbacks to message modals. The processing message opened when a transaction
    /// begins is kept in _m and closed on end or pending; success shows a confirmation and then
    /// runs the callback.
    /// </summary>
    private class BuyDelegate : PublishingIAP.IIAPDelegate {

        private MonoModal _m;
        private Action _callback;

        public BuyDelegate(Action callback) {
            _callback = callback;
        }

        public void onFailedToInitialize() { ModalMessage.Make(Stringuistics.Get("ChickletShop", "init_failed"), true); }
        public void onInvalidProduct() { ModalMessage.Make(Stringuistics.Get("ChickletShop", "invalid_product"), true); }
        public void onNotInitialized() { }
        public void onProductNotAvailable() { ModalMessage.Make(Stringuistics.Get("ChickletShop", "not_available"), true); }
        public void onServerFailed(ServerRequest s) { }
        public void onServerProcessingBegan() { }
        public void onServerSuccess(ServerRequest s) { }
        public void onTransactionFailed(string reason) { ModalMessage.Make(Stringuistics.Get("ChickletShop", "not_billed") + "\n\n" + reason + ".", true); }
        public void onTranscationAlreadyInProgress() { ModalMessage.Make(Stringuistics.Get("ChickletShop", "in_progress"), true); }
        public void onTranscationBegan() { _m = ModalMessage.Make(Stringuistics.Get("ChickletShop", "processing"), false); }
        public void onTranscationEnd() { _m.close(); }
        public void onTranscationSuccess() { ModalMessage.Make(Stringuistics.Get("ChickletShop", "purchase_confirm"), true); _callback.Invoke(); }
        public void onTransactionPending() { ModalMessage.Make(Stringuistics.Get("ChickletShop", "transaction_pending"), true); _m.close(); }
    }

    void buy() {
        PublishingIAP.Purchase(_typeId, new BuyDelegate(bought));

    }

    void bought() {
        // getOrCreate fetches or adds this profile's currency row; the amount's own op_Addition is
        // invoked through reflection with _payout, so its type must accept a BigInteger addend.
        ParadigmRow row = Game.Me["currencies"].getOrCreate(_row.getInt("currency"), _profileId);
        Type amountType = row["amount"].GetType();
        row["amount"] = amountType.GetMethod("op_Addition").Invoke(null, new object[] { row["amount"], _payout });
    }
}
