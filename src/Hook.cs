/*
 * Runs registered steps one after another, where each step may finish later. A step receives the
 * Hook and must call resume to start the next step or halt to end the run. The run callback gets
 * true after the last step, or false on halt.
 */
using System;
using System.Collections.Generic;

public class Hook
{
    private List<Action<Hook>> _hooks;
    private List<Action<Hook>> _runHooks;
    private Action<bool> _callback;

    public Hook()
    {

    }
    
    public void run(Action<bool> callback)
    {
        if (this._hooks == null)
        {
            callback(true);
            return;
        }

        // Runs from a copy, so add or remove during a run affects only later runs.
        this._runHooks = new List<Action<Hook>>(this._hooks);
        this._callback = callback;

        this.doNext();
    }

    private void doNext()
    {
        if (this._runHooks.Count == 0)
        {
            this._callback(true);
            return;
        }
        
        Action<Hook> hook = this._runHooks[0];
        this._runHooks.RemoveAt(0);

        hook(this);
    }

    public void resume()
    {
        this.doNext();
    }

    public void halt()
    {
        this._callback(false);
    }

    public void add(Action<Hook> hook)
    {
        if (this._hooks == null)
            this._hooks = new List<Action<Hook>>();

        this._hooks.Add(hook);
    }

    public void remove(Action<Hook> hook)
    {
        if (this._hooks == null)
            return;

        this._hooks.Remove(hook);
    }
}
