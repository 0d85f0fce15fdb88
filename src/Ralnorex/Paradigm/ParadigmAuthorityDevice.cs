/*
 * Device-side authority that loads its row-set definitions from a JSON string in Config when
 * constructed and signs in locally, without a server request.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;
using System;

namespace Ralnorex.Paradigm {
    public class ParadigmAuthorityDevice : ParadigmAuthority {
        public ParadigmAuthorityDevice() {
            // Config.DeviceAuthorityObjectDefs is parsed as an object that maps each type name to
            // its definition, and addDef stores each one.
            Dictionary<string, object> datas = 
                Json.Deserialize( Config.DeviceAuthorityObjectDefs) as Dictionary<string, object>;

            foreach (KeyValuePair<string, object> pair in datas) {
                string type = pair.Key;
                Dictionary<string, object> def = pair.Value as Dictionary<string, object>;
                addDef(type, def);
            }
        }

        private User _me;

        public override User me {
            get { return _me; }
        }

        /// <summary>
        /// Always reports the fixed user "A1" as both userId and auth, caches that user through
        /// get, and returns one empty token dictionary per credential key under platforms. Only the
        /// default authority resets ServerTime, setting it to the current UTC seconds since 1970.
        /// ready becomes true just before the callback, which runs synchronously.
        /// </summary>
        public override void authenticate(Dictionary<string, object> credentials, Action<Dictionary<string, object>> callback) {
            Debug.Log(string.Join(", ", new List<string>(credentials.Keys).ToArray()));
   
            Dictionary<string, object> result = new Dictionary<string, object>();
            result["userId"] = "A1";
            result["auth"] = "A1";
            auth = "A1";
            _me = get("A1", "user") as User;

            Dictionary<string, object> platforms = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> pair in credentials) {
                Dictionary<string, object> token = new Dictionary<string, object>();
                platforms[pair.Key] = token;
            }

            result["platforms"] = platforms;

            if (Paradigm.DefaultAuthority == this) {
                DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                ServerTime.set((long)(DateTime.UtcNow - epochStart).TotalSeconds);
            }

            _ready = true;

            callback(result);
        }
    }
}
