/*
 * Drifts its object 30 units up from where it starts over half a second, then destroys it once the
 * move completes.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using Ralnorex.Paradigm;
using Ralnorex.PromiseFulfiller;

public class SharedPressAndHold : MonoBehaviour
{

    // ~~~~~~
    // lifecycle

    // Use this for initialization
    void Start ()
    {
        gameObject.transform.DOMoveY(30, .5f)
        .SetRelative()
        .OnComplete(cleanUp);
    }
    
    void cleanUp()
    {
        Destroy(gameObject);
    }
    
}
