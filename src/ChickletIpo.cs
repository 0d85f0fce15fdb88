/*
 * Shows one owned IPO row and sells its rotating upgrade. Each dispatch to this object copies the
 * row's profile, type, upgrade id and count into fields and calls updateUpgrade. updateUpgrade
 * prices the next level, ties the upgrade button's interactable flag to that price, and sends the
 * upgrade's name, description and cost to _upgradeDispatcher. tapUpgrade pays, edits the IPO row
 * in Game.Me and redispatches, which repeats that path.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Ralnorex.Paradigm;
using static Ralnorex.Paradigm.TypeSelect;
using System.Linq;
using MiniJSON;
using UnityEngine.UI;
using UnityEngine.Events;

public class ChickletIpo : MonoChicklet, IDispatchInterceptor {
    [SerializeField]
    private TieInDispatcher _upgradeDispatcher;
    [SerializeField]
    private Button _upgradeButton;
    [SerializeField]
    private GameObject _contentContainer;
    [SerializeField]
    private GameObject _toggle;

    private int _profileId;
    private int _ipoId;
    private int _upgradeId;
    /// <summary>
    /// Upgrades bought so far; the next price is for level _upgradeCount + 1.
    /// </summary>
    private int _upgradeCount;
    private CostML<BigInteger> _nextUpgradeCost;



    void Start() {
        if (this == null) {
            return;
        }
        
        GetComponent<TieInDispatcher>().register(onDispatch);
    }

    public TieIn.DataSource process(TieIn.DataSource d) {
        d["dps_text"] = Helpers.NumberToHuman(d.getObject("dps").ToString(), Helpers.NumberToHumanFormat.Standard, 60, 3) + "/sec";
        return d;
    }


    void onDispatch(TieIn.DataSource dataSource) {
        _profileId = dataSource.paradigmRow.getInt("profile");
        _ipoId = dataSource.paradigmRow.getInt("type");
        _upgradeId = dataSource.paradigmRow.getInt("upgrade");
        _upgradeCount = dataSource.paradigmRow.getInt("upgrade_count");
        // Setting show_hierarchy to 1 on every dispatch reopens the content whenever new data
        // arrives, whatever the toggle stored.
        dataSource.paradigmRow["show_hierarchy"] = 1;
        _contentContainer.SetActive(dataSource.paradigmRow.getInt("show_hierarchy") == 1);

        updateUpgrade();
    }
    
    public void tapToggleView() {
        ParadigmRow row = GetComponent<TieInDispatcher>().lastDataSource.paradigmRow;
        bool active = _contentContainer.activeInHierarchy;
        _toggle.transform.rotation = Quaternion.Euler(0, 0, active ? 0 : 90);
        row["show_hierarchy"] = (active ? 0 : 1);
        _contentContainer.SetActive(!active);
    }

    public void tapUpgrade() {
        if (_nextUpgradeCost.canAfford) {
            // The paid cost is disposed so it stops driving the button until updateUpgrade builds
            // the next one.
            _nextUpgradeCost.charge();
            _nextUpgradeCost.dispose();
            
            // Effects are read before the reroll below replaces _upgradeId, so they belong to the
            // upgrade just bought.
            var effects = Json.Deserialize(Select("ipo_upgrades", _upgradeId).getString("apply")) as List<object>;
            
            ParadigmRow thisIpo = Game.Me["ipos"][_profileId, _ipoId];


            _upgradeCount++;
            thisIpo["upgrade_count"] = _upgradeCount;

            // Adds 6% to 30% of current games, at least one: 100 games and a 0.2 roll add 20; 2
            // games and a 0.1 roll give 0.2, which rounds to 0 and is raised to 1.
            var extraGames = Math.Max(1, Convert.ToInt64(thisIpo.get<long>("games") * UnityEngine.Random.Range(0.06f, 0.3f)));
            thisIpo["games"] = thisIpo.get<long>("games") + extraGames;

            // Shown before the reroll, while the row still names the upgrade just bought.
            SharedDiamonds.Make(thisIpo, Stringuistics.Get("ChickletIpo", "game_up", Helpers.NumberToHuman(extraGames.ToString(), Helpers.NumberToHumanFormat.Standard, 60, 3).ToUpper()));

            int nextUpgradeId;
            do {
                // Integer Random.Range excludes its upper bound, so picks 0 to count-1 become ids
                // 1 to count; the loop repeats until the id differs from the one just bought.
                nextUpgradeId = UnityEngine.Random.Range(0, Select("ipo_upgrades").count);
            }
            while (nextUpgradeId + 1 == thisIpo.getInt("upgrade"));
            
            _upgradeId = nextUpgradeId + 1;
            thisIpo["upgrade"] = _upgradeId;

            // The count, games and next upgrade above advance once per purchase; each effect of
            // the upgrade bought is applied once here.
            for (int i = 0; i < effects.Count; i++) {

                var effect = effects[i] as List<object>;
                var table = effect[0].ToString();
                var field = effect[1].ToString();
                string mode = effect[2].ToString();
                // Each effect is a JSON list of table, field, mode and value, applied to that
                // field of this IPO row; only mode "*" changes anything.
                float value = Convert.ToSingle(effect[3]);
                
                if (mode == "*") {
                    var target = thisIpo[field];
                    Type t = target.GetType();
                    if (target is BigInteger) {
                        // BigInteger fields scale in thousandths: value 1.25 turns 400 into 400 *
                        // 1250 / 1000 = 500, and digits past the third decimal are dropped.
                        thisIpo[field] = (BigInteger)target * (int)(value * 1000) / 1000;
                    }
                    else if (t.GetMethod("op_Multiplication") != null) {
                        // Types with a multiply operator get it through reflection, called with
                        // the target and the float value.
                        thisIpo[field] = t.GetMethod("op_Multiplication").Invoke(null, new object[2] { target, value });
                    }
                    else {
                        thisIpo[field] = Convert.ToDouble(target) * value;
                    }
                }
            }

            GetComponent<TieInDispatcher>().redispatch();
            updateUpgrade();
        }
        else {
            // ResolveCurrency gets the unaffordable cost and tapUpgrade as its callback, so a
            // purchase can come back through this method.
            new ResolveCurrency(_nextUpgradeCost, tapUpgrade);
        }
    }

    void updateUpgrade() {
        var d = new Dictionary<string, object>();
        var upgrade = Select("ipo_upgrades", _upgradeId);
        d["type"] = _upgradeId;
        d["name"] = upgrade.getString("name");
        d["impact"] = upgrade.getString("impact");
        d["ability_description"] = parseUpgradeDescription(upgrade);
        // The cost built before stops listening, so only the one shown drives the button.
        if (_nextUpgradeCost != null) _nextUpgradeCost.dispose();
        _nextUpgradeCost = CostML<BigInteger>.Make(Select("ipos", _ipoId).getString("upgrade_cost"), _upgradeCount + 1, profileId: _profileId);
        updateUpgradeButton(_nextUpgradeCost);
        // The button is set from the new cost before OnProgress is hooked, so it is correct even
        // if no progress event follows.
        _nextUpgradeCost.activateEvents();
        _nextUpgradeCost.OnProgress += updateUpgradeButton;
        d["cost"] = "x" + Helpers.NumberToHuman(_nextUpgradeCost.getToken(0).absoluteTarget.ToString(), Helpers.NumberToHumanFormat.TwoLine, 32, 3);
        _upgradeDispatcher.dispatch(new TieIn.DataSource(d));
    }

    void updateUpgradeButton(CostML<BigInteger> cost) {
        if (_upgradeButton.IsDestroyed()) {
            return;
        }
        if (_upgradeButton.interactable != cost.canAfford) {
            _upgradeButton.interactable = !_upgradeButton.interactable;
        }
    }

    string parseUpgradeDescription(TypeRow row) {
        var effect = new JSONContainer(row.getString("apply"));
        if (effect[0] == null) {
            return "Record not found";
        }
        // Only the first effect is described: its table and field joined by "_" pick an
        // upgrade_names row, whose readable text serves as the format string.
        var rowName = Select("upgrade_names").where("type", effect[0].getValue<string>(0) + "_" + effect[0].getValue<string>(1)).first;
        var typeString = rowName != null ? rowName.getString("readable") : "Missing";
        var operatorString = effect[0].getValue(2).ToString();
        if (operatorString.Equals("*")) {
            operatorString = "x";
        }
        // An effect of ipos, dps, *, 2 yields "x2" for that format's placeholder; with no names
        // row the result is "Missing".
        var impactString = operatorString + effect[0].getValue(3).ToString();

        return string.Format(typeString, impactString);
    }


    public override void OnDestroy() {
        _nextUpgradeCost.dispose();
        base.OnDestroy();
    }
}
