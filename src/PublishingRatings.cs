/*
 * Runs the app-rating flow: an in-game prompt asks for a rating, and a rating of 5 leads to a
 * store prompt that can open the store page. Start stores the prompt callbacks and picks the App
 * Store URL for the Apple distribution, or the Google Play URL otherwise. It must run before
 * getRatings, because the prompts read those fields. Ratings and store-prompt answers go to the
 * server as queued requests, and the server's rating_data reply is kept on the player so the
 * status and wait-time readers can decide whether to prompt again.
 */
using System;
using System.Collections.Generic;

public class PublishingRatings
{
    public PublishingRatings()
    {

    }


    static Action<Action<int>> _internalPromptMethod;
    static Action<Action<ExternalPromptResponse>> _externalPromptMethod;
    static Action _showSimple;
    static Action<int> _ratingMade;
    static string _url;

    public static void Start(Action<Action<int>> internalPromptMethod,
                                Action<Action<ExternalPromptResponse>> externalPromptMethod,
                                Action showSimple,
                                Action<int> ratingMade,
                                string appStoreURL,
                                string googlePlayURL)
    {
        _internalPromptMethod = internalPromptMethod;
        _externalPromptMethod = externalPromptMethod;
        _showSimple = showSimple;
        _ratingMade = ratingMade;
        _url = Config.DistributionPlatform == PublishingEngine.DistributionPlatform.AppleAppStore ? appStoreURL : googlePlayURL;


    }

    #region interfacePublic

    /// <summary>
    /// Returns whether a prompt was shown. Dev shows none, a saved rating below 5 shows none, a
    /// rating of 5 or more goes to the store prompt, and no rating yet goes to the in-game prompt.
    /// </summary>
    public static bool getRatings()
    {
        if (distributionDoesntRate)
        {
            return false;
        }


        if (hasMadeRating)
        {
            if (rating < 5)
            {
                return false;
            }

            return promptExternal();
        }

        return promptInternal();
    }
    #endregion

    static bool promptInternal()
    {
        if (_internalPromptMethod != null)
        {
            _internalPromptMethod(promptInternalCallback);

            return true;
        }


        return false;
    }



    /// <summary>
    /// _ratingMade runs right after the request is queued, not after the server replies.
    /// </summary>
    static void promptInternalCallback(int rating)
    {
        Dictionary<string, string> gets = new Dictionary<string, string>();
        gets["rating"] = string.Empty + rating;
        // The store prompt only follows a top rating, once the server has answered this save,
        // through ratingSaved.
        new ServerRequest("PERatingMade", rating < 5 ? null : (Action<ServerRequest>)ratingSaved, gets, null, true, true, ServerRequest.SendBehaviour.InQueue);

        if (_ratingMade != null)
        {
            _ratingMade(rating);
        }
    }

    static void ratingSaved(ServerRequest r)
    {
        promptExternal();
    }


    static bool promptExternal()
    {

        if (distributionDoesntRate)
        {
            return false;
        }

        int status = distributionStatus;

        // Status 1 is saved by Later. Status 2 (NoThanks) and status 3 (store opened or simple
        // prompt shown) fall through to false, so they never prompt again.
        if (status == 0)
        {
            return promptExternalDo();
        }
        else if (status == 1)
        {
            int waitTime = distribtionWaitTime;
            // Prompts only when the stored wait time is more than 86400 below ServerTime.get().
            // For example, with a server time of 200000, a wait time of 100000 prompts and one of
            // 150000 does not.
            if (waitTime < ServerTime.get() - 86400)
            {
                return promptExternalDo();
            }

        }


        return false;

    }




    static bool promptExternalDo()
    {
        if (isSimple)
        {
            if (_showSimple != null)
            {
                _showSimple();
                saveStatus(3);
                return true;
            }
            return false;
        }


        _externalPromptMethod(externalPromptResponse);
        return true;
    }

    static void externalPromptResponse(ExternalPromptResponse r)
    {
        if (r == ExternalPromptResponse.Okay)
        {
            UnityEngine.Application.OpenURL(_url);
            saveStatus(3);
        }
        else if (r == ExternalPromptResponse.Later)
        {
            // Later saves status 1 with a wait_time flag; the status-1 check in promptExternal
            // compares the stored wait time against server time.
            saveStatus(1, true);
        }
        else if (r == ExternalPromptResponse.NoThanks)
        {
            saveStatus(2);
        }
    }

    static void saveStatus(int status, bool includeWaitTime = false, Action<ServerRequest> callback = null)
    {


        Dictionary<string, string> gets = new Dictionary<string, string>();
        gets["distribution"] = string.Empty + Config.DistributionPlatform;
        gets["status"] = string.Empty + status;
        if (includeWaitTime)
        {
            gets["wait_time"] = "1";
        }



        // statusSaved stores the reply unless a callback is passed, and no caller in this class
        // passes one.
        new ServerRequest("PERatingSaveStatus", callback ?? statusSaved, gets, null, true, true, ServerRequest.SendBehaviour.InQueue);
    }

    // The server's reply holds what it keeps for every distribution; the readers below find it in
    // the player's users row.
    static void statusSaved(ServerRequest r)
    {
        Game.Me["users"].getOrCreate(string.Empty)["rating_data"] = r.parsed["rating_data"];
    }


    #region enums

    /// <summary>
    /// Answers from the store prompt, saved as status Okay 3, Later 1 and NoThanks 2.
    /// </summary>
    public enum ExternalPromptResponse
    {
        NoThanks,
        Later,
        Okay
    }
    #endregion

    #region interfacePrivate

    static bool isSimple
    {
        get
        {
            return false;
        }
    }

    static int distributionStatus
    {
        get
        {
            // rating_data is a JSON object keyed by the distribution platform's name, each entry
            // holding status and possibly wait_time; null, empty or "0" reads as 0.
            string json = Convert.ToString(Game.Me.val("rating_data"));
            if (json != null && json != string.Empty && json != "0")
            {
                Dictionary<string, object> data = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;

                if (data.ContainsKey(string.Empty + Config.DistributionPlatform))
                {
                    var d = data[string.Empty + Config.DistributionPlatform] as Dictionary<string, object>;
                    if (d.ContainsKey("status"))
                    {
                        return Convert.ToInt32(d["status"]);
                    }
                }
            }

            return 0;
        }
    }

    static int distribtionWaitTime
    {
        get
        {
            string json = Convert.ToString(Game.Me.val("rating_data"));
            if (json != null && json != string.Empty && json != "0")
            {
                Dictionary<string, object> data = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;

                if (data.ContainsKey(string.Empty + Config.DistributionPlatform))
                {
                    var d = data[string.Empty + Config.DistributionPlatform] as Dictionary<string, object>;
                    if (d.ContainsKey("wait_time"))
                    {
                        return Convert.ToInt32(d["wait_time"]);
                    }
                }
            }

            return 0;

        }
    }

    static bool distributionDoesntRate
    {
        get
        {
            return Config.DistributionPlatform == PublishingEngine.DistributionPlatform.Dev;
        }
    }
    /// <summary>
    /// A rating of zero counts as no rating made, so getRatings offers the in-game prompt.
    /// </summary>
    static bool hasMadeRating
    {
        get
        {
            return Game.Me.valInt("rating") != 0;
        }
    }

    static int rating
    {
        get
        {
            return Convert.ToInt32(Game.Me.val("rating"));
        }
    }
    #endregion
}
