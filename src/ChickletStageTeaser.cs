/*
 * Chooses the teaser card's state from the number of IPO rows for the profile, a "teaser_req"
 * setting and an alert counter on the profile row. Each waiting state subscribes to new IPO rows
 * and re-runs the selection, and unsubscribes on exit. Tapping the alert marks it as seen. Tapping
 * when ready shows a message or starts a tutorial, depending on that counter.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using Ralnorex.Paradigm;

public class ChickletStageTeaser : MonoChicklet
{
    public const int SHOW_REQ = 1;
    public const int TUT_REQ = 3;

    public int ProfileId = 1;
	public int IposCount = 0;
	public int Req = 0;
	public bool Seen = false;

	private void Start()
	{
		detectState();
	}

	private void detectState()
	{
		// These three fields are refreshed on every evaluation, and the states read them
		// afterwards.
		IposCount = Game.Me["ipos"].where("profile", "=", ProfileId).count;
		Req       = TypeSelect.Select("settings").where("name", ParadigmRowSet.Operator.Equals, "teaser_req").first.getInt("value");
		Seen      = Game.Me["profiles"][ProfileId].getInt("ipo_alert_seen") >= 3;
		// The order of the checks matters: the unseen alert wins once there are 3 IPOs. With Req 5
		// and the alert seen, counts of 5 or more give Ready, 3 or 4 give InProgress, 2 gives
		// Soon, and 0 or 1 give NotReady.
		if(!Seen && IposCount >= 3)
		{
			toState<StateAlert>();
		}
		else if(IposCount >= Req)
		{
			toState<StateReady>();
		}
		else if(IposCount >= 3)
		{
			toState<StateInProgress>();
		}
		else if(IposCount > 1)
		{
			toState<StateSoon>();
		}
		else
		{
			toState<StateNotReady>();
		}
	}

	public void tapAlert()
	{
		// Writing 3 meets the Seen test of at least 3, so the re-evaluation moves past the alert.
		Game.Me["profiles"][ProfileId]["ipo_alert_seen"] = 3;
		detectState();
	}

	public void tapReady()
	{
		int alertSeen = Game.Me["profiles"][ProfileId].getInt("ipo_alert_seen");

		// A counter of 4 or more gives the coming-soon message; lower values start the second
		// tutorial.
		if(alertSeen >= 4)
		{
            ModalMessage.Make(Stringuistics.Get("ChickletStageTeaser", "coming_soon"), true, "Okay");
		}
		else
		{
			new TeaserTutorial2().text1();
		}
	}

	public class StateReady : MonoStateMachine.MonoState
	{
	}

	public class StateInProgress : MonoStateMachine.MonoState
	{
		private ChickletStageTeaser _chicklet;

		public override void enter()
		{
			base.enter();
			// A new IPO row re-runs detectState; exit removes the handler so it cannot fire after
			// the state is left.
			Game.Me["ipos"].onAdd += onAdd;

			_chicklet = machine<ChickletStageTeaser>();
			Dictionary<string, object> data = new Dictionary<string, object>();
			data["ipoReq"]   = Stringuistics.Get("ChickletStageTeaser", "ipo_req", _chicklet.Req.ToString());
			data["barText"]  = Stringuistics.Get("ChickletStageTeaser", "bar_text", _chicklet.IposCount.ToString(), _chicklet.Req.ToString());
			// This state is only reached when the count is below Req and at least 3, so Req is
			// above 3 and nonzero. For example, 4 of 10 gives 0.4.
			data["progress"] = (float)_chicklet.IposCount / _chicklet.Req;
			transform.Find("StateInProgress").GetComponent<TieInDispatcher>().dispatch(new TieIn.DataSource(data));
		}

		private void onAdd(ParadigmRow row)
		{
			machine<ChickletStageTeaser>().detectState();
		}

		public override void exit()
		{
			Game.Me["ipos"].onAdd -= onAdd;
			base.exit();
		}
	}

	public class StateAlert : MonoStateMachine.MonoState
	{
		public override void enter()
		{
			base.enter();
			new TeaserTutorial().Start();
		}
	}

	public class StateSoon : MonoStateMachine.MonoState
	{
		private ChickletStageTeaser _chicklet;

		public override void enter()
		{
			base.enter();
			Game.Me["ipos"].onAdd += onAdd;

			_chicklet = machine<ChickletStageTeaser>();
			Dictionary<string, object> data = new Dictionary<string, object>();
			// The number shown in the locked message is the literal 3, not Req.
			data["message"] = Stringuistics.Get("ChickletStageTeaser", "locked_message", (3).ToString());
			transform.Find("StateSoon").GetComponent<TieInDispatcher>().dispatch(new TieIn.DataSource(data));
		}

		private void onAdd(ParadigmRow row)
		{
			machine<ChickletStageTeaser>().detectState();
		}

		public override void exit()
		{
			Game.Me["ipos"].onAdd -= onAdd;
			base.exit();
		}
	}

	public class StateNotReady : MonoStateMachine.MonoState
	{
		public override void enter()
		{
			base.enter();
			Game.Me["ipos"].onAdd += onAdd;
		}

		private void onAdd(ParadigmRow row)
		{
			machine<ChickletStageTeaser>().detectState();
		}

		public override void exit()
		{
			Game.Me["ipos"].onAdd -= onAdd;
			base.exit();
		}
	}
}
