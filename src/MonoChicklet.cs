/*
 * Gives state-machine subclasses shortcuts to a child found by name: its GameObject or one of its
 * components.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
public class MonoChicklet:MonoStateMachine
{
    protected GameObject find(string name){
        return transform.Find(name).gameObject;
    }
    protected T find<T>(string name){
        return transform.Find(name).GetComponent<T>();
    }
}
