/*
 * Shows a promo indicator whose look follows PromoManager, using a state machine that switches
 * among empty, bonus and excited states. Start subscribes detectState to PromoManager.OnUpdate and
 * runs it once, so the view is right before the first update arrives; OnDestroy removes that
 * subscription so a destroyed object is no longer called. The bonus state writes the multiplier as
 * a percentage and pulses its colour by tier. One tap handler starts the promo and the other
 * explains the bonus.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SharedPig : MonoStateMachine
{
    // ~~~~~~~~
    // members
    
    #pragma warning disable 0649    // since the below members are always null

    [SerializeField]
    private Text _mult;

    #pragma warning restore 0649

    // ~~~~~~~~
    // lifecycle.

    void Start ()
    {
        PromoManager.OnUpdate += detectState;
        
        detectState();
    }
    
    public override void OnDestroy()
    {
        PromoManager.OnUpdate -= detectState;
    }

    
    public void detectState()
    {
    
        // Checks run in priority order: an awaiting and active promo wins even when a multiplier
        // above 1 is also in effect, and only when neither holds does the pig fall back to empty.
        if (PromoManager.AwaitingPromo && PromoManager.Active)
        {
            toState<StateExcited>();
            return;
        }
        
        if (PromoManager.CurMult > 1)
        {
            toState<StateBonus>();
            return;
        }
        
        // default
        toState<StateEmpty>();

        
    }

        
    // ~~~~~~~~
    // actions

    public void tapExicted()
    {
        Game.Context.GetComponent<PromoManager>().activatePromo();
    }
    
    public void tapBonus()
    {
        // The multiplier is turned into a percentage before it is formatted into the localized
        // text, so a multiplier of 1.5 is passed as "150".
        string message = Stringuistics.Get("SharedPig", "ad_bonus_description", (PromoManager.CurMult*100f).ToString());
        ModalMessage.Make(message, true, "Okay");
    }
    
    
    // ~~~~~~~~
    // StateEmpty
    private class StateEmpty : MonoState
    {
        
        public override void enter ()
        {
            base.enter ();
        }
        
    }

    // ~~~~~~~~
    // StateBonus
    private class StateBonus : MonoState
    {
    
        /// <summary>
        /// Each pair holds a start colour and the colour the text pulses toward, with one pair per
        /// multiplier tier.
        /// </summary>
        Color[] colorSet1 = new Color[] { new Color(111f/255f, 1f, 92f/255f), new Color(84/255f, 191/255f, 70/255f) };
        Color[] colorSet2 = new Color[] { new Color(245/255f, 1f, 97/255f), new Color(1f, 236/255f, 99/255f) };
        Color[] colorSet3 = new Color[] { new Color(1f, 206/255f, 79/255f), new Color(1f, 149/255f, 66/255f) };
        Color[] colorSet4 = new Color[] { new Color(1f, 66/255f, 66/255f), new Color(219/255f, 0f, 0f) };
        Tween _tween;
        
        // ~~~~~~~~
        // StateBonus    

        public override void enter ()
        {
            base.enter ();

            SoundPlayer.PlaySound("pigSnort");
            
            Text mult = machine<SharedPig>()._mult;
            mult.text = (PromoManager.CurMult*100f) + "%";
            
            // Tiers are tested from the highest down, so each multiplier lands in exactly one. A
            // multiplier of 1.6 fails the 1.75 test and takes the 1.5 tier, while anything above 1
            // and under 1.25 takes the first set.
            if (PromoManager.CurMult >= 1.75f)
            {
                mult.color = colorSet4[0];
                // The infinite yoyo tween is killed when the state exits, re-entering included.
                _tween = mult.DOColor(colorSet4[1], .8f).SetLoops(-1, LoopType.Yoyo);
            }
            
            else if (PromoManager.CurMult >= 1.5f)
            {
                mult.color = colorSet3[0];
                _tween = mult.DOColor(colorSet3[1], .8f).SetLoops(-1, LoopType.Yoyo);
            }
            
            else if (PromoManager.CurMult >= 1.25f)
            {
                mult.color = colorSet2[0];
                _tween = mult.DOColor(colorSet2[1], .8f).SetLoops(-1, LoopType.Yoyo);
            }
            
            else
            {
                mult.color = colorSet1[0];
                _tween = mult.DOColor(colorSet1[1], .8f).SetLoops(-1, LoopType.Yoyo);
            }
            
            
        }

        public override void exit ()
        {
            _tween.Kill();
            base.exit ();
        }
    }
    
    // ~~~~~~~~
    // StateExcited
    private class StateExcited : MonoState
    {
        public override void enter ()
        {
            base.enter ();

        }

    }
}
