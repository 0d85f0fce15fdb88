/*
 * Holds one current state object and forwards Update to it. toState builds a fresh instance of the
 * requested type, exits the old state, attaches and enters the new one, raises onStateChanged,
 * then disposes the old one. If the before-change hook exists, that sequence waits for the hook to
 * answer true. With automatic swapping, entering a state shows the object named after its class
 * and hides or fades the other listed objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class MonoStateMachine:MonoBehaviour
{
    public enum StateTransition{
        Active,
        Fade
    }
    /// <summary>
    /// States are plain objects; transform, gameObject and the component lookups all go through
    /// _machine, so they fail until setMachine has run.
    /// </summary>
    public class MonoState{
        protected MonoStateMachine _machine;
        protected T toState<T>() where T:MonoState{
            return _machine.toState<T>();
        }
        protected T machine<T>() where T:MonoStateMachine{
            return (T)_machine;
        }
        protected T GetComponent<T>(){
            return _machine.GetComponent<T>();
        }
        protected T GetComponentInParent<T>(){
            return _machine.GetComponentInParent<T>();
        }
        public void setMachine(MonoStateMachine machine){
            _machine=machine;
        }
        protected Transform transform{
            get{
                return _machine.transform;
            }
        }
        protected GameObject gameObject{
            get{
                return _machine.gameObject;
            }
        }
        public virtual void exit(){

        }
        public virtual void recycle(){

        }
        public virtual void Awake(){

        }
        public virtual void Start(){

        }
        public virtual void Update(){

        }
        public virtual void enter(){
            if(_machine._automaticStateSwap){
                swapChildStates();
            }
        }
        protected TieInDispatcher dispatcher{
            get{
                return _machine.GetComponent<TieInDispatcher>();
            }
        }
        public virtual void dispose(){

        }

        protected void swapChildStates(){
            var transitionType=_machine._stateTransition;
            foreach(var g in _machine._stateObjects){
                // A missing state object was reported in Awake; it has nothing to show or hide.
                if(g==null) continue;
                // A state object belongs to a state when its name equals the state's class name,
                // without namespace.
                var match=g.name==GetType().Name;
                if(match){
                    if(transitionType==StateTransition.Active){
                        g.gameObject.SetActive(true);
                    }else if(transitionType==StateTransition.Fade){
                        g.gameObject.SetActive(true);
                        var canvasGroup=g.gameObject.GetComponent<CanvasGroup>();
                        canvasGroup.DOFade(1f,.25f);
                        canvasGroup.interactable=true;
                        canvasGroup.blocksRaycasts=true;
                    }
                }else{
                    if(transitionType==StateTransition.Active){
                        g.gameObject.SetActive(false);
                    }else if(transitionType==StateTransition.Fade){
                        g.gameObject.SetActive(true);
                        var canvasGroup=g.gameObject.GetComponent<CanvasGroup>();
                        canvasGroup.DOFade(0f,.25f);
                        canvasGroup.interactable=false;
                        canvasGroup.blocksRaycasts=false;
                    }
                }
            }
        }
    }
    public delegate void StateChange(MonoState newState, MonoState oldState);
    public event StateChange onStateChanged;

    [SerializeField]
    private bool _automaticStateSwap;
    [SerializeField]
    private List<GameObject> _stateObjects;
    [SerializeField]
    private StateTransition _stateTransition;
    [SerializeField]
    protected bool _recycleStates;

    private Dictionary<Type,MonoState> _recycableStates;

    [SerializeField]
    protected MonoState _state;


    /// <summary>
    /// Hides every listed object up front so only the entered state's object becomes visible; null
    /// entries are logged by parent and object name.
    /// </summary>
    private void Awake(){
        if(_automaticStateSwap){
            foreach(var g in _stateObjects){
                if(g==null){
                    Debug.LogError(gameObject.transform.parent.name+"."+gameObject.name+" HAS A MISSING STATE!");
                    continue;
                }
                g.SetActive(false);
            }
        }
    }

    /// <summary>
    /// With a hook, returns null at once and changes state later only if the hook reports true.
    /// </summary>
    public virtual T toState<T>() where T:MonoState{
        if(_beforeStateChange==null){
            return performStateChange<T>();
        }else{
            _beforeStateChange.run((b)=>{
                if(b){
                    performStateChange<T>();
                }
            });
            return null;
        }
    }

    private T performStateChange<T>()where T:MonoState{
        var oldState=_state;
        if(_state!=null)_state.exit();
        // Each change creates a new instance, so the state type needs a public parameterless
        // constructor.
        _state=(T)System.Activator.CreateInstance(typeof(T));
        // Awake runs before setMachine, so it cannot use transform, gameObject or components;
        // Start is bound to this instance and is handed to WaitOneFrame.
        _state.Awake();

        var startingState=_state;
        Game.Singleton.WaitOneFrame(startingState.Start);
        _state.setMachine(this);
        _state.enter();

        // Listeners see the new state already entered and the old one exited but not yet disposed.
        if(onStateChanged!=null){
            onStateChanged.Invoke(_state,oldState);
        }

        if(oldState!=null){
            oldState.dispose();
        }
        return _state as T;
    }

    private Hook _beforeStateChange;
    /// <summary>
    /// Reading this property creates the hook, which from then on gates every toState call.
    /// </summary>
    public Hook hookBeforeStateChange{
        get{
            if(_beforeStateChange==null){
                _beforeStateChange=new Hook();
            }
            return _beforeStateChange;
        }
    }


    public virtual void Update(){
        if(_state!=null)_state.Update();
    }

    /// <summary>
    /// Exits the current state and detaches it so it no longer reaches this destroyed object.
    /// </summary>
    public virtual void OnDestroy(){
        if(_state!=null){
            _state.exit();
            _state.setMachine(null);
        }
        _state=null;
    }
}
