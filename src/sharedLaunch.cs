/*
 * Shows a launch announcement for a row over a darkened screen on the topmost canvas layer, and
 * can notify the caller when it is gone. Make creates the prefab from a path, by default
 * shared/sharedLaunch. setup keeps the optional callback, builds the backdrop, centres and scales
 * the view in, and lets the TieInDispatcher fill images and text from the row. Timed callbacks
 * then play a second sound at 1.05 s, start the fades at 2.8 s and tear down at 3.2 s.
 */
using UnityEngine;
using System;
using DG.Tweening;
using UnityEngine.UI;
using Ralnorex.Paradigm;
using Ralnorex.PromiseFulfiller;

public class SharedLaunch : MonoBehaviour
{

    // ~~~~~~~~
    // prefab helpers
    
    public static void Make (ParadigmRow row, string prefab = "shared/sharedLaunch", Action callback = null)
    {
    
        // create prefab name
        GameObject guy = Helpers.create(prefab);
        
        // hand off
        guy.GetComponent<SharedLaunch>().setup(row, callback);
        
    }

    // ~~~~~~~~
    // members
    
    #pragma warning disable 0649    // since the below members are always null
    
    [SerializeField]
    private Image                   _burst;

    [SerializeField]
    private Image                   _image;
    
    [SerializeField]
    private TieInDispatcher         _dispatcher;
    
    #pragma warning restore 0649

    private ParadigmRow             _game;

    private GameObject              _screenDarken;

    private Action                  _callback;
    
    private bool                    _cleanedUp = false;
    
    // ~~~~~~~~
    // implement
    
    void setup(ParadigmRow game, Action callback)
    {

        // hold on to callback
        _callback = callback;
        
        // set active
        CanvasManager.WorldSpaceOn(CanvasManager.Layer.TopMost);

        // darken!
        _screenDarken = Helpers.create("shared/sharedScreenDarken");
        _screenDarken.transform.SetParent(CanvasManager.GetLayer(CanvasManager.Layer.TopMost), false);
        _screenDarken.transform.localPosition = Vector2.zero;

        // view         
        gameObject.transform.SetParent(CanvasManager.GetLayer(CanvasManager.Layer.TopMost), false);
        gameObject.transform.localPosition = Vector2.zero;
        
        // anim
        gameObject.transform.DOScale(0, .25f).From();
        
        // set images and text
       _dispatcher.dispatch(new TieIn.DataSource(game));
        
        // clean up
        Game.Singleton.DelayedCallback(cleanUp, 3.2f);
        
        // hid guy
        Game.Singleton.DelayedCallback(hideGuy, 2.8f);

        // play sound
        Game.Singleton.DelayedCallback(playSound, 1.05f);

        // This first sound plays at once, ahead of the delayed slap sound.
        SoundPlayer.PlaySound("incomeUp", pitchMin:1, pitchMax:1);

    }
    
    void playSound()
    {
        SoundPlayer.PlaySound("slap", pitchMin:.8f, pitchMax:.8f);
    }

    void hideGuy()
    {
        _image.GetComponent<CanvasGroup>().DOFade(0, .5f);
        _burst.DOFade(0, .5f);
        _screenDarken.GetComponent<Image>().DOFade(0, .5f);
    }
    
    
    // -----------
    // common

    void cleanUp()
    {
        // The flag limits teardown to one run, so world space is switched off once and the
        // callback fires at most once.
        if (_cleanedUp) return;
        _cleanedUp = true;

        done();
    }
    
    void done()
    {
        CanvasManager.WorldSpaceOff(CanvasManager.Layer.TopMost);
        
        // The callback runs before the objects are destroyed, and a null callback, which is the
        // default, is skipped.
        if (_callback != null)
            _callback();
            
        Destroy(gameObject);
        Destroy(_screenDarken);
    }
    
}
