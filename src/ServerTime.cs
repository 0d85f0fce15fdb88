/*
 * Tracks server time by storing the last server value with the local real-time clock, then adding
 * seconds elapsed since then on each read.
 */
using UnityEngine;

public class ServerTime {
    private static long _setTo = 0;
    
    private static float _setAt;
    
    public static void set( long time )
    {
        _setTo = time;
        _setAt = Time.realtimeSinceStartup;
    }
    
    public static int get(){
        float elapsed = Time.realtimeSinceStartup - _setAt;
        // Elapsed seconds are truncated here; getAccurate keeps the fraction.
        return (int) _setTo + (int) elapsed;
    }

    public static double getAccurate(){
        float elapsed = Time.realtimeSinceStartup - _setAt;
        return (double) _setTo + (double) elapsed;
    }
}
