/*
 * Serializable holder for an ML expression string edited in the inspector.
 */
using System;
using UnityEngine;

[Serializable]
public class ParadigmMLString
{
	public string ml
	{
		get
		{
			return this._ml;
		}
	}

	[SerializeField]
	private string _ml;
}
