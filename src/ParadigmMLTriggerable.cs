/*
 * Fires a one-time event for each row of a type table whose requirement expression becomes
 * affordable, spawning a prefab that receives the row. Awake skips rows whose triggered flag is
 * already 1 in the row set. It triggers affordable rows at once and wraps the rest in listeners
 * that call trigger when a progress event finds them affordable. Under device authority, trigger
 * writes the flag before spawning, so the row is skipped on later loads.
 */
using Ralnorex.Paradigm;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ParadigmMLTriggerable : MonoBehaviour
{
    [Header("Use Tool Tips For Help")]
    [Tooltip("The type table that contains the ParadigmML to listen for.")]
    [SerializeField]
    string _typeTableName;
    [Tooltip("The column in the type table with the ParadigmML")]
    [SerializeField]
    string _paradigmMLColumn;
    [Tooltip("The row set that will be used to flag which events will be triggered.")]
    [SerializeField]
    string _rowSetName;
    [Tooltip("How frequently can an affordability check occur (in seconds, 0 = Real Time)")]
    [SerializeField]
    float _checkFrequency;
    [Tooltip("What prefab should be invoke to trigger the event.  Must have a component that implements IParadigmMLTriggerable!")]
    [SerializeField]
    GameObject _prefab;

    List<TriggerListener> _listeners = new List<TriggerListener>();
    //==================================================================================
    //==================================================================================
    public void Awake()
    {
        foreach (TypeRow typeRow in TypeSelect.Select(_typeTableName))
        {
            if (alreadyTriggered(typeRow.id)) { continue; }

            ParadigmML ml = ParadigmML.Make(typeRow.getJson(_paradigmMLColumn) as List<object>);
            // Rows already affordable at load are triggered straight away and get no listener.
            if (ml.canAfford<double>()) { trigger(typeRow); } 
            else { _listeners.Add(new TriggerListener(ml, trigger, typeRow, _checkFrequency)); }
        }
    }
    //==================================================================================
    void trigger(TypeRow typeRow)
    {
        if (Paradigm.DefaultAuthority is ParadigmAuthorityDevice)
        {
            // The flag is written before the prefab spawns; alreadyTriggered reads it on the next
            // Awake.
            Game.Me[_rowSetName][typeRow.id]["triggered"] = 1;
            GameObject spawnedObj = Instantiate(_prefab);
            // The spawned prefab must have a component implementing IParadigmMLTriggerable, or
            // triggerable is null.
            IParadigmMLTriggerable triggerable = spawnedObj.GetComponent<IParadigmMLTriggerable>();
            triggerable.make(typeRow);
        }
        else 
        {
            Debug.LogError("CANNOT FLAG TRIGGERED ON SERVER AUTHORITY.  THIS MUST STILL BE PROGRAMMED!");
        }
    }
    //============================================================================
    void OnDestroy()
    {
        foreach (TriggerListener listener in _listeners){ listener.dispose(); }

    }

   
    //==================================================================================
    bool alreadyTriggered(int id)
    {
        // Uses getOrCreate so a row with no entry yet still has one to read, and only a stored 1
        // counts as triggered.
        return Game.Me[_rowSetName].getOrCreate(id).getInt("triggered") == 1;
    }
    //==================================================================================
    //==================================================================================
    private class TriggerListener
    {
        ParadigmML _ml;
        Action<TypeRow> _onTrigger;
        TypeRow _typeRow;
        //=================================================================================
        public TriggerListener(ParadigmML ml, Action<TypeRow> onTrigger, TypeRow typeRow, float checkFrequecy)
        {
            _ml = ml;
            _onTrigger = onTrigger;
            _typeRow = typeRow;

            // Progress events start with the given check frequency, and each one runs the
            // affordability test in mlProgress.
            _ml.activateEvents(checkFrequecy);
            _ml.onProgress += mlProgress;
        }
        //=================================================================================
        void mlProgress(ParadigmML ml)
        {
            if (ml.canAfford<double>()){
                // The row is triggered before the expression is disposed; the listener stays in
                // the owner's list until OnDestroy.
                _onTrigger(_typeRow);
                this.dispose();
            }
        }
        //==================================================================================
        public void dispose() { _ml.dispose(); }
    }
    //==================================================================================
    //==================================================================================
    public interface IParadigmMLTriggerable
    {
        /// <summary>
        /// Called on the spawned prefab with the type row that became affordable.
        /// </summary>
        void make(TypeRow typeRow);
    }
}
