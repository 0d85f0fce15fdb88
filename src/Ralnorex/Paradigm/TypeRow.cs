using UnityEngine;
using System.Collections.Generic;
using MiniJSON;
using System;

namespace Ralnorex.Paradigm {
    /// <summary>
    /// One row of a type table: its columns as read from the type data, with typed getters.
    /// </summary>
    public class TypeRow : Dictionary<string, object> {
        public TypeRow(Dictionary<string, object> data) : base(data) {
        }

        /// <summary>
        /// Missing columns read as null, so getString gives "" and the numeric getters 0.
        /// </summary>
        private object column(string column) {
            object result;
            TryGetValue(column, out result);
            return result;
        }

        public int id {
            get { return getInt("id"); }
        }

        /// <summary>
        /// Unparsable strings read as 0, as in ParadigmRow.
        /// </summary>
        public int getInt(string column) {
            try {
                return Convert.ToInt32(this.column(column));
            } catch (FormatException) {
                return 0;
            }
        }

        public float getFloat(string column) {
            return Convert.ToSingle(this.column(column));
        }

        public string getString(string column) {
            return Convert.ToString(this.column(column));
        }

        /// <summary>
        /// A column holding JSON text is parsed; one already parsed is returned as it is.
        /// </summary>
        public object getJson(string column) {
            object value = this.column(column);
            return value is string ? Json.Deserialize(value as string) : value;
        }

        public CostML<T> getCostML<T>(string column, int level, ParadigmObject who = null, int profileId = 0) where T : IClipNumeric {
            return CostML<T>.Make(getString(column), level, who, profileId: profileId);
        }

        /// <summary>
        /// Runs the column's function at x and rounds the result to the nearest int.
        /// </summary>
        public int runFunctionInt(string column, int x) {
            return Mathf.RoundToInt(Functions.run(getString(column), x));
        }
    }
}
