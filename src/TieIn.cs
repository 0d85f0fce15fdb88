/*
 * Base for UI widgets that listen to a dispatcher set in the editor and redraw from whatever data
 * it pushes. On Awake a widget adds its run method to the dispatcher's targets, and if the
 * dispatcher already holds a last data source it runs once with that at once; OnDestroy removes
 * the listener again. DataSource wraps one of several backing kinds (row, type row, cost
 * expression, row wrapper or plain dictionary) behind shared getters that try those kinds in a
 * fixed order. opCheck gives subclasses a comma-list or exact string test.
 */
using System;
using System.Collections.Generic;
using Ralnorex.Paradigm;
using UnityEngine;

public abstract class TieIn : MonoBehaviour {
  //Set in the editor
  public TieInDispatcher dispatcher;
  /// <summary>
  /// The listener is added before the replay below, so a dispatch after this point is not missed,
  /// and the replay lets a widget that wakes after a dispatch still show the latest data.
  /// </summary>
  private void Awake() {
    if (dispatcher != null) {
      dispatcher.targets.AddListener(this.run);
      if (dispatcher.lastDataSource != null) {
        this.run(dispatcher.lastDataSource);
      }
    }
  }

  /// <summary>
  /// Unsubscribes from the dispatcher, which may outlive this widget.
  /// </summary>
  protected virtual void OnDestroy() {
    if (dispatcher != null) {
      dispatcher.targets.RemoveListener(this.run);
    }
  }

  /// <summary>
  /// Called once from Awake if the dispatcher already has data, and again on every dispatch after
  /// that until this widget is destroyed.
  /// </summary>
  public abstract void run(DataSource dataSource);

  /// <summary>
  /// Each constructor sets just one backing field, so normally one source is non-null and the
  /// getters' if/else order only decides which field is tried. Values stored through the indexer
  /// sit in a separate overrides map.
  /// </summary>
  public class DataSource {
    public DataSource(ParadigmRow row) {
      _row = row;
    }

    public DataSource(TypeRow typeRow) {
      _typeRow = typeRow;
    }

    public DataSource(CostML<FloatNumeric> costML) {
      _costML = costML;
    }

    public DataSource(ParadigmRowWrapper wrapper) {
      _wrapper = wrapper;
    }

    public DataSource(Dictionary<string, object> dictionary) {
      _dictionary = dictionary;
    }

    /// <summary>
    /// Looks up a public method by name on the cost expression by reflection, calls it with no
    /// arguments and returns its ToString. Any other kind of source gives an empty string.
    /// </summary>
    public string sendMessage(string methodName) {
      if (_costML != null) {
        Type type = _costML.GetType();
        var method = type.GetMethod(methodName);
        return method.Invoke(_costML, new object[] {}).ToString();
      }

      return string.Empty;
    }

    /// <summary>
    /// Overrides set through the indexer win over the backing data. Only this method and the
    /// indexer read them; getString, getInt and getFloat go straight to the source. A node-type
    /// cost expression returns itself rather than a column value, and a missing dictionary key
    /// yields an empty string here.
    /// </summary>
    public object getObject(string column) {
      if (_overrides != null && _overrides.ContainsKey(column)) return _overrides[column];

      if (_row != null) {
        return _row.nativeData[column];
      } else if (_costML != null) {
        if (_costML is CostMLNode<FloatNumeric>) return _costML;
        else return ((CostMLLeaf<FloatNumeric>)_costML).getObject(column);
      } else if (_wrapper != null) {
        return _wrapper.row.nativeData[column];
      } else if (_dictionary != null) {
        object result;
        if (_dictionary.TryGetValue(column, out result)) return result;
        return string.Empty;
      }

      return _typeRow[column];
    }

    /// <summary>
    /// Unlike getObject, the dictionary case indexes directly, so a missing key raises
    /// KeyNotFoundException. A cost expression source is cast to a leaf before reading.
    /// </summary>
    public string getString(string column) {
      if (_row != null) {
        return _row.getString(column);
      } else if (_costML != null) {
        return ((CostMLLeaf<FloatNumeric>)_costML).getString(column);
      } else if (_wrapper != null) {
        return _wrapper.row.getString(column);
      } else if (_dictionary != null) {
        return _dictionary[column].ToString();
      }

      return _typeRow.getString(column);
    }

    /// <summary>
    /// For a dictionary source the stored value is turned into text and parsed, so a stored "12" or
    /// 12 both give 12.
    /// </summary>
    public int getInt(string column) {
      if (_row != null) {
        return _row.getInt(column);
      } else if (_costML != null) {
        return ((CostMLLeaf<FloatNumeric>)_costML).getInt(column);
      } else if (_wrapper != null) {
        return _wrapper.row.getInt(column);
      } else if (_dictionary != null) {
        return int.Parse(_dictionary[column].ToString());
      }

      return _typeRow.getInt(column);
    }

    /// <summary>
    /// Only row, wrapper and dictionary sources can answer. The 'as' cast means a value of another
    /// dictionary type gives null, as do a missing column and cost-expression or type-row sources.
    /// </summary>
    public Dictionary<T1, T2> getDictionary<T1, T2>(string column) {
      if (_row != null && _row.nativeData.ContainsKey(column)) {
        return _row.nativeData[column] as Dictionary<T1, T2>;
      } else if (_wrapper != null && _wrapper.row.nativeData.ContainsKey(column)) {
        return _wrapper.row.nativeData[column] as Dictionary<T1, T2>;
      } else if (_dictionary != null && _dictionary.ContainsKey(column)) {
        return _dictionary[column] as Dictionary<T1, T2>;
      }
      return null;
    }

    /// <summary>
    /// Mirrors getInt: dictionary values go through ToString and float.Parse, and other sources use
    /// their own getFloat.
    /// </summary>
    public float getFloat(string column) {
      if (_row != null) {
        return _row.getFloat(column);
      } else if (_costML != null) {
        return ((CostMLLeaf<FloatNumeric>)_costML).getFloat(column);
      } else if (_wrapper != null) {
        return _wrapper.row.getFloat(column);
      } else if (_dictionary != null) {
        return float.Parse(_dictionary[column].ToString());
      }

      return _typeRow.getFloat(column);
    }

    /// <summary>
    /// Rows report their own type and wrappers their stored type. Cost expressions and dictionaries
    /// have none and return null.
    /// </summary>
    public TypeRow type() {
      if (_row != null) {
        return _row.type();
      } else if (_costML != null) {
        return null;
      } else if (_wrapper != null) {
        return _wrapper.type;
      } else if (_dictionary != null) {
        return null;
      }

      return _typeRow;
    }

    /// <summary>
    /// Each check overwrites the last, so if more than one source were set the later ones would
    /// win. The raw text is reduced to a number by parseRarity and then looked up in the "rarities"
    /// table.
    /// </summary>
    public TypeRow rarity {
      get {
        string rawRarity = null;
        if (_row != null) {
          rawRarity = _row.getString("rarity");
        }
        if (_wrapper != null) {
          rawRarity = _wrapper.type.getString("rarity");
        }
        if (_costML != null) {
          rawRarity = ((CostMLLeaf<FloatNumeric>)_costML).getString("rarity");
        }
        if (_typeRow != null) {
          rawRarity = _typeRow.getString("rarity");
        }
        if (_dictionary != null) {
          rawRarity = _dictionary["rarity"].ToString();
        }
        int rarity = parseRarity(rawRarity);
        return TypeSelect.Select("rarities", rarity);
      }
    }

    /// <summary>
    /// "*" maps to 1, a range keeps its first bound ("3-5" gives 3), and anything else must be a
    /// plain integer ("4" gives 4).
    /// </summary>
    private int parseRarity(string s) {
      if (s == "*") return 1;
      if (s.Contains("-")) return int.Parse(s.Split('-')[0]);
      return int.Parse(s);
    }

    /// <summary>
    /// Only row and wrapper sources carry a row; every other kind returns null.
    /// </summary>
    public ParadigmRow paradigmRow {
      get {
        if (_row != null) {
          return _row;
        } else if (_wrapper != null) {
          return _wrapper.row;
        }
        return null;
      }
    }

    /// <summary>
    /// Reading returns only an override and never falls back to the backing data. Writing creates
    /// the overrides map on first use, and that value then shadows the same column in getObject.
    /// </summary>
    public object this[string s] {
      get {
        if (_overrides != null && _overrides.ContainsKey(s)) return _overrides[s];
        return null;
      }

      set {
        if (_overrides == null) _overrides = new Dictionary<string, object>();
        _overrides[s] = value;
      }
    }

    private Dictionary<string, object> _overrides = null;
    private ParadigmRow _row;
    private TypeRow _typeRow;
    private CostML<FloatNumeric> _costML;
    private ParadigmRowWrapper _wrapper;
    private Dictionary<string, object> _dictionary;
  }

  // This should be used as a test of contains or equality.
  public enum Op {
    OneOf,  //Find a case-sensitive match in list of items delimited by commas
    Equals  //Find a case-sensitive match between the two
  }

  /// <summary>
  /// OneOf splits b on commas with no trimming, so a = "blue" matches "red,blue" but not "red,
  /// blue". Any other op value returns false.
  /// </summary>
  protected bool opCheck(string a, string b, Op op) {
    if (op == Op.OneOf) {
      var parts = b.Split(new char[] { ',' });
      foreach (var part in parts) {
        if (part.Equals(a)) {
          return true;
        }
      }

      return false;
    } else if (op == Op.Equals) {
      return a.Equals(b);
    } else {
      return false;
    }
  }
}
