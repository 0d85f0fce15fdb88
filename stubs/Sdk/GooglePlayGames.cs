// Stand-in for the Google Play Games plugin: configuring and activating it does nothing (sign-in goes through UnityEngine.Social's stand-in).
namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		public static PlayGamesPlatform Activate() { return new PlayGamesPlatform(); }
		public static void InitializeInstance(BasicApi.PlayGamesClientConfiguration configuration) { }
	}
}

namespace GooglePlayGames.BasicApi
{
	public struct PlayGamesClientConfiguration
	{
		public class Builder
		{
			public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
		}
	}
}
