/// <summary>
/// Holds five achievement id constants, named ach_1 through ach_5, as plain strings.
/// </summary>
public static class GPGS
{
	public const string achievement_ach_1 = "YOUR_ACHIEVEMENT_ID_1";
	public const string achievement_ach_2 = "YOUR_ACHIEVEMENT_ID_2";
	public const string achievement_ach_3 = "YOUR_ACHIEVEMENT_ID_3";
	public const string achievement_ach_4 = "YOUR_ACHIEVEMENT_ID_4";
	public const string achievement_ach_5 = "YOUR_ACHIEVEMENT_ID_5";
}
