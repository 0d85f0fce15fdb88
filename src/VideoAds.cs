/*
 * Routes rewarded and interstitial video ads to the distribution platform. On the Kongregate build
 * it injects JavaScript that reports ad events back to a VideoAdReceiver component on the Game
 * object. On the App Store and Dev builds it uses Unity Ads placements. Play creates an AdWatch
 * that starts the ad, turns the platform's result into a ViewResult and logs watched ads to the
 * server. On the Kongregate build, Initialize must run before Available or Play, because it adds
 * the receiver component those calls look up.
 */
using UnityEngine;
using Ralnorex.Paradigm;
using static PublishingEngine;
using UnityEngine.Advertisements;

public class VideoAds{
	private static bool _Initialized;
	public enum Placement {
		Rewarded,
		Interstitial
	}

	public static void Initialize(){
		// Repeat calls do nothing, so the receiver and the listeners are added only once.
		if (_Initialized) {
			return;
		}
		_Initialized = true;

		if (Config.DistributionPlatform == DistributionPlatform.Kongregate) {
			Game.Singleton.gameObject.AddComponent<VideoAdReceiver>();
			// Each platform ad event is forwarded by SendMessage to the method of that name on the
			// object named Game, and VideoAdReceiver supplies those methods.
			Application.ExternalEval(
				  "k.mtx.initializeIncentivizedAds(); "
				+ "k.mtx.addEventListener(\"adsAvailable\", function(){ SendMessage(\"Game\", \"OnKongregateAdAvailable\"); }); "
				+ "k.mtx.addEventListener(\"adsUnavailable\", function(){ SendMessage(\"Game\", \"OnKongregateAdNotAvailable\"); }); "
				+ "k.mtx.addEventListener(\"adOpened\", function(){ SendMessage(\"Game\", \"OnKongregateAdOpened\"); });  "
				+ "k.mtx.addEventListener(\"adCompleted\", function(){ SendMessage(\"Game\", \"OnKongregateAdCompleted\"); }); "
				+ "k.mtx.addEventListener(\"adAbandoned\", function(){ SendMessage(\"Game\", \"OnKongregateAdAbandoned\"); }); "
			);
		}
	}

	public static bool Available (Placement placement){
		if (Config.DistributionPlatform == DistributionPlatform.Kongregate) {
			return Game.Singleton.GetComponent<VideoAdReceiver>().available;
		}

		if (Config.DistributionPlatform == DistributionPlatform.AppleAppStore || Config.DistributionPlatform == DistributionPlatform.Dev) {
			// Rewarded maps to the rewardedVideo placement, and anything else maps to video.
			return Advertisement.IsReady (placement == Placement.Rewarded ? "rewardedVideo" : "video");
		}
		if (Config.DistributionPlatform == DistributionPlatform.Dev){
			return true;
		}
		return false;
	}

	public static void Play (Placement placement, System.Action<ViewResult> callback){
		new AdWatch (placement, callback);	
	}

	public enum ViewResult {
		Watched,
		Skipped,
		Failed
	}

	public class VideoAdReceiver : MonoBehaviour {
		private bool _available;
		private System.Action<ViewResult> _callback;
		private float _prevVolume;

		public void OnKongregateAdAvailable(){
			_available = true;
		}

		public void OnKongregateAdNotAvailable(){
			_available = false;
		}

		public void OnKongregateAdOpened(){
		}

		public void OnKongregateAdCompleted(){
			if (_callback != null) {
				_callback (ViewResult.Watched);
				// afterCallback clears the callback, so a later event that arrives with no pending
				// watch is ignored.
				afterCallback ();
			}
		}

		public void OnKongregateAdAbandoned(){
			if (_callback != null) {
				_callback (ViewResult.Skipped);
				afterCallback ();
			}
		}

		public void play (System.Action<ViewResult> callback){
			_callback = callback;
			// Game audio is muted during the ad and restored from the saved volume when the ad
			// completes or is abandoned.
			_prevVolume = AudioListener.volume;
			AudioListener.volume = 0;
			Application.ExternalEval("k.mtx.showIncentivizedAd();");
		}

		private void afterCallback (){
			_callback = null;
			AudioListener.volume = _prevVolume;
		}

		public bool available {
			get { return _available; }
		}
	}
	
	private class AdWatch {
		private System.Action<ViewResult> _callback;
		private Placement _placement;

		public AdWatch (Placement placement, System.Action<ViewResult> callback){
			_placement = placement;
			_callback = callback;
			play ();
		}

		private void play(){
			if (Config.DistributionPlatform == DistributionPlatform.Kongregate) {
				Game.Singleton.GetComponent<VideoAdReceiver>().play(afterKongAds);
			} else if (Config.DistributionPlatform == DistributionPlatform.AppleAppStore || Config.DistributionPlatform ==  DistributionPlatform.Dev) {
				ShowOptions options = new ShowOptions ();
				options.resultCallback = afterUnityAds;
				Advertisement.Show (_placement == Placement.Rewarded ? "rewardedVideo" : "video", options);
			} else if (Config.DistributionPlatform == DistributionPlatform.Dev){
				Debug.Log ("DEV MODE: VIDEO ADD WAS \"WATCHED\".");
				_callback (ViewResult.Watched);
			}
			else{
				_callback (ViewResult.Failed);
			}
		}

		private void afterKongAds (ViewResult result){
			_callback (result);
			// Only fully watched ads are logged to the server, tagged with the ad network.
			if (result == ViewResult.Watched) {
				new ServerBase.VideoAdViewLog ("Kongregate");
			}
		}

		private void afterUnityAds (ShowResult result){
			if (result == ShowResult.Skipped) {
				_callback (ViewResult.Skipped);
			}
			else if (result == ShowResult.Finished) {
				_callback (ViewResult.Watched);
				new ServerBase.VideoAdViewLog ("UnityAds");
			}
			else {
				// Any other Unity Ads result counts as Failed.
				_callback (ViewResult.Failed);
			}
		}
	}
}
