/*
 * One row of a row set, stored as a column-to-value dictionary. Reads fall back to the row's type
 * data, and writes cast values and raise change events. Casting uses Config.ParadigmRowCastingMap,
 * looked up by row-set name and then by column. update applies only under device authority, while
 * the indexer setter writes under any authority; device writes are bracketed by the row set's
 * will-update and did-update calls and mark it dirty. After any change, a single
 * OnFrameAfterChange is queued for the next frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;

namespace Ralnorex.Paradigm {
    public class ParadigmRow {
        public delegate void OnUpdateHandler(ParadigmRow row);
        public delegate void OnBeforeUpdateHandler(ParadigmRow row);
        public delegate void OnBeforeDeleteHandler(ParadigmRow row);

        /// <summary>
        /// Raised once on the frame after one or more changes, however many changes happened in
        /// between.
        /// </summary>
        public event Action<ParadigmRow> OnFrameAfterChange;
        public event OnUpdateHandler onUpdate;
        public event OnBeforeUpdateHandler onBeforeUpdate;
        public event OnBeforeDeleteHandler onBeforeDelete;

        public ParadigmRow(ParadigmRowSet rowSet, Dictionary<string, object> data) {
            _rowSet = rowSet;
            _data = data;

            doCasting(_data);

            if (authority is ParadigmAuthorityDevice)
                deviceAuthorityBecomeDirty();   
        }

        /// <summary>
        /// Handles each mapped column whose value is non-null and of another type. IConvertible
        /// targets go through Convert.ChangeType, so a long 5 mapped to int becomes int 5; other
        /// targets are built with a one-argument constructor that takes the raw value. The
        /// dictionary is edited in place.
        /// </summary>
        private void doCasting(Dictionary<string, object> data) {
            if (Config.ParadigmRowCastingMap.ContainsKey(rowSet.name)) {
                foreach (KeyValuePair<string, Type> mapping in Config.ParadigmRowCastingMap[rowSet.name]) {
                    object currentVal;
                    data.TryGetValue(mapping.Key, out currentVal);

                    if (currentVal == null || currentVal.GetType() == mapping.Value)
                        continue;
                    
                    if (typeof(IConvertible).IsAssignableFrom(mapping.Value)) {
                        data[mapping.Key] = Convert.ChangeType(currentVal, mapping.Value);
                    } else {
                        data[mapping.Key] = Activator.CreateInstance(mapping.Value, new object[] { currentVal });
                    }
                }
            }
        }

        private ParadigmAuthority authority {
            get { return _rowSet.paradigmObject.authority; }
        }

        /// <summary>
        /// _frameAfter stays true until the queued callback runs, so later changes in the same
        /// frame queue no second wait. Nothing is queued while no handler is attached. The delegate
        /// is created once and reused.
        /// </summary>
        private void scheduleFrameAfterChange() {
            if (_frameAfter || OnFrameAfterChange == null)
                return;

            _frameAfter = true;

            if (_actionFrameAfterChange == null)
                _actionFrameAfterChange = frameAfterChange;

            Game.Singleton.WaitOneFrame(_actionFrameAfterChange);
        }

        public void willBeDeleted() {
            if (onBeforeDelete != null)
                onBeforeDelete(this);
        }

        /// <summary>
        /// The flag is cleared before the handlers run, so a change made inside a handler queues a
        /// new callback.
        /// </summary>
        private void frameAfterChange() {
            _frameAfter = false;

            if (OnFrameAfterChange != null)
                OnFrameAfterChange(this);
        }

        public ParadigmRowSet rowSet {
            get { return _rowSet; }
        }

        /// <summary>
        /// Has an effect only under device authority; any other authority ignores the call.
        /// Incoming values are cast and then merged, so columns absent from data keep their values.
        /// </summary>
        public void update(Dictionary<string, object> data) {
            if (authority is ParadigmAuthorityDevice) {
                _rowSet.deviceAuthorityRowWillUpdate(this);

                if (onBeforeUpdate != null && ParadigmAuthority.SEND_EVENTS)
                    onBeforeUpdate(this);

                doCasting(data);

                foreach (KeyValuePair<string, object> pair in data) {
                    _data[pair.Key] = pair.Value;
                }

                deviceAuthorityBecomeDirty();

                if (onUpdate != null && ParadigmAuthority.SEND_EVENTS)
                    onUpdate(this);

                scheduleFrameAfterChange();

                _rowSet.deviceAuthorityRowDidUpdate(this);
            }
        }

        internal void deviceAuthorityBecomeDirty() {
            _rowSet.deviceAuthorityBecomeDirty();
        }

        /// <summary>
        /// Replaces the whole dictionary instead of merging and applies no casting; events fire in
        /// the same order as in update.
        /// </summary>
        internal void receiveUpdateFromRowSet(Dictionary<string, object> data) {
            if (onBeforeUpdate != null && ParadigmAuthority.SEND_EVENTS)
                onBeforeUpdate(this);

            _data = data;

            if (authority is ParadigmAuthorityDevice)
                deviceAuthorityBecomeDirty();

            if (onUpdate != null && ParadigmAuthority.SEND_EVENTS)
                onUpdate(this);

            scheduleFrameAfterChange();
        }

        /// <summary>
        /// Requires a type column. Looks the row up in the authority's TypeSelect table for this
        /// row set, and falls back to the static TypeSelect.Select when that table is missing or
        /// has no such row.
        /// </summary>
        public TypeRow type() {
            if (_data.ContainsKey("type")) {
                TypeTable table = authority.typeSelect.select(_rowSet.name) as TypeTable;
                if (table != null) {
                    TypeRow row = table[getInt("type")];
                    if (row != null) {
                        return row;
                    }
                }

                return TypeSelect.Select(_rowSet.name, getInt("type"));
            }

            return null;
        }

        /// <summary>
        /// Joins the values of the definition's key columns with |; key columns id and slot with
        /// values 3 and 1 give "3|1". With no key columns, removing the trailing separator throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public string rowKey() {
            List<string> keys = authority.getKeys(_rowSet.paradigmObject.type, _rowSet.name);
            StringBuilder sb = new StringBuilder();
            foreach (string pri in keys) {
                sb.Append(this[pri].ToString());
                sb.Append("|");
            }
            sb.Remove(sb.Length - 1, 1);

            return sb.ToString();
        }

        public object this[string s] {
            // Lookup order: this row's own non-null value, then the type row's value, then 0
            // converted to the column's cast type, then the boxed int 0. A read therefore never
            // returns null.
            get {
                object result;
                _data.TryGetValue(s, out result);

                if (result != null)
                    return result;

                if (_rowSet != null) {
                    TypeRow type = this.type();
                    if (type != null) {
                        type.TryGetValue(s, out result);

                        if (result != null)
                            return result;
                    }
                }

                if (Config.ParadigmRowCastingMap.ContainsKey(rowSet.name)
                    && Config.ParadigmRowCastingMap[rowSet.name].ContainsKey(s))
                {
                    if (typeof(IConvertible).IsAssignableFrom(Config.ParadigmRowCastingMap[rowSet.name][s])) {
                        return Convert.ChangeType(0, Config.ParadigmRowCastingMap[rowSet.name][s]);
                    } else {
                        return Activator.CreateInstance(Config.ParadigmRowCastingMap[rowSet.name][s], new object[] { 0 });
                    }
                }

                return 0;
            }

            // Runs under any authority. A non-null value whose type differs from the column's cast
            // type is converted the same way doCasting converts it; null is stored unchanged.
            set {
                bool deviceAuth = authority is ParadigmAuthorityDevice;

                if (deviceAuth)                
                    _rowSet.deviceAuthorityRowWillUpdate(this);

                if (onBeforeUpdate != null && ParadigmAuthority.SEND_EVENTS)
                    onBeforeUpdate(this);

                if (Config.ParadigmRowCastingMap.ContainsKey(rowSet.name) && 
                    Config.ParadigmRowCastingMap[rowSet.name].ContainsKey(s) &&
                    value != null && value.GetType() != Config.ParadigmRowCastingMap[rowSet.name][s]) 
                {
                    if (typeof(IConvertible).IsAssignableFrom(Config.ParadigmRowCastingMap[rowSet.name][s])) {
                        value = Convert.ChangeType(value, Config.ParadigmRowCastingMap[rowSet.name][s]);
                    } else {
                        value = Activator.CreateInstance(Config.ParadigmRowCastingMap[rowSet.name][s], new object[] { value });
                    }
                }               

                _data[s] = value;     

                if (deviceAuth)
                    deviceAuthorityBecomeDirty();

                if (onUpdate != null && ParadigmAuthority.SEND_EVENTS)
                    onUpdate(this);

                scheduleFrameAfterChange();

                if (deviceAuth)                
                    _rowSet.deviceAuthorityRowDidUpdate(this);  
            }
        }

        /// <summary>
        /// A value that is already a T is returned directly; any other value is converted as
        /// IConvertible or passed to T's one-argument constructor.
        /// </summary>
        public T get<T>(string column) {
            object v = this[column];

            if (v is T)
                return (T)v;
            
            if (typeof(IConvertible).IsAssignableFrom(typeof(T))) {
                return (T)Convert.ChangeType(v, typeof(T));
            } else {
                return (T)Activator.CreateInstance(typeof(T), new object[] { v });
            }
        }

        /// <summary>
        /// An unparsable string such as "abc" gives 0 through the caught FormatException; a value
        /// outside the int range still throws OverflowException.
        /// </summary>
        public int getInt(string column) {
            try {
                var x = this[column];
                return (x is int) ? (int) x : Convert.ToInt32(x);
            } catch (FormatException) {
                return 0;
            }
        }

        public float getFloat(string column) {
            return Convert.ToSingle(this[column]);
        }

        public double getDouble(string column) {
            return Convert.ToDouble(this[column]);
        }

        public string getString(string column) {
            return Convert.ToString(this[column]);
        }

        /// <summary>
        /// Exposes the live dictionary, so edits made through it skip casting, events and dirty
        /// marking.
        /// </summary>
        public Dictionary<string, object> nativeData {
            get { return _data; }
            set { _data = value; }
        }

        /// <summary>
        /// Wraps around, so the last row's next is the first row. A row that is not in the set also
        /// gets the first row, and an empty set gives null.
        /// </summary>
        public ParadigmRow next() {
            ParadigmRow first = null;
            bool useNext = false;
            foreach (ParadigmRow row in _rowSet) {
                if (first == null)
                    first = row;

                if (useNext)
                    return row;
                
                if (row == this) {
                    useNext = true;
                }
            }

            return first;
        }

        /// <summary>
        /// The first row's prev is the last row, reached when the loop finishes. A row that is not
        /// in the set gets the last row, and an empty set gives null.
        /// </summary>
        public ParadigmRow prev() {
            ParadigmRow last = null;
            foreach (ParadigmRow row in _rowSet) {
                if (row == this && last != null)
                    return last;

                last = row;
            }

            return last;
        }

        private Dictionary<string, object> _data;
        private ParadigmRowSet _rowSet;
        /// <summary>
        /// True from the moment a frame-after callback is queued until it runs.
        /// </summary>
        private bool _frameAfter;
        private Action _actionFrameAfterChange;
    }
}
