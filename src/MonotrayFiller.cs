/*
 * Fills the MonoTray on the same object with rows when the component wakes, taken either from a
 * type table or from Game.Me's row set named by _tableName. Rows pass through the where filters in
 * list order. Type tables then get an optional affordability check. Both paths then get an
 * optional sort, and the rows go to the tray directly or through a lazy filler. With
 * _listenForRecords set, each later addition to Game.Me's row set of that name adds a default
 * chicklet, and OnDestroy removes that subscription.
 */
using Ralnorex.Paradigm;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MonotrayFiller : MonoBehaviour
{
	[SerializeField]
	private bool waitOneFrame;

	[SerializeField]
	private MonotrayFiller.FillType _fillType;

	[SerializeField]
	private string _tableName;

	[SerializeField]
	private List<MonotrayFiller.WhereFilter> _whereFilters;

	[SerializeField]
	private bool _listenForRecords;

	[SerializeField]
	private bool _lazyFill;

	[SerializeField]
	private string _paradigmMLRequirement;

	[SerializeField]
	private string _sortColumn;

	[SerializeField]
	private bool _sortDescending;

	private ParadigmRowSet _rowSet;

	/// <summary>
	/// Set by the first Awake when waitOneFrame is on, so the rescheduled call runs the fill
	/// instead of deferring again.
	/// </summary>
	private bool waited;

	private void Awake()
	{
		if (!this.waitOneFrame || this.waited)
		{
			if (this._fillType == MonotrayFiller.FillType.TypeTable)
			{
				TypeTable typeTable = TypeSelect.Select(this._tableName);
				if (this._whereFilters != null)
				{
					foreach (MonotrayFiller.WhereFilter filter in this._whereFilters)
					{
						typeTable = filter.apply(typeTable);
					}
				}
				if (!string.IsNullOrEmpty(this._paradigmMLRequirement))
				{
					// Rows that pass are keyed by their id as a string. The rebuilt table keeps
					// the original name and holds only the rows whose requirement can be afforded.
					Dictionary<string, TypeRow> dictionary = new Dictionary<string, TypeRow>();
					foreach (TypeRow typeRow in typeTable)
					{
						ParadigmML paradigmML = ParadigmML.Make(typeRow.getString(this._paradigmMLRequirement), 1, null, new object[0]);
						if (paradigmML.canAfford<double>())
						{
							dictionary[typeRow.id.ToString()] = typeRow;
						}
					}
					typeTable = new TypeTable(typeTable.name, dictionary);
				}
				IEnumerable<TypeRow> rows;
				if (!string.IsNullOrEmpty(this._sortColumn))
				{
					rows = typeTable.sort(this._sortColumn, this._sortDescending);
				}
				else
				{
					rows = typeTable;
				}
				if (this._lazyFill)
				{
					// The lazy filler is given 30 and the rows, and fill starts it. The plain path
					// hands every row to the tray at once.
					new MonoTray.LazyFiller(base.GetComponent<MonoTray>(), 30).fillWith(rows).fill();
				}
				else
				{
					base.GetComponent<MonoTray>().fillWith(rows);
				}
			}
			else if (this._fillType == MonotrayFiller.FillType.RowSet)
			{
				ParadigmRowSet paradigmRowSet = Game.Me[this._tableName];
				if (this._whereFilters != null)
				{
					foreach (MonotrayFiller.WhereFilter filter in this._whereFilters)
					{
						paradigmRowSet = filter.apply(paradigmRowSet);
					}
				}
				IEnumerable<ParadigmRow> rows;
				if (!string.IsNullOrEmpty(this._sortColumn))
				{
					UnityEngine.Debug.Log("Sorting on " + this._sortColumn);
					rows = paradigmRowSet.sort(this._sortColumn, this._sortDescending);
				}
				else
				{
					rows = paradigmRowSet;
				}
				if (this._lazyFill)
				{
					new MonoTray.LazyFiller(base.GetComponent<MonoTray>(), 30).fillWith(rows).fill();
				}
				else
				{
					base.GetComponent<MonoTray>().fillWith(rows);
				}
			}
			if (this._listenForRecords)
			{
				// The subscription always uses Game.Me's row set named _tableName, whichever fill
				// type ran above.
				this._rowSet = Game.Me[this._tableName];
				this._rowSet.onAdd += this.onAdd;
				return;
			}
		}
		else
		{
			this.waited = true;
			Game.Singleton.WaitOneFrame(this.Awake);
		}
	}

	private void onAdd(ParadigmRow row)
	{
		base.GetComponent<MonoTray>().addDefaultChicklet(new TieIn.DataSource(row));
	}

	private void OnDestroy()
	{
		if (this._rowSet != null)
		{
			this._rowSet.onAdd -= this.onAdd;
		}
	}

	public enum FillType
	{
		TypeTable,
		RowSet
	}

	[Serializable]
	private struct WhereFilter
	{
		[SerializeField]
		private string _column;

		[SerializeField]
		private ParadigmRowSet.Operator _operator;

		[SerializeField]
		private string _value;

		public ParadigmRowSet apply(ParadigmRowSet input)
		{
			return input.where(this._column, this._operator, this._value);
		}

		public TypeTable apply(TypeTable input)
		{
			return input.where(this._column, this._operator, this._value);
		}
	}
}
