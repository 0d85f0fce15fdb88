using UnityEngine;
using Ralnorex.Paradigm;
using System.Collections.Generic;

/// <summary>
/// Shows one adventurer slot. It stays hidden until the adventurer's "req" condition is met, and it
/// can then be bought. While hidden, StateHidden listens for progress on that requirement and
/// switches to visible once it is affordable. StateVisible prices the slot from setting 10 at the
/// slot index and refreshes its display when the price becomes affordable. Buying charges the cost,
/// or routes through ResolveCurrency first. Each state disposes the cost it watched when it exits.
/// </summary>
public class SharedAdventurerSlot : MonoStateMachine
{
    int _index;
    TypeRow _type;
    public static SharedAdventurerSlot Make(int index)
    {
        return Helpers.create("shared/sharedAdventurerSlot").
            GetComponent<SharedAdventurerSlot>().make(index);
    }

    CostML<FloatNumeric> _req;
    public SharedAdventurerSlot make(int index)
    {
        _index = index;
        _type = TypeSelect.Select("adventurers", index);
        // The requirement formula is always evaluated at level 1.
        _req = CostML<FloatNumeric>.Make(_type.getString("req"), 1);
        
        if(_req.canAfford)
        {
            toState<StateVisible>();
        }
        else
        {
            toState<StateHidden>();
        }
        return this;
    }

    public void tapBuy()
    {
        // Taps in the hidden state are ignored.
        if(_state is StateVisible)
        {
            (_state as StateVisible).tapBuy();
        }
    }

    class StateVisible : MonoState
    {
        CostML<BigInteger> _cost;
        int _index;

        public override void enter()
        {
            // The index is copied before base.enter() and before the cost is built, because the
            // cost formula depends on it.
            _index = machine<SharedAdventurerSlot>()._index;
            base.enter();
            _cost = CostML<BigInteger>.Make(Helpers.settingString(10), _index);
            if(!_cost.canAfford)
            {
                // Progress events are switched on only while the price is out of reach.
                // costProgress uses them to redraw once it becomes affordable.
                _cost.activateEvents();
                _cost.OnProgress += costProgress;
            }

            fill();
        }

        public void tapBuy()
        {
            if (!_cost.canAfford)
            {
                // Passing tapBuy as the success action means a purchase resolved through the
                // currency modal retries the buy.
                new ResolveCurrency(_cost, tapBuy);
            }
            else
            {
                _cost.charge();
                Destroy(gameObject);
                Game.Context.GetComponent<InceptionTeamSpawner>().boughtSlot(_index);
            }
        }

        void fill()
        {
            var dict = new Dictionary<string, object>();
            dict["cost"] = "x" + Helpers.NumberToHuman(_cost.absoluteTarget.ToString(), Helpers.NumberToHumanFormat.TwoLine, 32, 3);
            dict["canAfford"] = _cost.canAfford;

            transform.Find("StateVisible").
                GetComponent<TieInDispatcher>().dispatch(new TieIn.DataSource(dict));
        }

        void costProgress(CostML<BigInteger> obj)
        {
            if(_cost.canAfford)
            {
                fill();
                _cost.dispose();
                // The watched cost is replaced with a new one whose events are not activated, so
                // no further progress callbacks arrive. exit() disposes whichever instance is
                // current.
                _cost = CostML<BigInteger>.Make(Helpers.settingString(10), _index);
            }
        }

        public override void exit()
        {
            base.exit();
            _cost.dispose();
        }
    }

    class StateHidden : MonoState
    {
        public override void enter()
        {
            base.enter();
            machine<SharedAdventurerSlot>()._req.activateEvents();
            machine<SharedAdventurerSlot>()._req.OnProgress += reqProgress;
        }

        void reqProgress(CostML<FloatNumeric> obj)
        {
            if(machine<SharedAdventurerSlot>()._req.canAfford)
            {
                toState<StateVisible>();
            }
        }

        public override void exit()
        {
            base.exit();
            machine<SharedAdventurerSlot>()._req.dispose();
        }
    }
}
