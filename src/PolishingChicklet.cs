/*
 * Each frame, reshapes this object by how far its parent MonoChicklet sits from the min corner of
 * the enclosing ScrollRect along the scroll axis. Start caches the scroll view, its axis and the
 * UI canvas reference resolution; Update turns the distance into a signed fraction, eases it, and
 * places scale, rotation or local position between _vector3Min and _vector3Max.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;
using Ralnorex;

public class PolishingChicklet : MonoBehaviour
{
	public enum HotSpot
	{
		TrayLeft
	}
	
	public enum Ease
	{
		Linear,
		Sqrt,
		Pow
	}
	
	public enum ApplyTo
	{
		Scale,
		LocalRotation,
		LocalPosition
	}
	
	enum Axis
	{
		Horizontal,
		Vertical
	}
	
	[ SerializeField ]
	private HotSpot _hotSpot = default(HotSpot);
	[ SerializeField ]
	private Ease _ease = Ease.Pow;
	[ SerializeField ]
	private ApplyTo _applyTo = default(ApplyTo);
	[ SerializeField ]
	private Vector3 _vector3Min = default(Vector3);
	[ SerializeField ]
	private Vector3 _vector3Max = default(Vector3);
	/// <summary>
	/// Given in reference-resolution units and scaled to the screen each frame.
	/// </summary>
	[ SerializeField ]
	private float _distanceThresold = default(float);

	private Axis _axis = default(Axis);
	private RectTransform _host = default(RectTransform);
	private Vector2 _referenceResolution = default(Vector2);
	private double _pct = default(double);
	
	void Start()
	{
		_host = GetComponentInParent<ScrollRect>().transform as RectTransform;
		// Any ScrollRect whose horizontal flag is off is treated as vertical.
		_axis = GetComponentInParent<ScrollRect>().horizontal ? Axis.Horizontal : Axis.Vertical;
		_referenceResolution = CanvasManager.GetLayer(CanvasManager.Layer.UI).GetComponent<CanvasScaler>().referenceResolution;
	}
	
	void Update()
	{
		float distanceThresold = _distanceThresold;		
		// Threshold 200 with reference width 1080 on a 2160-wide screen becomes 400.
		float coeff = _axis == Axis.Horizontal ? Screen.width / _referenceResolution.x : Screen.height / _referenceResolution.y;
		distanceThresold *= coeff;
		
		Vector3 hostMinPosition = _host.TransformPoint(_host.rect.min);
		Vector3 chickletPosition = GetComponentInParent<MonoChicklet>().transform.position;
		// Positive when the chicklet lies below or left of the scroll view's min corner.
		float distance = _axis == Axis.Vertical ? hostMinPosition.y - chickletPosition.y : hostMinPosition.x - chickletPosition.x;
		distance = Mathf.Clamp(distance, -1f * distanceThresold, distanceThresold);
		// Clamping keeps the fraction in -1..1.
		float distancePct = distance / distanceThresold;
		
		if(_ease == Ease.Pow)
		{
			bool isNegative = distancePct < 0f;
			// Pow squares and Sqrt roots the fraction, both keeping its sign: 0.5 becomes 0.25 or
			// about 0.71, while Linear leaves it as is.
			distancePct = distancePct * distancePct * (isNegative ? -1 : 1);
		}
		if(_ease == Ease.Sqrt)
		{
			bool isNegative = distancePct < 0f;
			distancePct = Mathf.Sqrt(Mathf.Abs(distancePct)) * (isNegative ? -1 : 1);
		}
		
		if(_applyTo == ApplyTo.Scale)
		{
			// At distance 0 the object gets _vector3Max and at the threshold or beyond, on either
			// side, _vector3Min.
			transform.localScale = (_vector3Max - _vector3Min) * (1 - Mathf.Abs(distancePct)) + _vector3Min;
		}
		else if(_applyTo == ApplyTo.LocalRotation)
		{
			// Rotation maps -1..1 onto 0..1 so the side matters: -1 gives min, 0 halfway, +1 max.
			distancePct = (distancePct + 1) / 2;
			transform.localEulerAngles = (_vector3Max - _vector3Min) * Mathf.Abs(distancePct) + _vector3Min;
		}
		else if(_applyTo == ApplyTo.LocalPosition)
		{
			transform.localPosition = (_vector3Max - _vector3Min) * (1 - Mathf.Abs(distancePct)) + _vector3Min;
		}
	}
}
