/*
 * Places a short-lived effect on the UI canvas layer and destroys it one second later; make
 * returns the instance so the caller can still reach it in the meantime.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using Ralnorex.Paradigm;
using Ralnorex.PromiseFulfiller;

public class SharedPow : MonoBehaviour
{

    // ~~~~~~~~
    // prefab helpers
    
    public static SharedPow Make ()
    {
        return Helpers.create("shared/sharedPow").GetComponent<SharedPow>().make();
    }
    
    public SharedPow make()
    {
    
        // set active
        transform.SetCanvasLayer(CanvasManager.Layer.UI);
        
        // clean up
        Game.Singleton.DelayedCallback(cleanUp, 1f);
        
        return this;
    }


    // -----------
    // common

    void cleanUp()
    {
        Destroy(gameObject);
    }
    
}
