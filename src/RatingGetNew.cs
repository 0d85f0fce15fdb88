/*
 * Drives a rating prompt sequence. Once the inspector-set ParadigmML condition can be afforded, it
 * asks whether the player enjoys the game, then asks for a rating or for feedback; a rating of 5
 * leads to a platform-specific modal or to a share prompt that can open the store page. Answers
 * are stored as a rating, a next-popup time and a done flag, in the player's personal data or
 * through server requests depending on the configured authority. run's optional callback fires
 * when the sequence ends or when nothing is due.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using static PublishingEngine;
using Ralnorex.Paradigm;

public class RatingGetNew : MonoBehaviour
{
    public enum ShareResponse{
        Now,
        Later,
        Never
    }

    /// <summary>
    /// Seconds in a day, added to ServerTime.get() values.
    /// </summary>
    private const int kDaySeconds=86400;

    [SerializeField]
    private string _qualifyParadigmML;

    [SerializeField]
    private GameObject _modalRatingEnjoying;
    [SerializeField]
    private GameObject _modalRatingMake;
    [SerializeField]
    private GameObject _modalRatingAskShare;
    [SerializeField]
    private GameObject _modalRatingGiveFeedback;
    [SerializeField]
    private GameObject _modalRatingSupport;
    [SerializeField]
    private GameObject _modalRatingKongregate;

    private ParadigmML _rateAfford;
    private System.Action _callback;
    private bool _ratingSaved;

    [SerializeField]
    private bool _runOnStart=true;

    private void Start(){
        if(_runOnStart)run(null);
    }
	/// <summary>
	/// No rating and no pending delay leads to the qualify check; a rating that is not done and not
	/// delayed goes straight to the share prompt; anything else just runs the callback.
	/// </summary>
	public void run(System.Action callback=null){
        _callback=callback;
        if(alreadyRated==false && pendingNextPopupTime==false){
            if(platformAcceptsRatings){
                _rateAfford=ParadigmML.Make(_qualifyParadigmML);
                if(_rateAfford.canAfford<double>()){
                    promptEnjoy();
                }else{
                    // Not yet qualified, so listen for progress and prompt later; the callback
                    // still runs now, so the caller does not wait for the prompt, and only now.
                    _rateAfford.activateEvents();
                    _rateAfford.onProgress+=rateProgress;
                    runCallback();
                    _callback=null;
                }
            }else{
                // The FacebookCanvas platform gets no prompt at all.
                runCallback();
            }
        }else if(doneRating==false && alreadyRated==true && pendingNextPopupTime==false){
            promptShare();
        }else{
            runCallback();
        }
	}

    /// <summary>
    /// Disposes the listener once qualified so the prompt opens only once; _callback was already
    /// cleared, so the sequence ends without a callback.
    /// </summary>
    private void rateProgress(ParadigmML rateAfford){
        if(rateAfford.canAfford<double>()){
            rateAfford.dispose();
            promptEnjoy();
        }
    }

    private void OnDestroy(){
        if(_rateAfford!=null){
            _rateAfford.dispose();
        }
    }

    private void promptEnjoy(){
        var inst=Instantiate(_modalRatingEnjoying).GetComponent<IRatingAnswer>();
        inst.make(afterEnjoy);
    }

    private void afterEnjoy(bool answer){
        if(answer){
            promptMake();
        }else{
            var inst=Instantiate(_modalRatingGiveFeedback).GetComponent<IRatingAnswer>();
            inst.make(afterFeedback);
        }
    }

    /// <summary>
    /// If no rating was saved in this sequence, the next prompt waits three days, e.g. now plus
    /// 259200 seconds; a yes opens the support modal and the callback waits for it to close.
    /// </summary>
    private void afterFeedback(bool answer){
        if(_ratingSaved==false){
            setNextPopupTime(ServerTime.get()+kDaySeconds*3);
        }
        
        if(answer){
            var inst=Instantiate(_modalRatingSupport).GetComponent<MonoModal>();
            inst.onClose+=runCallback;
        }else{
            runCallback();
        }
    }

    private void promptMake(){
        var inst=Instantiate(_modalRatingMake).GetComponent<IRatingNewMake>();
        inst.make(madeRating);
    }

    /// <summary>
    /// On device authority, rating_done becomes 1 for ratings below 5 and 0 for a 5, so a 5 keeps
    /// the player eligible for run's share branch.
    /// </summary>
    private void madeRating(int rating){
        if(Config.DefaultAuthorityType==Ralnorex.Paradigm.Paradigm.AuthorityType.Device){
            Game.Me["personal"].getOrCreate()["rating"]=rating;
            Game.Me["personal"].getOrCreate()["rating_done"]=rating<5?1:0;
        }else if(Config.DefaultAuthorityType==Ralnorex.Paradigm.Paradigm.AuthorityType.Server){
            new ServerBase.RatingSave(rating);
        }
        _ratingSaved=true;

        // _ratingSaved is already true here, so the feedback answer leaves the stored popup time
        // alone.
        if(rating<5){
            var inst=Instantiate(_modalRatingGiveFeedback).GetComponent<IRatingAnswer>();
            inst.make(afterFeedback);
        }else{
            if(Config.DistributionPlatform==DistributionPlatform.Kongregate){
                var inst=Instantiate(_modalRatingKongregate).GetComponent<MonoModal>();
                inst.onClose+=runCallback;
            }else{
                promptShare();
            }
        }
    }

    private void promptShare(){
        var inst=Instantiate(_modalRatingAskShare).GetComponent<IRatingNewAskShare>();
        inst.make(afterWhen);
    }

    /// <summary>
    /// Now opens the store and marks done, Later delays one day without marking done, Never marks
    /// done without opening anything.
    /// </summary>
    private void afterWhen(ShareResponse response){
        if(response==ShareResponse.Now){
            toAppStore();
            setNextPopupTime(0,true);
        }else if(response==ShareResponse.Later){
            setNextPopupTime(ServerTime.get()+kDaySeconds);
        }else{
            setNextPopupTime(0,true);
        }
        runCallback();
    }

    /// <summary>
    /// Writes the done flag every time, so done false resets rating_done to 0.
    /// </summary>
    private void setNextPopupTime(int ratingNextPopuptime,bool done=false){
        if(Config.DefaultAuthorityType==Ralnorex.Paradigm.Paradigm.AuthorityType.Device){
            Game.Me["personal"].getOrCreate()["rating_next_popup_time"]=ratingNextPopuptime;
            Game.Me["personal"].getOrCreate()["rating_done"]=done?1:0;
        }else if(Config.DefaultAuthorityType==Ralnorex.Paradigm.Paradigm.AuthorityType.Server){
            new ServerBase.RatingNextPopupTimeSave(ratingNextPopuptime,done?1:0);
        }
    }

    /// <summary>
    /// Only the Apple App Store and Google Play open a page; other platforms open nothing.
    /// </summary>
    private void toAppStore(){
        if(Config.DistributionPlatform==DistributionPlatform.AppleAppStore){
            var url="https://itunes.apple.com/ca/app/redshift-space-battles/idYOUR_APP_ID";
            Application.OpenURL(url);
        }else if(Config.DistributionPlatform==DistributionPlatform.GooglePlay){
            var url="https://play.google.com/store/apps/details?id=YOUR_PACKAGE_ID";
            Application.OpenURL(url);
        }
    }

    private bool doneRating{
        get{
            return Game.Me["personal"].getOrCreate().getInt("rating_done")==1;
        }
    }

    /// <summary>
    /// True while the stored time lies ahead of server time; a stored 0 never delays once server
    /// time is positive.
    /// </summary>
    private bool pendingNextPopupTime{
        get{
            var present=ServerTime.get();
            var target=Game.Me["personal"].getOrCreate().getInt("rating_next_popup_time");
            return target>present;
        }
    }

    /// <summary>
    /// Any stored rating above 0 counts as rated.
    /// </summary>
    private bool alreadyRated{
        get{
            return Game.Me["personal"].getOrCreate().getInt("rating")>0;
        }
    }

    private bool platformAcceptsRatings{
        get{
            return Config.DistributionPlatform!=DistributionPlatform.FacebookCanvas;
        }
    }

    private void runCallback(){
        if(_callback!=null)_callback();
    }
}
