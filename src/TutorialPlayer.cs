/*
 * Plays a tutorial asset once a ParadigmML condition can be afforded, unless a second condition
 * marks it seen first. Through the static queue only one queued tutorial plays at a time. A player
 * started while another runs waits in the queue, and each completion dequeues and plays the next
 * one. Optional ParadigmML costs are paid on start and on completion, and play-once tutorials
 * record a seen flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Ralnorex.Paradigm;

public class TutorialPlayer : MonoBehaviour {

	[SerializeField] private bool _useTutorialQueue = true;
	/// <summary>
	/// Every player shares this queue, and entries leave it only when the current tutorial
	/// completes.
	/// </summary>
	public static Queue<TutorialPlayer> _PlayQueue = new Queue<TutorialPlayer> ();

	[SerializeField] private TextAsset _tutorial;
	[SerializeField] private string _playOnML;
	[SerializeField] private string _doNotPlayOnML;
	[SerializeField] private bool _playOnlyOnce;
	[SerializeField] private string _payOnStart;
	[SerializeField] private string _payOnComplete;
	[SerializeField] private string _stringuisticsTranslationGroup;
	private static TutorialPlayer _CurrentlyPlaying;
	private int _index;
	private TutorialObject _t;
	private ParadigmML _pml;
	private ParadigmML _doNotPML;


	/// <summary>
	/// The do-not-play condition is set up first so an already met condition marks the tutorial
	/// seen and skips it, as a condition met later does.
	/// </summary>
	void Start () {
		if (_doNotPlayOnML != string.Empty) {
			_doNotPML = ParadigmML.Make (_doNotPlayOnML);
			if (_doNotPML.canAfford<float>()) {
				flagSeen ();
				return;
			} else {
				_doNotPML.activateEvents();
				_doNotPML.onProgress += doNotPMLProgress;
			}
		}
		if (_playOnlyOnce) {
			string playedString = "seen_"+_tutorial.name;
			// A seen flag of 1, whether set by an earlier play or by the do-not-play condition,
			// stops the tutorial here.
			if (Game.Me.valInt (playedString) == 1) {
				return;
			}
		}

		ParadigmML pml = ParadigmML.Make (_playOnML);
		if (pml.canAfford<float> ()) {
			play ();
		} else {
			_pml = pml;
			_pml.activateEvents ();
			_pml.onProgress += pmlProgress;
		}
	}

	void doNotPMLProgress (ParadigmML obj){
		if (_doNotPML.canAfford<float>()){
			flagSeen ();
			_doNotPML.dispose ();
			if (_pml != null) {
				_pml.dispose ();
			}
		}
	}

	/// <summary>
	///     Start playing the dialogue from the beginning of the array."
	/// </summary>
	public void play (){
		// With the queue disabled, this player starts at once and takes the current slot even if
		// another tutorial is playing.
		if (_CurrentlyPlaying == null || !_useTutorialQueue) {
			_CurrentlyPlaying = this;
			_t = new TutorialObject (_tutorial, _stringuisticsTranslationGroup);
			_t.play (onComplete);
			if (_playOnlyOnce) {
				flagSeen ();
			}
			if (!string.IsNullOrEmpty (_payOnStart)) {
				ParadigmML startML = ParadigmML.Make (_payOnStart);
				startML.pay<float> ();
			}
		} else {
			_PlayQueue.Enqueue (this);
		}
	}

	void flagSeen (){
		string playedString = "seen_"+_tutorial.name;
		if (Paradigm.DefaultAuthority is ParadigmAuthorityDevice) {
			// Only the device authority writes the seen flag, into the local user data; under the
			// server authority this just logs an error.
			Game.Me ["users"] [""] [playedString] = 1;
		} else {
			Debug.LogError ("WE NEED TO PROGRAMM A SERVER COMMAND THAT SETS THE SEEN FLAG FOR THIS TUTORIAL");
		}
	}

	void onComplete (){
		if (!string.IsNullOrEmpty (_payOnComplete)) {
			ParadigmML completeML = ParadigmML.Make (_payOnComplete);
			completeML.pay<float> ();
		}
		// The slot is cleared before dequeuing so that the next player's play takes the slot
		// instead of queueing itself again.
		_CurrentlyPlaying = null;
		if (_PlayQueue.Count > 0) {
			_PlayQueue.Dequeue ().play ();
		}
	}

	void pmlProgress (ParadigmML node){
		if (_pml.canAfford<float> ()) {
			_pml.dispose ();
			play ();
		}
	}

	void OnDestroy (){
		if (_doNotPML != null) {
			_doNotPML.dispose ();
		}
		if (_pml != null) {
			_pml.dispose ();
		}
	}

	public string stringuisticsTranlsationGroup {
		get { return _stringuisticsTranslationGroup; }
		set { _stringuisticsTranslationGroup = value; }
	}
}
