/*
 * Reports the player's stats as scores to native leaderboards through Unity's Social API, and
 * opens the native leaderboard UI. Submit walks the "leaderboards" type table and keeps rows whose
 * object column is "user". For each, it reports the stat's "c" value under the Google Play or Game
 * Center id that matches the distribution platform. The other members only check the distribution
 * platform or act on it.
 */
using System;
using UnityEngine.SocialPlatforms;
using UnityEngine;
public class PublishingLeaderboards
{

    public PublishingLeaderboards()
    {

    }

    #region interfacePublic

    /// <summary>
    /// Once this static flag is set, later Submit calls return at once, even when the first call
    /// found no leaderboards table.
    /// </summary>
    static bool _started = false;
    public static void Submit()
    {
        if (_started)
        {
            return;
        }
        _started = true;

        if (Ralnorex.Paradigm.TypeSelect.Select("leaderboards") == null)
        {
            return;
        }

        foreach (Ralnorex.Paradigm.TypeRow leader in Ralnorex.Paradigm.TypeSelect.Select("leaderboards"))
        {
            if (!leader.getString("object").Equals("user"))
            {
                continue;
            }
            if (Config.DistributionPlatform == PublishingEngine.DistributionPlatform.GooglePlay)
            {
                if (leader.getString("google_play") != string.Empty)
                {
                    // Stats are looked up by the row's stat column as a string; a missing stat
                    // skips that row.
                    var stat = Game.Me["stats"]["" + leader.getString("stat")];

                    if (stat != null)
                    {
                        Social.ReportScore(stat.getInt("c"), leader.getString("google_play"), afterSendPlay);
                    }
                }
            }

            if (Config.DistributionPlatform == PublishingEngine.DistributionPlatform.AppleAppStore)
            {
                if (leader.getString("game_center") != string.Empty)
                {
                    var stat = Game.Me["stats"]["" + leader.getString("stat")];
                    if (stat != null)
                    {
                        Social.ReportScore(stat.getInt("c"), leader.getString("game_center"), afterSendGameCenter);
                    }
                }
            }




        }
    }
    #endregion interfacePublic

    /// <summary>
    /// Dev counts as having a native leaderboard, though ShowNativeLeaderboard only logs a message
    /// there.
    /// </summary>
    internal static bool HasNativeLeaderboard()
    {
        return Config.DistributionPlatform == PublishingEngine.DistributionPlatform.AppleAppStore || Config.DistributionPlatform == PublishingEngine.DistributionPlatform.GooglePlay || Config.DistributionPlatform == PublishingEngine.DistributionPlatform.Dev;
    }

    public static void ShowNativeLeaderboard()
    {
        if (Config.DistributionPlatform == PublishingEngine.DistributionPlatform.AppleAppStore || Config.DistributionPlatform == PublishingEngine.DistributionPlatform.GooglePlay)
        {
            Social.ShowLeaderboardUI();
        }
        else if(Config.DistributionPlatform == PublishingEngine.DistributionPlatform.Dev)
        {
            Debug.Log("If you weren't in a dev environment, the Game Center or Goole Play leaderboard would be shown here");
        }
    }

    private static void afterSendGameCenter(bool success)
    {
    }

    private static void afterSendPlay(bool success)
    {
    }
}
