/*
 * Runs an end-game intro as a two-state machine: a typed-out story screen, then an animation
 * screen. Awake hides the first continue prompt, puts the view on the bottom canvas layer and
 * enters the text state. After 3 s the story is typed out, and only once typing finishes does the
 * prompt fade in and a tap advance to the animation state. The two public tap handlers forward a
 * tap only when the matching state is current, so a tap for one screen is ignored on the other.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SharedEndGameIntro : MonoStateMachine
{
    // ~~~~~~~~
    // members
    
    private string  _text1 =
        "At last, you've done it!  You've reached the upper echelons of life.\r\n\r\nEvery game studio has gone bankrupt except for yours.\r\nAll copies of all games have been deleted except for yours, playing them is pure boredom.\r\nYour wealth exceeds that of the richest 14 countries combined.\r\nYour waitress even smiled at you, that's almost like third base.\r\n\r\nEverything is perfect, You can now sit back, relax and retire... Or can you?";

    #pragma warning disable 0649
    [SerializeField] Teletype _text;
    #pragma warning restore 0649
        
    [SerializeField] UnityEngine.UI.Text _continueText;
    [SerializeField] UnityEngine.UI.Text _continueText2;

    // ~~~~~~~~
    // statics
    
    public static SharedEndGameIntro Make ()
    {
        // The state machine is started in Awake, not in make, which only returns the instance.
        return Helpers.create("shared/sharedEndGameIntro").GetComponent<SharedEndGameIntro>().make();
   }

    public SharedEndGameIntro make()
    {
                    
        return this;
                
    }

    
    
    // ~~~~~~~~
    // lifecycle.

    void Awake()
    {
        _continueText.DOFade(0, 0);
        transform.SetCanvasLayer(CanvasManager.Layer.BottomMost);
    
        toState<StateText>();
    }

    public void tapAnywhere()
    {
        if (_state is StateText)
            (_state as StateText).tapAnywhere();
            
    }
    
    // ~~~~~~~~
    // actions
    
    public void tapAnywhere2()
    {
        if (_state is StateAnimation)
            (_state as StateAnimation).tapAnywhere();
            
    }
    
    
    // ~~~~~~~~
    // StateText
    private class StateText : MonoState
    {

        private bool _doneText = false;

        public override void Start()
        {
            Game.Singleton.DelayedCallback(play1, 3f);
        }
        
        public void tapAnywhere()
        {
            // Taps before the teletype has finished are ignored, since _doneText is set only in
            // afterText1.
            if (_doneText)
                toState<SharedEndGameIntro.StateAnimation>();
        }

        void play1()
        {
            machine<SharedEndGameIntro>()._text.play(machine<SharedEndGameIntro>()._text1, afterText1);
        }
        
        void afterText1()
        {
            machine<SharedEndGameIntro>()._continueText.DOFade(1f, .5f);
            _doneText = true;
        }

    }
    
    
    // ~~~~~~~~
    // StateAnimation
    private class StateAnimation : MonoState
    {
    
        // ~~~~~~~~
        // implementation
    
        public override void enter()
        {
            base.enter();
            
            // The second prompt is hidden at once on entry and faded in over 0.5 s after a 3 s
            // wait.
            machine<SharedEndGameIntro>()._continueText2.DOFade(0, 0);

            Game.Singleton.DelayedCallback(doneWait, 3);
        }
        
        
        // ~~~~~~~~
        // actions
        
        internal void tapAnywhere()
        {
        }
    
        void doneWait()
        {
        
            machine<SharedEndGameIntro>()._continueText2.DOFade(1f, .5f);
        }
        
    }

}
