// Stand-in for the Facebook SDK (Facebook.Unity): init calls back at once, nobody is logged in, log-in and pay answer cancelled, app links are empty.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public interface IResult
	{
		IDictionary<string, object> ResultDictionary { get; }
	}
	public interface ILoginResult : IResult { }
	public interface IPayResult : IResult { }
	public interface IAppLinkResult : IResult
	{
		string Url { get; }
	}

	// A result with no data: cancelled (with an error code) for log-in and pay, an empty link for app links.
	class EmptyResult : ILoginResult, IPayResult, IAppLinkResult
	{
		public IDictionary<string, object> ResultDictionary { get; } = new Dictionary<string, object>();
		public string Url { get { return string.Empty; } }
		public EmptyResult(bool cancelled)
		{
			if (cancelled)
			{
				ResultDictionary["cancelled"] = true;
				ResultDictionary["error_code"] = "cancelled";
			}
		}
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; private set; }
		public IEnumerable<string> Permissions { get; private set; }
		public string TokenString { get; private set; }
		public string UserId { get; private set; }
	}

	public sealed class FB
	{
		/// <summary>
		/// Always false here, so signed-in paths never run; the SDK reports the current session.
		/// </summary>
		public static bool IsLoggedIn { get { return false; } }

		public static void Init(InitDelegate onInitComplete)
		{
			if (onInitComplete != null)
				onInitComplete();
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			// Answers cancelled at once; the SDK shows its log-in dialog first.
			if (callback != null)
				callback(new EmptyResult(true));
		}

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			LogInWithReadPermissions(permissions, callback);
		}

		public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
		{
			if (callback != null)
				callback(new EmptyResult(false));
		}

		public sealed class Mobile
		{
			public static void FetchDeferredAppLinkData(FacebookDelegate<IAppLinkResult> callback = null)
			{
				GetAppLink(callback);
			}
		}

		public sealed class Canvas
		{
			public static void Pay(string product, string action = "purchaseitem", int quantity = 1, int? quantityMin = null, int? quantityMax = null,
				string requestId = null, string pricepointId = null, string testCurrency = null, FacebookDelegate<IPayResult> callback = null)
			{
				if (callback != null)
					callback(new EmptyResult(true));
			}
		}
	}
}
