/// <summary>
/// Gate for achievement toasts: the tutorials turn it off while they run, and SharedAchievementToast
/// shows nothing while it is off.
/// </summary>
public static class AchievementChecker
{
	public static bool ShowToast = true;
}
