/*
 * Shows a ParadigmML expression's progress as a whole multiple of its target, and hides the canvas
 * group while that multiple is zero. Awake subscribes to the expression's progress events, and
 * OnDestroy disposes the expression.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ParadigmMLIndicator : MonoBehaviour {

	[SerializeField] private string _ml;
	[SerializeField] private Text _text;
	[SerializeField] private CanvasGroup _group;
	private ParadigmML _pml;

	private bool _hidden;
	private bool _first = true;

	void Awake () {
		_pml = ParadigmML.Make (_ml);
		updateCounter ();
		_pml.activateEvents ();
		_pml.onProgress += pmlProgress;
	}

	void pmlProgress (ParadigmML pml){
		updateCounter ();
	}

	void OnDestroy () {
		_pml.dispose ();
	}

	void updateCounter (){
		// This is integer division, so a progress of 5 with a target of 2 shows 2, and any
		// progress below the target shows 0.
		ulong progress = _pml.progress<ulong> () / _pml.target<ulong> ();
		if (_text != null) {
			_text.text = progress.ToString ();
		}

		if (progress == 0) {
			if (!_hidden) {
				_hidden = true;
				if (_first) {
					_group.alpha = 0;
					_first = false;
				} else {
					_group.DOFade (0, 0.25f);
				}
			}
		} else {
			// A first update with progress shows the group too.
			if (_hidden || _first) {
				_hidden = false;
				if (_first) {
					_group.alpha = 1;
					_first = false;
				} else {
					_group.DOFade (1, 0.25f);
				}
			}
		}
	}
}
