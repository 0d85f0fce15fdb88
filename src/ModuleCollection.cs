/*
 * Holds at most one module per concrete type, looked up by that type, and starts or disposes all
 * of them together; onAfterStart fires once every module's start has run.
 */
using System;
using System.Collections.Generic;

public class ModuleCollection
{
    //====================================================================================
    //====================================================================================
    //DATA ATTRIBUTES HERE!!!  ARGH
    //====================================================================================
    //====================================================================================
    protected Dictionary<Type, IModule> _moduleCollection;

    //====================================================================================
    //====================================================================================
    public ModuleCollection()
    {
        _moduleCollection = new Dictionary<Type, IModule>();
    }

    //====================================================================================
    public void addModule(IModule module) { _moduleCollection.Add(module.GetType(), module); }
    /// <summary>
    /// Lookup uses the exact registered type, so asking for a base class or interface finds
    /// nothing; a missing reference-type module comes back as null.
    /// </summary>
    public T getModule<T>() where T : IModule
    {
        IModule module;
        _moduleCollection.TryGetValue(typeof(T), out module);
        return (T)module;
    }
    public virtual void start()
    {
        foreach (KeyValuePair<Type, IModule> i in _moduleCollection)
        {
            i.Value.start();
        }
        if (onAfterStart != null) { onAfterStart(); }
    }
    public event Action onAfterStart;
    public virtual void dispose()
    {
        foreach (KeyValuePair<Type, IModule> i in _moduleCollection)
        {
            i.Value.dispose();
        }
    }
    /// <summary>
    /// A live view of the registered modules, not a copy.
    /// </summary>
    public Dictionary<Type, IModule>.ValueCollection all { get { return _moduleCollection.Values; } }

}
