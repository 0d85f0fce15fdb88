using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Cost as seen by the UI: whether it is affordable, how much progress has been made, and its
/// sub-tokens.
/// </summary>
public interface CostML
{
	bool canAfford
	{
		get;
	}

	float percentProgress
	{
		get;
	}

	CostML getCostMLToken (int i);


	IClipNumeric absTarget 
	{
		get;
	}

	int getInt(string col);
	Type getGenericType{get;}
}
/// <summary>
/// A cost node made up of child cost tokens.
/// </summary>
public interface CostMLNode
{
	List<CostML> tokens
	{
		get;
	}

}
/// <summary>
/// A single cost token, read by column (its currency's typeId, ...).
/// </summary>
public interface CostMLLeaf : CostML
{
}
