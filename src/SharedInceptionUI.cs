/*
 * On wake, it moves itself onto the UI canvas layer, and its settings tap opens the options modal.
 */
using UnityEngine;
using Ralnorex.Paradigm;
using Ralnorex.PromiseFulfiller;

public class SharedInceptionUI : MonoBehaviour
{

    // ~~~~~~~~
    // lifecycle
    
    void Awake ()
   {
        transform.SetCanvasLayer(CanvasManager.Layer.UI);
    }
    
    public void tapSettings()
    {
        ModalOptions.Make();
    }

    
}
