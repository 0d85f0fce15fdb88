using UnityEngine;
using Ralnorex.Paradigm;

/// <summary>
/// Inception context part: a bought slot becomes an adventurer of that type at level 1, with its
/// upgrade panel.
/// </summary>
public class InceptionTeamSpawner : MonoBehaviour
{
    int _profileId = 1;

    public void boughtSlot(int index)
    {
        ParadigmRow adventurer = Game.Me["adventurers"].getOrCreate(_profileId, index);
        adventurer["level"] = 1;
        SharedAdventurerUpgrade.Make(adventurer);
    }
}
