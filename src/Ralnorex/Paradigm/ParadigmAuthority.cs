/*
 * Keeps a cache of data objects for one authority, stored by type and id, along with the row-set
 * definitions that shape them. Definitions come in through addDef, and every ParadigmObject that
 * get builds reads its row-set names from getDef, so a type's definition must be added before its
 * first object is requested. Changes coming in through update and delete are routed by the meta
 * keys object and object_id to the cached object, which routes them further by row_set. Subclasses
 * supply authentication and the current user, and pending writes in the shared ParadigmWrite are
 * flushed when the application pauses or quits.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;
using System;

namespace Ralnorex.Paradigm {
    public abstract class ParadigmAuthority {
        /// <summary>
        /// Global switch checked by ParadigmRow before it raises onBeforeUpdate and onUpdate; when
        /// false, data still changes but those handlers are skipped.
        /// </summary>
        public static bool SEND_EVENTS = true;
        public abstract User me { get; }
        public string auth = string.Empty;
        protected bool _ready;
        protected TypeSelect _typeData = new TypeSelect();
        /// <summary>
        /// Maps each type name to its row-set names, as addDef enumerated them from the definition.
        /// </summary>
        private Dictionary<string, List<string>> _defs = new Dictionary<string, List<string>>();
        /// <summary>
        /// Maps type name, then row-set name, to the key column names that ParadigmRow.rowKey
        /// joins.
        /// </summary>
        private Dictionary<string, Dictionary<string, List<string>>> _keys = new Dictionary<string, Dictionary<string, List<string>>>();
        /// <summary>
        /// Object cache keyed by type, then id. get fills it and nothing here removes entries, so
        /// each id maps to one instance per authority.
        /// </summary>
        private Dictionary<string, Dictionary<string, ParadigmObject>> _objects = new Dictionary<string, Dictionary<string, ParadigmObject>>();
        private ParadigmWrite _write;

        public ParadigmAuthority() {
            _write = new ParadigmWrite(this);
        }

        /// <summary>
        /// Hands the callback and this authority to a new PublishingEngine; promptFor is passed
        /// through unchanged and is null by default.
        /// </summary>
        public void authenticate(Action<PublishingSession> authDone, List<PublishingEngine.AuthenticationPlatform> promptFor = null) {
            new PublishingEngine(authDone, this, promptFor);
        }

        public abstract void authenticate(Dictionary<string, object> credentials, Action<Dictionary<string, object>> callback);

        public TypeSelect typeSelect {
            get { return _typeData; }
        }

        public bool ready {
            get { return _ready; }
        }

        /// <summary>
        /// Creates the object on first request. A type listed in Config.ParadigmObjectMap gets that
        /// class, built through a constructor taking (id, type, authority); any other type gets a
        /// plain ParadigmObject.
        /// </summary>
        public ParadigmObject get(string id, string type) {
            if (!_objects.ContainsKey(type)) 
                _objects[type] = new Dictionary<string, ParadigmObject>();

            if (!_objects[type].ContainsKey(id)) {
                if (Config.ParadigmObjectMap.ContainsKey(type)) {
                    _objects[type][id] = Activator.CreateInstance(Config.ParadigmObjectMap[type], new object[] { id, type, this }) as ParadigmObject;
                } else {
                    _objects[type][id] = new ParadigmObject(id, type, this);
                }   
                // Saved data comes back before create() below would seed a new object.
                _write.read(_objects[type][id]);
            }

            // Under device authority create() runs on every call, for cached objects as well as
            // new ones.
            if (this is ParadigmAuthorityDevice)
                _objects[type][id].create();

            return _objects[type][id];
        }

        public virtual void OnApplicationPause() {
            _write.flush();
        }

        public virtual void OnApplicationQuit() {
            _write.flush();
        }

        /// <summary>
        /// Produces a JSON object with type, id and the row-set data; deserialze reads the same
        /// three keys back.
        /// </summary>
        public string serialize(ParadigmObject o) {
            Dictionary<string, object> dat = new Dictionary<string, object>();
            dat["type"] = o.type;
            dat["id"] = o.id;
            dat["data"] = o.nativeData;

            return Json.Serialize(dat);
        }

        /// <summary>
        /// Appending an empty string turns the id and type values into strings, so a numeric id 7
        /// becomes "7". With reset true every row set is cleared first, and row sets missing from
        /// the data stay cleared; with reset false they keep their rows.
        /// </summary>
        public ParadigmObject deserialze(string s, bool reset = true) {
            Dictionary<string, object> data = Json.Deserialize(s) as Dictionary<string, object>;
            ParadigmObject ob = get(data["id"] + string.Empty, data["type"] + string.Empty);

            if (reset)
                ob.reset();

            ob.nativeData = data["data"] as Dictionary<string, object>;
            return ob;
        }

        public void update(Dictionary<string, object> meta, Dictionary<string, object> data) {
            ParadigmObject ob = get(meta["object_id"].ToString(), meta["object"] as string);
            ob.update(meta, data);
        }

        public void delete(Dictionary<string, object> meta) {
            ParadigmObject ob = get(meta["object_id"].ToString(), meta["object"] as string);
            ob.delete(meta);
        }

        /// <summary>
        /// Each entry of def maps a row-set name to a list of key column names; for example,
        /// {"items": ["id"]} stores row set items with key column id. A second call for the same
        /// type replaces both tables. A value that is not a list leaves the inner foreach with
        /// null, and it throws.
        /// </summary>
        public virtual void addDef(string type, Dictionary<string, object> def) {
            List<string> priKeys = new List<string>();
            Dictionary<string, List<string>> rowSets = new Dictionary<string, List<string>>();

            foreach (KeyValuePair<string, object> pair in def) {
                priKeys.Add(pair.Key);

                List<string> keySet = new List<string>();
                foreach (object s in pair.Value as List<object>)
                    keySet.Add(s.ToString());

                rowSets[pair.Key] = keySet;
            }

            _keys[type] = rowSets;
            _defs[type] = priKeys;
        }

        /// <summary>
        /// Both getters throw KeyNotFoundException for a type or row set that was never passed to
        /// addDef.
        /// </summary>
        public List<string> getKeys(string type, string rowSet) {
            return _keys[type][rowSet];
        }

        public List<string> getDef(string type) {
            return _defs[type];
        }

        /// <summary>
        /// Returns the live key table, not a copy.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<string>>> rowSetDefs {
            get { return _keys; }
        }

        public ParadigmWrite write {
            get { return _write; }
        }
   }
}
