/*
 * Wraps a server session dictionary: the user id, the auth string, and a platforms map keyed by
 * authentication platform name. The per-platform readers look up that map and return null, or
 * NotConnected, when the platform has no entry. connections counts the platforms that have any
 * entry. The constructor expects userId, auth and platforms keys to be present.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PublishingSession
{

    private string _userId;
    private string _auth;
    private Dictionary<string, object> _data;
    private Dictionary<string, object> _platforms;

    public PublishingSession(Dictionary<string, object> data)
    {
        // A missing userId, auth or platforms key makes the dictionary indexer throw
        // KeyNotFoundException.
        _userId = Convert.ToString(data["userId"]);
        _auth = Convert.ToString(data["auth"]);
        _data = data;
        _platforms = _data["platforms"] as Dictionary<string, object>;
    }

    public string getForeignId(PublishingEngine.AuthenticationPlatform authPlatform)
    {
        if (_platforms.ContainsKey(authPlatform.ToString()))
        {
            Dictionary<string, object> auth = _platforms[authPlatform.ToString()] as Dictionary<string, object>;
            return Convert.ToString(auth["foreignId"]);
        }
        return null;
    }

    public string getForeignAuth(PublishingEngine.AuthenticationPlatform authPlatform)
    {
        if (_platforms.ContainsKey(authPlatform.ToString()))
        {
            Dictionary<string, object> auth = _platforms[authPlatform.ToString()] as Dictionary<string, object>;
            return Convert.ToString(auth["foreignAuth"]);
        }
        return null;
    }

    public ConnectedState getConnectionState(PublishingEngine.AuthenticationPlatform authPlatform)
    {
        if (_platforms.ContainsKey(authPlatform.ToString()))
        {
            Dictionary<string, object> auth = _platforms[authPlatform.ToString()] as Dictionary<string, object>;

            // Any state string other than exactly "connected" counts as CrossConnected.
            string state = Convert.ToString(auth["state"]);

            if (state == "connected")
            {
                return ConnectedState.Connected;
            }
            else
            {
                return ConnectedState.CrossConnected;
            }
        }
        return ConnectedState.NotConnected;
    }

    public int connections
    {
        get
        {
            int c = 0;
            // Loops over every AuthenticationPlatform value; for example, Connected on one
            // platform and CrossConnected on another gives 2.
            foreach (PublishingEngine.AuthenticationPlatform p in Enum.GetValues(typeof(PublishingEngine.AuthenticationPlatform)))
            {
                if (getConnectionState(p) != ConnectedState.NotConnected)
                {
                    c++;
                }
            }

            return c;
        }
    }
    public string userId
    {
        get
        {
            return _userId;
        }
    }
    public string auth
    {
        get
        {
            return _auth;
        }
    }





    #region enums

    public enum ConnectedState
    {
        NotConnected,
        Connected,
        CrossConnected
    }
    #endregion
}
