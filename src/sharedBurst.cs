/*
 * Plays a short celebration overlay above other UI. Make picks one of two prefabs by enum,
 * baseSetup puts the view and a darkening backdrop on the topmost canvas layer, and the chosen
 * variant schedules particles, a fade and teardown on delayed callbacks. World space for that
 * layer is switched on in baseSetup and off in done, so each burst pairs one on with one off. The
 * backdrop is created in baseSetup and used later by hideGuy and done, which therefore rely on
 * setup having run first.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using Ralnorex.Paradigm;
using Ralnorex.PromiseFulfiller;

public class SharedBurst : MonoBehaviour
{

    // ~~~~~~~~
    // prefab helpers
    
    public static void Make (string text, Prefab prefab = Prefab.SharedBurst, string altText = "")
    {
    
        // case 1
        if (prefab == Prefab.SharedBurst)
        {
        
            // create prefab name
            GameObject guy = Helpers.create("shared/sharedBurst");
        
            // hand off
            guy.GetComponent<SharedBurst>().setupBurst(text, altText);
        }
        
        else if (prefab == Prefab.SharedDiamond)
        {
              // case 2

            // create prefab name
            GameObject guy = Helpers.create("shared/sharedDiamondUp");
        
            // hand off
            guy.GetComponent<SharedBurst>().setupDiamond(text, altText);
        }
    
    }
    
    public enum Prefab
    {
        SharedBurst,
        SharedDiamond,
    }
    

    // ~~~~~~~~
    // members
    
    #pragma warning disable 0649    // since the below members are always null
    
    [SerializeField]
    private GameObject              _image;
    
    [SerializeField]
    private Image                   _burst;
    
    [SerializeField]
    private Text                    _text;
    
    [SerializeField]
    private Text                    _altText;
    
    [SerializeField]
    private ParticleSystem          _leftMoney;
    
    [SerializeField]
    private ParticleSystem          _rightMoney;
    
    #pragma warning restore 0649
    
    private GameObject              _screenDarken;

    private bool                    _cleanedUp = false;
    
    // ~~~~~~~~
    // implement
    
    // -----------
    // common
    
    void baseSetup(string text, string altText)
    {
        
        // set active
        CanvasManager.WorldSpaceOn(CanvasManager.Layer.TopMost);

        // set text
        _text.text = text;
        
        // The alt text is only written when the field is assigned, so a prefab without it still
        // sets up.
        if (_altText != null)
            _altText.text = altText;

        // darken!
        _screenDarken = Helpers.create("shared/sharedScreenDarken");
        // Passing false keeps the backdrop's local values instead of preserving its world
        // position, and the next line centres it on the layer.
        _screenDarken.transform.SetParent(CanvasManager.GetLayer(CanvasManager.Layer.TopMost), false);
        _screenDarken.transform.localPosition = Vector2.zero;
    
    
        // view         
        gameObject.transform.SetParent(CanvasManager.GetLayer(CanvasManager.Layer.TopMost), false);
        // With From, the scale tween that follows starts at 0 and grows back to the prefab's own
        // scale over a quarter second, after the view is centred.
        gameObject.transform.localPosition = Vector2.zero;
        
        // anim
        gameObject.transform.DOScale(0, .25f).From();
        
    }
    
    // -----------
    // case 1
    void setupBurst(string text, string altText)
    {
    
        // base
        baseSetup(text, altText);
    
        // play particles
        Game.Singleton.DelayedCallback(delegate() {
        
            // At 0.3 s the image switches to an upgrade sprite and both money particle systems
            // start; the fade follows at 1.5 s and destruction at 4.5 s (3.2 + 1.3).
            _image.GetComponent<Image>().sprite = Helpers.create<Sprite>("flats/upgrades/game_update_02");
        
            _leftMoney.Play();
            _rightMoney.Play();
            
        }, .3f);
        
        // clean up
        Game.Singleton.DelayedCallback(cleanUp, 3.2f + 1.3f);
        
        // hid guy
        Game.Singleton.DelayedCallback(hideGuy, 1.5f);

        SoundPlayer.PlaySound("TaDa", pitchMin:1, pitchMax:1);

    }
    
    // -----------
    // case 2
    void setupDiamond(string text, string altText)
    {
        
        // base
        baseSetup(text, altText);
        
        // play particles
        Game.Singleton.DelayedCallback(delegate() {
        
            // The diamond variant differs only in timing and has no sprite swap: particles start
            // at 0.5 s, the fade at 2 s, and the same 4.5 s teardown follows.
            _leftMoney.Play();
            _rightMoney.Play();
            
        }, .5f);
        
        // clean up
        Game.Singleton.DelayedCallback(cleanUp, 3.2f +1.3f);
        
        // hid guy
        Game.Singleton.DelayedCallback(hideGuy, 2f);

        SoundPlayer.PlaySound("TaDa", pitchMin:1, pitchMax:1);

    }
    
    
    // -----------
    // common
    
    void hideGuy()
    {
        // This fades the image, burst and backdrop but leaves them in place; removal waits for
        // cleanUp.
        _image.GetComponent<CanvasGroup>().DOFade(0, .3f);
        _burst.DOFade(0, .5f);
        _screenDarken.GetComponent<Image>().DOFade(0, .5f);
    }
    
    
    // -----------
    // common

    void cleanUp()
    {
        // The flag makes teardown run at most once, so world space is switched off a single time
        // and no second Destroy is issued even if cleanUp is called again.
        if (_cleanedUp) return;
        _cleanedUp = true;

        done();
    }
    
    void done()
    {
        CanvasManager.WorldSpaceOff(CanvasManager.Layer.TopMost);
        Destroy(gameObject);
        Destroy(_screenDarken);
    }
    
}
