/*
 * Drives one UI component from a pipeline set up in the editor: the incoming DataSource goes
 * through an ordered list of PostProcess steps, each turning the previous result into a new value,
 * and the final value is written to the component that ApplyTo picks. run stores the data source
 * as the initial value, may start a repeating timer that refills from that same value, and then
 * calls fill. fill sets each step's parent before running it so steps can reach the initial value,
 * and it logs and skips failures. The static tables record which operation takes and yields which
 * type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Ralnorex.Paradigm;
using TMPro;

using UInt64 = System.UInt64;

public class TieInCustom : TieIn {
  [Serializable]
  public class PostProcess {
    //Static lookup tables
    public static Dictionary<Operation, System.Type> _opReturns = new Dictionary<Operation, System.Type>() {
      {Operation.DataSourceValue,        typeof(object)},
      {Operation.DataSourceToParadigmObject, typeof(ParadigmObject)},
      {Operation.ParadigmObjectToRowSet, typeof(ParadigmRowSet)},
      {Operation.RowSetCount, typeof(string)},
      {Operation.Wrap, typeof(string)},
      {Operation.RowSetSum, typeof(string)},
      {Operation.CostMLParse, typeof(CostML<>)},
      {Operation.CostMLProgressPercent, typeof(string)},
      {Operation.CostMLProgressText, typeof(string)},
      {Operation.CostMLProgressComplete, typeof(bool)},
      {Operation.GetRowFromKey, typeof(ParadigmRow)},
      {Operation.RowValue, typeof(string)},
      {Operation.ConvertToBool, typeof(bool)},
      {Operation.InvertBool, typeof(bool)},
      {Operation.RowSetToRow, typeof(ParadigmRow)},
      {Operation.GameDotMe, typeof(ParadigmObject)},
      {Operation.GetParadigmObject, typeof(ParadigmObject)},
      {Operation.TypeSelect, typeof(TypeRow)},
      {Operation.TypeRowValue, typeof(string)},
      {Operation.TimeSince, typeof(int)},
      {Operation.ConvertToString, typeof(string)},
      {Operation.ConvertToInt, typeof(int)},
      {Operation.TimeToHuman, typeof(string)},
      {Operation.IntIfElse, typeof(string)},
      {Operation.ConvertToColor, typeof(Color)},
      {Operation.RunFunction, typeof(float)},
      {Operation.GetCostMLToken, typeof(CostMLLeaf<>)},
      {Operation.CastToTypeRow, typeof(TypeRow)},
      {Operation.ConvertToDataSource, typeof(DataSource)},
      {Operation.TimeUntil, typeof(int)},
      {Operation.DataSourceObject, typeof(object)},
      {Operation.BoolConditional, typeof(string)},
      {Operation.CostMLAffords, typeof(int)},
      {Operation.CostMLProgress, typeof(float)},
      {Operation.ConvertToFloat, typeof(float)},
      {Operation.MultiplyBy, typeof(float)},
      {Operation.CostMLAbsoluteTarget, typeof(string)},
    };
    
    /// <summary>
    /// Lists, for each input type, the operations that accept it, paired with _opReturns above to
    /// say what each one yields. CostML&lt;&gt; and CostMLLeaf&lt;&gt; are open generic types, so
    /// matching them needs the generic type definition rather than a concrete instance type.
    /// </summary>
    public static Dictionary<System.Type, List<Operation>> _typeOps = new Dictionary<System.Type, List<Operation>>() {
      {typeof(string), new List<Operation>{Operation.Wrap, Operation.CostMLParse, Operation.GetRowFromKey, Operation.ConvertToBool, Operation.GetParadigmObject, Operation.TypeSelect, Operation.TimeSince, Operation.TimeToHuman, Operation.ConvertToInt, Operation.ConvertToColor, Operation.RunFunction, Operation.ConvertToFloat}},
      {typeof(DataSource), new List<Operation>{Operation.DataSourceValue, Operation.DataSourceToParadigmObject, Operation.GameDotMe, Operation.DataSourceObject }},
      {typeof(ParadigmObject), new List<Operation>{Operation.ParadigmObjectToRowSet}},
      {typeof(ParadigmRowSet), new List<Operation>{Operation.RowSetCount, Operation.RowSetSum, Operation.RowSetToRow}},
      {typeof(CostML<>), new List<Operation>{Operation.CostMLProgressPercent, Operation.CostMLProgressText, Operation.CostMLProgressComplete, Operation.GetCostMLToken, Operation.CostMLAffords}},
      {typeof(ParadigmRow), new List<Operation>{Operation.RowValue}},
      {typeof(bool), new List<Operation>{Operation.InvertBool, Operation.BoolConditional}},
      {typeof(TypeRow), new List<Operation>{Operation.TypeRowValue}},
      {typeof(int), new List<Operation>{Operation.ConvertToString, Operation.IntIfElse, Operation.TimeUntil, Operation.TimeToHuman, Operation.TimeSince, Operation.ConvertToBool}},
      {typeof(float), new List<Operation>{Operation.ConvertToString, Operation.MultiplyBy}},
      {typeof(CostMLLeaf<>), new List<Operation>{Operation.DUMMY, Operation.ConvertToDataSource, Operation.CostMLProgress, Operation.CostMLAbsoluteTarget}},
      {typeof(object), new List<Operation>{Operation.CostMLParse, Operation.CastToTypeRow, Operation.ConvertToString, Operation.ConvertToFloat, Operation.ConvertToBool, Operation.ConvertToInt}}
    };
    
    /// <summary>
    /// Unity stores enum fields by their number, so inserting or reordering members would change
    /// the operation chosen by every saved step. New members go at the end.
    /// </summary>
    public enum Operation {
      DataSourceValue,
      DataSourceToParadigmObject,
      ParadigmObjectToRowSet,
      RowSetCount,
      Wrap,
      RowSetSum,
      CostMLParse,
      CostMLProgressPercent,
      CostMLProgressText,
      CostMLProgressComplete,
      GetRowFromKey,
      RowValue,
      ConvertToBool,
      InvertBool,
      RowSetToRow,
      GameDotMe,
      GetParadigmObject,
      TypeSelect,
      TypeRowValue,
      TimeSince,
      ConvertToString,
      TimeToHuman,
      ConvertToInt,
      IntIfElse,
      ConvertToColor,
      RunFunction,
      GetCostMLToken,
      CastToTypeRow,
      ConvertToDataSource,
      TimeUntil,
      DataSourceObject,
      BoolConditional,
      CostMLAffords,
      CostMLProgress,
      ConvertToFloat,
      MultiplyBy,
      DUMMY, // *** Needed to get more CostMLLeaf<> operations on the list while maintaining better naming conventions. Breaks up a single-item list.
      CostMLAbsoluteTarget,
    };
    
    
    public enum Operator {
      Equal,
      LessThan,
      LessThanOrEqual,
      GreaterThan,
      GreaterThanOrEqual
    };

    /// <summary>
    /// Used when a failing step is logged in fill, so the log shows the operation, its three text
    /// properties and the comparison operator.
    /// </summary>
    public override string ToString() {
      return _operation + " (" + _prop1 + " " + _prop2 + " " + _prop3 + " " + _oper1 + ")";
    }

    /// <summary>
    /// Picks a branch by _operation and turns input into that operation's result. Operations with
    /// no branch, such as DUMMY, and ConvertToDataSource given an unlisted type, reach the end and
    /// return the input unchanged.
    /// </summary>
    public object run(object input) {
      if (_operation == Operation.DataSourceValue) {
        return (input as DataSource).getObject(_prop1);
      } else if (_operation == Operation.DataSourceToParadigmObject) {
        return (input as DataSource).paradigmRow.rowSet.paradigmObject;
      } else if (_operation == Operation.ParadigmObjectToRowSet) {
        return (input as ParadigmObject).getRowSet(_prop1);
      } else if (_operation == Operation.RowSetCount) {
        return (input as ParadigmRowSet).count;
      } else if (_operation == Operation.Wrap) {
        // With _prop1 "[" and _prop2 "]", an input of 5 becomes "[5]".
        return _prop1 + input.ToString() + _prop2;
      } else if (_operation == Operation.RowSetSum) {
        return (input as ParadigmRowSet).sum(_prop1);
      } else if (_operation == Operation.CostMLProgressPercent) {
        CostML<FloatNumeric> costML = input as CostML<FloatNumeric>;
        // Progress is clamped to the range 0 to 1 before it becomes text, so overshoot shows as
        // "1".
        return Mathf.Clamp01(costML.percentProgress).ToString();
      } else if (_operation == Operation.CostMLParse) {
        if (input is List<object>) {
          return CostML<FloatNumeric>.Make(input as List<object>);
        } else if (input is string) {
          return CostML<FloatNumeric>.Make(input as string);
        } else {
          return input;
        }
      } else if (_operation == Operation.CostMLProgressText) {
        CostML<FloatNumeric> costML = input as CostML<FloatNumeric>;
        // Both sides are rounded, so progress 2.6 against a target 10 reads "3/10".
        return Mathf.RoundToInt(costML.absoluteProgress.value) + "/" + Mathf.RoundToInt(costML.absoluteTarget.value);
      } else if (_operation == Operation.CostMLProgressComplete) {
        CostML<FloatNumeric> costML = input as CostML<FloatNumeric>;
        return costML.canAfford;
      } else if (_operation == Operation.GetRowFromKey) {
        return Game.Me[_prop1][input.ToString()];
      } else if (_operation == Operation.RowValue) {
        if (!(input is ParadigmRow)) {
          // A non-row input, such as a failed key lookup, shows as "0" instead of going further.
          return "0";
        }
        return (input as ParadigmRow).getString(_prop1);
      } else if (_operation == Operation.ConvertToBool) {
        if (input is bool) {
          return (bool)input;
        }

        // Only "0", "false" and "False" count as false; every other text, including an empty
        // string and "FALSE", is true.
        var s = input.ToString();
        return !(s == "0" || s == "false" || s == "False");
      } else if (_operation == Operation.InvertBool) {
        return !System.Convert.ToBoolean(input);
      } else if (_operation == Operation.RowSetToRow) {
        return (input as ParadigmRowSet)[_prop1];
      } else if (_operation == Operation.GameDotMe) {
        return Game.Me;
      } else if (_operation == Operation.GetParadigmObject) {
        return Paradigm.DefaultAuthority.get(input.ToString(), _prop1);
      } else if (_operation == Operation.TypeSelect) {
        return TypeSelect.Select(_prop1, input);
      } else if (_operation == Operation.TypeRowValue) {
        return (input as TypeRow).getString(_prop1);
      } else if (_operation == Operation.TimeSince) {
        // Result is the current server time minus the input; TimeUntil below subtracts the other
        // way round.
        return ServerTime.get() - System.Convert.ToInt32(input);
      } else if (_operation == Operation.ConvertToString) {
        return input.ToString();
      } else if (_operation == Operation.TimeToHuman) {
        return Helpers.TimeToHuman(input);
      } else if (_operation == Operation.ConvertToInt) {
        return int.Parse(input.ToString());
      } else if (_operation == Operation.IntIfElse) {
        // Both the input and _prop1 must parse as integers. For example, input "3", _prop1 "5" and
        // LessThan gives _prop2; otherwise _prop3 is returned.
        int a = int.Parse(input.ToString());
        int b = int.Parse(_prop1);
        if (_oper1 == Operator.Equal) {
          if (a == b) return _prop2;
          else return _prop3;
        } else if (_oper1 == Operator.GreaterThan) {
          if (a > b) return _prop2;
          else return _prop3;
        } else if (_oper1 == Operator.GreaterThanOrEqual) {
          if (a >= b) return _prop2;
          else return _prop3;
        } else if (_oper1 == Operator.LessThan) {
          if (a < b) return _prop2;
          else return _prop3;
        } else if (_oper1 == Operator.LessThanOrEqual) {
          if (a <= b) return _prop2;
          else return _prop3;
        }
      } else if (_operation == Operation.ConvertToColor) {
        if (input is Color) {
          return input;
        }
        return Helpers.stringToColor(input.ToString());
      } else if (_operation == Operation.RunFunction) {
        // Reads a float column from the pipeline's starting DataSource rather than from input.
        // This depends on fill setting parent and run storing the initial value before any step
        // runs.
        return Functions.run(input, (parent.initialValue as DataSource).getFloat(_prop1));
      } else if (_operation == Operation.GetCostMLToken) {
        Type type = input.GetType();
        // Calls getToken by reflection so it works on whatever CostML instance the previous step
        // produced, passing _prop1 parsed as the index.
        return type.GetMethod("getToken").Invoke(input, new object[] { int.Parse(_prop1) });
      } else if (_operation == Operation.CastToTypeRow) {
        return (TypeRow)input;
      } else if (_operation == Operation.ConvertToDataSource) {
        if (input is CostML<FloatNumeric>) {
          return new DataSource(input as CostML<FloatNumeric>);
        } else if (input is ParadigmRow) {
          return new DataSource(input as ParadigmRow);
        } else if (input is ParadigmRowWrapper) {
          return new DataSource(input as ParadigmRowWrapper);
        } else if (input is TypeRow) {
          return new DataSource(input as TypeRow);
        } else if (input is Dictionary<string, object>) {
          return new DataSource(input as Dictionary<string, object>);
        }
      } else if (_operation == Operation.TimeUntil) {
        return Convert.ToInt32(input) - ServerTime.get();
      } else if (_operation == Operation.DataSourceObject) {
        return (input as DataSource).getObject(_prop1);
      } else if (_operation == Operation.BoolConditional) {
        return ((bool)input ? _prop1 : _prop2);
      } else if (_operation == Operation.CostMLAffords) {
        return (input as CostML<FloatNumeric>).affordCount;
      } else if (_operation == Operation.CostMLProgress) {
        return (input as CostML<FloatNumeric>).percentProgress;
      } else if (_operation == Operation.ConvertToFloat) {
        return Convert.ToSingle(input);
      } else if (_operation == Operation.MultiplyBy) {
        // With input 4 and _prop1 "2.5" the result is 10.
        return (Convert.ToSingle(input) * float.Parse(_prop1));
      } else if (_operation == Operation.CostMLAbsoluteTarget) {
        Type type = input.GetType();
        // Reads absoluteTarget by reflection so any leaf's generic type is accepted.
        return type.GetProperty("absoluteTarget").GetValue(input, null);
      }
      return input;
    }

    // ---- Members ----
    public TieInCustom parent;
    /// <summary>
    /// The meaning of each of the three text properties depends on the operation; _oper1 is read
    /// only by IntIfElse.
    /// </summary>
    [SerializeField]
    private Operation _operation;
    [SerializeField]
    private string _prop1;
    [SerializeField]
    private string _prop2;
    [SerializeField]
    private string _prop3;
    [SerializeField]
    private Operator _oper1;
  };

  /// <summary>
  /// Saved by number like Operation, so new targets belong at the end.
  /// </summary>
  public enum ApplyTo {
    Text,
    ImageFill,
    Enabled,
    ButtonCallback,
    ImageColor,
    ImageSource,
    GroupAlpha,
    TextColor,
    FillTray,
    ButtonInteractable,
    ImageURL,
    Teletype,
    TextMeshPro,
  };


  public TieInCustom() { }

  [SerializeField]
  private ApplyTo _applyTo;
  [SerializeField]
  private List<PostProcess> _postProcesses;
  [SerializeField]
  private float _refreshRate = 0;

  private TickingTimer _timer;
  /// <summary>
  /// The last DataSource given to run. The timer's tick and the RunFunction step both read it.
  /// </summary>
  private object _initialValue;
  /// <summary>
  /// Kept so the next fill can remove exactly the delegate it added, because RemoveListener needs
  /// the same instance.
  /// </summary>
  private UnityEngine.Events.UnityAction _callback;

  /// <summary>
  /// The timer is disposed as well, so it does not go on refilling a destroyed component.
  /// </summary>
  protected override void OnDestroy() {
    base.OnDestroy();
    if (_timer != null) _timer.dispose();
  }

  private void tick() {
    fill(_initialValue);
  }

  /// <summary>
  /// A null starting value is only logged; the steps still run on it.
  /// </summary>
  private void fill(object value) {
    if (value == null) {
      Debug.LogError("NULL value initial input for Tie In Custom");
    }
    // Each step receives the previous step's output. When a step throws, value keeps the last good
    // result and the next step runs on that.
    foreach (var pp in _postProcesses) {
      pp.parent = this;
      try {
        value = pp.run(value);
      } catch (Exception e) {
        Debug.Log("Failed to executed custom tie in: " + gameObject.name);
        Debug.Log(pp);
        Debug.Log(e);
        continue;
      }
    }

    //------------------ ApplyTo ------------------
    try {
      if (_applyTo == ApplyTo.Text) {
        gameObject.GetComponent<Text>().text = value.ToString();
      }
      else if (_applyTo == ApplyTo.ImageFill) {
        gameObject.GetComponent<Image>().fillAmount = Convert.ToSingle(value);
      }
      else if (_applyTo == ApplyTo.Enabled) {
        gameObject.SetActive(Convert.ToBoolean(value));
      }
      else if (_applyTo == ApplyTo.ButtonCallback) {
        // The pipeline must end in a System.Action here; any other value fails the cast and is
        // logged below.
        var act = (Action)value;
        var button = gameObject.GetComponent<Button>();
        // Each fill replaces the listener the previous fill added, so a click runs the action once.
        if (_callback != null) button.onClick.RemoveListener(_callback);
        // A fresh wrapper per fill captures the current action, and storing it makes the removal
        // above possible.
        _callback = ()=>{ act(); };
        button.onClick.AddListener(_callback);
      }
      else if (_applyTo == ApplyTo.ImageColor) {
        gameObject.GetComponent<Image>().color = (Color)value;
      }
      else if (_applyTo == ApplyTo.ImageSource) {
        if (value is Sprite) {
          gameObject.GetComponent<Image>().sprite = (value as Sprite);
        }
        else {
          // Any value that is not already a Sprite is treated as a name or path and built through
          // Helpers.create.
          gameObject.GetComponent<Image>().sprite = Helpers.create<Sprite>(value.ToString());
        }
      }
      else if (_applyTo == ApplyTo.GroupAlpha) {
        gameObject.GetComponent<CanvasGroup>().alpha = Convert.ToSingle(value);
      }
      else if (_applyTo == ApplyTo.TextColor) {
        gameObject.GetComponent<Text>().color = (Color)value;
      }
      else if (_applyTo == ApplyTo.FillTray) {
        // The tray is cleared first so it shows only the new contents. Row and type-row sequences
        // are checked before the general case, and a cost expression leaves the tray empty.
        gameObject.GetComponent<MonoTray>().clear();
        if (value is IEnumerable<ParadigmRow>) { // *** Terrible way of telling the difference here.
          gameObject.GetComponent<MonoTray>().fillWith(value as IEnumerable<ParadigmRow>);
        }
        else if (value is IEnumerable<TypeRow>) {
          gameObject.GetComponent<MonoTray>().fillWith(value as IEnumerable<TypeRow>);
        }
        else if (!(value is CostML<FloatNumeric>)) {
          gameObject.GetComponent<MonoTray>().fillWith(value as List<object>);
        }
      }
      else if (_applyTo == ApplyTo.ButtonInteractable) {
        gameObject.GetComponent<Button>().interactable = Convert.ToBoolean(value);
      }
      else if (_applyTo == ApplyTo.ImageURL) {
        RemoteImageLoader.LoadImage(gameObject.GetComponent<UnityEngine.UI.Image>(), value as string, true);
      }
      else if (_applyTo == ApplyTo.Teletype) {
        gameObject.GetComponent<Teletype>().play(value.ToString());
      }
      else if (_applyTo == ApplyTo.TextMeshPro) {
        gameObject.GetComponent<TMPro.TextMeshProUGUI>().SetText(value.ToString());
      }
    }
    catch (Exception e) {
      Debug.Log("Failed to apply custom tie in: " + gameObject.name);
      Debug.Log(e);
    }
  }

  /// <summary>
  /// Each call replaces the old timer, so only one refresh loop runs. The data source is stored
  /// before fill so steps that read initialValue see the current data.
  /// </summary>
  public override void run(DataSource dataSource) {
    //Add refresh rate to ensure this gets run
    if (_refreshRate > 0.0f) {
      if (_timer != null) _timer.dispose();
      _timer = new TickingTimer(_refreshRate, tick);
    }

    object value = dataSource;
    _initialValue = value;

    fill(value);
  }

  public object initialValue {
    get { return _initialValue; }
  }
}
