/*
 * Holds the main UI buttons. It puts one instance of prefab on the UI canvas layer the first time
 * OnAfterSimulate runs, and destroys that instance along with itself. The tap handlers open the
 * shop, achievements and options modals.
 */
using UnityEngine;
using Ralnorex.Paradigm;
using UnityEngine.UI;

public class MainInterface : MonoBehaviour {
    [SerializeField] Button _optionsButton;
    [SerializeField] Button _contextButton;
    [SerializeField] Button _shopButton;
    [SerializeField] Button _achievementButton;
    public GameObject prefab;
    GameObject _instance;

    bool _hasRan;
    void Awake () {
	}

    void OnAfterSimulate () {
        // _hasRan stops repeated calls from creating more instances.
        if (!_hasRan) {
            _instance = Instantiate(prefab);
            // With false, the instance keeps its local layout under the new parent.
            _instance.transform.SetParent(CanvasManager.GetLayer(CanvasManager.Layer.UI), false);
            _hasRan = true;
        }
	}

    void OnDestroy() {
        DestroyImmediate(_instance);
    }

	public void enableButtons (bool active)
	{
		_optionsButton.interactable = active;
		_shopButton.interactable = active;
        _achievementButton.interactable = active;
        
        // An inactive context button keeps its current interactable value.
        if (_contextButton.gameObject.activeInHierarchy) {
            _contextButton.interactable = active;
        }
	}

	public void tapShop ()
	{
		ModalShop.Make ();
	}

    public void tapAchievements ()
    {
        ModalAchievements.Make();
    }

    public void tapOptions ()
    {
        ModalOptions.Make();
    }

    public void tapAchievement ()
    {
        ModalAchievements.Make();
    }
}
