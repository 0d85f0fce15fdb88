/*
 * Gathers the player's linked account identifiers (a Facebook token and user id, a Kongregate user
 * id, and OneSignal push ids) and sends them to the server as one Base64 JSON payload under the
 * PESaveKeys action. The constructor runs setUp, which wires the static OneSignal events to
 * instance handlers and initialises OneSignal, then schedules send. The OneSignal ids are held in
 * static fields shared by every tracker instance. When they arrive after a send has already run,
 * idsAvailable stores them and sends again.
 */
using static PublishingEngine;
using System.Collections.Generic;
using UnityEngine;

public class PublishingEngineKeyTracker 
{
    private static string _oneSignalPlayerId;
    private static string _oneSignalPushToken;
    private bool _sent;

    public PublishingEngineKeyTracker()
    {
        setUp();
        // The send waits one frame so the constructor returns first. OneSignal ids can arrive
        // later than that, and then they are sent again when they arrive.
        Game.Singleton.WaitOneFrame(send);
    }

    #region One Signal
    /// <summary>
    /// This flag is static, so only the first tracker subscribes and calls OneSignal.Init. Any
    /// later instance never has idsAvailable bound to it; it sends the ids the first one got.
    /// </summary>
    private static bool _IsSetUp = false;
    public static event OneSignal.IdsAvailable OnOneSingleIdsAvailable;
    public static event OneSignal.NotificationReceived OnOneSignalNotification;

    /// <summary>
    /// OneSignal is initialised only on Android or for the Apple App Store distribution; elsewhere
    /// this class never raises either static event.
    /// </summary>
    public static void OneSignalSetup()
    {
        
        if(Application.platform == RuntimePlatform.Android || Config.DistributionPlatform == DistributionPlatform.AppleAppStore)
        {
            OneSignal.Init("YOUR_ONESIGNAL_APP_ID", "YOUR_GOOGLE_PROJECT_NUMBER", OneSignalHandleNotification);
            OneSignal.SetLogLevel(OneSignal.LOG_LEVEL.NONE, OneSignal.LOG_LEVEL.NONE);
            OneSignal.GetIdsAvailable(OneSignalGotIds);
        }
    }

    private static void OneSignalHandleNotification(string message, Dictionary<string, object> additionalData, bool isActive)
    {
        if (OnOneSignalNotification != null)
        {
            OnOneSignalNotification(message, additionalData, isActive);
        }
    }


    private static void OneSignalGotIds(string playerID, string pushToken)
    {
        if (OnOneSingleIdsAvailable != null)
        {
            OnOneSingleIdsAvailable(playerID, pushToken);
        }
    }

    #endregion

    private void setUp()
    {
        if (_IsSetUp)
        {
            return;
        }
        _IsSetUp = true;
        
        OnOneSignalNotification += handleNotification;
        OnOneSingleIdsAvailable += idsAvailable;
        
        OneSignalSetup();
    }

    private void idsAvailable(string playerID, string pushToken)
    {
        _oneSignalPlayerId = playerID;
        _oneSignalPushToken = pushToken;
        // The ids are resent only when a send has already run; before that, the pending
        // frame-delayed send picks them up.
        if (_sent) send();
    }

    private void handleNotification(string message, Dictionary<string, object> additionalData, bool isActive)
    {
    }

    private void send()
    {
        _sent = true;
        Dictionary<string, string> keys = new Dictionary<string, string>();

        if (Facebook.Unity.FB.IsLoggedIn)
        {
            keys["fb_token"] = Facebook.Unity.AccessToken.CurrentAccessToken.TokenString;
            keys["fb_uid"] = Facebook.Unity.AccessToken.CurrentAccessToken.UserId;
        }

        if (PublishingEngine.AuthenticationKongregate.State == Authenication.ConnectedState.Connected)
        {
            keys["kong_uid"] = AuthenticationKongregate.UserId;
        }


        // Only the player id is checked; both ids go under the android-named keys whatever the
        // platform.
        if (_oneSignalPlayerId != null)
        {
            keys["android_notif_token"] = _oneSignalPushToken;
            keys["android_notif_id"] = _oneSignalPlayerId;
        }


        // The keys are JSON-serialised, then Base64-encoded; with no linked account the payload is
        // an empty JSON object.
        string payload = Helpers.Base64Encode(MiniJSON.Json.Serialize(keys));

        const string action = "PESaveKeys";
        Dictionary<string, string> gets = new Dictionary<string, string>();
        gets["payload"] = payload;
        new ServerRequest(action, null, gets, null, true, true, ServerRequest.SendBehaviour.InQueue);



    }


}
