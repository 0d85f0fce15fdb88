/*
 * Loads translated strings for the current language and serves them by group and name. Initiate
 * moves the state from NotLoaded to Loading and reads a cached JSON file in persistent data,
 * seeding that file from a Resources text asset the first time. When online, it then requests the
 * endpoint with the cached hash, and GotData replaces the data and the file when the reply carries
 * a new hash. Lookups read _Database, a map from group to a map of names to strings, and
 * AutoTranslate and JsonTranslation apply a group's entries to UI texts or to parsed JSON.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;

public class Stringuistics
{
	///<summary>Default language for stringuistics</summary>
    public static string DefaultLanguage = "en";
	///<summary>All allowed languages for your game, set more than just the default if you have added new translations</summary>
    public static string[] AllowableLanguages = new string[]{"en"};
	///<summary>The translations endpoint the game loads its strings from</summary>
    public static string DefaultURL = Config.StringuisticsEndpoint;

	/// <summary>
	/// The main initiation of the stringuistics system. This is required to run before using the library
	/// I recommend using one of your preinitilization classes to do stringuistics initialization
	/// 
	/// <code>[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]</code>
	/// </summary>
	/// <param name="apiKey">The base address of the translation endpoint</param>
	/// <param name="callback">Called once the translations are available</param>
	public static void Initiate(string apiKey, Action callback){
		// Any state but NotLoaded calls the callback at once, so a second call made while Loading
		// gets its callback before translations arrive and leaves the pending callback in place.
		if(_state != State.NotLoaded){
			callback();
			return;
		}
		_Callback = callback;
		_state = State.Loading;
		// Used as the base address of the remote request and kept for ChangeLanguage.
		_ApiKey = apiKey;

		LoadFromFile ();
	}

	/// <summary>
	/// Translates a json object with the translations of a group.
	/// 
	/// This is to be used with MiniJSON.
	/// 
	/// If you have a dictionary for a json value you may do the following
	/// 
	/// <code> var newData = Stringuistics.JsonTranslation (json,"json_group") as Dictionary&lt;string, object&gt; </code>
	/// </summary>
	/// <param name="json">The JSON object to translate</param>
	/// <param name="translationGroup">The group of translations to prefer when translating. (e.x. "dealin")</param>
	public static object JsonTranslation(object json, string translationGroup){
        Dictionary<string, object> translations = GetGroup(translationGroup);
        foreach (var trans in translations)
        {
            //use the key to replace in the json
            var splits = trans.Key.Split('.');
            // Each key is a dotted path into the JSON, e.g. "rewards.1.name" goes to list
            // "rewards", takes its element 1, and sets that object's "name" to the translation.
            var current = json;

            int index;
            bool last = false;
            for (int i = 0; i < splits.Length; i++)
            {
                if (i == splits.Length - 1) last = true;
                var key = splits[i];
                if (current is List<object>)
                {
                    // A segment that is not a number parses as 0, so it addresses the first
                    // element.
                    Int32.TryParse(key, out index);
                    if (!last) current = ((List<object>)current)[index];
                    else ((List<object>)current)[index] = trans.Value;
                }
                else
                {
                    if (!last) current = ((Dictionary<string, object>)current)[key];
                    else ((Dictionary<string, object>)current)[key] = trans.Value;
                }
            }

        }
        // The same object is changed in place and returned.
        return json;
    }

    public static event Action OnTranslationsLoaded;
    private static string _ApiKey;
	enum State
	{
		NotLoaded, Loading, Ready
	}
	static State _state = State.NotLoaded;
	private static GameObject _TempGameObject;

	class StringuisticsGameObject : MonoBehaviour
	{
		
		public void Request(string url, Action<string> callback)
		{
			// A MonoBehaviour is needed only so that static code can run the coroutine.
			StartCoroutine (RunReq (url, callback));
		}
		
		private IEnumerator RunReq(string url, Action<string> callback)
		{
			WWW www = new WWW (url);
			// Yielding the WWW waits until the download finishes, and the callback then receives
			// the body text.
			yield return www;
			callback (www.text);
			www.Dispose ();
		}
	}

	static Dictionary<string, object> _Database;

	static Action _Callback = null;

	static string _HashCode = "x";
	static void LoadFromFile(){
		// The cache file is per language, so the first load of each language seeds it from
		// Resources "stringuistics.<lang>", or from an empty object if no such asset exists.
		if(!File.Exists(JsonFilePath))
		{
			var txt = Resources.Load<TextAsset>("stringuistics." + CurrentLanguage());
            File.WriteAllText (JsonFilePath, txt == null ? "{}" : txt.text);
		}

		var all = File.ReadAllText (JsonFilePath);
        // A file that does not parse counts as an empty one.
        var json = MiniJSON.Json.Deserialize (all) as Dictionary<string, object> ?? new Dictionary<string, object>();

		// Missing keys give an empty hash and an empty database, so the request that follows asks
		// with no hash.
		_HashCode = json.ContainsKey ("new_hash_code") ? json ["new_hash_code"] as string : String.Empty;
		_Database = json.ContainsKey ("actual_data") ? json ["actual_data"] as Dictionary<string, object> : new Dictionary<string, object>();

		// Offline, the cached data is final: the event and the callback fire here and no request
		// is made.
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			if (OnTranslationsLoaded != null) {
				OnTranslationsLoaded ();
			}
			if (_Callback != null) {
				_Callback();
			}
		}else{
			LoadFromRemote ();
		}
	}

    static void LoadFromRemote()
    {
        // For example, a base of B, language fr and hash h give B/fr/json/h.
        var url = _ApiKey + "/" + CurrentLanguage() + "/json/" + _HashCode;
        if (_TempGameObject != null)
        {
            // Destroying the old helper also stops its coroutine, so an earlier pending request
            // never reports back.
            MonoBehaviour.Destroy(_TempGameObject);
            _TempGameObject = null;
        }
        _TempGameObject = new GameObject();
        var stringuisitcsObject = _TempGameObject.AddComponent<StringuisticsGameObject>();

        stringuisitcsObject.Request(url, GotData);
    }

	static void GotData (string s)
	{
		// Ready is set before parsing, so even a bad reply ends loading.
		_state = State.Ready;
		MonoBehaviour.Destroy (_TempGameObject);
		_TempGameObject = null;
		Dictionary<string, object> data;
		try{
			data = MiniJSON.Json.Deserialize (s) as Dictionary<string, object>;
		}catch{
			data = null;
			
		}
		if (data == null) {
			Debug.Log ("Invalid Stringuistics Endpoint!");
			// The translations read from the cached file stay in use.
			_Database = _Database ?? new Dictionary <string, object>();
		} else {
			// Only a reply carrying new_hash_code replaces the data and is written as the new
			// cache file; any other object keeps the cached data.
			if (data.ContainsKey ("new_hash_code")) {
				_HashCode = data ["new_hash_code"] as string;
				_Database = data ["actual_data"] as Dictionary<string, object>;
				
				File.WriteAllText (JsonFilePath, s);
			}
		}
		// Raised whatever the reply, so the cached or new translations apply.
		if (OnTranslationsLoaded != null) {
			OnTranslationsLoaded ();										
		}

		if (_Callback != null) {
			_Callback ();
			// Cleared so the callback runs once; the offline path in LoadFromFile does not clear
			// it.
			_Callback = null;
		}
	}
	
	
	public static string CurrentLanguage(){
        // A language saved by ChangeLanguage wins over the system language, but only if it is
        // listed in AllowableLanguages; e.g. a saved "fr" with only "en" allowed yields "en".
        var lang = PlayerPrefs.HasKey("curLang") ? PlayerPrefs.GetString("curLang") : DetectSystemLanguage();
		bool allowed = false;
		foreach (var al in AllowableLanguages) 
		{
			if(al.Equals(lang))
			{
				allowed = true;
				break;
			}
		}
		if (!allowed)
		{
			lang = DefaultLanguage;
		}
		return lang;
	}
    static string DetectSystemLanguage()
    {
        var sysLang = Application.systemLanguage;
        // System languages missing from the map fall back to the default.
        if (LANGUAGE_MAP.ContainsKey(sysLang))
        {
            return LANGUAGE_MAP[sysLang];
        }
        return DefaultLanguage;
    }
	public static void ChangeLanguage(string code, Action callback = null){
        // The code is stored even if it is not allowed, and in that case CurrentLanguage keeps
        // returning the default.
        PlayerPrefs.SetString("curLang", code);
        // Resetting the state lets Initiate load again for the new language, using the stored base
        // address.
        _state = State.NotLoaded;
		Initiate (_ApiKey,callback);
	}
    #region AutoTranslation
    /// <summary>
    /// Maps Unity system languages to two-letter codes, with plain, simplified and traditional
    /// Chinese all sharing "zh".
    /// </summary>
    static Dictionary<SystemLanguage, string> LANGUAGE_MAP = new Dictionary<SystemLanguage, string>
    {
        {SystemLanguage.Afrikaans,"af"},
        {SystemLanguage.Arabic,"ar"},
        {SystemLanguage.Basque,"eu"},
        {SystemLanguage.Belarusian,"be"},
        {SystemLanguage.Bulgarian,"bg"},
        {SystemLanguage.Catalan,"ca"},
        {SystemLanguage.Chinese,"zh"},
        {SystemLanguage.Czech,"cs"},
        {SystemLanguage.Danish,"da"},
        {SystemLanguage.Dutch,"nl"},
        {SystemLanguage.English,"en"},
        {SystemLanguage.Estonian,"et"},
        {SystemLanguage.Faroese,"fo"},
        {SystemLanguage.Finnish,"fi"},
        {SystemLanguage.French,"fr"},
        {SystemLanguage.German,"de"},
        {SystemLanguage.Greek,"el"},
        {SystemLanguage.Hebrew,"he"},
        {SystemLanguage.Hungarian,"hu"},
        {SystemLanguage.Icelandic,"is"},
        {SystemLanguage.Indonesian,"id"},
        {SystemLanguage.Italian,"it"},
        {SystemLanguage.Japanese,"ja"},
        {SystemLanguage.Korean,"ko"},
        {SystemLanguage.Latvian,"lv"},
        {SystemLanguage.Lithuanian,"lt"},
        {SystemLanguage.Norwegian,"no"},
        {SystemLanguage.Polish,"pl"},
        {SystemLanguage.Portuguese,"pt"},
        {SystemLanguage.Romanian,"ro"},
        {SystemLanguage.Russian,"ru"},
        {SystemLanguage.SerboCroatian,"sr"},
        {SystemLanguage.Slovak,"sk"},
        {SystemLanguage.Slovenian,"sl"},
        {SystemLanguage.Spanish,"es"},
        {SystemLanguage.Swedish,"sv"},
        {SystemLanguage.Thai,"th"},
        {SystemLanguage.Turkish,"tr"},
        {SystemLanguage.Ukrainian,"uk"},
        {SystemLanguage.Vietnamese,"vi"},
        {SystemLanguage.ChineseSimplified,"zh"},
        {SystemLanguage.ChineseTraditional,"zh"},
        {SystemLanguage.Unknown,"???"}
    };

    static string ResourceFilePath
    {
        get{
            return Application.dataPath + "/Resources/stringuistics."+CurrentLanguage()+".json";
        }
    }

    static string JsonFilePath
    {
            get{
                // Recomputed on each use from CurrentLanguage, so the path follows language
                // changes.
                return Application.persistentDataPath + "/stringuistics."+CurrentLanguage()+".json";
            }
    }


    public static void AutoTranslate(GameObject visual){
        // No lookup happens for the default language, so texts stay as authored.
        if(CurrentLanguage() == DefaultLanguage){
            return;
        }
        // The group is the root's name without the "(Clone)" suffix of instantiated objects, e.g.
        // "Shop(Clone)" reads group "Shop".
        var groupName = visual.name.Replace("(Clone)", String.Empty);

        if(!GroupExists(groupName)){
            return;
        }

        // Inactive children are included, so texts that are currently disabled are translated too.
        Text[] txts = visual.GetComponentsInChildren<Text>(true);
        if(txts.Length > 0){
            foreach(var txt in txts){
                var go = txt.gameObject;
                var tag = String.Empty;
                int siblingIndex = 0;
                bool isClone = false;
                // Builds a path from the root down in which each step is a name plus a sibling
                // index, with the root fixed at index 0. For example, root "Shop(Clone)", child
                // "Panel" at index 1 and text "Label" at index 0 give "Shop0.Panel1.Label0". The
                // walk ends at the root because every text found lies below it.
                while(true){
                    isClone = go == visual;
                    siblingIndex = go.transform.GetSiblingIndex();
                    if(isClone){
                        siblingIndex = 0;
                    }
                    var goName = go.name;
                    if(isClone){
                        goName = goName.Replace("(Clone)", String.Empty);
                    }
                    tag = "." + goName + siblingIndex + tag;
                    if(isClone){
                        break;
                    }
                    go = go.transform.parent.gameObject;
                }

                // The leading dot is dropped and only the first 8 hex digits of the path's MD5 are
                // kept, so a key such as "Label-" plus those digits matches only while names and
                // sibling order stay the same.
                var hash = MD5(tag.Substring(1)).Substring(0,8);

                var translationKey = txt.gameObject.name + "-" + hash;

                // Texts without an entry keep their current text.
                if(Exists(groupName,translationKey)){
                    txt.text = Get(groupName,translationKey);
                }
            } 
        }

        // This is arguably overkill, but we don't want to limit translatable UI elements
        TMPro.TextMeshProUGUI[] texts = visual.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true);
        // TextMeshPro texts get the same path and key scheme.
        if(texts.Length > 0){
            foreach(var text in texts){
                var go = text.gameObject;
                var tag = String.Empty;
                int siblingIndex = 0;
                bool isClone = false;
                while(true){
                    isClone = go == visual;
                    siblingIndex = go.transform.GetSiblingIndex();
                    if(isClone){
                        siblingIndex = 0;
                    }
                    var goName = go.name;
                    if(isClone){
                        goName = goName.Replace("(Clone)", String.Empty);
                    }
                    tag = "." + goName + siblingIndex + tag;
                    if(isClone){
                        break;
                    }
                    go = go.transform.parent.gameObject;
                }

                var hash = MD5(tag.Substring(1)).Substring(0,8);

                var translationKey = text.gameObject.name + "-" + hash;

                if(Exists(groupName,translationKey)){
                    text.text = Get(groupName,translationKey);
                }
            } 
        }
    }
    #endregion
    #region API
    public static bool GroupExists(string group){
        // Returns false before any data is loaded, whereas Exists expects _Database to be set.
        return _Database != null && _Database.ContainsKey(group);
    }

    public static bool Exists(string group, string name){
        if (_Database.ContainsKey(group)) {
            var dic = _Database [group] as Dictionary<string, object>;
            if (dic.ContainsKey (name)) {
                return true;
            }
        }
        return false;
    }

    public static Dictionary<string, object> GetGroup(string group){
        // A missing group yields a new empty map, so changes made to it are not stored.
        if (_Database == null || !_Database.ContainsKey(group)) return new Dictionary<string, object>();
        return _Database[group] as Dictionary<string, object>;
    }

    public static string Get(string group, string name, params string[] args){
        // Missing data shows up as the lookup path itself: "group.name.nullDB" before loading, and
        // "group.name" for an unknown group or name.
        if (_Database == null) return group + "." + name + ".nullDB";
        if (_Database.ContainsKey (group)) {
			var dic = _Database [group] as Dictionary<string, object>;
			if (dic.ContainsKey (name)) {
				// Literal backslash-n sequences become newlines, then the {i} placeholders take
				// args in order; e.g. "Score {0}" with "12" gives "Score 12".
				string ourStr = (dic [name] as string).Replace ("\\n","\n");
				for (int i = 0; i < args.Length; i++) {
					ourStr = ourStr.Replace ("{" + i + "}", args [i]);
				}
				return ourStr;
			}
		}

        return group + "." + name;
    }
#endregion
    #region MD5
   /// <summary>
   /// Returns the MD5 of the UTF-8 bytes as 32 lowercase hex digits, the key scheme that
   /// AutoTranslate depends on.
   /// </summary>
   public static string MD5(string strToEncrypt)
   {
       System.Text.UTF8Encoding ue = new System.Text.UTF8Encoding();
       byte[] bytes = ue.GetBytes(strToEncrypt);
 
       // hash bytes
       System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
       byte[] hashBytes = md5.ComputeHash(bytes);
 
       // Convert the hash bytes to a string (base 16)
       string hashString = "";
 
       for (int i = 0; i < hashBytes.Length; i++)
       {
           // Each byte pads to two digits, e.g. 10 becomes "0a", so the 16 bytes always give 32
           // characters.
           hashString += Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
       }
 
       return hashString.PadLeft(32, '0');
   }
    #endregion
}
