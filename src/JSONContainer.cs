/*
 * Wraps a MiniJSON parse result in a tree of containers: each JSON object or array becomes a
 * JSONContainer, and scalar values are stored as parsed. Callers read an object by string key and
 * an array by index. The indexers return nested containers, while getValue returns raw values.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class JSONContainer
{
    private List<System.Object> innerList;
    private Dictionary<string, System.Object> innerDictionary;
    /// <summary>
    /// Counts only the top-level entries of this object or array. A root that is neither, such as a
    /// bare scalar or null, leaves it at 0 and both inner collections null.
    /// </summary>
    public int numberOfElements = 0;
    private bool isList = false;

    public JSONContainer(string json)
    {
        System.Object prim = MiniJSON.Json.Deserialize(json);

        buildObjectContainer(prim);
    }
    
    private JSONContainer(System.Object json)
    {
        buildObjectContainer(json);
    }

    private void buildObjectContainer(System.Object json)
    {
        // Example: "[1,{"a":2}]" becomes a list container with numberOfElements 2, where index 0
        // holds the parsed 1 and index 1 a child container with one key.
        if (json is Dictionary<string, System.Object>) {
            isList = false;
            Dictionary<string, System.Object> workingDictionary = (Dictionary<string, System.Object>)json;

            innerDictionary = new Dictionary<String, System.Object>();
            foreach (KeyValuePair<string, System.Object> keyValuePair in workingDictionary) {
                numberOfElements++;
                if (keyValuePair.Value is Dictionary<string, System.Object> || keyValuePair.Value is List<System.Object>) {
                    innerDictionary.Add(keyValuePair.Key, new JSONContainer(keyValuePair.Value));
                } else {
                    innerDictionary.Add(keyValuePair.Key, keyValuePair.Value);
                }
            }
        } else if (json is List<System.Object>) {
            isList = true;

            innerList = new List<System.Object>();
            List<System.Object> workList = (List<System.Object>)json;
            foreach (System.Object value in workList) {
                numberOfElements++;
                if (value is Dictionary<string, System.Object> || value is List<System.Object>) {
                    innerList.Add(new JSONContainer(value));
                } else {
                    innerList.Add(value);
                }
            }
        }
    }
    
    /// <summary>
    /// Returns null both when this is an array and when the value is not a T; a missing key throws
    /// KeyNotFoundException.
    /// </summary>
    public T getValue<T>(string key) where T : class {
        if (!isList) {
            return innerDictionary[key] as T;
        }
        return null;
    }
    
    public System.Object getValue(string key) {
        if (!isList) {
            return innerDictionary[key];
        }
        return null;
    }

    public T getValue<T>(int index) where T : class {
        if (isList) {
            return innerList[index] as T;
        }
        return null;
    }

    public System.Object getValue(int index) {
        if (isList) {
            return innerList[index];
        }

        return null;
    }

    public List<System.Object> getList() {
        return innerList;
    }

    public JSONContainer this[string key] {
        get
        {
            // Throws InvalidCastException when the value is a scalar rather than a nested object
            // or array.
            return (JSONContainer)innerDictionary[key];
        }
    }

    public JSONContainer this[int idx]
    {
        get
        {
            return (JSONContainer)innerList[idx];
        }
    }
}
