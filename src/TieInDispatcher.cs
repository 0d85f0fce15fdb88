using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Holds one cost expression and pushes its data source to every registered target whenever it is
/// set or its progress changes.
/// </summary>
public class TieInDispatcher : MonoBehaviour {
  [SerializeField] string _costML;
  CostML<FloatNumeric> _costMLObj;
  public TieInDispatch targets;
  public TieIn.DataSource lastDataSource = null;

  IDispatchInterceptor _interceptor;

  [System.Serializable]
  public class TieInDispatch : UnityEvent<TieIn.DataSource> { }

  void Awake() {
    // Looked up first, so the first dispatch of the cost passes through it too.
    _interceptor = GetComponent<IDispatchInterceptor>();
    if(!string.IsNullOrEmpty(_costML)) {
      setML(_costML);
    }
  }

  /// <summary>
  /// Replaces the current cost object; the old one is disposed first so its progress events stop
  /// reaching this dispatcher.
  /// </summary>
  public void setML(string costML) {
    if(_costMLObj != null) {
      _costMLObj.dispose();
    }

    _costMLObj = CostML<FloatNumeric>.Make(costML);
    _costMLObj.activateEvents();
    _costMLObj.OnProgress += onCostMLProgress;
    dispatch(new TieIn.DataSource(_costMLObj));
  }

  void onCostMLProgress(CostML<FloatNumeric> costML)
  {
    redispatch();
  }

  void OnDestroy()
  {
    if(_costMLObj != null) {
      _costMLObj.dispose();
    }
  }

  /// <summary>
  /// Passes the source through the interceptor when there is one, then remembers it so late
  /// registrants receive the processed value.
  /// </summary>
  public void dispatch(TieIn.DataSource datasource) {
    if(_interceptor != null) {
      datasource = _interceptor.process(datasource);
    }
    targets.Invoke(datasource);
    lastDataSource = datasource;
  }

  //Stuff may be dispatched before we're even made.
  //So if they register after that they should still
  //Get the last thing that was passed to dispatch.
  //NOTE not needed for Cash, but might as well have it
  public void register(UnityAction<TieIn.DataSource> d) {
    targets.AddListener(d);
    if(lastDataSource != null) {
      d.Invoke(lastDataSource);
    }
  }

  /// <summary>
  /// Resends the remembered source; the interceptor runs again on it, so repeated progress events
  /// feed its own last output back in.
  /// </summary>
  public void redispatch() {
    //Have to reset the pipeline on the registered tie-ins
    if(_interceptor != null) {
      lastDataSource = _interceptor.process(lastDataSource);
    }
    //Send that shizzle
    targets.Invoke(lastDataSource);
  }
}
