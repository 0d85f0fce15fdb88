using UnityEngine;
using System.Collections.Generic;
using System.IO;
using MiniJSON;

namespace Ralnorex.Paradigm {
    /// <summary>
    /// Keeps the device authority's objects on the device: a changed object is written a moment
    /// later and on flush, each to persistentDataPath/paradigm.(type).(id).json in the form of
    /// ParadigmAuthority.serialize, and read back when the authority first creates it.
    /// </summary>
    public class ParadigmWrite {
        public enum CloudSave {
            Disabled,
            Enabled,
        }

        public static bool CloudSaveEnabled {
            get { return Config.CloudSave == CloudSave.Enabled; }
        }

        /// <summary>
        /// Seconds from the first change to the write, so a burst of changes is written once.
        /// </summary>
        private const float WriteDelay = 1f;

        private ParadigmAuthority _authority;
        private List<ParadigmObject> _dirty = new List<ParadigmObject>();
        private bool _scheduled;
        private bool _reading;

        public ParadigmWrite(ParadigmAuthority authority) {
            _authority = authority;
        }

        /// <summary>
        /// Only the device authority's objects are kept; changes made while reading one back are
        /// not changes.
        /// </summary>
        internal void becomeDirty(ParadigmObject o) {
            if (_reading || !(_authority is ParadigmAuthorityDevice))
                return;

            if (!_dirty.Contains(o))
                _dirty.Add(o);

            // Without the Game object (before it starts) the change waits for the next flush.
            if (!_scheduled && Game.Singleton != null) {
                _scheduled = true;
                Game.Singleton.DelayedCallback(flush, WriteDelay);
            }
        }

        public void flush() {
            _scheduled = false;
            foreach (ParadigmObject o in _dirty)
                File.WriteAllText(path(o), _authority.serialize(o));
            _dirty.Clear();
        }

        internal void read(ParadigmObject o) {
            if (!(_authority is ParadigmAuthorityDevice) || !File.Exists(path(o)))
                return;

            _reading = true;
            Dictionary<string, object> saved = Json.Deserialize(File.ReadAllText(path(o))) as Dictionary<string, object>;
            o.nativeData = saved["data"] as Dictionary<string, object>;
            _reading = false;
        }

        private string path(ParadigmObject o) {
            return Application.persistentDataPath + "/paradigm." + o.type + "." + o.id + ".json";
        }
    }
}
