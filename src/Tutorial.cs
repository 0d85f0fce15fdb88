/*
 * Runs the first-play tutorial on a save with no games and no ipos. It turns promos off, hides
 * toasts and starts music. Steps chain through SharedTutorial and Tapigator callbacks, delayed
 * callbacks, and CostML conditions on stats or game rows that advance once a threshold is met. It
 * leads the player through making and launching a game, then five and later eight total collects.
 * Next come raising game "1|1" to version 4 and then 10, and buying its first upgrade. finishClose
 * turns promos back on with half a wait already used.
 */
using Ralnorex.Paradigm;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class Tutorial : MonoBehaviour
{
    SharedTutorial _t;
    
    int _profileId = 1;
    
    void Start()
    {
        // Any existing game or ipo row skips the whole tutorial.
        if (Game.Me["games"].count == 0 && Game.Me["ipos"].count == 0) {
            AchievementChecker.ShowToast = false;
            SharedTutorial.MakeTutorialMusic();
            // Promos stay off until finishClose turns them back on.
            Game.Context.GetComponent<PromoManager>().setActive(false);
            text1();
        }
    }

    void text1()
    {
        _t = SharedTutorial.Make(Stringuistics.Get("Tutorial", "tutorial_text_1"), null, text2, 4);
    }

    void text2()
    {
        _t.setText(Stringuistics.Get("Tutorial", "tutorial_text_2"), () => _t.setHead(3), text3, 1);
    }

    void text3()
    {
        _t.setText(Stringuistics.Get("Tutorial", "tutorial_text_3"), () => _t.setHead(3), tapigator1, 0);
    }

    void tapigator1()
    {
        // The text box is closed during the make-game taps and made again in text4.
        _t.close();

        Tapigator tap = new Tapigator(Vector3.zero, "shared/sharedArrow", tapigator1_2);
        tap.addStep(new Tapigator.TapigatorStep("buttonMakeGame", Tapigator.TapigatorStep.Behaviour.Forced));
        tap.play();
    }

    void tapigator1_2()
    {
        // Runs after the make-game tap and points at the summary screen's button.
        Tapigator tap = new Tapigator(Vector3.zero, "shared/sharedArrow", text4);
        tap.addStep(new Tapigator.TapigatorStep("summary/buttonContainer/button", Tapigator.TapigatorStep.Behaviour.Forced));
        tap.play();
    }

    void text4()
    {
        _t = SharedTutorial.Make(Stringuistics.Get("Tutorial", "tutorial_text_4"), null, null, 3);
        // The launch arrow appears only after the delay, while text4 is showing.
        Game.Singleton.DelayedCallback(tapigator1_3, 3);
    }

    void tapigator1_3()
    {
        Tapigator tap2 = new Tapigator(Vector3.zero, "shared/sharedArrow", tapigator2);
        tap2.addStep(new Tapigator.TapigatorStep("StateReadyToLaunch/button", Tapigator.TapigatorStep.Behaviour.Forced));
        tap2.play();
    }

    void tapigator2()
    {
        _t.setText(Stringuistics.Get("Tutorial", "tap_text_1"), null, null, 3);
        
        Game.Singleton.DelayedCallback(tapigator3, 3.2f);
    }

    void tapigator3()
    {
        // The blocker stays off from here until text11 turns it back on.
        _t.toggleBlocker(false);
        Tapigator tap2 = new Tapigator(Vector3.zero, "shared/sharedArrow", text5);
        tap2.addStep(new Tapigator.TapigatorStep("profitButton", Tapigator.TapigatorStep.Behaviour.Forced));
        tap2.play();
    }

    void text5()
    {
        // The title toggle stays locked until text11 unlocks it.
        Helpers.findByPath("titleContainer/toggle").GetComponent<Button>().interactable = false;
        _t.setText(Stringuistics.Get("Tutorial", "tutorial_text_5"), null, null, 3);
        // The condition holds when the stats row "collects" has c of at least 5; its progress
        // events drive cmlProgress.
        CostML<BigInteger> aff = CostML<BigInteger>.Make("[{\"type\":\"row\",\"rowSet\":\"stats\",\"rowKey\":\"collects\",\"column\":\"c\",\"operator\":\">=\",\"value\":5}]");
        aff.activateEvents();
        aff.OnProgress += cmlProgress;
    }

    void cmlProgress(CostML<BigInteger> obj)
    {

        // Progress calls before the threshold do nothing; once it is met the condition is disposed
        // and text6 follows.
        if (obj.canAfford) {
            obj.dispose();
            text6();
        }
    }

    void text6()
    {
        _t.setText(Stringuistics.Get("Tutorial", "tutorial_text_6"), null, null, 3);
        
        Tapigator tap2 = new Tapigator(Vector3.zero, "shared/sharedArrow", text7);
        tap2.addStep(new Tapigator.TapigatorStep("ddButton", Tapigator.TapigatorStep.Behaviour.Forced));
        tap2.play();
    }

    void text7()
    {
        _t.setText(Stringuistics.Get("Tutorial", "tutorial_text_7"), null, null, 3);

        // Same counter as text5, so with five already done this waits for three more collects.
        CostML<BigInteger> aff = CostML<BigInteger>.Make("[{\"type\":\"row\",\"rowSet\":\"stats\",\"rowKey\":\"collects\",\"column\":\"c\",\"operator\":\">=\",\"value\":8}]");
        aff.activateEvents();
        aff.OnProgress += cmlProgress2;
    }

    void cmlProgress2(CostML<BigInteger> obj)
    {
        if (obj.canAfford) {
			obj.dispose();
            text8();
		}
    }

    void text8()
    {
        _t.setText(Stringuistics.Get("Tutorial", "tutorial_text_8"), null, null, 3);
        
        Tapigator tap2 = new Tapigator(Vector3.zero, "shared/sharedArrow", text9);
        tap2.addStep(new Tapigator.TapigatorStep("versionBar/right/upgradeButton", Tapigator.TapigatorStep.Behaviour.Forced));
        tap2.play();
    }

    void text9()
    {
        Helpers.findByPath("chickletGame(Clone)").GetComponent<ChickletGame>().tapVersion(true);
        _t.setText(Stringuistics.Get("Tutorial", "tutorial_text_9"), null, null, 3);

        // Upgrade version to 4
        CostML<BigInteger> aff = CostML<BigInteger>.Make("[{\"type\":\"row\",\"rowSet\":\"games\",\"rowKey\":\"1|1\",\"column\":\"version\",\"operator\":\">=\",\"value\":4}]");
        aff.activateEvents();
        aff.OnProgress += cmlProgress4;
    }

    void cmlProgress4(CostML<BigInteger> obj)
    {
        if (obj.canAfford) {
			obj.dispose();
            text9_2();
		}
    }

    void text9_2()
    {
        _t.setText(Stringuistics.Get("Tutorial", "tutorial_text_9_2"), null, null, 3);

        CostML<BigInteger> aff = CostML<BigInteger>.Make("[{\"type\":\"row\",\"rowSet\":\"games\",\"rowKey\":\"1|1\",\"column\":\"version\",\"operator\":\">=\",\"value\":10}]");
        aff.activateEvents();
        aff.OnProgress += cmlProgress4_2;
    }

    void cmlProgress4_2(CostML<BigInteger> obj)
    {
        if (obj.canAfford) {
			obj.dispose();
            text10();
		}
    }

    void text10()
    {
        _t.setText(Stringuistics.Get("Tutorial", "tutorial_text_10"), null, null, 2);
        
        // No completion callback here; the upgrade condition below moves the tutorial on instead.
        Tapigator tap2 = new Tapigator(Vector3.zero, "shared/sharedArrow");
        tap2.addStep(new Tapigator.TapigatorStep("reqLevelBar/upgradeButton", Tapigator.TapigatorStep.Behaviour.Forced));
        tap2.play();

        
        CostML<BigInteger> aff = CostML<BigInteger>.Make("[{\"type\":\"row\",\"rowSet\":\"games\",\"rowKey\":\"1|1\",\"column\":\"upgrade\",\"operator\":\">=\",\"value\":1}]");
        aff.activateEvents();
        aff.OnProgress += cmlProgress5;

        // Builds the cost of the next upgrade level (current upgrade + 1) from the first game's
        // type's upgrade_cost for this profile, then pays it.
        ParadigmRow g = Game.Me["games"].first;
        CostML<BigInteger> upgradeCost = CostML<BigInteger>.Make(TypeSelect.Select("games", g.getInt("type")).getString("upgrade_cost"), g.getInt("upgrade") + 1, null, new object[] {_profileId});
        upgradeCost.pay();
        SoundPlayer.PlaySound("coinDrop");
	}

    void cmlProgress5(CostML<BigInteger> obj)
    {
        if (obj.canAfford) {
			obj.dispose();
            text11();
		}
    }

	void text11()
	{
        Helpers.findByPath("titleContainer/toggle").GetComponent<Button>().interactable = true;
		_t.toggleBlocker(true);
		// Unlike the condition-driven steps, this text advances through its own callback to
		// finishClose.
		_t.setText(Stringuistics.Get("Tutorial", "tutorial_text_11"), null, finishClose, 5);
	}
	
	void finishClose()
	{
        _t.toggleBlocker(false);
		if (_t != null) {
			_t.close();
            // Subtracting half of setting 16, with integer division, leaves half the wait; a wait
            // of 301 makes the first promo due after 151 more.
            Game.Context.GetComponent<PromoManager>().setActive(true, ServerTime.getAccurate() - Helpers.settingInt(16) / 2);
            SharedTutorial.StopTutorialMusic();
            AchievementChecker.ShowToast = true;
		}
	}
}
