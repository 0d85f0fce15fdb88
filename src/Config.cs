/*
 * Holds app-wide constants and static settings: hosts, identifiers, endpoints, authority and
 * validation modes, and the type maps used to build cost objects and cast row columns. It also
 * holds the per-user table definitions as JSON. DistributionPlatform is detected once from the
 * Unity runtime platform and cached. HardwarePlatform is derived from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using Ralnorex.Paradigm;
using ParadigmWrite = Ralnorex.Paradigm.ParadigmWrite;
using static PublishingEngine;

public class Config
{
	public const bool DevMode = false;
	public const bool Verbose = false;
	public const string Version = "1.1.8";
	public const string VersionBuild = "";

	public const string DevHostName = "dev.game-server.example";
	public const string LiveHostName = "game-server.example";

	public const string AppName = "Game Studio Trillionaire";
	public const string AppPackage = "com.example.gamestudio";

	public const string StringuisticsEndpoint = "https://stringuistics.io/api/5/YOUR_STRINGUISTICS_KEY";

	public const string GcmAppNumber = "YOUR_GCM_SENDER_ID";

	public const string OneSignalAppId = "YOUR_ONESIGNAL_APP_ID";

	public const string AppStoreId = "YOUR_APP_STORE_ID";

	public const string Stringuistics_LocalTypeData_Group = "";

	public const global::BootStrap.Profile BootStrapProfile = global::BootStrap.Profile.Development;

	public static Paradigm.AuthorityType DefaultAuthorityType = Paradigm.AuthorityType.Device;
	public static global::PublishingEngine.AuthenticationProfile AuthenticationProfile = PublishingEngine.AuthenticationProfile.Default;
	public static global::PublishingIAP.ServerValidation IAPServerValidation = PublishingIAP.ServerValidation.Full;
	public static TypeSelect.TypeDataAuthority DefaultTypeDataAuthority = TypeSelect.TypeDataAuthority.Server;
	public static global::BootStrap.ClientServerRelation ClientServerRelation = global::BootStrap.ClientServerRelation.OneToOne;
	public static global::BootStrap.InternetRequirement InternetRequirement = global::BootStrap.InternetRequirement.Optional;
	/// <summary>
	/// Maps cost keywords to open generic types, which still need a type argument before they can
	/// be used.
	/// </summary>
	public static Dictionary<string, Type> CostMLMap = new Dictionary<string, Type> {
		{"currency",typeof(CostMLCurrency<>)},
		{"row",typeof(CostMLRow<>)},
		{"rowSet",typeof(CostMLRowSet<>)}
	};

	/// <summary>
	/// Each key inside "user" names a table, and its array lists that table's key columns. For
	/// example, boosts are keyed by profile and type, and users has no key columns.
	/// </summary>
	public static string DeviceAuthorityObjectDefs = @"
    {
		""user"": {
			""achievement_groups"": [""profile"",""type""],
			""users"": [],
			""profiles"": [""id""],
			""boosts"": [""profile"", ""type""],
			""games"": [""profile"", ""type""],
			""currencies"": [""type"", ""rarity""],
			""stats"": [""tag""],
            ""ipos"": [""profile"",""type""],
            ""adventurers"":[""profile"",""type""],
            ""personal"":[],
            ""call_events"":[""type""],
            ""referral_rewards"":[""id""],
            ""achievements"":[""type""]
        }
	}";

	/// <summary>
	/// Lists the columns of these tables that are held as BigInteger instead of their default type.
	/// </summary>
	public static Dictionary<string, Dictionary<string, Type>> ParadigmRowCastingMap = new Dictionary<string, Dictionary<string, Type>>()
	{
		{"currencies",new Dictionary<string,Type>()
			{ { "amount", typeof(BigInteger) }
		} },
		{"games",new Dictionary<string,Type>()
	{
		{"dps_base",typeof(BigInteger)},
		{"dst_base",typeof(BigInteger)},
		{"dps_incr",typeof(BigInteger)}
	} },
{"ipos",new Dictionary<string,Type>
	{
		{"dps",typeof(BigInteger) }
	} }
	};

	/// <summary>
	/// Maps the "user" object name to the User class.
	/// </summary>
	public static Dictionary<string, Type> ParadigmObjectMap = new Dictionary<string, Type>()
	{
		{"user",typeof(User) }
	};
	public static ParadigmWrite.CloudSave CloudSave = ParadigmWrite.CloudSave.Disabled;


	private static PublishingEngine.DistributionPlatform _DistributionPlatform = PublishingEngine.DistributionPlatform.Dev;
	/// <summary>
	/// This flag stops detection from running again, even on a platform that matches no branch.
	/// </summary>
	private static bool _DistributionPlatformSet = false;
	public static PublishingEngine.DistributionPlatform DistributionPlatform
	{
		get
		{
			// Android and iPhone map directly. WebGL inspects the page URL. Any other platform
			// keeps the Dev default.
			if(!_DistributionPlatformSet)
			{
				_DistributionPlatformSet = true;
				if(Application.platform == RuntimePlatform.Android)
					_DistributionPlatform = DistributionPlatform.GooglePlay;
				else if(Application.platform == RuntimePlatform.IPhonePlayer)
					_DistributionPlatform = DistributionPlatform.AppleAppStore;
				else if(Application.platform == RuntimePlatform.WebGLPlayer)
				{
					// Only the text after the first '?' is searched. A URL without a query string
					// falls through to FacebookCanvas.
					var urlParts = Application.absoluteURL.Split(new char[] {'?'});
					if(urlParts.Length >= 2 && urlParts[1].Contains("kongregate"))
						_DistributionPlatform = DistributionPlatform.Kongregate;
					else
						_DistributionPlatform = DistributionPlatform.FacebookCanvas;
				}
			}
			return _DistributionPlatform;
		}
	}
	public static string[] FacebookScopeRead = { "public_profile", "user_friends" };
	public static string[] FacebookScopeWrite = { "publish_actions" };

	public static string Auth = string.Empty;
	public static string UserID = string.Empty;

	public static string AuthEndpoint
	{
		get { return "https://game-server.example/authPE.php"; }
	}

	public static string ApiEndpoint
	{
		get { return "https://game-server.example/index.php"; }
	}

	/// <summary>
	/// This getter triggers the platform detection above if it has not run yet.
	/// </summary>
	public static PublishingEngine.HardwarePlatform HardwarePlatform { get { return PublishingEngine.DistributionHardwareMap[ DistributionPlatform ]; } }

	/// <summary>
	/// In Unity, a target frame rate of -1 means the platform's default rate.
	/// </summary>
	public static int TargetFrameRate = -1;

}
