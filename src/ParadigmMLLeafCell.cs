/*
 * Measures one column of one row, which is looked up or created in Game.Me's row set by key on
 * every access. Progress reads the column, charge subtracts the target, and pay changes the column
 * according to the operator. Two cells with the same row, operator and column count as similar, so
 * node merges add their targets together.
 */
using Ralnorex.Paradigm;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ParadigmMLLeafCell : ParadigmMLLeaf
{
	public ParadigmMLLeafCell(ParadigmMLNode paradigmMLNode, Dictionary<string, object> data) : base(paradigmMLNode, data)
	{
	}

	public string rowSet
	{
		get
		{
			return this._data["rowSet"] as string;
		}
	}

	public string rowKey
	{
		get
		{
			return this._data["rowKey"] as string;
		}
	}

	public string column
	{
		get
		{
			return this._data["column"] as string;
		}
	}

	public override T progress<T>()
	{
		// Without a row, progress counts as zero.
		if (this.row == null)
		{
			return (T)Convert.ChangeType(0, typeof(T));
		}
		return this.row.get<T>(this._data["column"] as string);
	}

	public override void charge<T>()
	{
		this.row[this._data["column"] as string] = ConvertibleCalculator.Subtract<T>(this.row.get<T>(this._data["column"] as string), this.target<T>());
	}

	private ParadigmRow row
	{
		get
		{
			// The row always comes from Game.Me, not from the node's who.
			return Game.Me[this._data["rowSet"] as string].getOrCreate(new object[]
			{
				this._data["rowKey"] as string
			});
		}
	}

	internal override void addEventListeners()
	{
		base.addEventListeners();
		this.row.onUpdate += new ParadigmRow.OnUpdateHandler(this.progressEvent);
	}

	internal override void removeEventListeners()
	{
		base.removeEventListeners();
		// Removal builds a new delegate from the same method, which matches the one that was
		// added.
		this.row.onUpdate -= new ParadigmRow.OnUpdateHandler(this.progressEvent);
	}

	private void progressEvent(ParadigmRow row)
	{
		this.sendProgress();
	}

	public override void pay<T>()
	{
		string op = this._data["operator"] as string;
		string columnName = this._data["column"] as string;
		// Greater-than requirements raise the column by the target and less-than ones lower it, so
		// with operator > a column of 7 and a target of 3 becomes 10.
		if (op == ">")
		{
			this.row[columnName] = ConvertibleCalculator.Add<T>(this.row.get<T>(columnName), this.target<T>());
		}
		else if (op == ">=")
		{
			this.row[columnName] = ConvertibleCalculator.Add<T>(this.row.get<T>(columnName), this.target<T>());
		}
		else if (op == "<")
		{
			this.row[columnName] = ConvertibleCalculator.Subtract<T>(this.row.get<T>(columnName), this.target<T>());
		}
		else if (op == "<=")
		{
			this.row[columnName] = ConvertibleCalculator.Subtract<T>(this.row.get<T>(columnName), this.target<T>());
		}
		else if (op == "=")
		{
			this.row[columnName] = this.target<T>();
		}
		else if (op == "+" || op == "+=")
		{
			this.row[columnName] = ConvertibleCalculator.Add<T>(this.row.get<T>(columnName), this.target<T>());
		}
		else if (op == "time_extend" && typeof(T) == typeof(int))
		{
			int t = Math.Max(this.row.get<int>(columnName), ServerTime.get());
			this.row[columnName] = t + this.target<int>();
		}
	}

	public override void merge<T>(ParadigmML with)
	{
		// The merged target is written back, which changes the shared data dictionary. It is stored
		// without the relative offset, which target() adds again.
		T t = ConvertibleCalculator.Add<T>(this.target<T>(), with.target<T>());
		this._data["target"] = this.hasRelativeProgress ? ConvertibleCalculator.Subtract<T>(t, this.relativeProgress<T>()) : t;
	}

	public override bool isSimilarTo(ParadigmML token)
	{
		if (token is ParadigmMLLeafCell)
		{
			ParadigmMLLeafCell paradigmMLLeafCell = token as ParadigmMLLeafCell;
			// The rows are compared by reference.
			if (paradigmMLLeafCell.row == this.row && paradigmMLLeafCell._data["operator"].Equals(this._data["operator"]) && this.column == paradigmMLLeafCell.column)
			{
				return true;
			}
		}
		return false;
	}

	public override void multiplyBy(float multAmount)
	{
		// Scaled targets round down, so 3 × 1.5 becomes 4. As in merge, the relative offset is left
		// out of the stored target.
		this._data["target"] = Math.Floor((double)ConvertibleCalculator.Multiply<float>(this.target<float>(), multAmount)) - (this.hasRelativeProgress ? this.relativeProgress<double>() : 0);
	}
}
