using UnityEngine;
using System.Collections.Generic;
using System;

namespace Ralnorex.Paradigm {
    /// <summary>
    /// The type tables an authority holds, by name. The static Select reads the tables of the
    /// authority named by Config.DefaultTypeDataAuthority.
    /// </summary>
    public class TypeSelect {
        /// <summary>
        /// Same names and order as Paradigm.AuthorityType, which it is cast to.
        /// </summary>
        public enum TypeDataAuthority {
            Server,
            Device,
        }

        private Dictionary<string, TypeTable> _tables = new Dictionary<string, TypeTable>();

        public static TypeSelect DefaultTypeSelect {
            get { return Paradigm.GetAuthority((Paradigm.AuthorityType)Config.DefaultTypeDataAuthority).typeSelect; }
        }

        /// <summary>
        /// Null when the table is not registered.
        /// </summary>
        public static TypeTable Select(string table) {
            return DefaultTypeSelect.select(table);
        }

        /// <summary>
        /// id may be an int or its text, e.g. "12"; null when the table or the row is missing.
        /// </summary>
        public static TypeRow Select(string table, object id) {
            TypeTable typeTable = Select(table);
            return typeTable == null ? null : typeTable[Convert.ToInt32(id)];
        }

        /// <summary>
        /// Registering a name again replaces the table.
        /// </summary>
        public void register(string table, TypeTable data) {
            _tables[table] = data;
        }

        public TypeTable select(string table) {
            TypeTable result;
            _tables.TryGetValue(table, out result);
            return result;
        }

        public List<string> tableList {
            get { return new List<string>(_tables.Keys); }
        }

        public Dictionary<string, TypeTable> raw {
            get { return _tables; }
        }

        // The cells the last translations wrote over, with their untranslated values.
        private Dictionary<KeyValuePair<TypeRow, string>, object> _untranslated = new Dictionary<KeyValuePair<TypeRow, string>, object>();

        /// <summary>
        /// Each key is a path "table.id.column" and its value the translated text, e.g.
        /// "games.3.name"; paths to tables or rows not held are skipped. The cells of the last
        /// translations are first put back as they were, so a language change starts from the
        /// untranslated type data.
        /// </summary>
        public void loadStringuisticsTranslations(Dictionary<string, object> typeData) {
            foreach (KeyValuePair<KeyValuePair<TypeRow, string>, object> cell in _untranslated)
                cell.Key.Key[cell.Key.Value] = cell.Value;
            _untranslated.Clear();
            foreach (KeyValuePair<string, object> pair in typeData) {
                string[] path = pair.Key.Split('.');
                TypeTable table = select(path[0]);
                int id;
                TypeRow row = (path.Length == 3 && table != null && int.TryParse(path[1], out id)) ? table[id] : null;
                if (row != null) {
                    object untranslated;
                    row.TryGetValue(path[2], out untranslated);
                    _untranslated[new KeyValuePair<TypeRow, string>(row, path[2])] = untranslated;
                    row[path[2]] = pair.Value;
                }
            }
        }
    }
}
