/*
 * Chains four tutorial texts, each step passed as the next one's callback, starting from the
 * public text1. text1 hides achievement toasts, starts tutorial music, removes any existing modal
 * blocker and locks buttonAlert. In text3 the button is unlocked and an arrow forces a tap on it,
 * and that tap leads to text4. finish closes the tutorial, stops the music and restores toasts.
 */
using UnityEngine;
using UnityEngine.UI;
using Ralnorex.Paradigm;

public class IpoTutorial : MonoBehaviour {
    SharedTutorial _t;
    Button _button;

    // Use this for initialization
    void Start () {
    }

    public void text1() {
        AchievementChecker.ShowToast = false;
        SharedTutorial.MakeTutorialMusic();
        GameObject blocker = Helpers.findByPath("Modal/middle/ModalBlocker(Clone)");
        if (blocker != null)
            Destroy(blocker);
        _t = SharedTutorial.Make(Stringuistics.Get("IpoTutorial", "tutorial_text_1"), null, text2, 4);

        _button = Helpers.findByPath("buttonAlert").GetComponent<Button>();
        // Stays locked until text3 unlocks it for the forced tap.
        _button.interactable = false;
    }

    void text2() {
        _t.setText(Stringuistics.Get("IpoTutorial", "tutorial_text_2"), null, text3, 3);
    }

    void text3() {
        _t.setText(Stringuistics.Get("IpoTutorial", "tutorial_text_3"), null, null, 2);
        _button.interactable = true;

        Tapigator tap2 = new Tapigator(Vector3.zero, "shared/sharedArrow", text4);
        tap2.addStep(new Tapigator.TapigatorStep(_button.gameObject,
                           Tapigator.TapigatorStep.Behaviour.Forced,
                                                 false,
                                                 new Vector2(-30, -20)));
        tap2.play();
    }

    void text4() {
        _t.setText(Stringuistics.Get("IpoTutorial", "tutorial_text_4"), null, finish, 5);
    }

    void finish() {
        // Cleanup runs only if text1 made a tutorial.
        if (_t != null) {
            _t.close();
            SharedTutorial.StopTutorialMusic();
            AchievementChecker.ShowToast = true;
        }
    }
}
