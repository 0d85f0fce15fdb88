/*
 * Reports progress by calling a static method, named in the token's data, on the type PMLReflect.
 * The parsed params list is passed as the arguments, and the result is converted to the requested
 * type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ParadigmMLReflectionLeaf : ParadigmMLLeaf
{
	public ParadigmMLReflectionLeaf(ParadigmMLNode paradigmMLNode, Dictionary<string, object> data) : base(paradigmMLNode, data)
	{
	}

	public string className
	{
		get
		{
			return this._data["class"] as string;
		}
	}

	public string methodName
	{
		get
		{
			return this._data["method"] as string;
		}
	}

	public object[] arguments
	{
		get
		{
			// JSON gives the parameters as a list.
			List<object> list = this._data["params"] as List<object>;
			return list == null ? null : list.ToArray();
		}
	}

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

	public override T progress<T>()
	{
		// A missing params list passes null, which suits a method without parameters.
		object result = Type.GetType("PMLReflect").GetMethod(this.methodName).Invoke(null, this.arguments);
		return (T)Convert.ChangeType(result, typeof(T));
	}
}
