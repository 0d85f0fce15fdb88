using System;
using System.Collections.Generic;
using Ralnorex.Paradigm;

/// <summary>
/// A requirement token, "type":"row": one column of one of the owner's rows ("rowSet", "rowKey",
/// "column") compared with "value" by "operator" (&gt;, &gt;=, &lt;, &lt;=, =), e.g. stats "collects"
/// column c &gt;= 5. A missing row reads as 0. Charging and paying leave the row as it is.
/// </summary>
public class CostMLRow<T> : CostMLLeaf<T>
    where T : IClipNumeric
{
    private bool _events;

    public CostMLRow(Dictionary<string, object> token, int funcLevel, ParadigmObject who, CostML<T> parent)
        : base(token, funcLevel, who, parent)
    {
    }

    protected ParadigmRowSet rows
    {
        get
        {
            return _who[getString("rowSet")];
        }
    }

    protected T cast(object value)
    {
        return value is T ? (T)value : (T)Activator.CreateInstance(typeof(T), value);
    }

    public override T absoluteProgress
    {
        get
        {
            ParadigmRow row = rows.get(getString("rowKey"));
            return cast(row == null ? 0 : row[getString("column")]);
        }
    }

    public override T absoluteTarget
    {
        get
        {
            return getGeneric("value");
        }
    }

    public override bool canAfford
    {
        get
        {
            int c = absoluteProgress.CompareTo(absoluteTarget);
            switch (getString("operator"))
            {
                case ">": return c > 0;
                case ">=": return c >= 0;
                case "<": return c < 0;
                case "<=": return c <= 0;
                case "=": return c == 0;
            }
            return false;
        }
    }

    public override void activateEvents()
    {
        if (!_events)
        {
            // The whole set is watched, so a row added later is seen too.
            _events = true;
            rows.onUpdate += rowUpdate;
            rows.onAdd += rowUpdate;
        }
    }

    private void rowUpdate(ParadigmRow row)
    {
        progressOccurred();
    }

    public override void dispose()
    {
        if (_events)
        {
            _events = false;
            rows.onUpdate -= rowUpdate;
            rows.onAdd -= rowUpdate;
        }
    }

    public override bool isSimilarTo(CostMLLeaf<T> token)
    {
        return false;
    }

    public override void merge(CostMLLeaf<T> token)
    {
    }
}
