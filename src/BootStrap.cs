/*
 * Runs the game's startup as a queue of layers, each of which starts operations such as
 * authentication, type data, strings, cloud load and store setup. doNext dequeues one layer at a
 * time, and that layer starts all of its operations at once. Each operation reports back through
 * endThread, which also updates the shared active-operation list that listeners watch. A normal
 * layer moves on only after all its operations have ended, while a synchronous layer moves on as
 * soon as it has started them. The ready callback fires when the queue is empty, and Complete
 * becomes true only once every layer has counted down.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Ralnorex.Paradigm;
using static PublishingEngine;

public class BootStrap
{
	public enum InternetRequirement {Optional,Required}

	public enum ClientServerRelation {OneToOne,ManyToOne}
	
	/// <summary>
	/// Groups operations that run side by side. Each operation method ends with exactly one
	/// endThread call, either directly or from its completion callback; that call is what lets the
	/// layer report back.
	/// </summary>
	public class BootStrapLayer 
	{	
		public enum Operation {ServerAuthorityAuth,
								DeviceAuthorityAuth,
								GetTypes,
								GetStringuistics,
								CloudLoad,
								GetMe,
								SubmitLeaderBoards,
								IAPInitialize,
								GetLocalTypes,
								OneSignal,
								SoundInit,
								VideoAds
								}
		
		private bool _syncronous;
		private Queue<Operation> _operations = new Queue<Operation>();
		private Action _callback;
		private int _threads;
		private Action _asyncronousCallback;
        private BootStrap _bootStrap;
		
		public BootStrapLayer(BootStrap bootStrap,bool syncronous=false) {
            _bootStrap = bootStrap;
			_syncronous = syncronous;
		}
		
		public void addOperation(Operation o) {
			_operations.Enqueue(o);
		}
		
		public bool syncronous {
			get {return _syncronous;}
		}
		
		/// <summary>
		/// The count is set before any operation starts because some, such as VideoAds or
		/// IAPInitialize, end inside doOperation itself. If every operation ends that way, the
		/// count reaches zero inside this loop. A synchronous layer calls the next-step callback
		/// right after starting its operations, so the bootstrap proceeds while they still run.
		/// </summary>
		public void run(Action callback,Action asyncronousCallback) {
		
			_callback = callback;
			_asyncronousCallback = asyncronousCallback;
			_threads = _operations.Count;
			foreach(Operation o in _operations) {
				doOperation(o);
			}
			if(_syncronous) _callback();
		}
		
		/// <summary>
		/// When the last operation ends, a normal layer first advances the bootstrap and then
		/// reports its async completion. A synchronous layer already advanced in run, so here it
		/// reports only the async completion.
		/// </summary>
		private void endThread(Operation o) {
            _bootStrap.removeActiveOperation(o);
			_threads--;
			if(_threads == 0) {
				if(!_syncronous) _callback();
				_asyncronousCallback();
			}
		}
		
		private void doOperation(Operation o) {
            _bootStrap.addActiveOperation(o);
			if(o == Operation.CloudLoad) {
				cloadLoad();
			} else if(o == Operation.DeviceAuthorityAuth) {
				deviceAuth();
			} else if(o == Operation.GetMe) {
				getMe();
			} else if(o == Operation.GetStringuistics) {
				getStrings();
			} else if(o == Operation.GetTypes) {
				getTypes();
			} else if(o == Operation.ServerAuthorityAuth) {
				serverAuth();
			} else if(o == Operation.SubmitLeaderBoards) {
				leaderboards();
			} else if(o == Operation.IAPInitialize) {
				iapInit();
			} else if(o == Operation.GetLocalTypes) {
				getLocalTypes();
			} else if(o == Operation.OneSignal) {
				oneSignal();
			} else if (o == BootStrap.BootStrapLayer.Operation.VideoAds)
            {
               videoAds();
            }
        }

        private void videoAds()
        {
            VideoAds.Initialize();
            endThread(Operation.VideoAds);
        }

        private void oneSignal()
        {
            PublishingEngineKeyTracker.OneSignalSetup();
        	endThread(Operation.OneSignal);
        }
        
        private void getLocalTypes()
        {
        	LocalTypeDataLoader.LoadLocal(afterLocalTypeData,"localTypeData");
        }
        
        private void afterLocalTypeData()
        {
        	
        	setAllowableLanguages();
        	endThread(Operation.GetLocalTypes);
        }
		
		private void iapInit() {
			PublishingIAP.Initialize();
			endThread(Operation.IAPInitialize);
		}
		
		private void leaderboards() {
			PublishingLeaderboards.Submit();
			endThread(Operation.SubmitLeaderBoards);
		}
		
		/// <summary>
		/// With no connection, the operation ends at once without authenticating. Only the default
		/// authority's callback copies the session into Config and loads Game.Me. begin sets Device
		/// as the default, so this server path normally ends without touching either.
		/// </summary>
		private void serverAuth() {
			if(Application.internetReachability == NetworkReachability.NotReachable) {
				endThread(Operation.ServerAuthorityAuth);
			} else if(Config.DefaultAuthorityType == Paradigm.AuthorityType.Server) {
				Paradigm.GetAuthority(Paradigm.AuthorityType.Server).authenticate(afterServerAuthDefault);
			} else {
				Paradigm.GetAuthority(Paradigm.AuthorityType.Server).authenticate(afterServerAuth);
			}
		}
		
		private void afterServerAuthDefault(PublishingSession session) {
			Config.UserID = session.userId;
			Config.Auth = session.auth;
			Game.Me = Paradigm.DefaultAuthority.get(Config.UserID,"user") as User;
			afterServerAuth(session);
		}
		
		private void afterServerAuth(PublishingSession session) {
			endThread(Operation.ServerAuthorityAuth);
		}
		
		/// <summary>
		/// Unlike serverAuth, there is no reachability check here, so ending depends on the device
		/// authority calling back.
		/// </summary>
		private void deviceAuth() {
			if(Config.DefaultAuthorityType == Paradigm.AuthorityType.Device) {
				Paradigm.GetAuthority(Paradigm.AuthorityType.Device).authenticate(afterDeviceAuthDefault);
			} else {
				Paradigm.GetAuthority(Paradigm.AuthorityType.Device).authenticate(afterDeviceAuth);
			}
		}
		
		private void afterDeviceAuthDefault(PublishingSession session) {
			Config.UserID = session.userId;
			Config.Auth = session.auth;
			Game.Me = Paradigm.DefaultAuthority.get(Config.UserID,"user") as User;
			afterDeviceAuth(session);
		}
		
		private void afterDeviceAuth(PublishingSession session) {
			endThread(Operation.DeviceAuthorityAuth);
		}
		

		
		private void getTypes() {
			new TypeDataLoader(afterTypeData);
		}
		
		private void afterTypeData()  {
			setAllowableLanguages();
			endThread(Operation.GetTypes);
		}
		
		/// <summary>
		/// When no default strings URL is configured, the operation ends immediately. Otherwise the
		/// default language and the allowed list are set before the asynchronous load starts.
		/// </summary>
		private void getStrings()  {
			if(Stringuistics.DefaultURL == String.Empty) endThread(Operation.GetStringuistics);
			else {
				Stringuistics.DefaultLanguage = "en";
				setAllowableLanguages(); //This is here just so it doesn't try to use English first then change over.
				Stringuistics.Initiate(Stringuistics.DefaultURL,afterStringuistics);
			}
		}
		
		private void afterStringuistics() {
			endThread(Operation.GetStringuistics);
		}
		
		/// <summary>
		/// English is always allowed. Each row of a loaded languages table adds its code unless
		/// active or enabled is present and 0, or the code is already listed. Without the table,
		/// only English remains.
		/// </summary>
		private void setAllowableLanguages() {
			List<string> allowed = new List<string>(){"en"};
			if(TypeSelect.DefaultTypeSelect.tableList.Contains("languages")) {
				foreach(TypeRow tr in TypeSelect.Select("languages")) {
					if(tr.ContainsKey("active") && tr.getInt("active") == 0) continue;
					if(tr.ContainsKey("enabled") && tr.getInt("enabled") == 0) continue;
					if(allowed.Contains(tr.getString("code"))) continue;
					allowed.Add(tr.getString("code"));
				}
			}

			Stringuistics.AllowableLanguages = allowed.ToArray();
		}
		
		private void getMe() {
			// As with server auth and cloud load, no connection skips the request so the layer ends.
			if(Application.internetReachability == NetworkReachability.NotReachable) endThread(Operation.GetMe);
			else new ServerBase.GetMe(afterGetMe,true);
		}
		
		private void afterGetMe(ServerRequest request) {
			endThread(Operation.GetMe);
		}
		
		/// <summary>
		/// With cloud save off, the operation ends immediately instead of sending a server request.
		/// </summary>
		private void cloadLoad() {
			if(ParadigmWrite.CloudSaveEnabled) new ServerBase.CloudLoad(afterCloudLoad);
			else endThread(Operation.CloudLoad);
		}
		
		private void afterCloudLoad(ServerRequest request) {
			endThread(Operation.CloudLoad);
		}
		
	}

    private static BootStrap _Singleton;

    private Action _ready;
    private SharedLoading _loading;
    private int _threads;
    private Queue<BootStrapLayer> _layers = new Queue<BootStrapLayer>();
    private List<BootStrap.BootStrapLayer.Operation> _activeOperations = new List<BootStrap.BootStrapLayer.Operation>();

    /// <summary>
    /// Registers itself as the singleton, keeps the screen awake and the app running in the
    /// background, then starts the sequence right away.
    /// </summary>
    public BootStrap(Action ready)
    {
        _Singleton = this;
        _ready = ready;
        _loading = SharedLoading.Make();
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        Application.runInBackground = true;

        //Make sure that device keeps device online even if browser is prematurely closed
        if(Application.platform == RuntimePlatform.WebGLPlayer) {
            // On WebGL, hooks the page's unload event so that it sends OnApplicationQuit to the
            // object named Game.
            Application.ExternalEval("function OnApplicationQuit() { SendMessage('Game', 'OnApplicationQuit', ''); return true;  } window.onbeforeunload = OnApplicationQuit;"); 
        }
        begin();
    }

    private static bool _Complete = false;

    public static event Action OnBegin;
    public static event Action OnLayerComplete;
    public static event Action OnComplete;
    public static event Action<List<BootStrap.BootStrapLayer.Operation>> OnOperationsChanged;

    public static bool Complete
    {
        get
        {
            return _Complete;
        }
    }

    public static BootStrap Singleton
    {
        get
        {
            return _Singleton;
        }
    }

	public int layerCount {
		get {return _layers.Count;}
	}

    /// <summary>
    /// Sets the engine configuration first, since operations such as the auth steps read Config,
    /// then builds the five layers in order. GetTypes sits in a layer before GetStringuistics so
    /// that setAllowableLanguages can see the languages table when strings load.
    /// </summary>
    private void begin()
    {

        //Tell the engine about how to do things
        Config.IAPServerValidation = PublishingIAP.ServerValidation.Full;
        Config.AuthenticationProfile = AuthenticationProfile.DefaultWithKongAnon;
        Config.DefaultAuthorityType = Paradigm.AuthorityType.Device;
        Config.DefaultTypeDataAuthority = TypeSelect.TypeDataAuthority.Server;
        Config.CloudSave = ParadigmWrite.CloudSave.Enabled;
        Config.ClientServerRelation = ClientServerRelation.OneToOne;
        Config.InternetRequirement = InternetRequirement.Optional;

        //Trying to keep operations in the layers dictionary that are likely to not be dependent on requiring network availability

        BootStrapLayer bootStrapLayer = new BootStrapLayer(this);
        bootStrapLayer.addOperation(BootStrapLayer.Operation.DeviceAuthorityAuth);
        bootStrapLayer.addOperation(BootStrapLayer.Operation.VideoAds);
        _layers.Enqueue(bootStrapLayer);

        bootStrapLayer = new BootStrapLayer(this);
        bootStrapLayer.addOperation(BootStrapLayer.Operation.GetTypes);
        _layers.Enqueue(bootStrapLayer);

        bootStrapLayer = new BootStrapLayer(this);
        bootStrapLayer.addOperation(BootStrapLayer.Operation.ServerAuthorityAuth);
        _layers.Enqueue(bootStrapLayer);

        bootStrapLayer = new BootStrapLayer(this);
        bootStrapLayer.addOperation(BootStrapLayer.Operation.GetStringuistics);
        bootStrapLayer.addOperation(BootStrapLayer.Operation.CloudLoad);
        _layers.Enqueue(bootStrapLayer);

        // The final layer is synchronous, so the ready callback runs as soon as GetMe,
        // SubmitLeaderBoards and IAPInitialize have started, even while GetMe may still be waiting
        // on the server.
        bootStrapLayer = new BootStrapLayer(this,true);
        bootStrapLayer.addOperation(BootStrapLayer.Operation.GetMe);
        bootStrapLayer.addOperation(BootStrapLayer.Operation.SubmitLeaderBoards);
        bootStrapLayer.addOperation(BootStrapLayer.Operation.IAPInitialize);
        _layers.Enqueue(bootStrapLayer);
       
        // One count per layer, so five here. Each layer's async completion takes one off, and
        // OnComplete fires when the count reaches zero.
        _threads = _layers.Count;
        

        if (OnBegin != null)
        {
            OnBegin();
        }


        getStarted();

    }
	

    /// <summary>
    /// Installs the socket error handler before any request goes out. Only when internet is
    /// required and unreachable does it show a connection modal that retries this method; with the
    /// Optional setting from begin, it goes straight to doNext.
    /// </summary>
    private void getStarted()
    {
        ServerRequest.SOCKET_ERROR_CALLBACK = socketError;
        if(Config.InternetRequirement == InternetRequirement.Required && Application.internetReachability == NetworkReachability.NotReachable) {
            ModalConnectionError.Make(getStarted);
        }else {
            doNext();
        }
    }

    /// <summary>
    /// When internet is optional, the retry action is dropped and nothing is shown, so the failed
    /// request is not retried from here.
    /// </summary>
    private void socketError(Action retry)
    {
        if(Config.InternetRequirement == InternetRequirement.Required) {
            ModalConnectionError.Make(retry);
        }
        else {
            //chugg on
        }
    }

	public List<BootStrapLayer.Operation> activeOperations {
		get {return _activeOperations;}
	}

    /// <summary>
    /// Listeners receive the live list itself, so they also see every later change to it.
    /// </summary>
    public void addActiveOperation(BootStrapLayer.Operation o)
    {
        _activeOperations.Add(o);
        if(OnOperationsChanged != null) OnOperationsChanged(_activeOperations);
    }

    public void removeActiveOperation(BootStrapLayer.Operation o)
    {
        _activeOperations.Remove(o);
        if (OnOperationsChanged != null) OnOperationsChanged(_activeOperations);
    }

    /// <summary>
    /// OnLayerComplete is raised before each layer starts, including the first. Once the queue is
    /// empty, this disposes the shared loading object and calls ready, which can happen before the
    /// last synchronous layer's operations finish.
    /// </summary>
    private void doNext()
    {

        if (_layers.Count == 0)
        {
            _loading.dispose();
            _ready();
        }
        else
        {
            if (OnLayerComplete != null)
            {
                OnLayerComplete();
            }
            _layers.Dequeue().run(afterLayer, afterLayerAsync);

        }
    }

    private void afterLayer()
    {
        doNext();
    }

    /// <summary>
    /// Counts layers rather than operations: each layer calls this once, after all its operations
    /// end. So Complete turns true only when every layer, including the synchronous last one, has
    /// finished.
    /// </summary>
    private void afterLayerAsync()
    {
        _threads--;
        if (_threads == 0)
        {
            _Complete = true;
            if (OnComplete != null)
            {
                OnComplete();
            }
        }
    }

    public enum Profile {Profile1,Profile2,Profile3,Profile4,Development};
}
