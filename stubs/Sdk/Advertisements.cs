// Stand-in for Unity Ads (UnityEngine.Advertisements, legacy API): no ad is ready unless a test's own call sets Advertisement.TestReady; TestResult says how a shown ad ends.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		// Stand-in only: set by a test's own call.
		public static bool TestReady;
		public static ShowResult TestResult = ShowResult.Finished;

		public static bool IsReady(string placementId) { return TestReady; }

		// An ad that is not ready fails at once; a ready one ends as TestResult says.
		public static void Show(string placementId, ShowOptions options)
		{
			if (options != null && options.resultCallback != null)
				options.resultCallback(TestReady ? TestResult : ShowResult.Failed);
		}
	}
}
