using UnityEngine;
using UnityEngine.UI;

using Assets.Scripts;

using TieIn;
using System;

/// <summary>
/// Asks whether to share now, later or never. Every answer reports back and then closes.
/// </summary>
public class ModalRatingShareAsk : MonoModal, IRatingAskShare {

	private Action<RatingGet.ShareResponse> _whenToShare;

    public void tapYes()
    {
    	_whenToShare( RatingGet.ShareResponse.Now );
        close();
    }

    public void tapNo()
    {
    	_whenToShare( RatingGet.ShareResponse.Never );
        close();
    }

    public void tapLater()
    {
    	_whenToShare( RatingGet.ShareResponse.Later );
        close();
    }

    /// <summary>
    /// Must be called before any tap, since every tap invokes this callback.
    /// </summary>
    public void make ( Action<RatingGet.ShareResponse> whenToShare )
    {
    	_whenToShare = whenToShare;
    }
}
