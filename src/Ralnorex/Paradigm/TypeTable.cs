using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System;

namespace Ralnorex.Paradigm {
    /// <summary>
    /// A named table of type rows keyed by id, as registered from the type data's "data" object.
    /// where, sort and max compare values as numbers when both read as numbers, else as text.
    /// </summary>
    public class TypeTable : IEnumerable<TypeRow> {
        public TypeTable(string name, Dictionary<string, object> data, string hash) {
            _name = name;
            _data = data;
            _hash = hash;

            // A missing data object gives an empty table.
            if (data != null) {
                foreach (KeyValuePair<string, object> pair in data) {
                    TypeRow row = new TypeRow(pair.Value as Dictionary<string, object>);
                    // Rows without an id column take their key as id.
                    if (!row.ContainsKey("id"))
                        row["id"] = pair.Key;
                    _rows[pair.Key] = row;
                }
            }
        }

        public TypeTable(string name, Dictionary<string, TypeRow> rows) {
            _name = name;
            _rows = rows;
            _data = rows.ToDictionary(pair => pair.Key, pair => (object)pair.Value);
        }

        private string _name;
        private string _hash;
        private Dictionary<string, object> _data;
        private Dictionary<string, TypeRow> _rows = new Dictionary<string, TypeRow>();

        public string name {
            get { return _name; }
        }

        public string hash {
            get { return _hash; }
        }

        public Dictionary<string, object> data {
            get { return _data; }
        }

        public int count {
            get { return _rows.Count; }
        }

        public TypeRow first {
            get { return _rows.Values.FirstOrDefault(); }
        }

        /// <summary>
        /// Null when no row has that id.
        /// </summary>
        public TypeRow this[int id] {
            get {
                TypeRow row;
                _rows.TryGetValue(id.ToString(), out row);
                return row;
            }
        }

        /// <summary>
        /// Null for an empty table.
        /// </summary>
        public TypeRow random() {
            return _rows.Count == 0 ? null : _rows.Values.ElementAt(UnityEngine.Random.Range(0, _rows.Count));
        }

        /// <summary>
        /// op is one of "=", "!=", "&gt;", "&gt;=", "&lt;", "&lt;="; e.g. where("active", 1, "=").
        /// </summary>
        public TypeTable where(string column, object value, string op = "=") {
            Dictionary<string, TypeRow> rows = new Dictionary<string, TypeRow>();
            foreach (KeyValuePair<string, TypeRow> pair in _rows) {
                object v;
                pair.Value.TryGetValue(column, out v);
                if (Test(v, op, value))
                    rows[pair.Key] = pair.Value;
            }
            return new TypeTable(_name, rows);
        }

        public TypeTable where(string column, object value, ParadigmRowSet.Operator op) {
            return where(column, value, ParadigmRowSet.Sign(op));
        }

        public TypeTable where(string column, ParadigmRowSet.Operator op, string value) {
            return where(column, value, ParadigmRowSet.Sign(op));
        }

        public List<TypeRow> sort(string column, bool descending) {
            Func<TypeRow, object> key = row => row.ContainsKey(column) ? row[column] : null;
            IComparer<object> comparer = Comparer<object>.Create(Compare);
            return (descending ? _rows.Values.OrderByDescending(key, comparer) : _rows.Values.OrderBy(key, comparer)).ToList();
        }

        /// <summary>
        /// The largest value of the column, or null for an empty table.
        /// </summary>
        public object max(string column) {
            List<TypeRow> rows = sort(column, true);
            return rows.Count == 0 ? null : rows[0][column];
        }

        public IEnumerator<TypeRow> GetEnumerator() {
            return _rows.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        /// <summary>
        /// Numbers compare by value, so "10" &gt; 9; anything else compares as text.
        /// </summary>
        internal static int Compare(object a, object b) {
            double x, y;
            string s = Convert.ToString(a, CultureInfo.InvariantCulture), t = Convert.ToString(b, CultureInfo.InvariantCulture);
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out x) && double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                return x.CompareTo(y);
            return string.CompareOrdinal(s, t);
        }

        internal static bool Test(object a, string op, object b) {
            int c = Compare(a, b);
            switch (op) {
                case "!=": return c != 0;
                case ">": return c > 0;
                case ">=": return c >= 0;
                case "<": return c < 0;
                case "<=": return c <= 0;
                default: return c == 0;
            }
        }
    }
}
