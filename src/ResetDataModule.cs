/*
 * Wipes all game data on Start but carries the users row's cs_seq across the wipe, then rebuilds
 * defaults and resets promo progress. When online it starts a cloud save and bumps cs_seq; offline
 * it calls the callback directly, and both paths switch to the default context.
 */
using UnityEngine;
using Ralnorex.Paradigm;

public class ResetDataModule : MonoBehaviour {

    void Start()
    {
        // Read before the wipe, since deleteAllData clears it.
        int seq = Game.Me["users"].getOrCreate(string.Empty).getInt("cs_seq");
        Game.Me.deleteAllData();
        Paradigm.GetAuthority(Paradigm.AuthorityType.Device).write.flush();

        Game.Me["users"].getOrCreate(string.Empty)["cs_seq"] = seq;
        Game.Me.create();

        PromoManager.ResetProgress();

        if (Application.internetReachability != NetworkReachability.NotReachable) {
            new ServerBase.CloudSave(1, doneCloudSaveOnReset);
            Game.Me["users"].getOrCreate(string.Empty)["cs_seq"] = seq + 1;
        }
        else {
            doneCloudSaveOnReset(null);
        }
    }

    void doneCloudSaveOnReset(ServerRequest req)
	{
        Game.Singleton.toContext();
	}
}
