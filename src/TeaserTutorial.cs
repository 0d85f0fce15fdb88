/*
 * Plays a five-text tutorial as soon as Start runs. It first hides achievement toasts, calls
 * IpoAwayPayer.closeLast and starts tutorial music. Each text passes the next one as its callback,
 * except text4, which waits for a forced tap on the alert button before text5.
 */
using UnityEngine;
using UnityEngine.UI;
using Ralnorex.Paradigm;

public class TeaserTutorial : MonoBehaviour
{

	SharedTutorial _t;

	// Use this for initialization
	public void Start ()
	{
		AchievementChecker.ShowToast = false;
		IpoAwayPayer.closeLast ();
		SharedTutorial.MakeTutorialMusic();
		text1 ();
	}

	public void text1 ()
	{
		_t = SharedTutorial.Make (Stringuistics.Get ("TeaserTutorial", "tutorial_text_1"), null, text2, 5, 2);
	}
	
	void text2 ()
	{
		_t.setText (Stringuistics.Get ("TeaserTutorial", "tutorial_text_2"), null, text3, 4, 2);
	}
	
	void text3 ()
	{
		_t.setText (Stringuistics.Get ("TeaserTutorial", "tutorial_text_3"), null, text4, 2, 2);
	}
	
	void text4 ()
	{
		_t.setText (Stringuistics.Get ("TeaserTutorial", "tutorial_text_4"), null, null, 2, 2);
		// text4 passes no callback to its text, so only this tap moves the tutorial on.
		Tapigator tap2 = new Tapigator (Vector3.zero, "shared/sharedArrow", text5);
		tap2.addStep (new Tapigator.TapigatorStep ("StateAlert/background/buttonAlert", Tapigator.TapigatorStep.Behaviour.Forced));
		tap2.play ();
	}
	
	void text5 ()
	{
		_t.setText (Stringuistics.Get ("TeaserTutorial", "tutorial_text_5"), null, finish, 5, 2);
	}
	
	void finish ()
	{
		// Cleanup runs only if a tutorial was made.
		if (_t != null) {
			_t.close ();
			SharedTutorial.StopTutorialMusic();
			AchievementChecker.ShowToast = true;
		}
	}
}
