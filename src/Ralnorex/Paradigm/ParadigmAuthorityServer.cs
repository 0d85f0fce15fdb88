/*
 * Server-side authority: sign-in sends the credentials to the configured auth endpoint, and the
 * reply supplies the user id and auth token.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MiniJSON;

namespace Ralnorex.Paradigm {
    public class ParadigmAuthorityServer : ParadigmAuthority{
        public static ParadigmAuthorityServer Singleton {
            // The cast throws InvalidCastException if the registered server authority is of
            // another class.
            get { return (ParadigmAuthorityServer)Paradigm.GetAuthority(Paradigm.AuthorityType.Server); }
        }

        public override User me {
            // Resolves through the cache each time; null before sign-in.
            get { return _userId == null ? null : get(_userId, "user") as User; }
        }

        private string _userId;
        private bool _gotDef;


        public override void authenticate(Dictionary<string, object> credentials, Action<Dictionary<string, object>> callback) {     
            // The credentials are sent as a single payload field holding the Base64 form of their
            // JSON.
            string cred = Json.Serialize(credentials);
            string encodedBase64 = Helpers.Base64Encode(cred);

            new ServerRequest(
                string.Empty,
                delegate(ServerRequest request) {
                    afterAuth(request, callback);
                },
                new Dictionary<string, string>() { 
                    { "payload", encodedBase64 } 
                },
                Config.AuthEndpoint,
                false,
                true,
                ServerRequest.SendBehaviour.InQueue
            );
            
        }

        /// <summary>
        /// Expects userId and auth in the parsed reply; if either key is missing, the lookup throws
        /// before the callback runs. The callback receives the whole parsed reply, and a
        /// PublishingEngineKeyTracker is created only after the callback returns.
        /// </summary>
        private void afterAuth(ServerRequest request, Action<Dictionary<string, object>> callback) {
            _userId = request.parsed["userId"].ToString();
            auth = request.parsed["auth"].ToString();

            callback(request.parsed);
            new PublishingEngineKeyTracker();
        }

        public override void addDef(string type, Dictionary<string, object> def) {
            base.addDef(type, def);
            _gotDef = true;
        }
   }
}
