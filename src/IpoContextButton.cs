/*
 * Enables this button only while the "ipos" row set has rows, and switches to "ContextPortfolio"
 * on tap.
 */
using UnityEngine;
using UnityEngine.UI;
using Ralnorex.Paradigm;

public class IpoContextButton : MonoChicklet
{

	void Start ()
	{
		detectState ();
	}

	void detectState ()
	{
		if (Game.Me["ipos"].count > 0) {
			toState<StateEnabled> ();
		} else {
			toState<StateDisabled> ();
		}
	}
	
	public void tapSwitchContext ()
	{
		Game.Singleton.toContext ("ContextPortfolio");
	}

	class StateEnabled : MonoState
	{
	}

	class StateDisabled : MonoState
	{
		/// <summary>
		/// While disabled it listens for added ipo rows and re-checks, so the first new row turns
		/// the button on; exit removes the listener.
		/// </summary>
		public override void enter ()
		{
			base.enter ();
			Game.Me["ipos"].onAdd += onAdd;
		}

		void onAdd (ParadigmRow row)
		{
			machine<IpoContextButton> ().detectState ();
		}

		public override void exit ()
		{
			base.exit ();
			Game.Me["ipos"].onAdd -= onAdd;
		}
	}
}
