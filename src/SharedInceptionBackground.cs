/*
 * Holds scene references set in the inspector, a holder object and an ordered list of slot
 * objects, and hands them to other code through an index lookup and a read-only property.
 */
using System.Collections.Generic;
using UnityEngine;
using Ralnorex.Paradigm;
using Ralnorex.PromiseFulfiller;

public class SharedInceptionBackground : MonoBehaviour
{

    // ~~~~~~~~
    // members
    
    #pragma warning disable 0649    // shared project

    [SerializeField]
    private GameObject          _enemyHolder;

    [SerializeField]
    private List<GameObject>    _slots = new List<GameObject>();
    
    #pragma warning restore 0649

    // ~~~~~~~~
    // lifecycle
    
    public GameObject getSlot(int i)
    {
        // The index is zero-based into the inspector list; a value outside 0 to Count-1 makes the
        // list indexer throw.
        return _slots[i];
    }
    
    public GameObject enemyHolder
    {
        get
        {
            return _enemyHolder;
        }
    }

}
