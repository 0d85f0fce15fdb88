/*
 * Animates an object as a scatter-then-collect effect. A DOTween sequence knocks it 40 units in a
 * random direction with a random tilt, pauses briefly, flies it to the object found at
 * linesOfCode/image while straightening it, pulses its scale and then invokes the caller's
 * callback.
 */
using UnityEngine;
using System;
using DG.Tweening;
using UnityEngine.UI;
using Ralnorex.Paradigm;
using Ralnorex.PromiseFulfiller;

public class SharedCodeDrop : MonoBehaviour
{

    // ~~~~~~~~
    // members
    
    private Sequence                    _s;
    
    
    // ~~~~~~~~
    // implement
    
    public void play (Action callback)
    {
    
        _s = DOTween.Sequence();
        
        float spin       = UnityEngine.Random.Range(0f, (Mathf.PI * 2));
        // A random angle becomes a unit vector; once scaled by 40, an angle of π/2 gives (0, 40,
        // 0), a jump straight up.
        Vector3 movement = new Vector3(Mathf.Cos(spin), Mathf.Sin(spin), 0);
        
        movement *= 40;
        
        _s.Append(
            transform
                .DOMove(movement, .25f)
                .SetRelative()
        );
        
        _s.Join(
            transform
                .DOLocalRotate(new Vector3(0, 0, UnityEngine.Random.Range(-90, 90)), .25f)
        );
        
        _s.AppendInterval(UnityEngine.Random.Range(.15f, .4f));
        
        // The target is looked up once when play runs, so the object flies to where that image
        // stood at that moment.
        var target = GameObject.Find("linesOfCode/image").transform.position;
        
        _s.Append(
            transform
                .DOMove(target, .25f)
        );
        
        _s.Join(
            transform
                .DOLocalRotate(Vector3.zero, .25f)
        );
        
        _s.Append(
            transform
                .DOScale(1.1f, .1f)
        );
        
        _s.Append(
            transform
                .DOScale(1f, .1f)
        );
        
        _s.AppendCallback(callback.Invoke);

    }
    
}
