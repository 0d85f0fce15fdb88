using System;
using System.Collections.Generic;
using Ralnorex.Paradigm;

/// <summary>
/// A requirement token, "type":"rowSet": the "test" count, sum or max (of "column") over the owner's
/// rows in "rowSet", narrowed by the optional "where" entries ({column, operator, value}, where
/// "%VAR1%" is the profile), compared with "value" by "operator", as a "row" token does.
/// </summary>
public class CostMLRowSet<T> : CostMLRow<T>
    where T : IClipNumeric
{
    public CostMLRowSet(Dictionary<string, object> token, int funcLevel, ParadigmObject who, CostML<T> parent)
        : base(token, funcLevel, who, parent)
    {
    }

    public override T absoluteProgress
    {
        get
        {
            ParadigmRowSet set = rows;
            List<object> where = getObject("where") as List<object>;
            if (where != null)
            {
                foreach (Dictionary<string, object> w in where)
                {
                    object value = w["value"] is string && (w["value"] as string).StartsWith("%VAR") ? castToInt(w["value"]) : w["value"];
                    set = set.where(w["column"].ToString(), w["operator"].ToString(), value);
                }
            }
            // An unknown test yields 0.
            string test = getString("test");
            if (test == "count")
                return cast(set.count);
            if (test == "sum")
                return cast(set.sum(getString("column")));
            return cast(test == "max" ? set.max(getString("column")) : 0);
        }
    }
}
