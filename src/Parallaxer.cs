/*
 * Moves child layers by an amount scaled per layer, where each layer's scale comes from its name
 * and is read in Start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Parallaxer : MonoBehaviour
{
	private Dictionary<GameObject, float> _layers = new Dictionary<GameObject, float>();

	public void pan(Vector3 p)
	{
		foreach (KeyValuePair<GameObject, float> keyValuePair in this._layers)
		{
			keyValuePair.Key.transform.position += p * keyValuePair.Value;
		}
	}

	public void setPan(Vector3 p)
	{
		foreach (KeyValuePair<GameObject, float> keyValuePair in this._layers)
		{
			keyValuePair.Key.transform.position = p * keyValuePair.Value;
		}
	}

	private void Start()
	{
		for (int i = 0; i < base.transform.childCount; i++)
		{
			GameObject child = base.transform.GetChild(i).gameObject;
			if (child.name.StartsWith("layer"))
			{
				// A child named layer_250 gets a factor of 250 / -1000 = -0.25, so it moves a
				// quarter of the pan in the opposite direction.
				this._layers[child] = Convert.ToSingle(child.name.Split(new char[]
				{
					'_'
				})[1]) / -1000f;
			}
		}
	}
}
