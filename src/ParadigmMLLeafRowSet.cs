/*
 * Measures a whole row set of the node's who object as a row count, a column sum or a column
 * maximum, after narrowing it by optional where conditions. It reports progress on any row update
 * or addition in the unfiltered set. It never merges, scales or matches other tokens.
 */
using Ralnorex.Paradigm;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ParadigmMLLeafRowSet : ParadigmMLLeaf
{
	public ParadigmMLLeafRowSet(ParadigmMLNode paradigmMLNode, Dictionary<string, object> data) : base(paradigmMLNode, data)
	{
	}

	public string rowSet
	{
		get
		{
			return this._data["rowSet"] as string;
		}
	}

	public override T progress<T>()
	{
		string test = this._data["test"] as string;
		T t = (T)Convert.ChangeType(0, typeof(T));
		// Any other test value gives zero.
		if (test.Equals("count"))
		{
			t = (T)Convert.ChangeType(this.getRows().count, typeof(T));
		}
		else if (test.Equals("sum"))
		{
			// sum and max read the column named in the data, over the filtered rows only.
			t = (T)Convert.ChangeType(this.getRows().sum(this._data["column"] as string), typeof(T));
		}
		else if (test.Equals("max"))
		{
			t = (T)Convert.ChangeType(this.getRows().max(this._data["column"] as string), typeof(T));
		}
		return t;
	}

	internal override void addEventListeners()
	{
		base.addEventListeners();
		string rowSetName = this._data["rowSet"] as string;
		// The event handler hooks whole-set updates and additions, so any row change or new row in
		// the set reports progress.
		this.who[rowSetName].onUpdate += new ParadigmRowSet.OnUpdateHandler(this.rowSetUpdate);
		this.who[rowSetName].onAdd += new ParadigmRowSet.OnAddHandler(this.rowSetUpdate);
	}

	internal override void removeEventListeners()
	{
		base.removeEventListeners();
		string rowSetName = this._data["rowSet"] as string;
		this.who[rowSetName].onUpdate -= new ParadigmRowSet.OnUpdateHandler(this.rowSetUpdate);
		this.who[rowSetName].onAdd -= new ParadigmRowSet.OnAddHandler(this.rowSetUpdate);
	}

	private void rowSetUpdate(ParadigmRow row)
	{
		this.sendProgress();
	}

	private ParadigmRowSet getRows()
	{
		string rowSetName = this._data["rowSet"] as string;
		ParadigmRowSet paradigmRowSet = this.who[rowSetName];
		// Each condition is applied to the result of the previous one.
		if (this._data.ContainsKey("where"))
		{
			List<object> conditions = this._data["where"] as List<object>;
			for (int i = 0; i < conditions.Count; i++)
			{
				Dictionary<string, object> condition = conditions[i] as Dictionary<string, object>;
				paradigmRowSet = paradigmRowSet.where(condition["column"].ToString(), condition["operator"].ToString(), condition["value"]);
			}
		}
		return paradigmRowSet;
	}

	/// <summary>
	/// Returning false keeps every row-set token separate when nodes merge.
	/// </summary>
	public override bool isSimilarTo(ParadigmML token)
	{
		return false;
	}

	public override void merge<T>(ParadigmML with)
	{
	}

	public override void multiplyBy(float multAmount)
	{
	}
}
