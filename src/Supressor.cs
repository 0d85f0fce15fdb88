/*
 * Keeps a game object hidden until a cost parsed from the serialized string becomes affordable,
 * then reveals it and removes this component. Awake shows at once if the cost is already
 * affordable; otherwise it hides, activates the cost's events and re-checks on every progress
 * event, and OnDestroy disposes the cost.
 */
using UnityEngine;
using Ralnorex.Paradigm;
using DG.Tweening;

public class Supressor : MonoBehaviour
{
	private CostML<FloatNumeric> _cml;

	public enum HideMethod
	{
		Enabled,
		Visible
	}
	
	[SerializeField]
	private string _costML;

	[SerializeField]
	private HideMethod _hideMethod = HideMethod.Enabled; // Otherwise, Invisible
	
	private void Awake()
	{
		_cml = CostML<FloatNumeric>.Make(_costML);
		
		if (_cml.canAfford)
		{
			show();
		}
		else
		{
			hide();
			_cml.activateEvents();

			_cml.OnProgress += onProgress;
		}
	}

	void onProgress(CostML<FloatNumeric> obj)
	{
		if (_cml.canAfford)
		{
			show();
		}
	}
	
	private void OnDestroy()
	{
		_cml.dispose();
	}

	private void show()
	{
		if (_hideMethod == HideMethod.Enabled)
		{
			gameObject.SetActive(true);
		}
		else
		{
			if (gameObject.GetComponent<CanvasGroup>() == null) gameObject.AddComponent<CanvasGroup>();
			gameObject.GetComponent<CanvasGroup>().DOFade(1f, 0.5f);
			gameObject.GetComponent<CanvasGroup>().interactable = true;
		}
		
		// Removing the component runs OnDestroy, which disposes the cost.
		GameObject.Destroy(this);
	}

	private void hide()
	{
		if (_hideMethod == HideMethod.Enabled)
		{
			gameObject.SetActive(false);	
		}
		else
		{
			if (gameObject.GetComponent<CanvasGroup>() == null) gameObject.AddComponent<CanvasGroup>();
			gameObject.GetComponent<CanvasGroup>().alpha = 0f;
			gameObject.GetComponent<CanvasGroup>().interactable = false;
		}
	}
}
