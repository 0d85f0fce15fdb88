/*
 * Shows a loading screen on the topmost canvas layer with a random head portrait and money
 * particles, and it stays until dispose is called. setup switches that layer's world space on and
 * dispose switches it off, so each screen needs exactly one dispose. Tapping the loading text
 * replaces it with a list of the bootstrap's active operations. The help tap moves the screen to
 * the modal layer and opens support one frame later.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using DG.Tweening;
using UnityEngine.UI;
using Ralnorex.Paradigm;
using Ralnorex.PromiseFulfiller;

public class SharedLoading : MonoBehaviour
{

    // ~~~~~~~~
    // statics

    public static readonly string[] Heads =
    {
        "01-mouth_open_medium",
        "02-mouth_open_small",
        "03-mouth_open_large",
        "04-smile",
        "05-embarrassed",
        "06-bigsmile"
    };
    
    
    public static SharedLoading Make()
    {
        GameObject guy = Helpers.create("shared/sharedLoading");
        return guy.GetComponent<SharedLoading>().setup();
    }
    

    // ~~~~~~~~
    // members
    
    #pragma warning disable 0649    // since the below members are always null
    
    [SerializeField]
    private ParticleSystem _leftMoney;
    
    [SerializeField]
    private ParticleSystem _rightMoney;
    
    [SerializeField]
    private Image _head;

    [SerializeField]
    private Text _loaadingText;

    #pragma warning restore 0649

    bool _disposed = false;
    
    // ~~~~~~~~
    // lifecycle
    
    public SharedLoading setup()
    {

        // setup world space
        CanvasManager.WorldSpaceOn(CanvasManager.Layer.TopMost);
        
        gameObject.transform.SetParent(CanvasManager.GetLayer(CanvasManager.Layer.TopMost), false);


        // ~~~~~~~~
        // play
        string guy = Heads[UnityEngine.Random.Range(0, Heads.Length)];
        // The int overload of Range above excludes its upper bound, so any of the six names can be
        // picked and the index never reaches Heads.Length.
        _head.sprite = Helpers.create<Sprite>("flats/heads/" + guy);

        // play particles
        _leftMoney.Play();
        _rightMoney.Play();
       

        // get outta here
        return this;
    }
    
    public void tapLoadingText()
    {
    
        List<string> bsos = new List<string>();
        
        foreach (var bso in BootStrap.Singleton.activeOperations)
        {
            bsos.Add(bso.ToString());
        }
        
        // Operation names are joined with commas, so two operations show as "A, B"; when a server
        // user exists, its id follows on its own line.
        string res = String.Join(", ", bsos.ToArray());

        if (Paradigm.GetAuthority(Paradigm.AuthorityType.Server).me != null)
            res += "\n" + Paradigm.GetAuthority(Paradigm.AuthorityType.Server).me.id;

        _loaadingText.text = res;
    }
    
    public void dispose()
    {
    
        CanvasManager.WorldSpaceOff(CanvasManager.Layer.TopMost);
        Destroy(gameObject);
        
    }
    
    public void tapHelp()
    {
        transform.SetCanvasLayer(CanvasManager.Layer.Modal);
        
        Game.Singleton.WaitOneFrame(delegate {
            ModalSupport.Make();
        });
        
    }

}
