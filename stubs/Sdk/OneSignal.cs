// Stand-in for the OneSignal push SDK (legacy API, global namespace): no push service here, so no ids and no notifications ever arrive.
using System.Collections.Generic;

public class OneSignal
{
	public delegate void IdsAvailable(string playerID, string pushToken);
	public delegate void NotificationReceived(string message, Dictionary<string, object> additionalData, bool isActive);
	public enum LOG_LEVEL { NONE }

	public static void Init(string appId, string googleProjectNumber, NotificationReceived inNotificationDelegate) { }
	public static void SetLogLevel(LOG_LEVEL inLogLevel, LOG_LEVEL inVisualLevel) { }
	// The ids never arrive; the caller sends its keys without them.
	public static void GetIdsAvailable(IdsAvailable inIdsAvailableDelegate) { }
}
