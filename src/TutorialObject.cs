/*
 * Builds a sequence of tutorial steps from a JSON array, optionally passed through Stringuistics
 * translation, and plays them one after another. The "type" string of each entry selects a nested
 * step class from a static map, and that class is constructed by reflection with this object and
 * the entry's dictionary. Playback is a callback chain: each step's play receives afterStep, which
 * starts the next step or, after the last one, clears the playing flag and invokes the completion
 * callback. Steps read their settings through the shared get helper and find scene components by
 * type name.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using MiniJSON;


using System.Collections.Generic;
using System.Linq;

public class TutorialObject {

  List<TutorialStep> _steps = new List<TutorialStep>();
  static Dictionary<string, System.Type> _TypeMap;
  static string[] _TypeOptions;

  int _sel;
  Vector2 _scroll;
  string _path;

  bool _isPlaying;
  int _playingStep;
  System.Action _playCallback;
  TextAsset _asset;

  public TutorialObject(TextAsset a, string stringuisticsTranslationGroup) {
    _asset = a;
    loadML(a.text, stringuisticsTranslationGroup);
  }

  static TutorialObject() {
    // Maps JSON "type" strings to step classes; each mapped class needs a public constructor
    // taking a TutorialObject and a Dictionary<string, object> so that CreateInstance in loadML
    // can build it.
    _TypeMap = new Dictionary<string, System.Type>() {
      {"Dialog", typeof(TutorialStepDialog)},
      {"Sleep", typeof(TutorialStepSleep)},
      {"Tapigator", typeof(TutorialStepTapigator)},
      {"Blocker", typeof(TutorialStepBlocker)},
      {"ModuleMethod", typeof(TutorialStepModuleMethod)},
      {"Dragigator", typeof(TutorialStepDragigator)},
      {"ParadigmMLWait", typeof(TutorialStepParadigmMLWait)},
      {"WaitForBool", typeof(TutorialStepWaitForBool)},
      {"TapOption", typeof(TutorialStepTapOption)},
      {"WaitForNoModals", typeof(TutorialStepWaitForNoModals)}
    };
    _TypeOptions = new List<string>(_TypeMap.Keys).ToArray();

  }

  public void play(System.Action onComplete = null) {
    // A call made while a sequence is running is ignored, so the first onComplete is kept and
    // steps are not started twice.
    if(_isPlaying) {
      return;
    }
    _isPlaying = true;
    _playingStep = 0;
    _playCallback = onComplete;
    // A step may finish synchronously, in which case much of the chain runs inside this call.
    _steps[_playingStep].play(afterStep);
  }

  void afterStep()
  {
    // With three steps, the third arrival here raises _playingStep to 3, which ends playback and
    // fires the completion callback.
    _playingStep++;
    if(_playingStep >= _steps.Count) {
      _isPlaying = false;
      if(_playCallback != null) {
        _playCallback();
      }
    } else {
      _steps[_playingStep].play(afterStep);
    }
  }

  void loadML(string ml, string stringuisticsTranslationGroup = "") {
    // The JSON root must be an array of objects.
    List<object> ary = Json.Deserialize(ml) as List<object>;
    // An empty group skips translation; otherwise the translated structure replaces the parsed
    // one.
    if(!string.IsNullOrEmpty(stringuisticsTranslationGroup)) {
      ary = Stringuistics.JsonTranslation(ary, stringuisticsTranslationGroup) as List<object>;
    }
    foreach(object o in ary) {
      Dictionary<string, object> d = o as Dictionary<string, object>;
      // Entries without a "type", or with a type missing from the map, are skipped, so step order
      // follows only the recognised entries.
      if(!d.ContainsKey("type")) {
        continue;
      }
      if(_TypeMap.ContainsKey(d["type"].ToString())) {
        System.Type t = _TypeMap[d["type"].ToString()];
        TutorialStep step = System.Activator.CreateInstance(t, this, d) as TutorialStep;
        _steps.Add(step);
      }
    }
  }

  /// <summary>
  /// Reverse lookup from step class to JSON type name, returning "?" for a class that is not in the
  /// map.
  /// </summary>
  static string TypeKey(System.Type t) {
    foreach (KeyValuePair<string, System.Type> kp in _TypeMap)
    {
      if(kp.Value == t) {return kp.Key;}
    }
    return "?";
  }
  public class TutorialStep {
    protected Dictionary<string, object> _def;
    TutorialObject _t;
    public TutorialStep(TutorialObject t, Dictionary<string, object> def = null) {
      _t = t;
      // A null definition becomes an empty dictionary, so every get call falls back to its
      // default.
      _def = def == null ? new Dictionary<string, object>() : def;
    }

    /// <summary>
    /// Converts the stored value with Convert.ChangeType, so a JSON number such as 2 becomes int 2.
    /// A missing key returns def, but a present value that fails conversion returns 0 converted to
    /// T: "duration": "abc" yields 0f rather than the default, and a failed string conversion
    /// yields "0".
    /// </summary>
    protected T get<T>(string column, T def) {
      if(_def.ContainsKey(column)) {
        try {
          return (T)System.Convert.ChangeType(_def[column], typeof(T));
        } catch {
          return (T)System.Convert.ChangeType(0, typeof(T));
        }

      }
      return def;
    }

    /// <summary>
    /// Returns the first component on Game.Context whose short type name, without namespace, equals
    /// name, or null when none matches.
    /// </summary>
    protected MonoBehaviour findModuleByName(string name) {

      MonoBehaviour[] monos = Game.Context.GetComponents<MonoBehaviour>();
      foreach(MonoBehaviour mb in monos) {
        if(mb.GetType().Name == name) {
          return mb;
        }
      }
      return null;
    }

    protected string resourcePath(GameObject prefab) {
      return "";
    }

    /// <summary>
    /// The base step writes an empty dictionary; subclasses write the same keys their constructors
    /// read.
    /// </summary>
    public virtual Dictionary<string, object> asDictionary() {
      return new Dictionary<string, object>();
    }

    public virtual void OnGUI() {

    }

    /// <summary>
    /// The base step completes at once; subclasses call callback only when their own work is done.
    /// </summary>
    public virtual void play(System.Action callback) {
      callback();
    }
  }


  public class TutorialStepSleep : TutorialStep {
    float _duration;
    public TutorialStepSleep(TutorialObject t, Dictionary<string, object> def = null) : base(t, def) {
      // Defaults to 1 when the key is absent.
      _duration = get<float>("duration", 1f);
    }

    public override Dictionary<string, object> asDictionary() {
      Dictionary<string, object> d = new Dictionary<string, object>();
      d["duration"] = _duration;
      return d;
    }

    public override void play(System.Action callback)
    {
      Game.Singleton.DelayedCallback(callback, _duration);
    }
  }



  public class TutorialStepDialog : TutorialStep {
    public enum Clearing {Retain, Clear};
    /// <summary>
    /// Shared by all dialog steps: a Retain step leaves its dialog object here, and the next dialog
    /// step to play takes it instead of instantiating its own prefab.
    /// </summary>
    static GameObject _Retain;
    Clearing _clearing = Clearing.Clear;
    GameObject _prefab;
    string _speaker;
    List<string> _texts = new List<string>();

    public TutorialStepDialog(TutorialObject t, Dictionary<string, object> def = null) : base(t, def) {
      // The int maps by enum order, 0 to Retain and 1 to Clear; an absent key gives Clear.
      _clearing = (Clearing)get<int>("clearing", (int)Clearing.Clear);
      _prefab = Resources.Load<GameObject>(get<string>("prefab", null));
      _speaker = get<string>("speaker", "default");
      _texts = new List<string>();
      // Each entry of "texts" is stored through ToString; a missing key leaves no texts.
      List<object> texts = _def.ContainsKey("texts") ? _def["texts"] as List<object> : new List<object>();
      foreach(object o in texts) {
        _texts.Add(o.ToString());
      }
    }

    public override Dictionary<string, object> asDictionary() {
      Dictionary<string, object> d = new Dictionary<string, object>();
      d["clearing"] = (int)_clearing;
      d["prefab"] = resourcePath(_prefab);
      d["speaker"] = _speaker;
      d["texts"] = _texts;
      return d;
    }

    GameObject _playGameObject;
    int _playIndex;
    System.Action _playCallback;

    public override void play(System.Action callback)
    {
      _playIndex = 0;
      _playCallback = callback;
      // Taking the retained object empties the slot, so only the next dialog step reuses it, even
      // when that step names a different prefab.
      if(_Retain != null) {
        _playGameObject = _Retain;
        _Retain = null;
      } else {
        _playGameObject = GameObject.Instantiate(_prefab);
      }
      doNext();
    }

    void doNext()
    {
      // With zero texts, the dialog object is cleared or retained at once and the step completes
      // immediately.
      if(_playIndex >= _texts.Count) {
        if(_clearing == Clearing.Clear) {
          _playGameObject.GetComponent<ITutorialDialog>().clear();
        } else {
          _Retain = _playGameObject;
        }
        _playCallback();
      } else {
        // Each text waits for the dialog to call afterText, which advances the index and re-enters
        // doNext.
        _playGameObject.GetComponent<ITutorialDialog>().play(_speaker, _texts[_playIndex], afterText);
      }
    }

    void afterText() {
      _playIndex ++;
      doNext();
    }
  }

  public class TutorialStepTapigator : TutorialStep {
    List<Tapigator.TapigatorStep> _steps = new List<Tapigator.TapigatorStep>();
    Tapigator _tapigator;
    System.Action _playCallback;
    GameObject _arrowPrefab;
    public TutorialStepTapigator(TutorialObject t, Dictionary<string, object> def = null) : base(t, def) {
      // Each entry of "steps" becomes one TapigatorStep, kept in list order.
      if(def != null && def.ContainsKey("steps")) {
        List<object> steps = def["steps"] as List<object>;
        foreach(object o in steps) {
          Dictionary<string, object> d = o as Dictionary<string, object>;
          _steps.Add(new Tapigator.TapigatorStep(d));
        }
      }
      _arrowPrefab = Resources.Load<GameObject>(get<string>("arrowPrefab", null));
    }

    public override Dictionary<string, object> asDictionary() {
      Dictionary<string, object> d = new Dictionary<string, object>();
      List<object> steps = new List<object>();
      foreach(Tapigator.TapigatorStep ts in _steps) {
        steps.Add(ts.toDictionary());
      }
      d["steps"] = steps;
      d["arrowPrefab"] = resourcePath(_arrowPrefab);
      return d;
    }

    public override void play(System.Action callback)
    {
      _playCallback = callback;
      // A new Tapigator is built on each play, anchored at the origin, and the step callback is
      // passed to it directly.
      _tapigator = new Tapigator(Vector3.zero, _arrowPrefab, callback);
      foreach(Tapigator.TapigatorStep step in _steps) {
        _tapigator.addStep(step);
      }
      _tapigator.play();
    }
  }


  public class TutorialStepBlocker : TutorialStep {
    static GameObject _Retain;
    public enum BlockAction {SetBlock, ClearBlock};
    BlockAction _blockAction;
    CanvasManager.Layer _layer;
    public TutorialStepBlocker(TutorialObject t, Dictionary<string, object> def = null) : base(t, def) {
      // Both values are read as ints and default to 0, so an entry with neither key sets a block
      // on layer value 0.
      _layer = (CanvasManager.Layer)get<int>("layer", 0);
      _blockAction = (BlockAction)get<int>("blockAction", 0);
    }

    public override Dictionary<string, object> asDictionary() {
      Dictionary<string, object> d = new Dictionary<string, object>();
      d["layer"] = (int)_layer;
      d["blockAction"] = (int)_blockAction;
      return d;
    }

    public override void play(System.Action callback)
    {
      // Each play first destroys the blocker left by any earlier blocker step, shared through the
      // static _Retain, so these steps keep at most one blocker alive; ClearBlock stops there,
      // while SetBlock creates a new blocker on the layer.
      if(_Retain != null) {
        GameObject.Destroy(_Retain);
        _Retain = null;
      }
      if(_blockAction == BlockAction.SetBlock) {
        _Retain = TutorialBlock.Make(_layer);
      }
      callback();
    }
  }

  public class TutorialStepModuleMethod : TutorialStep {
    string _module;
    string _method;
    public TutorialStepModuleMethod(TutorialObject t, Dictionary<string, object> def = null) : base(t, def) {
      _module = get<string>("module", string.Empty);
      _method = get<string>("method", string.Empty);
    }

    public override Dictionary<string, object> asDictionary() {
      Dictionary<string, object> d = new Dictionary<string, object>();
      d["module"] = _module;
      d["method"] = _method;
      return d;
    }

    public override void play(System.Action callback)
    {
      MonoBehaviour m = findModuleByName(_module);
      // GetMethod by name finds only a public method, and the empty argument array means it must
      // take no parameters; the step completes synchronously right after the call.
      m.GetType().GetMethod(_method).Invoke(m, new object[]{});
      callback();
    }
  }

  public class TutorialStepDragigator : TutorialStep {
    string _from;
    string _to;
    string _endEventModule;
    string _endEventName;
    System.Action _playCallback;
    GameObject _arrowPrefab;
    Dragigator.TerminationMethod _terminationMethod;
    public TutorialStepDragigator(TutorialObject t, Dictionary<string, object> def = null) : base(t, def) {
      _from = get<string>("from", string.Empty);
      _to = get<string>("to", string.Empty);
      _endEventModule = get<string>("endModule", string.Empty);
      _endEventName = get<string>("endEvent", string.Empty);
      _arrowPrefab = Resources.Load<GameObject>(get<string>("arrowPrefab", null));
      _terminationMethod = (Dragigator.TerminationMethod)get<int>("terminationMethod", 0);
    }

    public override Dictionary<string, object> asDictionary() {
      Dictionary<string, object> d = new Dictionary<string, object>();
      d["from"] = _from;
      d["to"] = _to;
      d["endModule"] = _endEventModule;
      d["endEvent"] = _endEventName;
      d["arrowPrefab"] = resourcePath(_arrowPrefab);
      d["terminationMethod"] = (int)_terminationMethod;
      return d;
    }

    public override void play(System.Action callback)
    {
      _playCallback = callback;
      GameObject fromObject = GameObject.Find(_from);
      // "@sibling" picks the object right after fromObject under the same parent; a from object at
      // sibling index 2 targets index 3.
      GameObject toObject = _to == "@sibling" ? fromObject.transform.parent.GetChild(fromObject.transform.GetSiblingIndex()+1).gameObject : GameObject.Find(_to);
      // For UnityEvent, the component found by the endModule name and the event name go into a
      // DragTerminatorEvent; for ParadigmML, the endModule value is instead the text given to
      // ParadigmML.Make.
      if(_terminationMethod == Dragigator.TerminationMethod.UnityEvent) {
        Dragigator.DragTerminatorEvent terminator = new Dragigator.DragTerminatorEvent(findModuleByName(_endEventModule), _endEventName);
        _playDragigator = new Dragigator(fromObject, toObject, _arrowPrefab, terminator, afterDragigator);
      } else if (_terminationMethod == Dragigator.TerminationMethod.ParadigmML) {
        Dragigator.DragTerminatorML terminator = new Dragigator.DragTerminatorML(ParadigmML.Make(_endEventModule));
        _playDragigator = new Dragigator(fromObject, toObject, _arrowPrefab, terminator, afterDragigator);
      }
    }
    /// <summary>
    /// Keeps a reference to the Dragigator started by play.
    /// </summary>
    Dragigator _playDragigator;

    /// <summary>
    /// Passed to the Dragigator as its completion and forwards to the step callback.
    /// </summary>
    void afterDragigator()
    {
      _playCallback();
    }
  }

  public class TutorialStepParadigmMLWait : TutorialStep {
    string _ml;
    ParadigmML _pml;
    System.Action _playCallback;
    public TutorialStepParadigmMLWait(TutorialObject t, Dictionary<string, object> def = null) : base(t, def) {
      _ml = get<string>("ml", string.Empty);
    }

    public override Dictionary<string, object> asDictionary() {
      Dictionary<string, object> d = new Dictionary<string, object>();
      d["ml"] = _ml;
      return d;
    }

    public override void play(System.Action callback)
    {
      _playCallback = callback;

      _pml = ParadigmML.Make(_ml);
      // When the condition already holds, the step completes without subscribing to progress.
      if(_pml.canAfford<double>()) {
        _playCallback();
      } else {
        // Otherwise it listens for progress and rechecks the condition on each update.
        _pml.activateEvents(0);
        _pml.onProgress += onPmlProgress;
      }
    }

    void onPmlProgress(ParadigmML obj)
    {
      if(_pml.canAfford<double>()) {
        // Once the condition holds, the ParadigmML is disposed and then the step completes.
        _pml.dispose();
        _playCallback();
      }
    }
  }

  public class TutorialStepWaitForBool : TutorialStep {
    string _module;
    string _varName;
    System.Action _playCallback;
    System.Action _playTest;
    MonoBehaviour _playModule;
    System.Reflection.MemberInfo _playMember;
    public TutorialStepWaitForBool(TutorialObject t, Dictionary<string, object> def = null) : base(t, def) {
      _module = get<string>("module", string.Empty);
      _varName = get<string>("varName", string.Empty);
    }

    public override Dictionary<string, object> asDictionary() {
      Dictionary<string, object> d = new Dictionary<string, object>();
      d["module"] = _module;
      d["varName"] = _varName;
      return d;
    }

    public override void play(System.Action callback)
    {
      _playCallback = callback;
      // Caching the delegate lets the same instance be handed to WaitOneFrame on every poll.
      _playTest = playTest;
      _playModule = findModuleByName(_module);
      // Takes the first public member with that name; a field or property must hold a bool for the
      // cast in playBoolReady.
      _playMember = _playModule.GetType().GetMember(_varName)[0];

      _playTest();
    }

    /// <summary>
    /// Checks the value, and while it is false reschedules itself through
    /// Game.Singleton.WaitOneFrame.
    /// </summary>
    void playTest()
    {
      if(playBoolReady) {
        _playCallback();
      } else {
        Game.Singleton.WaitOneFrame(_playTest);
      }
    }

    /// <summary>
    /// Reads a property or field by reflection; any other member kind reads as false.
    /// </summary>
    bool playBoolReady {
      get {
        if(_playMember.MemberType == System.Reflection.MemberTypes.Property) {
          return (bool)(_playMember as System.Reflection.PropertyInfo).GetValue(_playModule, new object[]{});
        }
        if(_playMember.MemberType == System.Reflection.MemberTypes.Field) {
          return (bool)(_playMember as System.Reflection.FieldInfo).GetValue(_playModule);
        }
        return false;
      }
    }
  }

  public class TutorialStepTapOption : TutorialStep {
    GameObject _arrowPrefab;
    string _target;
    TapOption.OffScreenBehaviour _offScreenBehaviour;
    System.Action _playCallback;
    public TutorialStepTapOption(TutorialObject t, Dictionary<string, object> def = null) : base(t, def) {
      _target = get<string>("target", string.Empty);
      _arrowPrefab = Resources.Load<GameObject>(get<string>("arrowPrefab", null));
      _offScreenBehaviour = (TapOption.OffScreenBehaviour)get<int>("offScreenBehaviour", 0);
    }

    public override Dictionary<string, object> asDictionary() {
      Dictionary<string, object> d = new Dictionary<string, object>();
      d["target"] = _target;
      d["arrowPrefab"] = resourcePath(_arrowPrefab);
      d["offScreenBehaviour"] = (int)_offScreenBehaviour;
      return d;
    }

    public override void play(System.Action callback)
    {
      // A new TapOption is made on each play from the target name, arrow prefab and off-screen
      // behaviour, and it receives the step callback.
      new TapOption(_target, _arrowPrefab, _offScreenBehaviour).play(callback);
    }
  }


  public class TutorialStepWaitForNoModals : TutorialStep {
    public TutorialStepWaitForNoModals(TutorialObject t, Dictionary<string, object> def = null) : base(t, def) {

    }
    System.Action _playCallback;

    public override void play(System.Action callback)
    {
      // Completes at once when no modal is open; otherwise waits on the static close event.
      if(MonoModal.OpenModals.Count == 0) {
        callback();
      } else {
        _playCallback = callback;
        MonoModal.OnModalClose += modalClosed;
      }
    }

    void modalClosed(MonoModal obj)
    {
      // Several modals may be open, so each close rechecks the count; unsubscribing before calling
      // back keeps later closes from completing the step a second time.
      if(MonoModal.OpenModals.Count == 0) {
        MonoModal.OnModalClose -= modalClosed;
        _playCallback();
      }
    }
  }
}
