/*
 * Keeps one lazily created authority per AuthorityType, built by reflection from a fixed type map.
 * It forwards application quit and pause to every authority created so far. The Authority property
 * only reads and writes the static field, while DefaultAuthority resolves through
 * Config.DefaultAuthorityType instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Ralnorex.Paradigm {
	public class Paradigm {
		public enum AuthorityType {
			Server,
			Device,
		}

		public static AuthorityType _Authority = AuthorityType.Server;

		private static Dictionary<AuthorityType, Type> _AuthorityTypeMap = new Dictionary<AuthorityType, Type> {
			{AuthorityType.Server,      typeof(ParadigmAuthorityServer)},
			{AuthorityType.Device,      typeof(ParadigmAuthorityDevice)},
		};

		private static Dictionary<AuthorityType, ParadigmAuthority> _Authorities = new Dictionary<AuthorityType, ParadigmAuthority>();

		public static AuthorityType Authority {
			get { return _Authority;}
			set { _Authority = value; }
		}

		public static ParadigmAuthority GetAuthority(AuthorityType authorityType) {
			ParadigmAuthority result;
			// TryGetValue leaves result null on a miss, so the first request creates and caches
			// the instance and later requests return that same object.
			_Authorities.TryGetValue(authorityType, out result);
			if (result == null) {
				Type type = _AuthorityTypeMap[authorityType];
				result = (ParadigmAuthority)Activator.CreateInstance(type);
				_Authorities[authorityType] = result;
			}
			return result;
		}

		/// <summary>
		/// This is true only once GetAuthority has created that authority.
		/// </summary>
		public static bool UsesAuthority(AuthorityType type) {
			return _Authorities.ContainsKey(type);
		}

		public static ParadigmAuthority DefaultAuthority {
			get {return GetAuthority(Config.DefaultAuthorityType);}
		}

		public static void OnApplicationQuit() {
			foreach (ParadigmAuthority authority in _Authorities.Values) {
				authority.OnApplicationQuit();
			}
		}

        internal static void OnApplicationPause()
        {
            foreach (ParadigmAuthority authority in _Authorities.Values)
            {
                authority.OnApplicationPause();
            }
        }
    }
}
