using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System;

namespace Ralnorex.Paradigm {
    /// <summary>
    /// A ParadigmObject's rows of one kind, keyed by the row set's key columns from the object
    /// definition: keys [profile, type] with values 1 and 3 give the key "1|3", no keys give "".
    /// </summary>
    public class ParadigmRowSet : IEnumerable<ParadigmRow> {
        public enum Operator {
            Equals,
            NotEquals,
            Greater,
            GreaterOrEquals,
            Less,
            LessOrEquals,
        }

        private static readonly string[] _Signs = { "=", "!=", ">", ">=", "<", "<=" };

        public delegate void OnAddHandler(ParadigmRow row);
        public delegate void OnUpdateHandler(ParadigmRow row);

        public event OnAddHandler onAdd;
        public event OnUpdateHandler onUpdate;

        public ParadigmRowSet(ParadigmObject paradigmObject, string name) {
            _paradigmObject = paradigmObject;
            _name = name;
        }

        private ParadigmObject _paradigmObject;
        private string _name;
        private Dictionary<string, ParadigmRow> _rows = new Dictionary<string, ParadigmRow>();
        private string _updatingKey;

        internal static string Sign(Operator op) {
            return _Signs[(int)op];
        }

        public string name {
            get { return _name; }
        }

        public ParadigmObject paradigmObject {
            get { return _paradigmObject; }
        }

        public int count {
            get { return _rows.Count; }
        }

        public ParadigmRow first {
            get { return _rows.Values.FirstOrDefault(); }
        }

        private List<string> keyColumns {
            get { return _paradigmObject.authority.getKeys(_paradigmObject.type, _name); }
        }

        /// <summary>
        /// The key columns' values joined with "|"; a missing column counts as "".
        /// </summary>
        private string keyOf(Dictionary<string, object> data) {
            return string.Join("|", keyColumns.Select(column => {
                object v;
                data.TryGetValue(column, out v);
                return Convert.ToString(v);
            }));
        }

        /// <summary>
        /// Keys are given one per key column, e.g. (1, 3), or already joined, e.g. ("1|3").
        /// </summary>
        public ParadigmRow get(params object[] keys) {
            ParadigmRow row;
            _rows.TryGetValue(string.Join("|", keys), out row);
            return row;
        }

        /// <summary>
        /// Null when no row has those keys.
        /// </summary>
        public ParadigmRow this[params object[] keys] {
            get { return get(keys); }
        }

        public ParadigmRow getOrCreate(params object[] keys) {
            return get(keys) ?? create(new Dictionary<string, object>(), keys);
        }

        /// <summary>
        /// The keys are written into data's key columns, as ints when they read as ints, so
        /// create(d, 1, 3) on keys [profile, type] sets profile 1 and type 3.
        /// </summary>
        public ParadigmRow create(Dictionary<string, object> data, params object[] keys) {
            string key = string.Join("|", keys);
            string[] parts = key.Split('|');
            List<string> columns = keyColumns;
            for (int i = 0; i < columns.Count && i < parts.Length; i++) {
                int n;
                data[columns[i]] = int.TryParse(parts[i], out n) ? (object)n : parts[i];
            }

            ParadigmRow row = new ParadigmRow(this, data);
            _rows[key] = row;

            if (onAdd != null && ParadigmAuthority.SEND_EVENTS)
                onAdd(row);

            return row;
        }

        public void delete(ParadigmRow row) {
            row.willBeDeleted();
            _rows.Remove(keyOf(row.nativeData));
            deviceAuthorityBecomeDirty();
        }

        /// <summary>
        /// A server delete names the row by its key columns in meta.
        /// </summary>
        public void delete(Dictionary<string, object> meta) {
            ParadigmRow row = get(keyOf(meta));
            if (row != null)
                delete(row);
        }

        /// <summary>
        /// A server update replaces the row's columns, or adds the row when it is new.
        /// </summary>
        public void update(Dictionary<string, object> meta, Dictionary<string, object> data) {
            string key = keyOf(data);
            ParadigmRow row = get(key);
            if (row == null)
                row = create(data, key);
            else
                row.receiveUpdateFromRowSet(data);

            if (onUpdate != null && ParadigmAuthority.SEND_EVENTS)
                onUpdate(row);
        }

        public void reset() {
            _rows.Clear();
            deviceAuthorityBecomeDirty();
        }

        /// <summary>
        /// Each row's columns by row key; setting it replaces the rows without add events.
        /// </summary>
        public Dictionary<string, object> nativeData {
            get { return _rows.ToDictionary(pair => pair.Key, pair => (object)pair.Value.nativeData); }
            set {
                _rows.Clear();
                foreach (KeyValuePair<string, object> pair in value)
                    _rows[pair.Key] = new ParadigmRow(this, pair.Value as Dictionary<string, object>);
            }
        }

        /// <summary>
        /// A new set over the rows whose column passes op against value, e.g. where("profile", "=", 1);
        /// the rows stay those of this set.
        /// </summary>
        public ParadigmRowSet where(string column, string op, object value) {
            ParadigmRowSet result = new ParadigmRowSet(_paradigmObject, _name);
            foreach (KeyValuePair<string, ParadigmRow> pair in _rows) {
                if (TypeTable.Test(pair.Value[column], op, value))
                    result._rows[pair.Key] = pair.Value;
            }
            return result;
        }

        public ParadigmRowSet where(string column, Operator op, object value) {
            return where(column, Sign(op), value);
        }

        public IEnumerable<ParadigmRow> sort(string column, bool descending) {
            IComparer<object> comparer = Comparer<object>.Create(TypeTable.Compare);
            return (descending ? _rows.Values.OrderByDescending(row => row[column], comparer) : _rows.Values.OrderBy(row => row[column], comparer)).ToList();
        }

        /// <summary>
        /// The column's total as a double; values that are not numbers are read from their text.
        /// </summary>
        public object sum(string column) {
            double total = 0;
            foreach (ParadigmRow row in _rows.Values)
                total += Convert.ToDouble(Convert.ToString(row[column], CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            return total;
        }

        /// <summary>
        /// The largest value of the column, or 0 for an empty set.
        /// </summary>
        public object max(string column) {
            return _rows.Count == 0 ? 0 : sort(column, true).First()[column];
        }

        /// <summary>
        /// Remembers the row's key before a device change, so a change of a key column moves
        /// the row to its new key.
        /// </summary>
        public void deviceAuthorityRowWillUpdate(ParadigmRow row) {
            _updatingKey = keyOf(row.nativeData);
        }

        public void deviceAuthorityRowDidUpdate(ParadigmRow row) {
            string key = keyOf(row.nativeData);
            ParadigmRow before;
            if (key != _updatingKey && _rows.TryGetValue(_updatingKey, out before) && before == row) {
                _rows.Remove(_updatingKey);
                _rows[key] = row;
            }

            if (onUpdate != null && ParadigmAuthority.SEND_EVENTS)
                onUpdate(row);
        }

        public void deviceAuthorityBecomeDirty() {
            _paradigmObject.authority.write.becomeDirty(_paradigmObject);
        }

        public IEnumerator<ParadigmRow> GetEnumerator() {
            return _rows.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }
}
