/*
 * Loads the type tables and defs once per run. It seeds a local JSON cache from a bundled resource
 * and registers the cache's contents with the server authority. When online, it sends the held
 * table hashes to the server, then writes the registered tables back to the cache with the hashes
 * from the reply before calling back. Offline, it calls back right after the cache load. A second
 * instance calls its callback at once and loads nothing.
 */
using UnityEngine;
using System;
using System.IO;
using MiniJSON;
using System.Collections.Generic;
using Ralnorex.Paradigm;

public class TypeDataLoader {
	private Action _callback;
	private static bool _AlreadyLoaded;

	public TypeDataLoader (Action callback){
		if (_AlreadyLoaded) {
			Debug.Log ("Type Data Has Already Been Loaded.  This should only ever be called once!");
			callback ();
			return;
		}
		_AlreadyLoaded = true;
		_callback = callback;
		// Subscribed first: offline, the load calls back at once and the boot goes straight on to
		// load the strings.
		Stringuistics.OnTranslationsLoaded += translationsLoaded;
		loadFromFile ();
	}

	void translationsLoaded(){
		Dictionary<string, object> typeData = Stringuistics.GetGroup ("typeData");
		Paradigm.GetAuthority (Paradigm.AuthorityType.Server).typeSelect.loadStringuisticsTranslations (typeData);
	}

	void loadFromFile(){
		if (!File.Exists (jsonFilePath)) {
			TextAsset defTableAsset = Resources.Load<TextAsset> ("typeData");
			// On the first run, the bundled typeData resource is copied into persistent storage,
			// or an empty object is written if there is no such resource.
			File.WriteAllText (jsonFilePath, defTableAsset == null ? "{}" : defTableAsset.text);
		}
		string fileText = File.ReadAllText (jsonFilePath);
		Dictionary<string, object> root = Json.Deserialize (fileText) as Dictionary<string, object>;

		// Without a "type" key the "defs" section is ignored as well; a file that does not parse
		// counts as empty.
		if (root != null && root.ContainsKey ("type")) {
			Dictionary<string, object> typeTables = root ["type"] as Dictionary<string, object>;
			foreach (KeyValuePair<string, object> pair in typeTables) {
				string tableName = pair.Key;
				// Each table entry must hold a "data" object and a "hash" value, and the hash is
				// kept as a string.
				Dictionary<string, object> tableData = (pair.Value as Dictionary<string, object>)["data"] as Dictionary<string, object>;
				string tableHash = ((pair.Value as Dictionary<string, object>) ["hash"]).ToString();
				Paradigm.GetAuthority(Paradigm.AuthorityType.Server).typeSelect.register (tableName, new TypeTable (tableName, tableData, tableHash));
			}
			Dictionary<string, object> defs = root ["defs"] as Dictionary<string, object>;
			foreach( KeyValuePair<string, object> pair in defs){
				string defName = pair.Key;
				Paradigm.GetAuthority(Paradigm.AuthorityType.Server).addDef (defName, pair.Value as Dictionary<string, object>);
			}
		}

		if (Application.internetReachability == NetworkReachability.NotReachable) {
			_callback ();
		} else {
			makeRequest ();
		}

	}

	void makeRequest(){
		// Maps each registered table name to its hash, so the request names the versions already
		// held.
		Dictionary<string, object> hashes = new Dictionary<string, object> ();
		foreach (string name in Paradigm.GetAuthority(Paradigm.AuthorityType.Server).typeSelect.tableList) {
			hashes [name] = Paradigm.GetAuthority (Paradigm.AuthorityType.Server).typeSelect.select (name).hash;
		}
		new ServerBase.TypesGetCachable (hashes, gotTypes);
	}

	void gotTypes(ServerRequest s){
		Dictionary<string, object> typeTables = new Dictionary<string, object> ();
		foreach (KeyValuePair<string, TypeTable> registered in Paradigm.GetAuthority(Paradigm.AuthorityType.Server).typeSelect.raw) {
			// Tables the reply gives no hash for are left out of the rewritten cache.
			if (!(s.parsed ["hashes"] as Dictionary<string, object>).ContainsKey (registered.Key)) {
				continue;
			}
			Dictionary<string, object> typeTable = new Dictionary<string, object>();
			typeTable ["hash"] = ((s.parsed ["hashes"]) as Dictionary<string, object>) [registered.Key];
			typeTable ["data"] = registered.Value.data;
			typeTables [registered.Key] = typeTable;
		}
		Dictionary<string, object> root = new Dictionary<string, object> ();
		root ["type"] = typeTables;
		ParadigmAuthorityServer server = Paradigm.GetAuthority (Paradigm.AuthorityType.Server) as ParadigmAuthorityServer;
		// Defs are written from the server authority's rowSetDefs, not from the file that was read
		// earlier.
		root ["defs"] = server.rowSetDefs;
		string jsonString = Json.Serialize (root);

		File.WriteAllText (jsonFilePath, jsonString);

		// Reapplies the typeData translations to the tables just registered before the callback
		// runs.
		translationsLoaded ();

		_callback ();
	}

	string resourceFilePath
	{
		get
		{
			String filePath = Application.dataPath + "/Resources"; 
			if (!Directory.Exists (filePath))
				Directory.CreateDirectory (filePath);
			return  filePath + "/typeData.json";
		}
	}

	/// <summary>
	/// The cache file sits in the platform's persistent data folder, so it is kept between runs.
	/// </summary>
	string jsonFilePath {
		get {
			return Application.persistentDataPath + "/typeData.json";
		}
	}
}
