/*
 * Rating prompt that sends the tapped value to the callback stored by make, then closes; make must
 * run before any tap.
 */
using UnityEngine;
using UnityEngine.UI;

using Assets.Scripts;
using Ralnorex.Paradigm;

using static TieIn;

using System;

public class ModalRatingMake : MonoModal, IRatingMake, IRatingNewMake {

	private Action<int> _afterMake;

    public void tap ( int i )
    {
    	_afterMake ( i );
        close();
    }

    public void make ( Action<int> afterMake )
    {
    	_afterMake = afterMake;
    }
}
