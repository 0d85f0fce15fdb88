/*
 * Shows one studio option inside ModalNewGame. On each dispatch it prices the next game for the
 * modal's profile, shows the dollar and time cost, and switches to StateUnlocked or StateLocked by
 * the studio's requirement. Taps pass the studio id to the modal, and setStudio shows the
 * checkmark only on the matching id.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Ralnorex.Paradigm;

public class ChickletStudio : MonoChicklet {

    [SerializeField]
    private GameObject _checkmark;
    [SerializeField]
    private Text _dollarCost;
    [SerializeField]
    private Text _timeCost;
    
    private int _profileId = 1;

    void Awake() {
        GetComponent<TieInDispatcher>().register(onDispatch);
    }

    void onDispatch(TieIn.DataSource dataSource) {
        _profileId = GetComponentInParent<ModalNewGame>().profile;
        // count is the number of the game being made: owned games plus one.
        int count = Game.Me["games"].where("profile", Ralnorex.Paradigm.ParadigmRowSet.Operator.Equals, GetComponentInParent<ModalNewGame>().profile).count + 1;
        // The time from time_func is rounded up to an integer for TimeToHuman.
        int time = Mathf.CeilToInt(Functions.run(dataSource.getString("time_func"), count));
        BigInteger cost = CostML<BigInteger>.Make(dataSource.getString("cost_func"), count, profileId: _profileId).getTokenCasted<CostMLCurrency<BigInteger>>(0).amount;
        _dollarCost.text = "$" + Helpers.NumberToHuman(cost.ToString(), Helpers.NumberToHumanFormat.Standard, 60, 3);
        _timeCost.text = Helpers.TimeToHuman(time, 2);

        // The requirement is checked at level 1; canAfford decides the locked or unlocked state.
        if (CostML<FloatNumeric>.Make(dataSource.getString("req_func"), 1, profileId: _profileId).canAfford) {
            this.toState<StateUnlocked>();
        }
        else {
            this.toState<StateLocked>();
        }
    }

    public void tapIcon(string type) {
        ModalMessage.Make(Stringuistics.Get("ChickletStudio", type), true);
    }
    


    public void tapCheckbox() {
        GetComponentInParent<ModalNewGame>().tapStudio(GetComponent<TieInDispatcher>().lastDataSource.getInt("id"));
    }

    public void setStudio(int id) {
        _checkmark.SetActive(GetComponent<TieInDispatcher>().lastDataSource.getInt("id") == id);
    }


    class StateLocked : MonoStateMachine.MonoState {

    }

    class StateUnlocked : MonoStateMachine.MonoState {

    }

}
