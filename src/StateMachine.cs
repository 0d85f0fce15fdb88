/// <summary>
/// Holds one current State and switches it. Each toState overload calls exit on the old state,
/// stores and attaches the new one, calls its enter, and then raises onStateChanged with the new
/// and old states. States can switch the machine themselves through their protected toState, and
/// dispose exits and detaches the current state.
/// </summary>
public class StateMachine
{
    public delegate void StateChange(State newState, State oldState);
    public event StateChange onStateChanged;

    public class State
    {
        /// <summary>
        /// Set by setMachine before enter runs, so enter and exit can reach the machine; it is null
        /// after dispose.
        /// </summary>
        protected StateMachine _machine;
        public State()
        {

        }

        protected T toState<T>() where T : State
        {
            return _machine.toState<T>();
        }

        protected T machine<T>() where T : StateMachine
        {
            // Casts to the caller's machine type and throws if the machine is of another type.
            return (T)_machine;
        }

        public void setMachine(StateMachine machine)
        {
            this._machine = machine;
        }

        public virtual void enter()
        {

        }

        public virtual void exit()
        {

        }
    }

    protected State _state;


	public virtual State toState(State newState)
	{
        State old = _state;
		if(_state != null)
		{
			_state.exit ();
		}
		_state = newState;
        _state.setMachine(this);
        // newState must not be null, since it is attached and entered; on the first switch the
        // event's second argument is null.
        _state.enter ();

        if(onStateChanged != null)
        {
            onStateChanged(_state, old);
        }
        return newState;
	}

    public virtual State toState(System.Type newStateType)
    {
        State old = _state;
        if (_state != null)
        {
            _state.exit();
        }
        // The type needs a public parameterless constructor and must derive from State, or the
        // creation or the cast fails.
        State s = (State)System.Activator.CreateInstance(newStateType);
        _state = s;
        _state.setMachine(this);
        _state.enter();

        if (onStateChanged != null)
        {
            onStateChanged(_state, old);
        }
        return s;
    }

    public virtual T toState<T>() where T : State
    {
        State old = _state;
        if (_state != null)
        {
            _state.exit();
        }
        T s = (T)System.Activator.CreateInstance(typeof(T));
        _state = s;
        _state.setMachine(this);
        _state.enter();

        if (onStateChanged != null)
        {
            onStateChanged(_state, old);
        }
        return s;
    }

    public virtual void dispose(){
        if (_state != null)
        {
            _state.exit();
            _state.setMachine(null);
        }
        _state = null;
    }
}
