// Stand-in for Unity's audio mixer, analytics and social platform (no device, no service): state only, logs, no user.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> values = new Dictionary<string, float>();
		/// <summary>
		/// Always gives a new snapshot, even for a name Unity would answer with null.
		/// </summary>
		public AudioMixerSnapshot FindSnapshot(string name) => new AudioMixerSnapshot { name = name };
		/// <summary>
		/// Stores any name and always returns true; Unity returns false for a parameter the mixer
		/// does not expose.
		/// </summary>
		public bool SetFloat(string name, float value) { values[name] = value; return true; }
	}
	public class AudioMixerSnapshot : Object
	{
		public void TransitionTo(float seconds) { }
	}
}

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok }
	public static class Analytics
	{
		public static AnalyticsResult CustomEvent(string name) => CustomEvent(name, null);
		public static AnalyticsResult CustomEvent(string name, IDictionary<string, object> data)
		{
			var parts = new List<string>();
			if (data != null) foreach (var kv in data) parts.Add(kv.Key + "=" + kv.Value);
			Debug.Log("Analytics: " + name + " " + string.Join(", ", parts));
			return AnalyticsResult.Ok;
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile { string id { get; } }
	public interface ILocalUser : IUserProfile { void Authenticate(Action<bool> callback); }
}

namespace UnityEngine
{
	// No platform user: sign-in answers false, reports answer false.
	public static class Social
	{
		class NoUser : ILocalUser
		{
			public string id => "";
			public void Authenticate(Action<bool> callback) => callback?.Invoke(false);
		}
		public static ILocalUser localUser { get; } = new NoUser();
		public static void ReportProgress(string id, double progress, Action<bool> callback) => callback?.Invoke(false);
		public static void ReportScore(long score, string board, Action<bool> callback) => callback?.Invoke(false);
		public static void ShowLeaderboardUI() => Debug.Log("Social: no leaderboard UI here");
	}
}

namespace UnityEngine.SceneManagement
{
	// The one scene the player builds.
	public static class SceneManager
	{
	}
}
