/*
 * Shows an upgrade announcement on the topmost canvas layer for a row passed in. Make creates the
 * prefab, and setup fills the portrait and texts, centres and scales the view in, then schedules a
 * fade at 2 s and teardown at 4.5 s. World space for that layer is switched on in setup and off in
 * done, and the _cleanedUp flag keeps teardown to a single run. No darkening backdrop is created
 * here, so teardown only destroys this object.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using Ralnorex.Paradigm;
using Ralnorex.PromiseFulfiller;

public class SharedDiamonds : MonoBehaviour
{

    // ~~~~~~~~
    // prefab helpers
    
    public static void Make (ParadigmRow ipo, string altText = "")
    {
    
        // create prefab name
        GameObject guy = Helpers.create("shared/sharedDiamondUp");

        // hand off
        guy.GetComponent<SharedDiamonds>().setup(ipo, altText);


    }

    // ~~~~~~~~
    // members
    
    #pragma warning disable 0649    // since the below members are always null
    
    [SerializeField]
    private GameObject              _container;
    
    [SerializeField]
    private Image                   _image;
    
    [SerializeField]
    private Image                   _burst;
    
    [SerializeField]
    private Text                    _text;
    
    [SerializeField]
    private Text                    _altText;
        
    #pragma warning restore 0649

    private bool                    _cleanedUp = false;
    
    // ~~~~~~~~
    // implement
    
    void setup(ParadigmRow ipo, string altText)
    {
    
        // set active
        CanvasManager.WorldSpaceOn(CanvasManager.Layer.TopMost);

        // set image
        _image.sprite = Helpers.create<Sprite>(ipo.getString("ceo_flat"));
        
        // set text
        _text.text = TypeSelect.Select("ipo_upgrades", ipo.getInt("upgrade")).getString("name");
        // The main text above is the name column of the ipo_upgrades entry chosen by the row's
        // upgrade value. The alt text, by contrast, is written with no null check, so the prefab
        // needs that field assigned.
        _altText.text = altText;
    
        // view         
        gameObject.transform.SetParent(CanvasManager.GetLayer(CanvasManager.Layer.TopMost), false);
        gameObject.transform.localPosition = Vector2.zero;
        
        // anim
        gameObject.transform.DOScale(0, .25f).From();
        
       // clean up
        Game.Singleton.DelayedCallback(cleanUp, 3.2f +1.3f);
        
        // hid guy
        Game.Singleton.DelayedCallback(hide, 2f);

        SoundPlayer.PlaySound("TaDa", pitchMin:1, pitchMax:1);

    }

        
    void hide()
    {
        _container.GetComponent<CanvasGroup>().DOFade(0, .3f);        
        _burst.DOFade(0, .5f);
    }
    
    
    // -----------
    // common

    void cleanUp()
    {
        if (_cleanedUp) return;
        _cleanedUp = true;

        done();
    }
    
    void done()
    {
        CanvasManager.WorldSpaceOff(CanvasManager.Layer.TopMost);
        Destroy(gameObject);
    }
    
}
