/*
 * Asks the player to rate the game once a qualifying expression is affordable, may then ask them
 * to share on a store page, and runs an optional callback when the flow ends. run checks stored
 * personal data. A player who rated before is asked only to share, and only once a Later time has
 * passed. Platforms without ratings go straight to the callback. Otherwise the rating prompt opens
 * now, or later when a progress event finds the expression affordable. The rating and share time
 * are saved on the device or sent to the server, depending on authority.
 */
using UnityEngine;
using Ralnorex.Paradigm;
using static PublishingEngine;
using System;

public class RatingGet : MonoBehaviour 
{
    //===============================================================================================
    public enum ShareResponse { Now, Later, Never }

    //===============================================================================================
    [SerializeField]
    string _qualifyParadigmML;
    [SerializeField]
    GameObject _modalRatingMake;
    [SerializeField]
    GameObject _modalRatingAskShare;
    [SerializeField]
    GameObject _modalRatingThankYou;
    [SerializeField]
    GameObject _modalRatingKongregate;
    [SerializeField]
    bool _runOnStart = true;

    //============================================================================
    ParadigmML _rateAfford;

    Action _callback;

    //============================================================================
    //============================================================================
    void Start(){ if (_runOnStart) { run(); } }
    //============================================================================
    public void run(Action callback = null)
    {
        // Each run replaces any earlier callback; runCallback does nothing while it is null.
        _callback = callback;
        if (alreadyRated){
            if (pendingShare){ promptShare(); }
            else { runCallback(); }
        }
        else if(platformAcceptsRatings == false){
            runCallback();
        }
        else {
            _rateAfford = ParadigmML.Make(_qualifyParadigmML);
            if (_rateAfford.canAfford<double>()) { promptMake(); }
            else {
                // Checks every 20 and runs the callback now, so the caller is not kept waiting
                // while the rating prompt waits for qualification; the later prompt does not run it
                // again.
                _rateAfford.activateEvents(20);
                _rateAfford.onProgress+=rateProgress;
                runCallback();
                _callback = null;
            }
        }
    }
    void rateProgress(ParadigmML rateAfford)
    {
        if (rateAfford.canAfford<double>()) { rateAfford.dispose(); promptMake(); }
    }
    void OnDestroy()
    {
        if (_rateAfford != null) { _rateAfford.dispose(); }
    }

    void promptMake(){
        GameObject spawnedObj = Instantiate(_modalRatingMake);
        spawnedObj.GetComponent<IRatingMake>().make(madeRating);
    }

    void madeRating(int rating)
    {
        //update and save personal
        if (Config.DefaultAuthorityType == Paradigm.AuthorityType.Device)
        { Game.Me["personal"].getOrCreate(string.Empty)["rating"] = rating; }
        else if (Config.DefaultAuthorityType == Paradigm.AuthorityType.Server)
        { new ServerBase.RatingSave(rating); }

        // Ratings below 5 end with a thank-you modal; a rating of 5 leads to the Kongregate modal
        // on that platform or to the share prompt elsewhere.
        if (rating < 5)
        {
            // The callback runs when the thank-you modal closes, which needs a MonoModal component
            // on the prefab.
            Instantiate(_modalRatingThankYou).GetComponent<MonoModal>().onClose += runCallback;

        }
        else if (Config.DistributionPlatform == DistributionPlatform.Kongregate){
            Instantiate(_modalRatingKongregate).GetComponent<MonoModal>().onClose += runCallback;
        }
        else {
            promptShare();
        }

    }

    void promptShare()
    {
        Instantiate(_modalRatingAskShare).GetComponent<IRatingAskShare>().make(afterWhen);
    }

    void afterWhen(ShareResponse response)
    {
        if (response == ShareResponse.Now)
        {
            toAppStore();
            // Now opens the store and clears the share time, so pendingShare stays false and the
            // player is not asked again.
            setRatingShareTime(0);
        }
        else if (response == ShareResponse.Later)
        {
            // Later stores a time 20 * 3600 = 72000 ServerTime units ahead; once ServerTime passes
            // it, pendingShare becomes true and the next run asks again.
            setRatingShareTime(ServerTime.get() + 20 * 3600);
        }
        else
        {
            // Never also stores 0, so it is treated like a finished share.
            setRatingShareTime(0);
        }
        runCallback();

    }

    void setRatingShareTime(int ratingShareTime)
    {
        if (Config.DefaultAuthorityType == Paradigm.AuthorityType.Device)
        { Game.Me["personal"].getOrCreate(string.Empty)["rating_share_time"] = ratingShareTime; }

        else if (Config.DefaultAuthorityType == Paradigm.AuthorityType.Server)
        { new ServerBase.RatingShareTimeSave(ratingShareTime); }
    }

    void toAppStore()
    {
        // Only the two app stores open a page; other platforms do nothing here.
        if( Config.DistributionPlatform == DistributionPlatform.AppleAppStore ){
            string REDSHIFT_APP_STORE_LINK = "https://itunes.apple.com/ca/app/redshift-space-battles/idAPP_STORE_ID";
            Application.OpenURL(REDSHIFT_APP_STORE_LINK);
        }
        else if (Config.DistributionPlatform == DistributionPlatform.GooglePlay)
        {
            string REDSHIFT_PLAY_STORE_LINK = "https://play.google.com/store/apps/details?id=PLAY_STORE_PACKAGE_ID";
            Application.OpenURL(REDSHIFT_PLAY_STORE_LINK);
        }
    }

    //============================================================================================
    bool pendingShare
    {
        get{
            int ratingShareTime = Game.Me["personal"].getOrCreate(string.Empty).getInt("rating_share_time");
            // A Later time counts as pending once it has passed.
            return ratingShareTime != 0 && ratingShareTime <= ServerTime.get();
        }
    }
    //============================================================================================
    bool alreadyRated 
    {
        // Any stored rating above 0 counts as rated; under device authority madeRating writes this
        // value.
        get { return Game.Me["personal"].getOrCreate(string.Empty).getInt("rating") > 0; }
    }

    //============================================================================================
    bool platformAcceptsRatings
    {
        // Every distribution platform except FacebookCanvas accepts ratings.
        get {  return Config.DistributionPlatform != DistributionPlatform.FacebookCanvas; }
    }
    //============================================================================================
    void runCallback()
    {
        if(_callback != null) { _callback(); }
    }

}
