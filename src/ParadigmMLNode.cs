/*
 * Holds a list of leaf tokens parsed from a JSON array of objects, each built according to its
 * type field. The node also stores the who object, function level, vars and event frequency that
 * the leaves read through their parent. Queries combine the children: canAfford needs every child,
 * target and progress add up, and charge, pay, scaling, disposal and listener changes pass down to
 * each child. merge folds another expression in token by token, growing a matching child or
 * appending the new token.
 */
using System;
using System.Collections.Generic;
using Ralnorex.Paradigm;
using MiniJSON;
using UnityEngine;

public class ParadigmMLNode : ParadigmML
{
	public ParadigmMLNode(string ml, int funcLevel, ParadigmObject who, object[] vars)
	{
		List<object> tokens = Json.Deserialize(ml) as List<object>;
		this._funcLevel = funcLevel;
		// Without a who, tokens resolve against Game.Me.
		this._who = (who ?? Game.Me);
		this._vars = vars;
		this.addTokens(tokens);
	}

	public ParadigmMLNode(List<object> tokens, int funcLevel, ParadigmObject who, object[] vars)
	{
		this._funcLevel = funcLevel;
		this._who = (who ?? Game.Me);
		this._vars = vars;
		this.addTokens(tokens);
	}

	/// <summary>
	/// An empty token list is always affordable; otherwise the first unaffordable child ends the
	/// check.
	/// </summary>
	public override bool canAfford<T>()
	{
		foreach (ParadigmML paradigmML in this._tokens)
		{
			if (!paradigmML.canAfford<T>())
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Targets add up, so children with targets 3 and 5 give 8, and progress sums the same way.
	/// </summary>
	public override T target<T>()
	{
		T t = (T)Convert.ChangeType(0, typeof(T));
		foreach (ParadigmML paradigmML in this._tokens)
		{
			t = ConvertibleCalculator.Add<T>(t, paradigmML.target<T>());
		}
		return t;
	}

	public override T progress<T>()
	{
		T t = (T)Convert.ChangeType(0, typeof(T));
		foreach (ParadigmML paradigmML in this._tokens)
		{
			t = ConvertibleCalculator.Add<T>(t, paradigmML.progress<T>());
		}
		return t;
	}

	public override void charge<T>()
	{
		foreach (ParadigmML paradigmML in this._tokens)
		{
			paradigmML.charge<T>();
		}
	}

	private void addTokens(List<object> parsed)
	{
		foreach (object item in parsed)
		{
			Dictionary<string, object> token = item as Dictionary<string, object>;
			ParadigmML paradigmML = null;
			// Each entry is expected to be an object with a type field.
			string type = token["type"].ToString();
			if (type == "cell")
			{
				paradigmML = new ParadigmMLLeafCell(this, token);
			}
			else if (type == "rowSet")
			{
				paradigmML = new ParadigmMLLeafRowSet(this, token);
			}
			else if (type == "reflection")
			{
				paradigmML = new ParadigmMLReflectionLeaf(this, token);
			}
			else
			{
				// An unknown type is logged and left out of the token list.
				Debug.Log("Invalid Token Type: " + type);
				continue;
			}
			if (this._events)
			{
				paradigmML.addEventListeners();
			}
			this._tokens.Add(paradigmML);
		}
	}

	public override void pay<T>()
	{
		foreach (ParadigmML paradigmML in this._tokens)
		{
			paradigmML.pay<T>();
		}
	}

	public override void dispose()
	{
		base.dispose();
		foreach (ParadigmML paradigmML in this._tokens)
		{
			paradigmML.dispose();
		}
	}

	internal override void addEventListeners()
	{
		base.addEventListeners();
		foreach (ParadigmML paradigmML in this._tokens)
		{
			paradigmML.addEventListeners();
		}
	}

	internal override void removeEventListeners()
	{
		base.removeEventListeners();
		foreach (ParadigmML paradigmML in this._tokens)
		{
			paradigmML.removeEventListeners();
		}
	}

	public override void merge<T>(ParadigmML with)
	{
		// A node is unpacked, so each of its tokens merges on its own.
		if (with is ParadigmMLNode)
		{
			foreach (ParadigmML token in (with as ParadigmMLNode).tokens)
			{
				this.merge<T>(token);
			}
		}
		else
		{
			bool merged = false;
			foreach (ParadigmML paradigmML in this._tokens)
			{
				// Only the first similar child absorbs the token.
				if (paradigmML.isSimilarTo(with))
				{
					paradigmML.merge<T>(with);
					merged = true;
					break;
				}
			}
			if (!merged)
			{
				// A token with no similar child is appended as is. It gets events at this node's
				// frequency when this node's events are running.
				this._tokens.Add(with);
				if (this._events && !this._eventsTemporarilyOff)
				{
					with.activateEvents(this._eventFrequecy);
				}
			}
		}
	}

	public override bool isSimilarTo(ParadigmML token)
	{
		return false;
	}

	public override void multiplyBy(float multAmount)
	{
		foreach (ParadigmML paradigmML in this._tokens)
		{
			paradigmML.multiplyBy(multAmount);
		}
	}

	public List<ParadigmML> tokens
	{
		get
		{
			return this._tokens;
		}
	}

	public ParadigmObject who
	{
		get
		{
			return this._who;
		}
	}

	public int funcLevel
	{
		get
		{
			return this._funcLevel;
		}
	}

	public object[] vars
	{
		get
		{
			return this._vars;
		}
	}

	internal override float eventFrequency
	{
		get
		{
			return this._eventFrequecy;
		}
		set
		{
			this._eventFrequecy = value;
		}
	}

	/// <summary>
	/// Filled by the constructors and grown afterwards only by merge.
	/// </summary>
	private List<ParadigmML> _tokens = new List<ParadigmML>();

	protected int _funcLevel;

	protected object[] _vars;

	protected ParadigmObject _who;

	protected float _eventFrequecy;
}
