/*
 * Loads type definitions from a JSON text asset in Resources, translates them and registers each
 * top-level entry as a TypeTable with the Device authority. It reloads them when translations
 * arrive for a different language.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;
using Ralnorex.Paradigm;
using System;

public class LocalTypeDataLoader {

    private static bool _HasStxListener = false;
    private static string _Language = null;
    private static string _LastPath = null;

    public static void LoadLocal(Action callback, string path = "localTypeData")
    {
        _LastPath = path;

        TextAsset file = Resources.Load<TextAsset>(path);

        // A missing asset parses as an empty object, so nothing is registered but the callback
        // still runs.
        string content = (file == null) ? ("{}") : (file.text);

        Dictionary<string, object> localTypeSet = Json.Deserialize(content) as Dictionary<string, object>;

        localTypeSet = Stringuistics.JsonTranslation(localTypeSet, string.Empty) as Dictionary<string, object>;
        _Language = Stringuistics.CurrentLanguage();
        
        // This static flag keeps reloads from subscribing the handler a second time.
        if (!_HasStxListener)
        {
            _HasStxListener = true;
            Stringuistics.OnTranslationsLoaded += TranslationsLoaded;
        }

        foreach (KeyValuePair<string, object> entry in localTypeSet)
        {
            string typeKey = entry.Key;

            Dictionary<string, object> typeData = entry.Value as Dictionary<string, object>;

            Paradigm.GetAuthority(Paradigm.AuthorityType.Device).typeSelect.register(typeKey, new TypeTable(typeKey, typeData, string.Empty));
        }

        if (callback != null)
            callback();
    }

    private static void TranslationsLoaded()
    {
        // LoadLocal records the language again, so repeated translation events reload only after a
        // real language change, reusing the last path with no callback.
        if (_Language != Stringuistics.CurrentLanguage())
        {
            LoadLocal(null, _LastPath);
        }
    }
}
