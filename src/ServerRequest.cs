/*
 * Sends one signed form to the game server and hands back the parsed JSON reply. Queued requests
 * run one at a time: the constructor enqueues, RUN_NEXT starts the head only when BUSY is false,
 * and done clears BUSY and starts the next; Immediate requests run at once and never touch BUSY.
 * run adds method, auth, version and signature fields before sending; done parses the reply,
 * applies server time and state instructions, then calls the callback. Network failures go to
 * SOCKET_ERROR_CALLBACK with run as the retry action.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
using Ralnorex.Paradigm;

public class ServerRequest {
	public string _method;
	private Action<ServerRequest> _callback;
	private Dictionary<string, string> _data;
	
	private WWW _www;
	private string _raw;
	private Dictionary<string, object> _parsed;

	private string _endpointOverride;
	private bool _process;
    
    /// <summary>
    /// True while a queued request is in flight; shared by all requests.
    /// </summary>
    public static bool BUSY = false;
    public static Queue<ServerRequest> QUEUE = new Queue<ServerRequest>();
    
    /// <summary>
    /// Both default handlers do nothing. SOCKET_ERROR_CALLBACK receives run, so a handler can
    /// resend the same request.
    /// </summary>
    public static Action<ServerRequest> OLD_VERSION_CALLBACK = new Action<ServerRequest>((ServerRequest x) => {});
    public static Action<Action> SOCKET_ERROR_CALLBACK = new Action<Action>((Action x) => {});
    
    private ServerRequest.SendBehaviour _sendBehaviour;
    
    private bool _sendParadigmEvents = true;
    
    public enum SendBehaviour {
        InQueue,
        Immediate
    }
    
    /// <summary>
    /// Called after each enqueue and after each queued response, so the queue drains one request at
    /// a time.
    /// </summary>
    public static void RUN_NEXT()
    {
        if( !BUSY && QUEUE.Count > 0 ){
            QUEUE.Dequeue().run();
        }
    }
	

	public ServerRequest( string method, Action<ServerRequest> callback = null, Dictionary<string, string> data = null, string endpointOverride = null, bool process = true, bool sendParadigmEvents = true, SendBehaviour sendBehaviour = SendBehaviour.InQueue ) {
		_method = method;
		_callback = callback;
        _sendBehaviour = sendBehaviour;
		// A given dictionary is kept, not copied, and run adds fields to it in place.
		if( data == null ) data = new Dictionary<string, string>();
		_data = data;
		_endpointOverride = endpointOverride;
		_process = process;
        _sendParadigmEvents = sendParadigmEvents;
        
        if( _sendBehaviour == SendBehaviour.Immediate ){
            run();
        } else {
            QUEUE.Enqueue(this);
            RUN_NEXT();
        }
	}
	
	private void run()
	{   
        if( _sendBehaviour == SendBehaviour.InQueue ){
            BUSY = true;
        }
        
		if( _data == null ) _data = new Dictionary<string, string>();
		// c, auth and v go in before makeSig so they are signed too.
		_data["c"] = _method;
		_data["auth"] = Paradigm.GetAuthority( Ralnorex.Paradigm.Paradigm.AuthorityType.Server ).auth;
		_data["v"] = Config.Version;
		_data["sig"] = makeSig();
		
		string endpoint = Config.ApiEndpoint;
		if( _endpointOverride != null ) endpoint = _endpointOverride;
		
		string url = endpoint;
		bool first = true;
		WWWForm form = new WWWForm();
		foreach( KeyValuePair<string, string> pair in _data ){
			form.AddField( pair.Key, pair.Value );
			url += ((first) ? "?" : "&") + pair.Key + "=" + Uri.EscapeDataString(pair.Value);
			first = false;
		}
		
        // With no network the error handler runs at once instead of sending.
        if( !networkAvailable() ){
            socketError();
        }else{
            Game.Singleton.Request( endpoint, form, done, socketError );
        }
		
	}
	
	/// <summary>
	/// Sorts the field names and joins each with its value (auth=x, c=Null, v=1 gives
	/// "authxcNullv1"), hashes that with a fixed suffix, hashes the result with a fixed prefix, and
	/// keeps the first 8 characters.
	/// </summary>
	private string makeSig()
	{
		List<string> keys = new List<string>();
		foreach( KeyValuePair<string, string> pair in _data ){
			// A retried run still holds the sig of the one before, which is not signed.
			if( pair.Key != "sig" ) keys.Add(pair.Key);
		}
        keys.Sort();
	
        string dataString = string.Empty;
        foreach( string key in keys ){
            dataString += key + _data[key];
        }
		
		dataString = Helpers.MD5( "int" + Helpers.MD5( dataString + "string" ) ); 
		return dataString.Substring(0,8);
	}

    private void socketError(){
		SOCKET_ERROR_CALLBACK( run );
    }
    
    private bool networkAvailable(){
        return Application.internetReachability != NetworkReachability.NotReachable;
    }
    
	private void done( WWW www )
	{
        bool eventsChanged = false;
        // SEND_EVENTS is set to this request's choice while the reply is processed and flipped
        // back after ProcessResponse.
        if( ParadigmAuthority.SEND_EVENTS != _sendParadigmEvents ){
            eventsChanged = true;
            ParadigmAuthority.SEND_EVENTS = !ParadigmAuthority.SEND_EVENTS;
        }
        
		_www = www;
		// A transport error returns before the callback and before BUSY is cleared, so the queue
		// waits for the retried run to finish.
		if( _www.error != null )
        {
            socketError();
            return;
        }
		
		_raw = www.text;
		
		try {
			_parsed = Json.Deserialize( _raw ) as Dictionary<string, object>;

            // The request's callback is not called for an old_version reply.
            if( _parsed.ContainsKey( "old_version" ) ){
                OLD_VERSION_CALLBACK( this );
                return;
            }
			
			// Server time is taken only when the default authority is the server one.
			if( _parsed.ContainsKey( "time" ) && Paradigm.DefaultAuthority is ParadigmAuthorityServer ){
                ServerTime.set( Convert.ToInt64( _parsed["time"] ) );
			}
			
			if( _process ){
				ProcessResponse( _parsed );
			}

            if( eventsChanged ) ParadigmAuthority.SEND_EVENTS = !ParadigmAuthority.SEND_EVENTS;
		}catch( Exception ex ){
			// A parse failure is logged and the callback still runs, with parsed possibly null.
			Debug.LogError( "Error parsing server response: " + ex.Message );
		}
		
		if( _callback != null ){
            try {
                _callback(this);
            } catch( Exception ex ){
                Debug.Log( "EXCEPTION: " + ex.Message );
                Debug.LogError( ex.StackTrace );
            }
        }
		
        // Only queued requests clear BUSY and start the next.
        if( _sendBehaviour == SendBehaviour.InQueue ){
            BUSY = false;
            RUN_NEXT();
        }
	}
	
	/// <summary>
	/// Applies the ins entries in order; each entry's "0" field names the instruction (update,
	/// TypeSet, ObjDef or delete), which goes to the server authority, and others are only logged.
	/// </summary>
	public static void ProcessResponse( Dictionary<string, object> response )
	{
		if( response.ContainsKey( "ins" ) ){
			List<object> ins = response["ins"] as List<object>;
			for( int i=0; i<ins.Count; i++ ){
				Dictionary<string, object> dict = ins[i] as Dictionary<string, object>;
				if( (dict["0"] as string) == "update" ){
					ParadigmAuthorityServer.Singleton.update( dict["meta"] as Dictionary<string, object>, dict["data"] as Dictionary<string, object> );
				}else if( (dict["0"] as string) == "TypeSet" ){
                    Paradigm.GetAuthority(Ralnorex.Paradigm.Paradigm.AuthorityType.Server).typeSelect.register( dict["table"] as string, new TypeTable( dict["table"] as string, dict["data"] as Dictionary<string, object>, string.Empty ) );
                }else if( (dict["0"] as string) == "ObjDef" ){
                    ParadigmAuthorityServer.Singleton.addDef( dict["object"] as string, dict["rowSets"] as Dictionary<string, object> );
                }else if( (dict["0"] as string) == "delete" ){
					ParadigmAuthorityServer.Singleton.delete( dict["meta"] as Dictionary<string, object> ); 
				}else{
					Debug.Log( "Instruction unknown " + dict["0"] );
				}
			}
		}
	}
	
	public Dictionary<string, object> parsed {
		get {
			return _parsed;
		}
	}
	
	/// <summary>
	/// The commands compare this to 1 for success.
	/// </summary>
	public int code {
		get {
			return Convert.ToInt32( _parsed["code"] );
		}
	}

	public string raw {
		get {
			return _raw;
		}
	}
}
