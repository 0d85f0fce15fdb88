/*
 * Defines one class per server call; each constructor builds a string-keyed post dictionary and
 * sends it at once through ServerRequest, so creating the object is the call. ServerCommand offers
 * two send paths: syncRequest always queues and wraps the caller's callback with an optional Unity
 * Analytics event, while softSyncRequest skips analytics but lets the command choose whether
 * authority events are sent and whether to bypass the queue. The analytics settings live in
 * protected fields that the wrapper reads when the response arrives, and the commands set them
 * before sending. A response code of 1 counts as success.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using Ralnorex.Paradigm;
using MiniJSON;
using System.Linq;

public class ServerBase {
    public ServerBase() {
    }

	/// <summary>
	/// Base for every command here; it keeps no request state, only the analytics mode and its
	/// data, which a subclass constructor fills before calling a send helper.
	/// </summary>
	public class ServerCommand {
		/// <summary>
		/// With this default no event is sent, so commands that never set the mode are not tracked.
		/// </summary>
		protected AutoAnalytics _autoAnalytics = AutoAnalytics.NotTracked;

        /// <summary>
        /// Keys let through in CommandAndDataSubsetOnSuccess mode; read when the response arrives,
        /// so they must be set by then.
        /// </summary>
        protected List<string> _analyticsSubsetKeys;
        protected Dictionary<string, object> _analyticsCustomData;
		
		/// <summary>
		/// Each mode fires only on code 1: the name alone, the name with posted fields, the name
		/// with a chosen subset of them, or the name with a dictionary the command builds.
		/// </summary>
		protected enum AutoAnalytics {
			NotTracked,
			CommandOnlyOnSuccess,
			CommandAndDataOnSuccess,
            CommandAndDataSubsetOnSuccess,
            CommandAndCustomDataOnSuccess
		}
		
        /// <summary>
        /// Sends with no analytics hook and no endpoint override; processing is on. Immediate sends
        /// skip the queue, so they neither wait for queued requests nor hold them up.
        /// </summary>
        protected void softSyncRequest( string method, Action<ServerRequest> callback = null, Dictionary<string, string> data = null, bool sendParadigmEvents = true, ServerRequest.SendBehaviour sendBehaviour = ServerRequest.SendBehaviour.InQueue ){
            new ServerRequest( method, callback, data, null, true, sendParadigmEvents, sendBehaviour );
        }
        
		/// <summary>
		/// Always queued with authority events on. The lambda captures this, so analytics reads the
		/// mode fields at response time and runs before the caller's callback.
		/// </summary>
		protected void syncRequest( string method, Action<ServerRequest> callback = null, Dictionary<string, string> data = null )
		{
			new ServerRequest( method, (ServerRequest s) =>{
				if( _autoAnalytics != AutoAnalytics.NotTracked ) analytics( s, method, data );
				if( callback != null ) callback(s);
			}, data );
		}
		
		private void analytics( ServerRequest s, string method, Dictionary<string, string> data )
		{
			// The modes are distinct values of one field, so at most one of these branches sends
			// an event.
			if( _autoAnalytics == AutoAnalytics.CommandOnlyOnSuccess
				&& s.code == 1
			){
				Analytics.CustomEvent( method );
			}
			
			if( _autoAnalytics == AutoAnalytics.CommandAndDataOnSuccess
				&& s.code == 1
			){
				// data is the same dictionary ServerRequest filled in run, so it also holds c,
				// auth, v and sig; auth, sig and v are dropped, leaving the command name under c
				// next to the caller's fields.
				Dictionary<string, object> objData = new Dictionary<string, object>();
				foreach( KeyValuePair<string, string> pair in data ){
					if( pair.Key.Equals("auth") 
						|| pair.Key.Equals("sig")
						|| pair.Key.Equals("v") 
					) continue;
					
					objData[pair.Key] = pair.Value;
				}
				Analytics.CustomEvent( method, objData );
			}
            
            if( _autoAnalytics == AutoAnalytics.CommandAndDataSubsetOnSuccess
                && s.code == 1
            ){
                Dictionary<string, object> objData = new Dictionary<string, object>();
                // A listed key that was not posted is simply not reported.
                foreach( KeyValuePair<string, string> pair in data ){
                    if( !_analyticsSubsetKeys.Contains( pair.Key ) ) continue;
                    objData[pair.Key] = pair.Value;
                }
                Analytics.CustomEvent( method, objData );
            }
            
            if( _autoAnalytics == AutoAnalytics.CommandAndCustomDataOnSuccess
                && s.code == 1
            ){
                // The event carries the command's own dictionary, independent of what was posted.
                Analytics.CustomEvent( method, _analyticsCustomData );
            }
		}
	}

    public class IAPProcess : ServerCommand {
        /// <summary>
        /// logOnly is "1" only when IAP server validation is configured as LogOnly, else "0". The
        /// analytics event carries the purchased type's name rather than the payload.
        /// </summary>
        public IAPProcess( string payload, int typeId, Action<ServerRequest> callback = null ){
            Dictionary<string, string> postData = new Dictionary<string, string>();
            postData["payload"] = payload;
            postData["typeId"] = typeId.ToString();
            postData["distro"] = Config.DistributionPlatform.ToString();
            // subGame is added only under the ManyToOne client-server relation.
            if( Config.ClientServerRelation == BootStrap.ClientServerRelation.ManyToOne ) postData["subGame"] = "com.ralnorexgames.gamestudio";
            postData["logOnly"] = (Config.IAPServerValidation == PublishingIAP.ServerValidation.LogOnly) ? "1" : "0";
            
            _autoAnalytics = AutoAnalytics.CommandAndCustomDataOnSuccess;
            _analyticsCustomData = new Dictionary<string, object>(){
                { "type", TypeSelect.Select( "iaps", typeId ).getString( "name" ) }
            };
            
            syncRequest( "IAPProcess", callback, postData );
        }
    }
    
    public class PELeaderboardsTop : ServerCommand {
        /// <summary>
        /// limit defaults to 50; both values are sent as decimal strings.
        /// </summary>
        public PELeaderboardsTop( int boardType, int limit = 50, Action<ServerRequest> callback = null ){
            Dictionary<string, string> postData = new Dictionary<string, string>();
            postData["boardType"] = boardType.ToString();
            postData["limit"] = limit.ToString();
            
            syncRequest( "PELeaderboardsTop", callback, postData );
        }
    }
    
    public class PEAchievementClaim : ServerCommand {
        private int _achievementId;
        
        private Action<ServerRequest> _callback;
        
        /// <summary>
        /// The id and callback are kept in fields so send can build the request after construction.
        /// </summary>
        public PEAchievementClaim( int achievementId, Action<ServerRequest> callback = null ){
            _achievementId = achievementId;
            _callback = callback;
            send();
        }
        
        /// <summary>
        /// The social report runs synchronously before the server request is queued, so the
        /// platform report does not wait on the server's answer.
        /// </summary>
        private void send(){
            Dictionary<string, string> postData = new Dictionary<string, string>();
            postData["achType"] = _achievementId.ToString();
            
            _autoAnalytics = AutoAnalytics.CommandAndCustomDataOnSuccess;
            _analyticsCustomData = new Dictionary<string, object>(){
                { "achievement", TypeSelect.Select( "achievements", _achievementId ).getString( "name" ) }
            };
            
            SocnetClaim( _achievementId );
            
            syncRequest( "PEAchievementClaim", _callback, postData );
        }
        
        /// <summary>
        /// Reports 100 percent progress for the row's platform id: gpgs_id on GooglePlay,
        /// appstore_id on AppleAppStore. A missing column returns early; on any other platform
        /// socnetId stays empty and nothing is reported. The completion result is ignored.
        /// </summary>
        public static void SocnetClaim( int achievementId ){
            string socnetId = string.Empty;
            TypeRow row = TypeSelect.Select("achievements", achievementId);
            
            if( Config.DistributionPlatform == PublishingEngine.DistributionPlatform.GooglePlay ){
                if( !row.ContainsKey( "gpgs_id" ) ) return;
                socnetId = row.getString( "gpgs_id" );
            }else if( Config.DistributionPlatform == PublishingEngine.DistributionPlatform.AppleAppStore ){
                if( !row.ContainsKey( "appstore_id" ) ) return;
                socnetId = row.getString( "appstore_id" );
            }
            
            if( socnetId != string.Empty ){
                Social.ReportProgress( socnetId, 100d, ( bool complete ) => { } );
            }
        }
    }
    
    public class MessagesRead : ServerCommand {
        /// <summary>
        /// Posts no fields of its own; ServerRequest adds c, auth, v and sig, so the method name
        /// alone selects the action.
        /// </summary>
        public MessagesRead( Action<ServerRequest> callback = null ){
            syncRequest( "MessagesRead", callback );
        }
    }
    
    public class MessageDelete : ServerCommand {
        public MessageDelete( int messageId, Action<ServerRequest> callback = null ){
            Dictionary<string, string> postData = new Dictionary<string, string>();
            postData["messageId"] = messageId.ToString();
            
            syncRequest( "MessageDelete", callback, postData );
        }
    }
    
    public class MessageOpenAttachment : ServerCommand {
        public MessageOpenAttachment( int messageId, Action<ServerRequest> callback = null ){
            Dictionary<string, string> postData = new Dictionary<string, string>();
            postData["messageId"] = messageId.ToString();
            
            syncRequest( "MessageOpenAttachment", callback, postData );
        }
    }
    
    public class ReferralScan : ServerCommand {
        public ReferralScan( Action<ServerRequest> callback = null ){
            // Like MessagesRead, only the fields ServerRequest adds are posted.
            syncRequest( "ReferralScan", callback );
        }
    }
    
    public class ReferralSet : ServerCommand {
        public ReferralSet( int who, Action<ServerRequest> callback = null ){
            // The event is named ReferralSet with no parameters, so who never reaches analytics.
            _autoAnalytics = AutoAnalytics.CommandOnlyOnSuccess;
            syncRequest( "ReferralSet", callback, new Dictionary<string, string>(){ { "who", who.ToString() } } );
        }
    }
    
    public class TypesGetCachable : ServerCommand {
        /// <summary>
        /// Each cacheMap entry becomes key_hash, its value turned into a string by concatenation,
        /// so a null value posts an empty string; {items: 42} posts items_hash=42.
        /// </summary>
        public TypesGetCachable( Dictionary<string, object> cacheMap, Action<ServerRequest> callback = null ){
            Dictionary<string, string> postData = new Dictionary<string, string>();
            foreach( KeyValuePair<string, object> pair in cacheMap ){
                postData[pair.Key + "_hash"] = pair.Value + string.Empty;
            }
            
            softSyncRequest( "TypesGetCachable", callback, postData, true, ServerRequest.SendBehaviour.InQueue );
        }
    }
    
    public class GetMe : ServerCommand {
        /// <summary>
        /// sendParadigmEvents decides whether the authority's event flag is flipped while this
        /// response is processed.
        /// </summary>
        public GetMe( Action<ServerRequest> callback, bool sendParadigmEvents = true ){
            Dictionary<string, string> postData = new Dictionary<string, string>();
            postData["distro"] = Config.DistributionPlatform.ToString();
            postData["lang"] = Stringuistics.CurrentLanguage();
            softSyncRequest( "GetMe", callback, postData, sendParadigmEvents, ServerRequest.SendBehaviour.InQueue );
        }
    }
    
    public class NotifSchedule : ServerCommand {
        /// <summary>
        /// params is posted as JSON only when notifParams is given; Immediate sending runs it now
        /// even while a queued request is in flight.
        /// </summary>
        public NotifSchedule( int notifTypeId, int sendTime, Dictionary<string, object> notifParams = null, Action<ServerRequest> callback = null ){
            Dictionary<string, string> postData = new Dictionary<string, string>();
            postData["notifTypeId"] = notifTypeId.ToString(); 
            postData["sendTime"] = sendTime.ToString(); 
            if( notifParams != null ) postData["params"] = Json.Serialize( notifParams );
            
            softSyncRequest( "NotifSchedule", callback, postData, true, ServerRequest.SendBehaviour.Immediate );
        }
    }
    
    public class NotifUnschedule : ServerCommand {
        /// <summary>
        /// Also Immediate, so scheduling and unscheduling are not held behind queued requests.
        /// </summary>
        public NotifUnschedule( string notifId, Action<ServerRequest> callback = null ){
            Dictionary<string, string> postData = new Dictionary<string, string>();
            postData["notifId"] = notifId.ToString(); 
            
            softSyncRequest( "NotifUnschedule", callback, postData, true, ServerRequest.SendBehaviour.Immediate );
        }
    }
    
    public class CloudSave : ServerCommand {
        /// <summary>
        /// When cloud save is off no request is made and the callback, if any, gets null, so
        /// callbacks must handle a null request. Otherwise the whole nativeData is posted as a JSON
        /// blob with the current cs_seq sequence and force (0 by default).
        /// </summary>
        public CloudSave( int force = 0, Action<ServerRequest> callback = null ){
            if( ParadigmWrite.CloudSaveEnabled ){
                int sequence = Game.Me.valInt( "cs_seq" );
                Dictionary<string, string> postData = new Dictionary<string, string>();
                postData["sequence"] = sequence.ToString();
                postData["blob"] = Json.Serialize( Game.Me.nativeData );
                postData["force"] = force.ToString();
                if( Config.ClientServerRelation == BootStrap.ClientServerRelation.ManyToOne ) postData["subGame"] = "com.ralnorexgames.gamestudio";
                
                softSyncRequest( "CloudSave",  callback, postData );
            }else if( callback != null ){
                callback( null );
            }
        }
    }
    
    public class CloudLoad : ServerCommand {
        private Action<ServerRequest> _callback;
        
        /// <summary>
        /// With no network the callback gets null at once and nothing is sent. callback is
        /// required: both this path and afterLoad call it without a null check.
        /// </summary>
        public CloudLoad( Action<ServerRequest> callback ){
            if( Application.internetReachability == NetworkReachability.NotReachable ){
                callback.Invoke(null);
                return;
            }
            
            _callback = callback;
            
            int sequence = Game.Me.valInt( "cs_seq" );
            Dictionary<string, string> postData = new Dictionary<string, string>();
            postData["sequence"] = sequence.ToString();
            if( Config.ClientServerRelation == BootStrap.ClientServerRelation.ManyToOne ) postData["subGame"] = "com.ralnorexgames.gamestudio";
            
            // afterLoad stands in for the caller's callback so the blob is applied before the
            // caller sees the response.
            softSyncRequest( "CloudLoad", afterLoad, postData, true, ServerRequest.SendBehaviour.InQueue );
        }
        
        /// <summary>
        /// On code 1 the blob field, a JSON string, is deserialized and replaces Game.Me.nativeData
        /// wholesale; a value that is not a JSON object leaves null through the as cast. The
        /// caller's callback runs on success and failure alike.
        /// </summary>
        private void afterLoad( ServerRequest request ){
            if( request.code == 1 ){
                Game.Me.nativeData = Json.Deserialize( request.parsed[ "blob" ].ToString() ) as Dictionary<string, object>;
            }
            
            _callback( request );
        }
    }
	
	public class SendSupportEmail : ServerCommand {
		/// <summary>
		/// name is always posted empty; platform, device name and app version come from the
		/// runtime.
		/// </summary>
		public SendSupportEmail( string title, string type, string message, string replyEmail, Action<ServerRequest> callback = null ){
			Dictionary<string, string> postData = new Dictionary<string, string>();
			postData["title"] = title;
			postData["type"] = type;
			postData["message"] = message;
			postData["replyEmail"] = replyEmail;
			postData["name"] = string.Empty;
			postData["platform"] = Application.platform.ToString();
			postData["device"] = SystemInfo.deviceName;
			postData["version"] = Config.Version;
			
			syncRequest( "SendSupportEmail", callback, postData );
		}
	}
    
    public class Null : ServerCommand {
        /// <summary>
        /// Posts only the fields ServerRequest adds; the callback receives the server's response.
        /// </summary>
        public Null( Action<ServerRequest> callback = null ){
            syncRequest( "Null", callback );
        }
    }

    public class VideoAdViewLog : ServerCommand {
        /// <summary>
        /// Queued with authority events on and no analytics.
        /// </summary>
        public VideoAdViewLog( string provider, Action<ServerRequest> callback = null ){
            Dictionary<string, string> postData = new Dictionary<string, string>();
            postData["provider"] = provider;
            postData["distro"] = Config.DistributionPlatform.ToString();
            
            softSyncRequest( "VideoAdViewLog", callback, postData, true, ServerRequest.SendBehaviour.InQueue );
        }
    }
    
    public class RatingSave : ServerCommand {
        private Action<ServerRequest> _callback;
        private int _rating;
        
        /// <summary>
        /// Keeps its arguments and sends from a private method; no analytics mode is set, so
        /// nothing is tracked.
        /// </summary>
        public RatingSave( int rating, Action<ServerRequest> callback = null ){
            _callback = callback;
            _rating = rating;
            sendRequest();
        }
        
        private void sendRequest()
        {
            Dictionary<string, string> postData = new Dictionary<string, string>();
            postData["rating"] = _rating.ToString();
            
            syncRequest( "RatingSave", _callback, postData );
        }
    }
    
    public class RatingShareTimeSave : ServerCommand {
        private Action<ServerRequest> _callback;
        private int _shareTime;
        
        /// <summary>
        /// Same pattern as RatingSave, posting shareTime.
        /// </summary>
        public RatingShareTimeSave( int shareTime, Action<ServerRequest> callback = null ){
            _callback = callback;
            _shareTime = shareTime;
            sendRequest();
        }
        
        private void sendRequest()
        {
            Dictionary<string, string> postData = new Dictionary<string, string>();
            postData["shareTime"] = _shareTime.ToString();
            
            syncRequest( "RatingShareTimeSave", _callback, postData );
        }
    }

    public class RatingNextPopupTimeSave : ServerCommand {
        private Action<ServerRequest> _callback;
        private int _nextPopupTime;
        private int _ratingDone;
        /// <summary>
        /// Same pattern, posting nextPopupTime and ratingDone together.
        /// </summary>
        public RatingNextPopupTimeSave( int nextPopupTime, int ratingDone, Action<ServerRequest> callback = null ){
            _callback = callback;
            _nextPopupTime = nextPopupTime;
            _ratingDone = ratingDone;
            sendRequest();
        }

        private void sendRequest()
        {
            Dictionary<string, string> postData = new Dictionary<string, string>();
            postData["nextPopupTime"] = _nextPopupTime.ToString();
            postData["ratingDone"] = _ratingDone.ToString();

            syncRequest( "RatingNextPopupTimeSave", _callback, postData );
        }
    }
}
