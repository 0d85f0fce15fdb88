/*
 * Builds a login session by running a set of platform authenticators and handing their combined
 * results to a ParadigmAuthority. The constructor picks platforms from Config's authentication
 * profile and distribution platform, then splits them into a queue that may prompt the user and a
 * queue that runs in the background. begin initialises the Facebook SDK on the first engine only,
 * then prompting authenticators run one at a time through authNext and donePromptAuth. After that,
 * every background authenticator starts at once and _threads counts them back in. allAuthDone
 * packs each authenticator's state by platform name for the authority, whose reply becomes the
 * PublishingSession stored in CurrentSession and passed to the caller's callback.
 */
using System;
using System.Collections.Generic;
using Ralnorex.Paradigm;
using UnityEngine;

public class PublishingEngine
{
    /// <summary>
    /// Set only in completeAuth, so it holds the session from whichever engine finished last.
    /// </summary>
    public static PublishingSession CurrentSession;

    /// <summary>
    /// Read by currentHardwarePlatform; every DistributionPlatform value gets an entry in the
    /// static constructor.
    /// </summary>
    public static Dictionary<DistributionPlatform, HardwarePlatform> DistributionHardwareMap;
    /// <summary>
    /// For each distribution platform, the platforms tried after the prompted ones under the
    /// Default profile, in this order.
    /// </summary>
    public static Dictionary<DistributionPlatform, List<AuthenticationPlatform>> AuthenticationPriorities;
    /// <summary>
    /// Used by the DeviceAndDistribution profile instead of AuthenticationPriorities.
    /// </summary>
    public static Dictionary<DistributionPlatform, List<AuthenticationPlatform>> AuthenticationPrioritiesDeviceAndDistribution;
    /// <summary>
    /// Used by the DefaultWithKongAnon profile instead of AuthenticationPriorities.
    /// </summary>
    public static Dictionary<DistributionPlatform, List<AuthenticationPlatform>> AuthenticationPrioritiesDefaultWithKongAnon;
    /// <summary>
    /// Platforms that prompt when the constructor gets no promptFor list; the static constructor
    /// leaves all of them empty except FacebookCanvas.
    /// </summary>
    public static Dictionary<DistributionPlatform, List<AuthenticationPlatform>> AuthenticationPromptingDefaults;
    /// <summary>
    /// Each type listed here must have a constructor taking a single bool, because the engine
    /// builds instances with Activator.CreateInstance and passes only the prompt flag.
    /// </summary>
    private static Dictionary<AuthenticationPlatform, Type> _AUTH_CLASS_MAP;

    private Action<PublishingSession> _callback;
    /// <summary>
    /// Shared by all engines; written by the Facebook app-link callbacks and read through DeepLink.
    /// </summary>
    static private String _DeepLink;
    private ParadigmAuthority _authority;
    /// <summary>
    /// Every authenticator this engine created, in creation order; allAuthDone reads the state of
    /// all of them, prompted or not.
    /// </summary>
    private List<Authenication> _authentications = new List<Authenication>();
    private Queue<Authenication> _pendingPromptAuthentications = new Queue<Authenication>();
    private Queue<Authenication> _pendingAsyncAuthentications = new Queue<Authenication>();
    /// <summary>
    /// Makes sure the PublishingReceiver GameObject is created once, whatever the number of
    /// engines.
    /// </summary>
    static private bool _FirstRun = true;
    /// <summary>
    /// Count of background authenticators that have not reported yet; set in promptAuthDone and
    /// lowered in doneThread.
    /// </summary>
    private int _threads;
    /// <summary>
    /// Static, so FB.Init is requested only by the first engine; later engines skip straight to
    /// authenticating.
    /// </summary>
    static private bool _FbInitCalled = false;

    /// <summary>
    /// Example: Default profile on GooglePlay with promptFor null gives an empty prompt list and
    /// use = [Facebook, GooglePlayGameServices, DeviceID], so all three go to the background queue.
    /// Authentication starts from inside this constructor.
    /// </summary>
    public PublishingEngine(Action<PublishingSession> callback, ParadigmAuthority authority, List<AuthenticationPlatform> promptFor = null)
    {
        // The Kongregate authenticator registers its login listener on PublishingReceiver, so this
        // object has to exist before any authenticator runs.
        if (PublishingEngine._FirstRun)
        {
            GameObject go = new GameObject();
            go.name = "PublishingReceiver";
            go.AddComponent<PublishingReceiver>();
            PublishingEngine._FirstRun = false;
        }

        this._callback = callback;
        this._authority = authority;
        List<AuthenticationPlatform> use = null;
        if (Config.AuthenticationProfile == AuthenticationProfile.Default)
        {
            // A caller's list replaces the defaults rather than adding to them, and prompted
            // platforms come first in use.
            promptFor = promptFor == null ? AuthenticationPromptingDefaults[Config.DistributionPlatform] : promptFor;
            use = new List<AuthenticationPlatform>(promptFor);

            // Priorities are appended only when missing, so a platform passed in promptFor is not
            // created a second time.
            foreach (AuthenticationPlatform p in AuthenticationPriorities[Config.DistributionPlatform])
            {
                if (!use.Contains(p))
                {
                    use.Add(p);
                }
            }

        }
        else if (Config.AuthenticationProfile == AuthenticationProfile.DefaultWithKongAnon)
        {
            promptFor = promptFor == null ? AuthenticationPromptingDefaults[Config.DistributionPlatform] : promptFor;
            use = new List<AuthenticationPlatform>(promptFor);

            foreach (AuthenticationPlatform p in AuthenticationPrioritiesDefaultWithKongAnon[Config.DistributionPlatform])
            {
                if (!use.Contains(p))
                {
                    use.Add(p);
                }
            }
        }
        else if (Config.AuthenticationProfile == AuthenticationProfile.DeviceAndDistribution)
        {
            promptFor = promptFor == null ? AuthenticationPromptingDefaults[Config.DistributionPlatform] : promptFor;
            use = new List<AuthenticationPlatform>(promptFor);

            foreach (AuthenticationPlatform p in AuthenticationPrioritiesDeviceAndDistribution[Config.DistributionPlatform])
            {
                if (!use.Contains(p))
                {
                    use.Add(p);
                }
            }

            // Outside FacebookCanvas this profile drops Facebook even when the caller asked to
            // prompt for it, so no Facebook authenticator is created.
            if (Config.DistributionPlatform != DistributionPlatform.FacebookCanvas && use.Contains(AuthenticationPlatform.Facebook))
            {
                use.Remove(AuthenticationPlatform.Facebook);
            }

        }
        else
        {
            // Any other profile, DeviceOnly included, ignores the caller's list and runs DeviceID
            // alone without prompting.
            promptFor = new List<AuthenticationPlatform>();
            use = new List<AuthenticationPlatform>() { AuthenticationPlatform.DeviceID };
        }

        foreach (AuthenticationPlatform p in use)
        {
            // A platform prompts only if it is in promptFor. Either way it joins _authentications,
            // so the payload in allAuthDone covers every platform in use.
            bool prompt = promptFor.Contains(p);
            Authenication auth = (Authenication)Activator.CreateInstance(_AUTH_CLASS_MAP[p], new object[] { prompt });
            if (prompt)
            {
                this._authentications.Add(auth);
                this._pendingPromptAuthentications.Enqueue(auth);
            }
            else
            {
                this._authentications.Add(auth);
                this._pendingAsyncAuthentications.Enqueue(auth);
            }
        }

        // If FB.Init was already called, authenticators may start and report before the
        // constructor returns.
        this.begin();
    }
    
    /// <summary>
    /// Fills the lookup tables. Each of the four per-distribution tables has an entry for all five
    /// DistributionPlatform values, so the constructor's indexing by Config.DistributionPlatform
    /// finds a list.
    /// </summary>
    static PublishingEngine()
    {
        DistributionHardwareMap = new Dictionary<DistributionPlatform, HardwarePlatform>();
        DistributionHardwareMap.Add(DistributionPlatform.GooglePlay, HardwarePlatform.Android);
        DistributionHardwareMap.Add(DistributionPlatform.AppleAppStore, HardwarePlatform.iOS);
        DistributionHardwareMap.Add(DistributionPlatform.Kongregate, HardwarePlatform.WebGL);
        DistributionHardwareMap.Add(DistributionPlatform.FacebookCanvas, HardwarePlatform.WebGL);
        DistributionHardwareMap.Add(DistributionPlatform.Dev, HardwarePlatform.Editor);

        AuthenticationPriorities = new Dictionary<DistributionPlatform, List<AuthenticationPlatform>>();
        AuthenticationPriorities.Add(DistributionPlatform.GooglePlay, new List<AuthenticationPlatform>() { AuthenticationPlatform.Facebook, AuthenticationPlatform.GooglePlayGameServices, AuthenticationPlatform.DeviceID });
        AuthenticationPriorities.Add(DistributionPlatform.AppleAppStore, new List<AuthenticationPlatform>() { AuthenticationPlatform.Facebook, AuthenticationPlatform.GameCenter, AuthenticationPlatform.DeviceID });
        AuthenticationPriorities.Add(DistributionPlatform.Kongregate, new List<AuthenticationPlatform>() { AuthenticationPlatform.Kongregate });
        AuthenticationPriorities.Add(DistributionPlatform.FacebookCanvas, new List<AuthenticationPlatform>() { AuthenticationPlatform.Facebook });
        AuthenticationPriorities.Add(DistributionPlatform.Dev, new List<AuthenticationPlatform>() { AuthenticationPlatform.DeviceID });

        // Unlike the Default lists, GooglePlay and AppleAppStore leave Facebook out here.
        AuthenticationPrioritiesDeviceAndDistribution = new Dictionary<DistributionPlatform, List<AuthenticationPlatform>>();
        AuthenticationPrioritiesDeviceAndDistribution.Add(DistributionPlatform.GooglePlay, new List<AuthenticationPlatform>() { AuthenticationPlatform.GooglePlayGameServices, AuthenticationPlatform.DeviceID });
        AuthenticationPrioritiesDeviceAndDistribution.Add(DistributionPlatform.AppleAppStore, new List<AuthenticationPlatform>() { AuthenticationPlatform.GameCenter, AuthenticationPlatform.DeviceID });
        AuthenticationPrioritiesDeviceAndDistribution.Add(DistributionPlatform.Kongregate, new List<AuthenticationPlatform>() { AuthenticationPlatform.Kongregate });
        AuthenticationPrioritiesDeviceAndDistribution.Add(DistributionPlatform.FacebookCanvas, new List<AuthenticationPlatform>() { AuthenticationPlatform.Facebook });
        AuthenticationPrioritiesDeviceAndDistribution.Add(DistributionPlatform.Dev, new List<AuthenticationPlatform>() { AuthenticationPlatform.DeviceID });

        // Same as the device-and-distribution lists, except that Kongregate falls back to DeviceID
        // after Kongregate.
        AuthenticationPrioritiesDefaultWithKongAnon = new Dictionary<DistributionPlatform, List<AuthenticationPlatform>>();
        AuthenticationPrioritiesDefaultWithKongAnon.Add(DistributionPlatform.GooglePlay, new List<AuthenticationPlatform>() { AuthenticationPlatform.GooglePlayGameServices, AuthenticationPlatform.DeviceID });
        AuthenticationPrioritiesDefaultWithKongAnon.Add(DistributionPlatform.AppleAppStore, new List<AuthenticationPlatform>() { AuthenticationPlatform.GameCenter, AuthenticationPlatform.DeviceID });
        AuthenticationPrioritiesDefaultWithKongAnon.Add(DistributionPlatform.Kongregate, new List<AuthenticationPlatform>() { AuthenticationPlatform.Kongregate, AuthenticationPlatform.DeviceID });
        AuthenticationPrioritiesDefaultWithKongAnon.Add(DistributionPlatform.FacebookCanvas, new List<AuthenticationPlatform>() { AuthenticationPlatform.Facebook });
        AuthenticationPrioritiesDefaultWithKongAnon.Add(DistributionPlatform.Dev, new List<AuthenticationPlatform>() { AuthenticationPlatform.DeviceID });

        AuthenticationPromptingDefaults = new Dictionary<DistributionPlatform, List<AuthenticationPlatform>>();
        // An empty list means nothing prompts on that platform unless the caller passes its own
        // list.
        AuthenticationPromptingDefaults.Add(DistributionPlatform.GooglePlay, new List<AuthenticationPlatform>() { });
        AuthenticationPromptingDefaults.Add(DistributionPlatform.AppleAppStore, new List<AuthenticationPlatform>() { });
        AuthenticationPromptingDefaults.Add(DistributionPlatform.Kongregate, new List<AuthenticationPlatform>() { });
        AuthenticationPromptingDefaults.Add(DistributionPlatform.FacebookCanvas, new List<AuthenticationPlatform>() { AuthenticationPlatform.Facebook});
        AuthenticationPromptingDefaults.Add(DistributionPlatform.Dev, new List<AuthenticationPlatform>() { });

        // All five AuthenticationPlatform values are mapped, so the lookup in the constructor does
        // not miss.
        _AUTH_CLASS_MAP = new Dictionary<AuthenticationPlatform, Type>();
        _AUTH_CLASS_MAP.Add(AuthenticationPlatform.DeviceID, typeof(AuthenticationDeviceID));
        _AUTH_CLASS_MAP.Add(AuthenticationPlatform.GameCenter, typeof(PublishingEngine.AuthenicationGameCenter));
        _AUTH_CLASS_MAP.Add(AuthenticationPlatform.Facebook, typeof(PublishingEngine.AuthenticationFacebook));
        _AUTH_CLASS_MAP.Add(AuthenticationPlatform.Kongregate, typeof(PublishingEngine.AuthenticationKongregate));
        _AUTH_CLASS_MAP.Add(AuthenticationPlatform.GooglePlayGameServices, typeof(PublishingEngine.AuthenticationGPGS));
    }
    
    /// <summary>
    /// Runs an extra engine with Facebook as the only prompted platform, and only when no Facebook
    /// login is recorded yet. If Facebook is still not connected when the session arrives, the
    /// session is not used. Under DeviceAndDistribution on a non-canvas platform Facebook is
    /// removed from the list, so Connected stays false.
    /// </summary>
    public static void FacebookConnect(string returnToContext)
    {
        if (!PublishingEngine.AuthenticationFacebook.Connected)
        {
            new PublishingEngine( 
                delegate(PublishingSession session)
                {

                    if(PublishingEngine.AuthenticationFacebook.Connected)
                    {
                        Game.Singleton.clearContext();
                        MonoModal.CloseAll();
                        // Config, Game.Me and the GetMe request are updated a frame after the
                        // context is cleared and all modals are closed.
                        Game.Singleton.WaitOneFrame(delegate(){

                            Config.UserID = session.userId;
                            Config.Auth = session.auth;
                            Game.Me = Paradigm.DefaultAuthority.get(Config.UserID,"user") as User;

                            // The game returns to returnToContext only when the GetMe request
                            // calls back.
                            new ServerBase.GetMe(delegate(ServerRequest r)
                            {
                                Game.Singleton.toContext(returnToContext);
                                
                            }, true);
                        
                        });
                    }

                }, 
                Paradigm.DefaultAuthority, 
                new List<AuthenticationPlatform>(){ AuthenticationPlatform.Facebook } );
        }
    }

    /// <summary>
    /// Null until the Facebook app-link callback runs; it can also be empty if neither the direct
    /// nor the deferred link has a Url.
    /// </summary>
    static public String DeepLink
    {
        get{return PublishingEngine._DeepLink;}
    }


    /// <summary>
    /// Every engine goes through here. Only the first reaches authNext through afterFB, after
    /// FB.Init calls back.
    /// </summary>
    private void begin()
    {
        if(!_FbInitCalled)
        {
            _FbInitCalled = true;
            Facebook.Unity.FB.Init(afterFB);
        }
        else
        {
            this.authNext();
        }
    }

    private void afterFB()
    {
        // The app link is only requested here; authentication goes on without waiting for appLink.
        Facebook.Unity.FB.GetAppLink(this.appLink);
        
        this.authNext();
    }

    /// <summary>
    /// A direct link wins. The deferred lookup runs only when it is null or empty, and its Url then
    /// replaces _DeepLink.
    /// </summary>
    private void appLink(Facebook.Unity.IAppLinkResult result)
    {
        _DeepLink = result.Url;

        if(String.IsNullOrEmpty(_DeepLink))
        {
            Facebook.Unity.FB.Mobile.FetchDeferredAppLinkData(this.deferredAppLink);
        }
    }

    private void deferredAppLink(Facebook.Unity.IAppLinkResult result)
    {
        _DeepLink = result.Url;
    }



    /// <summary>
    /// Runs one prompted authenticator at a time: its callback, donePromptAuth, returns here for
    /// the next one. An empty queue passes control to the background phase.
    /// </summary>
    private void authNext()
    {
        if (this._pendingPromptAuthentications.Count > 0)
        {
            Authenication auth = this._pendingPromptAuthentications.Dequeue();
            auth.authenticate(donePromptAuth);
        }
        else
        {
            this.promptAuthDone();
        }
    }

    /// <summary>
    /// The result is not used here, because each authenticator keeps its own state for allAuthDone.
    /// </summary>
    private void donePromptAuth(Authenication auth)
    {
        this.authNext();
    }

    /// <summary>
    /// With no background authenticators the engine goes straight to allAuthDone.
    /// </summary>
    private void promptAuthDone()
    {
        if (this._pendingAsyncAuthentications.Count == 0)
        {
            this.allAuthDone();
        }
        else
        {
            // The count is set before any authenticator starts. DeviceID reports inside
            // authenticate, so counting down from a partly set value could hit zero early.
            this._threads = this._pendingAsyncAuthentications.Count;
            foreach (Authenication auth in this._pendingAsyncAuthentications)
            {
                auth.authenticate(doneThread);
            }
        }
    }

    /// <summary>
    /// Base authenticator. _connectedState starts at its default, NotConnected, so this plain
    /// authenticate reports a logged-out result right away.
    /// </summary>
    public class Authenication
    {
        public enum ConnectedState { NotConnected, Connected }

        protected ConnectedState _connectedState;
        protected string _userId;
        protected string _authKey;
        protected bool _prompt;
        protected string _platformName;

        public Authenication(bool prompt)
        {
            this._prompt = prompt;
        }

        public virtual void authenticate(Action<Authenication> callback)
        {
            callback.Invoke(this);
        }

        /// <summary>
        /// Example: connected gives {isLoggedIn: 1, userId, authKey}; not connected gives just
        /// {isLoggedIn: 0}, with no id or key.
        /// </summary>
        public Dictionary<string,object> asDictionary()
        {
            Dictionary<string, object> dictionary = new Dictionary<string,object>();

            dictionary["isLoggedIn"] = this.connectedState == ConnectedState.Connected ? 1 : 0;
            if (this.connectedState == ConnectedState.Connected)
            {
                dictionary["userId"] = this._userId;
                dictionary["authKey"] = this._authKey;
            }
            return dictionary;
        }

        //getters

        public String platformName
        {
            get {return this._platformName;}
        }

        public ConnectedState connectedState
        {
            get {return this._connectedState;}
        }
    }

    /// <summary>
    /// Always reports Connected. userId and authKey are both set to the same hash, derived from the
    /// device identifier.
    /// </summary>
    private class AuthenticationDeviceID : Authenication
    {
        public AuthenticationDeviceID(bool prompt) : base(prompt)
        {
            this._platformName = "DeviceID";
        }
        public override void authenticate(Action<Authenication> callback)
        {
            this._connectedState = ConnectedState.Connected;

            string deviceId = SystemInfo.deviceUniqueIdentifier;
            // On WebGL a random identifier is made once and kept in PlayerPrefs, so later runs
            // reuse the same value instead of the system identifier.
            if (Application.platform == RuntimePlatform.WebGLPlayer)
            {
                if (PlayerPrefs.HasKey("webGL_fake_did"))
                {
                    deviceId = PlayerPrefs.GetString("webGL_fake_did");
                }
                else
                {
                    byte[] randomBytes = new byte[16];
                    using (System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create())
                    {
                        rng.GetBytes(randomBytes);
                    }
                    // Random bytes plus the current time, hashed, give the identifier stored for
                    // later runs.
                    deviceId = Helpers.MD5(BitConverter.ToString(randomBytes) + DateTime.Now.ToString());
                    PlayerPrefs.SetString("webGL_fake_did", deviceId);
                }
            }

            // Hashes the device id with two fixed suffixes, then hashes the two results together.
            // The same device id always yields the same hash.
            string hash = Helpers.MD5(Helpers.MD5(deviceId + "23r2r232rg") +
                                        Helpers.MD5(deviceId + "23r2"));


            this._userId = hash;
            this._authKey = hash;

            // Reports during authenticate, before it returns.
            callback.Invoke(this);
        }

    }

    /// <summary>
    /// The first call runs Social.localUser.Authenticate. The result is cached in static fields, so
    /// later instances in the same run copy it without logging in again. The token is the same
    /// value as the user id.
    /// </summary>
    private class AuthenicationGameCenter : Authenication
    {
        private static bool _Initialized = false;
        public static string _UserId;
        public static string _Token;
        public static ConnectedState _State;


        private Action<PublishingEngine.Authenication> _callback;

        public AuthenicationGameCenter(bool prompt) : base(prompt)
        {
            this._platformName = "GameCenter";
        }
        public override void authenticate(Action<PublishingEngine.Authenication> callback)
        {
            this._callback = callback;
            // Once a login attempt has finished, later instances reuse its result through send.
            if (AuthenicationGameCenter._Initialized)
            {
                this.send();
            }
            else
            {
                Social.localUser.Authenticate(this.afterAuth);
            }
        }
        private void afterAuth(bool success)
        {
            // Set on failure too, so a failed login is not retried by later engines in this run.
            AuthenicationGameCenter._Initialized = true;
            if (success)
            {
                AuthenicationGameCenter._UserId = Social.localUser.id;
                AuthenicationGameCenter._Token = Social.localUser.id;
                AuthenicationGameCenter._State = ConnectedState.Connected;
            }
            else
            {
                AuthenicationGameCenter._UserId = string.Empty;
                AuthenicationGameCenter._Token = string.Empty;
                AuthenicationGameCenter._State = ConnectedState.NotConnected;
            }
            this.send();
        }

        /// <summary>
        /// Copies the cached static result into this instance before reporting, which asDictionary
        /// needs.
        /// </summary>
        private void send()
        {
            this._connectedState = AuthenicationGameCenter._State;
            this._authKey = AuthenicationGameCenter._Token;
            this._userId = AuthenicationGameCenter._UserId;

            this._callback.Invoke(this);
        }
    }

    /// <summary>
    /// Requests a login from the hosting page through Application.ExternalCall. It waits for
    /// PublishingReceiver to pass the reply to onKongAuth, then caches the result statically like
    /// the other platform authenticators.
    /// </summary>
    public class AuthenticationKongregate : Authenication
    {
        private static bool _Initialized = false;
        public static string _UserId;
        public static string _Token;
        public static ConnectedState _State;

        public static PublishingEngine.Authenication.ConnectedState State
        {
            get{return AuthenticationKongregate._State;}
        }

        public static String UserId
        {
            get{return AuthenticationKongregate._UserId;}
        }

        private Action<PublishingEngine.Authenication> _callback;

        public AuthenticationKongregate(bool prompt) : base(prompt)
        {
            this._platformName = "Kongregate";
        }
        public override void authenticate(Action<PublishingEngine.Authenication> callback)
        {
            this._callback = callback;
            if (AuthenticationKongregate._Initialized)
            {
                this.send();
            }
            else
            {
                // The listener is set before the page call is made.
                PublishingReceiver.KongregateLoginListener = this.onKongAuth;
                Application.ExternalCall("sendKongregateAuth");
            }
        }
        /// <summary>
        /// The reply must contain userId and token keys, or the indexing throws. A userId of "0"
        /// counts as not connected, but its id and token are still stored.
        /// </summary>
        private void onKongAuth(Dictionary<string, object> login)
        {
            AuthenticationKongregate._Initialized = true;

            string userId = login["userId"].ToString();
            AuthenticationKongregate._UserId = userId;
            AuthenticationKongregate._Token = login["token"].ToString();
            AuthenticationKongregate._State = userId == "0" ? ConnectedState.NotConnected : ConnectedState.Connected;

            this.send();
        }

        private void send()
        {
            this._connectedState = AuthenticationKongregate._State;
            this._authKey = AuthenticationKongregate._Token;
            this._userId = AuthenticationKongregate._UserId;

            this._callback.Invoke(this);
        }
    }

    /// <summary>
    /// Checks Google Play services first. If they are missing, it caches a not-connected result
    /// without trying to log in; otherwise it activates the Play Games platform and logs in through
    /// Social.localUser. Either outcome is cached statically for later instances.
    /// </summary>
    private class AuthenticationGPGS : Authenication
    {
        private static bool _Initialized = false;
        public static string _UserId;
        public static string _Token;
        public static ConnectedState _State;


        private Action<PublishingEngine.Authenication> _callback;

        public AuthenticationGPGS(bool prompt) : base(prompt)
        {
            this._platformName = "GooglePlayGameServices";
        }
        public override void authenticate(Action<PublishingEngine.Authenication> callback)
        {
            this._callback = callback;
            if (AuthenticationGPGS._Initialized)
            {
                this.send();
            }
            else
            {

                // When services are unavailable, the result is cached as not connected and
                // _Initialized is set, so later engines skip the check too.
                if(!this.isPlayServicesAvailable())
                {
                    AuthenticationGPGS._Initialized = true;
                    AuthenticationGPGS._UserId = string.Empty;
                    AuthenticationGPGS._Token = string.Empty;
                    AuthenticationGPGS._State = ConnectedState.NotConnected;
                    this.send();
                }
                else
                {
                    // Builds a default client configuration, installs it and makes Play Games the
                    // active Social platform before Authenticate is called.
                    GooglePlayGames.BasicApi.PlayGamesClientConfiguration config = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder()
                            .Build();
                    GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
                    GooglePlayGames.PlayGamesPlatform.Activate();

                    Social.localUser.Authenticate(this.afterAuth);
                }
            }
        }

        /// <summary>
        /// Calls Android's GoogleApiAvailability through JNI for the current Unity activity; only
        /// result code 0 counts as available.
        /// </summary>
        public bool isPlayServicesAvailable()
        {
            AndroidJavaClass googleApiClass = new AndroidJavaClass("com.google.android.gms.common.GoogleApiAvailability");
            AndroidJavaObject googleApi = googleApiClass.CallStatic<AndroidJavaObject>("getInstance");
            AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

            int resultCode = googleApi.Call<int>("isGooglePlayServicesAvailable",currentActivity);
            bool hasServices = resultCode == 0;
            return hasServices;
        }

        private void afterAuth(bool success)
        {
            AuthenticationGPGS._Initialized = true;
            // A reported success with an empty user id is treated as a failure.
            if (success && !String.IsNullOrEmpty(Social.localUser.id))
            {
                AuthenticationGPGS._UserId = Social.localUser.id;
                AuthenticationGPGS._Token = Social.localUser.id;
                AuthenticationGPGS._State = ConnectedState.Connected;
            }
            else
            {
                AuthenticationGPGS._UserId = string.Empty;
                AuthenticationGPGS._Token = string.Empty;
                AuthenticationGPGS._State = ConnectedState.NotConnected;
            }
            this.send();
        }

        private void send()
        {
            this._connectedState = AuthenticationGPGS._State;
            this._authKey = AuthenticationGPGS._Token;
            this._userId = AuthenticationGPGS._UserId;

            this._callback.Invoke(this);
        }
    }
    
    /// <summary>
    /// Does not cache its result like the other platform authenticators; it checks the SDK's login
    /// state on every call. Without prompt it only reports an existing login. With prompt it logs
    /// in with public_profile if needed, then asks for read and then write permissions. Each
    /// permission step is skipped when already granted or when asked within the last seven days.
    /// </summary>
    public class AuthenticationFacebook : Authenication
    {
        private Action<PublishingEngine.Authenication> _callback;
        /// <summary>
        /// Static values that FacebookConnect reads; this class sets Connected to true on login and
        /// never sets it back to false.
        /// </summary>
        public static String UserId = null;
        public static bool Connected;

        public AuthenticationFacebook(bool prompt) : base(prompt)
        {
            this._platformName = "Facebook";
        }

        public override void authenticate(Action<PublishingEngine.Authenication> callback)
        {
            this._callback = callback;
            this.doit();
        }


        

        private void doit()
        {
            if (Facebook.Unity.FB.IsLoggedIn)
            {
                this._connectedState = ConnectedState.Connected;
                this._authKey = Facebook.Unity.AccessToken.CurrentAccessToken.TokenString;
                this._userId = Facebook.Unity.AccessToken.CurrentAccessToken.UserId;
                AuthenticationFacebook.UserId = this._userId;
                AuthenticationFacebook.Connected = true;

                // A prompting instance that is already logged in still goes on to the read and
                // write permission steps.
                if (this._prompt)
                {
                    this.obtainRead();
                }
                else
                {
                    this._callback.Invoke(this);
                }

            }
            else
            {
                if (this._prompt)
                {
                    this.obtainBasic();
                    
                }
                else
                {
                    // A non-prompting instance never opens a login dialog.
                    this._connectedState = ConnectedState.NotConnected;
                    this._callback.Invoke(this);
                    
                }
            }
        }
        

        private void obtainBasic()
        {
            Facebook.Unity.FB.LogInWithReadPermissions(new List<String> {"public_profile"} , this.afterBasic);
        }
        /// <summary>
        /// Login can be cancelled or fail; in that case the callback gets a not-connected result
        /// and the permission steps are skipped.
        /// </summary>
        private void afterBasic(Facebook.Unity.ILoginResult result)
        {
            if (Facebook.Unity.FB.IsLoggedIn)
            {
                this._connectedState = ConnectedState.Connected;
                this._authKey = Facebook.Unity.AccessToken.CurrentAccessToken.TokenString;
                this._userId = Facebook.Unity.AccessToken.CurrentAccessToken.UserId;
                AuthenticationFacebook.UserId = this._userId;
                AuthenticationFacebook.Connected = true;

                this.obtainRead();
            }
            else
            {
                this._connectedState = ConnectedState.NotConnected;
                this._callback.Invoke(this);
 
            }
        }

        private void obtainRead()
        {
            // Skips the read dialog if every configured read permission is granted or the last
            // read prompt was under seven days ago.
            if(hasReadPermissions() || recentlyPromptedForReadPermissions())
            {
               this.obtainWrite();
            }
            else
            {
                Facebook.Unity.FB.LogInWithReadPermissions(this.readPerms, this.afterObtainRead);
            }
        }

        private void afterObtainRead(Facebook.Unity.ILoginResult result)
        {
            // The time is saved whatever the result, so a declined dialog is not shown again for
            // seven days.
            PlayerPrefs.SetString("fb_last_read",DateTime.Now.ToString());
            this.obtainWrite();
        }

        /// <summary>
        /// Every configured permission must appear in the token's granted list. With an empty
        /// readPerms and a login it returns true; without a login it returns false.
        /// </summary>
        private bool hasReadPermissions()
        {
            if(Facebook.Unity.FB.IsLoggedIn)
            {
                foreach(String p in readPerms)
                {
                    bool matched = false;
                    foreach(String actual in Facebook.Unity.AccessToken.CurrentAccessToken.Permissions)
                    {
                        if(actual == p)
                        {
                            matched = true;
                            break;
                        }
                    }

                    if(!matched)
                    {
                        return false;
                    }
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// The stored time comes from DateTime.Now.ToString. If it fails to parse, the result is
        /// false and the dialog is shown again. Example: a time stored three days ago gives 3 &lt;
        /// 7.0, so true.
        /// </summary>
        private bool recentlyPromptedForReadPermissions()
        {
            if(!PlayerPrefs.HasKey("fb_last_read"))
            {
                return false;
            }

            String parse = PlayerPrefs.GetString("fb_last_read");
            DateTime storedDate;
            if(DateTime.TryParse(parse,out storedDate))
            {
                return (DateTime.Now - storedDate).TotalDays < 7.0;
            }

            return false;
        }

        private void obtainWrite()
        {
            // An empty write scope skips the write step entirely.
            if (writePerms.Length == 0 || hasWritePermissions() || recentlyPromptedForWritePermissions())
            {
                this.finish();
            }
            else
            {
                Facebook.Unity.FB.LogInWithPublishPermissions(writePerms, this.afterObtainWrite);
            }
        }

        private void afterObtainWrite(Facebook.Unity.ILoginResult result)
        {
            // Like the read step, it records the attempt time even when permission is refused.
            PlayerPrefs.SetString("fb_last_write",DateTime.Now.ToString());
            this.finish();
        }

        /// <summary>
        /// Same seven-day rule as recentlyPromptedForReadPermissions, using the fb_last_write key.
        /// </summary>
        private bool recentlyPromptedForWritePermissions()
        {
            if(!PlayerPrefs.HasKey("fb_last_write"))
            {
                return false;
            }

            String parse = PlayerPrefs.GetString("fb_last_write");
            DateTime storedDate;
            if(DateTime.TryParse(parse,out storedDate))
            {
                return (DateTime.Now - storedDate).TotalDays < 7.0;
            }

            return false;
        }

        /// <summary>
        /// Same matching rule as hasReadPermissions, applied to writePerms.
        /// </summary>
        private bool hasWritePermissions()
        {
            if(Facebook.Unity.FB.IsLoggedIn)
            {
                foreach(String p in writePerms)
                {
                    bool matched = false;
                    foreach(String actual in Facebook.Unity.AccessToken.CurrentAccessToken.Permissions)
                    {
                        if(actual == p)
                        {
                            matched = true;
                            break;
                        }
                    }

                    if(!matched)
                    {
                        return false;
                    }
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reports whether or not the permissions were granted; the connected state was set before
        /// the permission steps began.
        /// </summary>
        private void finish()
        {
            this._callback.Invoke(this);
        }



        /// <summary>
        /// Read from Config on every access.
        /// </summary>
        private String[] readPerms
        {
            get {return Config.FacebookScopeRead;}
        }

        private String[] writePerms
        {
            get {return Config.FacebookScopeWrite;}
        }
    }


    public enum AuthenticationPlatform
    {
        Facebook,
        GameCenter,
        GooglePlayGameServices,
        Kongregate,
        DeviceID
    }

    public enum AuthenticationProfile
    {
        Default,
        DeviceOnly,
        DeviceAndDistribution,
        DefaultWithKongAnon
    }

    public enum DistributionPlatform
    {
        GooglePlay, AppleAppStore, Kongregate, FacebookCanvas, Dev
    }

    public enum HardwarePlatform
    {
        iOS, Android, WebGL, Editor
    }

    /// <summary>
    /// Derived from the configured distribution platform, not from the running platform.
    /// </summary>
    public static HardwarePlatform currentHardwarePlatform
    {
        get{return DistributionHardwareMap[Config.DistributionPlatform];}
    }

    /// <summary>
    /// On WebGL only the part after the first '?' is checked. A URL with no '?' splits into one
    /// element and counts as FacebookCanvas; a query containing kongregate counts as Kongregate.
    /// </summary>
    public static DistributionPlatform DetectDistributionPlatform()
    {
        if(Application.platform == RuntimePlatform.Android)
        {
            return PublishingEngine.DistributionPlatform.GooglePlay;
        }
        else if(Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return PublishingEngine.DistributionPlatform.AppleAppStore;
        }
        else if(Application.platform == RuntimePlatform.WebGLPlayer)
        {
            string[] split = Application.absoluteURL.Split('?');
            if(split.Length >= 2 && split[1].Contains("kongregate"))
            {
                return PublishingEngine.DistributionPlatform.Kongregate;
            }
            else
            {
                return PublishingEngine.DistributionPlatform.FacebookCanvas;
            }

        }
        else
        {
            return PublishingEngine.DistributionPlatform.Dev;
        }
    }


    /// <summary>
    /// The count was set in promptAuthDone. The call that brings it to zero triggers allAuthDone
    /// exactly once.
    /// </summary>
    private void doneThread(Authenication auth)
    {
        this._threads--;
        if (this._threads == 0)
        {
            this.allAuthDone();
        }
    }

    /// <summary>
    /// Keys the payload by each authenticator's platformName, giving for example {"DeviceID":
    /// {isLoggedIn: 1, ...}, "Facebook": {isLoggedIn: 0}}, and sends it to the authority.
    /// </summary>
    private void allAuthDone()
    {
        Dictionary<string, object> authByPlatform = new Dictionary<string, object>();

        foreach (Authenication auth in this._authentications)
        {
            authByPlatform[auth.platformName] = auth.asDictionary();
        }

        this._authority.authenticate(authByPlatform, completeAuth);

    }

    /// <summary>
    /// Makes the new session the shared CurrentSession before passing it to the caller.
    /// </summary>
    private void completeAuth(Dictionary<string,object> parsed)
    {
        PublishingSession session = new PublishingSession(parsed);

        PublishingEngine.CurrentSession = session;

        this._callback.Invoke(session);
    }
}
