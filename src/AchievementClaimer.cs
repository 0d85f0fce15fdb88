/*
 * Claims achievements when their requirement expressions become affordable. Start skips
 * achievements whose claimed column already holds 1, claims affordable ones at once and gives each
 * of the rest a listener that calls isReady when a progress event finds it affordable; isReady
 * disposes and drops that listener, then claims. Claims run one at a time: a busy flag queues
 * later ids until the spawned prefab calls afterClaim, which clears the flag and starts the next
 * queued id. OnDestroy disposes the listeners still waiting.
 */
using Ralnorex.Paradigm;
using System.Collections.Generic;
using UnityEngine;

public class AchievementClaimer : MonoBehaviour
{
    [SerializeField]
    private string _typeTableName = "achievements", _typeReqColumnName = "requires";
    [SerializeField]
    private string _rowSetName = "achievements", _rowSetClaimedColumnName = "claimed";
    [SerializeField]
    private GameObject _onClaimPrefab;
    [SerializeField]
    private float _checkFrequency;

    List<AchievementListener> _listeners = new List<AchievementListener>();

    /// <summary>
    /// True from the start of a claim until the spawned prefab calls afterClaim; while it is set,
    /// claim only queues ids.
    /// </summary>
    private bool _claiming;
    /// <summary>
    /// Created on the first claim that arrives while another is running; ids come out in the order
    /// they arrived.
    /// </summary>
    Queue<int> _pending;
    //============================================================================
    //============================================================================
    void Start()
    {
        foreach (TypeRow achievement in TypeSelect.Select(_typeTableName))
        {
            if (hasClaimed(achievement.id)) { continue; }

            List<object> requirement = achievement.getJson(_typeReqColumnName) as List<object>;
            ParadigmML ml = ParadigmML.Make(requirement);
            // Affordability is checked with ulong amounts; achievements already affordable at load
            // are claimed without a listener.
            if (ml.canAfford<ulong>()) { claim(achievement.id); } 
            else { _listeners.Add(new AchievementListener(ml, achievement.id, this)); }
                    
        }
    }

    //============================================================================
    private void OnDestroy()
    {
        foreach (AchievementListener i in _listeners) { i.dispose(); }   
    }
    //============================================================================
    //============================================================================
    private bool hasClaimed(int id)
    {
        // A missing row counts as not claimed; a claim is stored as the integer 1.
        ParadigmRow row = Game.Me[_rowSetName].get(id);
        return row != null && row.getInt(_rowSetClaimedColumnName) == 1;
    }

    //============================================================================
    void isReady(AchievementListener listener)
    {
        listener.dispose();
        _listeners.Remove(listener);
        claim(listener.typeId);
    }
    //============================================================================
    void claim(int id)
    {
        if (_claiming) { _pending = _pending ?? new Queue<int>(); _pending.Enqueue(id); return; }

        _claiming = true;

        //spawn the claimed prefab
        GameObject spawnedObj = Instantiate(_onClaimPrefab);
        // The prefab must carry an IAchevementClaimed component, and afterClaim is handed to it,
        // so the prefab decides when the next queued claim may start.
        spawnedObj.GetComponent<IAchevementClaimed>().make(id, afterClaim);

        // Under server authority the claim is only sent as a request; otherwise the row set and
        // group progress are updated here.
        if (Paradigm.DefaultAuthority is ParadigmAuthorityServer){
            new ServerBase.PEAchievementClaim(id);
        } else {

            Game.Me[_rowSetName].getOrCreate(id)[_rowSetClaimedColumnName] = 1;

            // The group's card (ChickletAchievement reads cur_index) moves on to the next achievement.
            foreach (TypeRow g in TypeSelect.Select("achievement_groups"))
            {
                string[] ids = g.getString("achievements").Split(',');
                int index = System.Array.IndexOf(ids, id.ToString());
                // Example: with achievements "4,7,9" and id 7, index is 1 and cur_index becomes 2;
                // for id 9 the Min keeps it at 2, the last slot.
                if (index >= 0) Game.Me["achievement_groups"].getOrCreate(1, g.id)["cur_index"] = System.Math.Min(index + 1, ids.Length - 1);
            }

            //tell the social networks
            ServerBase.PEAchievementClaim.SocnetClaim(id);
        }
        
    }

	void afterClaim ()
	{
        _claiming = false;
        if (_pending != null && _pending.Count > 0) { claim (_pending.Dequeue ()); }
	}


    //============================================================================
    //============================================================================
    private class AchievementListener
    {
        public int typeId { get { return _typeId; } }

        ParadigmML _ml;
        int _typeId;
        AchievementClaimer _claimer;
        //============================================================================
        public AchievementListener(ParadigmML ml, int typeId, AchievementClaimer claimer)
        {
            _claimer = claimer;
            _ml = ml;
            _typeId = typeId;

            // The claimer's check frequency is passed to activateEvents; each onProgress event
            // then tests affordability again.
            _ml.activateEvents(_claimer._checkFrequency);
            _ml.onProgress += onProgress;
        }
        //============================================================================
        void onProgress(ParadigmML obj) { if (_ml.canAfford<ulong>()) { _claimer.isReady(this); } }
        //============================================================================
        internal void dispose() { _ml.dispose(); }
    }

}
