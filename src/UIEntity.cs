/*
 * A state machine with an instantiated visual. Disposing it also destroys the visual, and the find
 * helpers look up children of the visual by name.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class UIEntity : StateMachine {
	protected GameObject _visual;

	override public void dispose ()
	{
		base.dispose ();
		GameObject.Destroy (_visual);
	}

	protected void setCallback (string buttonName, Action callback){
		find (buttonName).GetComponent<Button> ().onClick.AddListener (() => {
			callback ();
		});
	}

	protected GameObject find(string name){
		return _visual.transform.Find (name).gameObject;
	}

	protected T find<T>(string name){
		return _visual.transform.Find (name).GetComponent<T>();
	}

	public GameObject visual { get { return _visual; } }
}
