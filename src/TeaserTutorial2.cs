/*
 * Chains seven tutorial texts starting from the public text1, which hides achievement toasts and
 * starts tutorial music. text3 also shows a coming-soon message and sets profile 1's
 * ipo_alert_seen to 4 before continuing. finish closes the tutorial, stops the music and restores
 * toasts.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TeaserTutorial2 : MonoBehaviour
{
	
	SharedTutorial _t;
	
	int _profileId = 1;
	
	public void text1 ()
	{
		AchievementChecker.ShowToast = false;
		SharedTutorial.MakeTutorialMusic();
		_t = SharedTutorial.Make (Stringuistics.Get ("TeaserTutorial2", "tutorial_text_1"), null, text2, 5, 0);
	}
	
	public void text2 ()
	{
		_t.setText (Stringuistics.Get ("TeaserTutorial2", "tutorial_text_2"), null, text3, 2, 0);
	}
	
	public void text3 ()
	{
		ModalMessage.Make (Stringuistics.Get ("ChickletStageTeaser", "coming_soon"), true, "WHAT?!");
		// advance ipo_seen
		Game.Me["profiles"][_profileId]["ipo_alert_seen"] = 4;
		// The message is made before this text, so both are shown together.
		_t.setText (Stringuistics.Get ("TeaserTutorial2", "tutorial_text_3"), null, text4, 1, 0);
	}
	
	public void text4 ()
	{
		_t.setText (Stringuistics.Get ("TeaserTutorial2", "tutorial_text_4"), null, text5, 4, 0);
	}
	
	public void text5 ()
	{
		_t.setText (Stringuistics.Get ("TeaserTutorial2", "tutorial_text_5"), null, text6, 2, 0);
	}
	
	public void text6 ()
	{
		_t.setText (Stringuistics.Get ("TeaserTutorial2", "tutorial_text_6"), null, text7, 4, 0);
	}
	
	public void text7 ()
	{
		_t.setText (Stringuistics.Get ("TeaserTutorial2", "tutorial_text_7"), null, finish, 5, 0);
	}
	
	void finish ()
	{
		// Skips cleanup when no tutorial was made.
		if (_t != null) {
			_t.close ();
			SharedTutorial.StopTutorialMusic();
			AchievementChecker.ShowToast = true;
		}
	}
}
