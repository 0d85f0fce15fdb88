using Ralnorex.Paradigm;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Resolves non-affordable costs using a MonoModal
/// </summary>
public class ResolveCurrency
{
    Action _success;
    Action _fail;
    CostML _cost;
    TypeRow _chicklet;
    int _profileId;

    /// <summary>
    /// Pass through a Cost* instance.
    /// Success is called at once if already affordable, otherwise a modal is shown; one offering
    /// the shop calls it when the shop closes with the cost affordable
    /// </summary>
    public ResolveCurrency(CostML cost, Action success, Action fail = null)
    {
        _cost = cost;
        _success = success;
        _fail = fail;

        test();
    }

    void test()
    {
        // A single leaf cost is tested as the only token.
        var node = _cost as CostMLNode;
        foreach(CostML token in node != null ? node.tokens : new List<CostML> { _cost })
        {
            if(!token.canAfford)
            {
                resolve(token as CostMLLeaf);
                return;
            }
        }

        if(_success != null)
        {
            _success();
        }
    }

    void resolve(CostMLLeaf token)
    {
        _profileId = token.getInt("rarity");
        var currencyRow = TypeSelect.Select("currencies", token.getInt("typeId"));

        // Matching shop entry for the currency.
        _chicklet = TypeSelect.Select("iaps").
            where("currency", token.getInt("typeId"), "=").first;

        // Currencies topped up in the shop get a confirm that opens it; others just get a message.
        if(currencyRow.getString("top_up") == "shop")
        {
            var message = Stringuistics.Get("ResolveCurrency", "not_enough_resolve",
                currencyRow.getString("name_plural"));

            var modal = ModalConfirm.Make(message, openShop).GetComponent<MonoModal>();
            // Fail runs when the modal closes, whatever the answer.
            if(_fail != null) modal.onClose += _fail;
        }
        else
        {
            var message = Stringuistics.Get("ResolveCurrency", "not_enough",
                currencyRow.getString("name_plural"));

            var modal = ModalMessage.Make(message, true);
            if (_fail != null) modal.onClose += _fail;
        }
    }

    void openShop()
    {
        var modal = ModalShop.Make(_profileId, ModalShop.ScrollToBehaviour.Premium);
        // Once the shop closes with the cost affordable, the success callback runs.
        modal.onClose += () => { if (_cost.canAfford && _success != null) _success(); };
    }
}
