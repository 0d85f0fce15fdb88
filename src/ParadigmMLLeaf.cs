/*
 * Serves as the base for leaf tokens that read their settings from one parsed JSON object. Leaves
 * borrow who, funcLevel, vars and event frequency from their parent node. The base resolves
 * targets and compares them with progress using the token's operator.
 */
using Ralnorex.Paradigm;
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class ParadigmMLLeaf : ParadigmML
{
	protected Dictionary<string, object> _data;

	public ParadigmMLLeaf(ParadigmMLNode paradigmMLNode, Dictionary<string, object> data)
	{
		this._parent = paradigmMLNode;
		this._data = data;
	}

	public Dictionary<string, object> data
	{
		get
		{
			return this._data;
		}
	}

	public ParadigmObject who
	{
		get
		{
			return this._parent.who;
		}
	}

	public int funcLevel
	{
		get
		{
			return this._parent.funcLevel;
		}
	}

	public object[] vars
	{
		get
		{
			return this._parent.vars;
		}
	}

	internal override float eventFrequency
	{
		get
		{
			return this._parent.eventFrequency;
		}
		set
		{
			this._parent.eventFrequency = value;
		}
	}

	public override T target<T>()
	{
		T t;
		// A target already of type T is used as stored. A var reference is read from the node's
		// vars, a function string is evaluated at funcLevel, and any other value is converted.
		object rawTarget = this._data["target"];
		if (rawTarget.GetType() == typeof(T))
		{
			t = (T)this._data["target"];
		}
		else if (rawTarget is Dictionary<string, object> && (rawTarget as Dictionary<string, object>).ContainsKey("type") && (rawTarget as Dictionary<string, object>)["type"].Equals("var"))
		{
			return (T)Convert.ChangeType(this.vars[Convert.ToInt32((rawTarget as Dictionary<string, object>)["index"])], typeof(T));
		}
		else if (rawTarget is string && Functions.isFuncString(rawTarget as string))
		{
			t = Functions.runNumeric<T>(rawTarget, new object[]
			{
				this.funcLevel
			});
		}
		else
		{
			t = (T)Convert.ChangeType(rawTarget, typeof(T));
		}
		// The relative offset is added on top, so a stored target of 10 with a relative value of
		// 40 returns 50.
		if (this.hasRelativeProgress)
		{
			t = ConvertibleCalculator.Add<T>(this.relativeProgress<T>(), t);
		}
		return t;
	}

	public bool hasRelativeProgress
	{
		get
		{
			// True only when the data names a relative key and who has a paradigm_ml_relative row
			// for that key.
			return this._data.ContainsKey("relative") && this.who["paradigm_ml_relative"].get(new object[]
			{
				this._data["relative"].ToString()
			}) != null;
		}
	}

	public T relativeProgress<T>()
	{
		return this.who["paradigm_ml_relative"].get(new object[]
		{
			this._data["relative"].ToString()
		}).get<T>("value");
	}

	public override bool canAfford<T>()
	{
		string op = this._data["operator"] as string;
		if (op == ">")
		{
			return ConvertibleCalculator.IsGreaterThan<T>(this.progress<T>(), this.target<T>());
		}
		if (op == ">=")
		{
			return ConvertibleCalculator.IsGreaterThanOrEqualTo<T>(this.progress<T>(), this.target<T>());
		}
		if (op == "<")
		{
			return ConvertibleCalculator.IsLessThan<T>(this.progress<T>(), this.target<T>());
		}
		if (op == "<=")
		{
			return ConvertibleCalculator.IsLessThanOrEqualTo<T>(this.progress<T>(), this.target<T>());
		}
		// With operator >=, progress 5 against target 3 is affordable. Any operator other than the
		// five listed yields false.
		return op == "=" && ConvertibleCalculator.IsEqualTo<T>(this.progress<T>(), this.target<T>());
	}

	public override void charge<T>()
	{
	}

	public override void pay<T>()
	{
	}
}
