/*
 * Drives the IPO launch tile for profile 1 through nested states chosen by detectState. It counts
 * the profile's live games and owned IPOs, looks up how many live games the next IPO needs, and
 * picks a state, which may dispatch its own text to a child dispatcher. detectState reruns on
 * Start, on each game launch, when the alert is viewed, and, while Ready, when an IPO row is
 * added.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Ralnorex.Paradigm;
using static Ralnorex.Paradigm.TypeSelect;

public class ChickletNewIpo : MonoChicklet {


    public int IpoTeaserReq;
    public int IpoTeaserTeaserReq;
    public int GameCount;
    public int IposCount;
    public int GameReq;
    public int IpoMax;
    public bool Seen;
    public int ProfileId = 1;

    void Start() {
        // Teaser thresholds come from the settings rows of those names; IpoMax is the count of IPO
        // types.
        IpoTeaserReq = Select("settings").where("name", "ipo_teaser_req", "=").first.getInt("value");
        IpoTeaserTeaserReq = Select("settings").where("name", "ipo_teaser_teaser_req", "=").first.getInt("value");
        IpoMax = Select("ipos").count;
        
        detectState();
        ChickletGame.GameLaunchedEvent += detectState;
    }


    public override void OnDestroy() {
        base.OnDestroy();
        ChickletGame.GameLaunchedEvent -= detectState;
    }


    void detectState() {
        GameCount = Game.Me["games"].where("profile", "=", ProfileId).where("state", ParadigmRowSet.Operator.Equals, "live").count;
        IposCount = Game.Me["ipos"].where("profile", "=", ProfileId).count;
        // Requirement of the IPO type one past the owned count, or 0 once every type is owned.
        GameReq = IposCount >= IpoMax ? 0 : Select("ipos", IposCount + 1).getInt("game_req");
        
        var alert = Game.Me["profiles"][ProfileId].getInt("ipo_alert_seen");
        Seen = alert >= 1;

        // Checks run in order, so an unseen alert wins even when maxed. With teaser-teaser 3,
        // teaser 5 and game_req 8, a seen profile without IPOs goes Teaser at 4 live games,
        // InProgress at 6 and Ready at 8.
        if (!Seen && GameCount >= IpoTeaserReq) {
            this.toState<StateAlert>();
        }
        else if (IposCount >= IpoMax) {
            this.toState<StateMaxed>();
        }
        else if (GameCount >= GameReq) {
            this.toState<StateReady>();
        }
        else if (GameCount >= IpoTeaserReq || IposCount >= 1) {
            this.toState<StateInProgress>();
        }
        else if (GameCount >= IpoTeaserTeaserReq) {
            this.toState<StateTeaser>();
        }
        else {
            this.toState<StateNotReady>();
        }


    }

    public void tapLaunchIpo() {
        if (GameCount >= GameReq) {
            ModalNewIpo.Make(1);
        }
    }

    public void tapViewAlert() {
        // Marking the alert seen lets detectState move past the Alert branch.
        Game.Me["profiles"][ProfileId]["ipo_alert_seen"] = 1;
        detectState();
    }





    public class StateMaxed : MonoStateMachine.MonoState {

    }


    public class StateReady : MonoStateMachine.MonoState {
        public override void enter() {
            base.enter();
            // While ready, a new IPO row reruns detectState, which moves on to the next
            // requirement or to Maxed.
            Game.Me["ipos"].onAdd += onAdd;
        }

        void onAdd(ParadigmRow row) {
            machine<ChickletNewIpo>().detectState();
        }

        public override void exit() {
            Game.Me["ipos"].onAdd -= onAdd;
            base.exit();
        }
    }


    public class StateAlert : MonoStateMachine.MonoState {
        private ChickletNewIpo _chicklet;

        public override void enter() {
            base.enter();

            _chicklet = machine<ChickletNewIpo>();
            // The chicklet is made active before the IPO tutorial's first text starts.
            _chicklet.gameObject.SetActive(true);

            new IpoTutorial().text1();
        }

        public override void exit() {
            base.exit();
        }
    }


    public class StateInProgress : MonoStateMachine.MonoState {
        private ChickletNewIpo _chicklet;
        private List<ParadigmRow> _rows;

        public override void enter() {
            base.enter();
            _chicklet = machine<ChickletNewIpo>();
            _rows = new List<ParadigmRow>();


            var d = new Dictionary<string, object>();
            d["game_req"] = Stringuistics.Get("ChickletNewIpo", "game_req", _chicklet.GameReq.ToString());
            d["barText"] = Stringuistics.Get("ChickletNewIpo", "bar_text", _chicklet.GameCount.ToString(), _chicklet.GameReq.ToString());
            // 6 of 8 games gives 0.75; this state is reached only while GameCount is below
            // GameReq, so the value stays under 1.
            d["progress"] = (float)_chicklet.GameCount / _chicklet.GameReq;
            transform.Find("StateInProgress").GetComponent<TieInDispatcher>().dispatch(new TieIn.DataSource(d));
        }
    }

    public class StateNotReady : MonoStateMachine.MonoState { }


    public class StateTeaser : MonoStateMachine.MonoState {
        public override void enter() {
            base.enter();
            
            // The teaser names the live-game count at which progress tracking begins.
            var teaser = Stringuistics.Get("ChickletNewIpo", "teaser_text", machine<ChickletNewIpo>().IpoTeaserReq.ToString());
            var d = new Dictionary<string, object>();
            d["teaser_text"] = teaser;

            transform.Find("StateTeaser").GetComponent<TieInDispatcher>().dispatch(new TieIn.DataSource(d));
        }
    }
}
