/*
 * Starts a tutorial on Start only when profile 1's ipo_alert_seen is 1. It shows five texts, then
 * requires two forced taps. The forced upgrade-button tap in text3 leads to text4, which sets
 * ipo_alert_seen to 2, so the Start check no longer matches. text5 passes tap as both of its
 * callbacks. finish returns to the default context and restores toasts.
 */
using UnityEngine;
using UnityEngine.UI;
using Ralnorex.Paradigm;

public class IpoTutorial2 : MonoBehaviour
{
	SharedTutorial _t;
	
	/// <summary>
	/// Guards tap, which text5 can call twice, so only one contextButton arrow is made.
	/// </summary>
	bool _tapTriggered = false;

	int _profileId = 1;
	
	// Use this for initialization
	void Start ()
	{
		if (Game.Me["profiles"][_profileId].getInt ("ipo_alert_seen") == 1) {
			AchievementChecker.ShowToast = false;
			SharedTutorial.MakeTutorialMusic();
			IpoAwayPayer.closeLast ();
			text1 ();
		}
	}
	
	public void text1 ()
	{
		_t = SharedTutorial.Make (Stringuistics.Get ("IpoTutorial2", "tutorial_text_1"), null, text2, 4, 0);
	}

	public void text2 ()
	{
		_t.setText (Stringuistics.Get ("IpoTutorial2", "tutorial_text_2"), null, text3, 3);
	}

	public void text3 ()
	{
		_t.setText (Stringuistics.Get ("IpoTutorial2", "tutorial_text_3"), null, null, 5);

		Tapigator tap2 = new Tapigator (Vector3.zero, "shared/sharedArrow", text4);
		tap2.addStep (new Tapigator.TapigatorStep ("buttonArea/upgradeButton", Tapigator.TapigatorStep.Behaviour.Forced));
		tap2.play ();
	}

	public void text4 ()
	{
		// advance ipo_seen
		Game.Me["profiles"][_profileId]["ipo_alert_seen"] = 2;
		_t.setText (Stringuistics.Get ("IpoTutorial2", "tutorial_text_4"), () => _t.setHead (5), text5, 2);
	}

	public void text5 ()
	{
		_t.setText (Stringuistics.Get ("IpoTutorial2", "tutorial_text_5"), tap, tap, 5);
	}
	
	public void tap ()
	{
		// A second call finds the flag set and does nothing.
		if (!_tapTriggered) {
			_tapTriggered = true;
			Tapigator tap2 = new Tapigator (Vector3.zero, "shared/sharedArrow", finish);
			tap2.addStep (new Tapigator.TapigatorStep ("contextButton", Tapigator.TapigatorStep.Behaviour.Forced));
			tap2.play ();
		}
	}

	void finish ()
	{
		// Skips cleanup when no tutorial was made.
		if (_t != null) {
			Game.Singleton.toContext ();
			_t.close ();
			SharedTutorial.StopTutorialMusic();
			AchievementChecker.ShowToast = true;
		}
	}
}
