/*
 * Shows a number in a Text or TextMeshPro label, with a prefix, a suffix and a chosen number of
 * decimal places, and animates changes with a DOTween value tween. Values arrive through setValue,
 * either directly or from a ParadigmML object whose progress events call it while listening is on.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PolishingTextTween : MonoBehaviour
{
	[SerializeField] TextType _textType;
	[SerializeField] float _duration = 0.25f;
	[SerializeField] Ease _ease = Ease.Linear;
	[SerializeField] float _value;
	[SerializeField] bool _tweenFirst;
	[SerializeField] int _decimalPlaces;
	[SerializeField] bool _thousandSeparator = true;
	[SerializeField] ParadigmMLString _paradigmMLSource;
	[SerializeField] string _prefix = string.Empty;
	[SerializeField] string _suffix = string.Empty;
	[SerializeField] bool _pmlListenForChanges = true;
	bool _firstSet;
	ParadigmML _pml;
	Tween _tween;
	Text _textObject;
	TMPro.TextMeshProUGUI _textMeshProObject;
	string _format = "N0";
	public float duration
	{
		get{return _duration;}
	}
	public ParadigmML pml
	{
		set
		{
			// Disposes any earlier object before subscribing to the new one, then shows the new
			// object's current progress.
			if(_pml != null)
				_pml.dispose();
			_pml = value;
			_pml.activateEvents();
			_pml.onProgress += pmlProgress;
			setValue(_pml.progress<float>());
		}
	}
	public float value
	{
		set{setValue(value);}
	}
	public void Awake()
	{
		if(_textType == TextType.Text)
			_textObject = GetComponent<Text>();
		else if(_textType == TextType.TextMeshPro)
			_textMeshProObject = GetComponent<TMPro.TextMeshProUGUI>();
	}
	public void Start()
	{
		// For example, 2 decimal places give "N2" (with grouping, 1,234.50) or "F2" (1234.50), and
		// separators follow the current culture. The format is built here, so values set before
		// Start use "N0".
		_format = (_thousandSeparator ? "N": "F") + _decimalPlaces.ToString ();
		if(!string.IsNullOrEmpty(_paradigmMLSource.ml))
		{
			_pml = ParadigmML.Make(_paradigmMLSource.ml);
			_pml.activateEvents();
			_pml.onProgress += pmlProgress;
			setValue(_pml.progress<float>());
		}
	}
	public void pmlAutoUpdateOn()
	{
		// Turning listening back on resyncs at once, catching up on progress missed while it was
		// off.
		_pmlListenForChanges = true;
		updatePmlValue();
	}
	public void pmlAutoUpdateOff()
	{
		_pmlListenForChanges = false;
	}
	public void updatePmlValue()
	{
		setValue(_pml.progress<float>());
	}
	void pmlProgress(ParadigmML obj)
	{
		if(_pmlListenForChanges)
			setValue(_pml.progress<float>());
	}
	void OnDestroy()
	{
		if(_tween != null)
			_tween.Kill();
		if(_pml != null)
			_pml.dispose();
	}
	public void setValue(float f)
	{
		// The first value snaps into place unless _tweenFirst is set. Later values tween from the
		// shown _value to f, redrawing the label on every update.
		if(!_firstSet && !_tweenFirst)
		{
			_value = f;
			update();
		}
		else
		{
			_tween = DOTween
				.To(()=> _value, x=> _value = x, f, _duration)
				.OnUpdate(update)
				.SetEase(_ease);
		}
		_firstSet = true;
	}
	void update()
	{
		if(_textType == TextType.Text)
			_textObject.text = format(_value);
		else if(_textType == TextType.TextMeshPro)
			_textMeshProObject.text = format(_value);
	}
	string format(float f)
	{
		return _prefix + f.ToString(_format) + _suffix;
	}
	public enum TextType
	{
		Text,
		TextMeshPro
	}
}
