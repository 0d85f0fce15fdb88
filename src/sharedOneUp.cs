/*
 * Floats a short message upward and then removes it. Make builds the prefab with self-destruction
 * on, while setup also lets a caller pass a completion action or keep the object and remove it
 * later through dispose.
 */
using UnityEngine;
using System;
using DG.Tweening;
using UnityEngine.UI;

public class SharedOneUp : MonoBehaviour
{

    // ~~~~~~
    // members

    public Text _text;
    
    
    // ~~~~~~
    // lifecycle

    public static SharedOneUp Make(string message)
    {
        return Helpers.create("shared/SharedOneUp").GetComponent<SharedOneUp>().setup(message, destroyOnComplete:true);
    }
    
    public SharedOneUp setup(string message, Action onComplete = null, bool destroyOnComplete = true)
    {
    
        // damnit UI gets destroyed in a loop.
        gameObject.transform.SetParent(CanvasManager.GetLayer(CanvasManager.Layer.TopMost), false);
        
        _text.text = message;
        
        Sequence s = DOTween.Sequence();

        // The move is relative: 80 units up and 0.5 along z from where the text starts, over 0.75
        // s with an ease-out.
        s.Append(
            transform
            .DOLocalMove(new Vector3(0, 80f, 0.5f), 0.75f)
            .SetRelative()
            .SetEase(Ease.OutCubic)
        );
        
        // The completion action runs before the optional Destroy.
        s.OnComplete(delegate ()
        {
            if (onComplete != null)
                onComplete();
                
            if (destroyOnComplete)
                Destroy(gameObject);
        });
        
        s.Play();
        
        return this;
    }
    
    public void dispose()
    {
        Destroy(gameObject);
    }
    
}
