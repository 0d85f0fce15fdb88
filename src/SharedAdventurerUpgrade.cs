using UnityEngine;
using Ralnorex.Paradigm;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Shows an adventurer's upgrade control as a small button or as an expanded panel. detectState
/// prices the next upgrade from the adventurer type's "upgrade_cost" formula at its current level.
/// It then picks between two small states, which check affordability every frame and swap into each
/// other. tapExpand moves to StateFull, which shows level, DPS and cost and enables the button only
/// when affordable. Upgrading charges the cost, raises the stored level and reprices the cost at
/// the new level.
/// </summary>
public class SharedAdventurerUpgrade : MonoStateMachine
{
    ParadigmRow _adventurer;
    CostML<BigInteger> _upgradeCost;
    TypeRow _type;

    public static SharedAdventurerUpgrade Make(ParadigmRow adventurer)
    {
        return Helpers.create("shared/sharedAdventurerUpgrade").
            GetComponent<SharedAdventurerUpgrade>().make(adventurer);
    }

    [SerializeField]
    Button _upgradeButton;

    public SharedAdventurerUpgrade make(ParadigmRow adventurer)
    {
        _adventurer = adventurer;
        transform.SetCanvasLayer(CanvasManager.Layer.UI);
        detectState();
        return this;
    }

    public void detectState()
    {
        // The type row is re-read on each call, so detectState can rebuild the cost after the
        // adventurer changes.
        _type = TypeSelect.Select("adventurers", _adventurer.getInt("type"));
        _upgradeCost = CostML<BigInteger>.Make(_type.getString("upgrade_cost"),
            _adventurer.getInt("level"));

        if (_upgradeCost.canAfford)
            toState<StateSmallAfford>();
        else
            toState<StateSmallCantAfford>();

        
    }

    public void tapExpand()
    {
        // No code shown leaves StateFull; only a later detectState call picks a small state again.
        toState<StateFull>();
    }

    /// <summary>
    /// Only valid while in StateFull. In any other state the cast yields null.
    /// </summary>
    public void tapUpgrade()
    {
        (_state as StateFull).tapUpgrade();
    }

    class StateSmallAfford : MonoState
    {
        /// <summary>
        /// This polls every frame instead of using cost events, so a change in funds shows up on
        /// the next frame.
        /// </summary>
        public override void Update()
        {
            var m = machine<SharedAdventurerUpgrade>();
            if (!m._upgradeCost.canAfford)
            {
                toState<StateSmallCantAfford>();
            }
        }
    }

    class StateSmallCantAfford : MonoState
    {
        public override void Update()
        {
            var m = machine<SharedAdventurerUpgrade>();
            if (m._upgradeCost.canAfford)
            {
                toState<StateSmallAfford>();
            }
        }
    }

    class StateFull : MonoState
    {
        public override void enter()
        {
            base.enter();
            fill();
        }

        void fill()
        {
            var dict = new Dictionary<string, object>();

            int level = machine<SharedAdventurerUpgrade>()._adventurer.getInt("level");
            dict["level"] = "LEVEL: " + level;
            // DPS comes from the type's "dps" formula run at the current level, then formatted for
            // display.
            dict["dps"] = "DPS: " + Helpers.NumberToHuman(
                Functions.run<BigInteger>(machine<SharedAdventurerUpgrade>()._type.getString("dps"),
                    level).ToString(), Helpers.NumberToHumanFormat.Standard, 60, 3);

            dict["cost"] = Helpers.NumberToHuman(machine<SharedAdventurerUpgrade>()._upgradeCost.absoluteTarget.ToString(),
                Helpers.NumberToHumanFormat.TwoLine, 32, 3);

            dict["canAfford"] = machine<SharedAdventurerUpgrade>()._upgradeCost.canAfford;

            transform.Find("StateFull").
                GetComponent<TieInDispatcher>().dispatch(new TieIn.DataSource(dict));
        }

        public override void Update()
        {
            machine<SharedAdventurerUpgrade>()._upgradeButton.interactable = 
                machine<SharedAdventurerUpgrade>()._upgradeCost.canAfford;
        }

        internal void tapUpgrade()
        {
            bool afford = machine<SharedAdventurerUpgrade>()._upgradeCost.canAfford;

            if (!afford)
            {
                // If the cost cannot be paid, ResolveCurrency is handed this method as its success
                // action, so the upgrade is retried once currency has been obtained.
                new ResolveCurrency(machine<SharedAdventurerUpgrade>()._upgradeCost, tapUpgrade);
                return;
            }
            machine<SharedAdventurerUpgrade>()._upgradeCost.charge();

            machine<SharedAdventurerUpgrade>()._adventurer["level"] = 
                machine<SharedAdventurerUpgrade>()._adventurer.getInt("level") + 1;

            // The cost must be repointed at the new level before fill(). For example, upgrading
            // from level 3 charges the level-3 price, stores 4, and then shows the level-4 price.
            machine<SharedAdventurerUpgrade>()._upgradeCost.setFuncLevel(
                machine<SharedAdventurerUpgrade>()._adventurer.getInt("level"));

            fill();
        }
    }
}
