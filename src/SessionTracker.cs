using Ralnorex.Paradigm;
using UnityEngine;

public class SessionTracker : MonoBehaviour
{
    const int SESSION_THRESHOLD = 60;
    TickingTimer _timer;

    ParadigmRow _timePlayed;
    ParadigmRow _sessionLength;
    
    int _profileId = 1;

    /// <summary>
    /// Static, so OnSessionStart runs once per app run, not once per scene load.
    /// </summary>
    static bool RanFunc = false;
    void Start()
    {
        bool newSession = !RanFunc;
        if (!RanFunc) {
            RanFunc = true;
            OnSessionStart();
        }
        _timer = new TickingTimer(1f, increment);
        _timePlayed = Game.Me["stats"].getOrCreate("time_played");
        _sessionLength = Game.Me["stats"].getOrCreate("session_length");

        int lastSessionLength = _sessionLength.getInt("c");
        // The previous session counts only if it lasted at least 60 ticks of one second; a later
        // scene load in the same run goes on with the session.
        if (newSession && lastSessionLength >= SESSION_THRESHOLD) {
            Game.Me["stats"].getOrCreate("sessions")["c"] = Game.Me["stats"]["sessions"].getInt("c") + 1;
        }

        // Zeroed after that check so the new session is counted from here.
        if (newSession) _sessionLength["c"] = 0;
    }

    // The timer outlives the context, so it stops with the tracker that made it.
    void OnDestroy()
    {
        if (_timer != null) _timer.dispose();
    }

    void increment()
    {
        _timePlayed["c"] = _timePlayed.getInt("c") + 1;
        _sessionLength["c"] = _sessionLength.getInt("c") + 1;
    }

    void OnSessionStart()
    {
        int count = Game.Me["games"].where("profile", "=", _profileId).where("upgrade", ">=", 1).count;
        // Keeps max_games at least one above the number of upgraded games.
        if (Game.Me["profiles"][_profileId].getInt("max_games") <= count) {
            Game.Me["profiles"][_profileId]["max_games"] = count + 1;
        }
    }
}
