/*
 * Wraps a modal in a full-screen blocker. On Awake it instantiates the blocker prefab on the modal
 * canvas layer and reparents this object under it. It then applies the optional tap-to-close,
 * large-screen shrinking and intro tweens. Closing itself is left to MonoModal. OnModalClose then
 * fades the blocker out if fading is enabled and destroys it, which also destroys the modal
 * because the modal is its child.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ModalBlocker : MonoBehaviour {

	[SerializeField] private GameObject _blockerPrefab;
	[SerializeField] private Animation _objectAnimation = Animation.PopIn;
	[SerializeField] private bool _fadeBlocker = true;
	[SerializeField] private bool _alphaOut;
	[SerializeField] private bool _closeOnBlockerTap;
	[SerializeField] private bool _scaleDownOnLargeScreens = true;
	private GameObject _blocker;
	

	void Awake(){
		_blocker = Instantiate (_blockerPrefab);
		_blocker.transform.SetCanvasLayer (CanvasManager.Layer.Modal);
		gameObject.transform.SetParent (_blocker.transform, false);

		if (_closeOnBlockerTap) {
			Button button = _blocker.GetComponent<Button> ();
			button.onClick.AddListener (tap);
		}

		if (_scaleDownOnLargeScreens && Helpers.isScreenBig ()) {
			transform.localScale = new Vector3 (0.75f, 0.75f, 1f);
		}

		if ( _alphaOut ){
			_blocker.GetComponent<Image> ().color = Color.clear;
		}

		if (_fadeBlocker) {
			_blocker.GetComponent<Image> ().DOFade (0, 0.25f).From ();
		}

		if (_objectAnimation == Animation.PopIn) {
			gameObject.transform.DOScale (0, 0.25f).From().SetEase(Ease.OutBack);
		}
	}

	void tap(){
		Button blockerButton = _blocker.GetComponent<Button> ();
		// Disabling the button stops further taps from asking the modal to close again while it is
		// closing.
		blockerButton.interactable = false;
		gameObject.GetComponent<MonoModal> ().close ();
	}

	void OnModalClose(){
		if (_fadeBlocker) {
			_blocker.GetComponent<Image> ().DOFade (0, 0.25f).OnComplete (() => {
				Destroy (_blocker);
			});
		} else {
			Destroy (_blocker);
		}
	}

	public enum Animation {
		None,
		PopIn
	}
}
