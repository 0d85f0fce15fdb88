/*
 * Share prompt whose yes, no and later taps each send a ShareResponse to the stored callback and
 * then close.
 */
using UnityEngine;
using UnityEngine.UI;

using Assets.Scripts;

using static TieIn;
using System;

public class ModalRatingShareAsk : MonoModal, IRatingAskShare, IRatingNewAskShare {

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

    public void make ( Action<RatingGet.ShareResponse> whenToShare )
    {
    	_whenToShare = whenToShare;
    }

    /// <summary>
    /// The newer flow's answers carry the same names.
    /// </summary>
    public void make ( Action<RatingGetNew.ShareResponse> whenToShare )
    {
    	// Each older response is mapped to the newer enum by name, e.g. Later to RatingGetNew
    	// Later; a name missing there makes Enum.Parse throw.
    	_whenToShare = r => whenToShare( (RatingGetNew.ShareResponse)Enum.Parse( typeof(RatingGetNew.ShareResponse), r.ToString() ) );
    }
}
