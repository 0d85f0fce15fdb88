/*
 * A data object identified by id and type, holding one ParadigmRowSet for each row-set name in its
 * type's definition and passing updates, deletes, resets and serialized data through to them. val
 * and valInt read a single row from the row set named after the type.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

namespace Ralnorex.Paradigm {
    public class ParadigmObject {
        /// <summary>
        /// getDef throws if the type has no definition, so addDef must have run for this type
        /// first.
        /// </summary>
        public ParadigmObject(string id, string type, ParadigmAuthority authority) {
            _id = id;
            _type = type;
            _authority = authority;

            List<string> rowsets = _authority.getDef(type);
            foreach (string rowset in rowsets) {
                _rowSets[rowset] = new ParadigmRowSet(this, rowset);
            }
        }

        /// <summary>
        /// Does the same as reset: every row set is reset.
        /// </summary>
        public void deleteAllData() {
            foreach (ParadigmRowSet rowSet in _rowSets.Values) {
                rowSet.reset();
            }
        }

        public ParadigmRowSet getRowSet(string name) {
            return _rowSets[name];
        }

        public ParadigmRowSet this[string name] {
            get { return _rowSets[name]; }  
        }

        /// <summary>
        /// meta["row_set"] selects the target row set; an unknown name throws KeyNotFoundException.
        /// </summary>
        public void update(Dictionary<string, object> meta, Dictionary<string, object> data) {
            this[meta["row_set"] as string].update(meta, data);
        }

        public void delete(Dictionary<string, object> meta) {
            this[meta["row_set"] as string].delete(meta);
        }

        public void reset() {
            foreach (KeyValuePair<string, ParadigmRowSet> pair in _rowSets) {
                pair.Value.reset();
            }
        }

        public Dictionary<string, object> nativeData {
            get {
                Dictionary<string, object> dat = new Dictionary<string, object>();
                foreach (KeyValuePair<string, ParadigmRowSet> pair in _rowSets) {
                    dat[pair.Key] = pair.Value.nativeData;
                }

                return dat;
            }

            // Replaces each named row set with a new one filled from the data. Row sets not named
            // in value keep their current contents.
            set {
                foreach (KeyValuePair<string, object> pair in value) {
                    _rowSets[pair.Key] = new ParadigmRowSet(this, pair.Key);
                    _rowSets[pair.Key].nativeData = pair.Value as Dictionary<string, object>;
                }
            }
        }

        /// <summary>
        /// Reads the row with the empty key from the row set named by the lower-cased type plus
        /// "s", so type User reads row set users. A null row or a null column value yields the
        /// boxed int 0, never null.
        /// </summary>
        public object val(string column) {
            ParadigmRow row = this[type.ToLower() + "s"][string.Empty];
            if (row == null)
                return 0;

            object result = row[column];
            if (result == null)
                return 0;

            return result;
        }

        public int valInt(string column) {
            ParadigmRow row = this[type.ToLower() + "s"][string.Empty];
            if (row == null)
                return 0;

            return row.getInt(column);
        }

        private string _id;
        private string _type;
        private ParadigmAuthority _authority;
        private Dictionary<string, ParadigmRowSet> _rowSets = new Dictionary<string, ParadigmRowSet>();

        public string id {
            get { return _id; }
        }

        public string type {
            get { return _type; }
        }

        public ParadigmAuthority authority {
            get { return _authority; }
        }

        /// <summary>
        /// Empty here; subclasses override it, and under device authority get calls it on every
        /// lookup.
        /// </summary>
        public virtual void create() {

        }
    }
}
