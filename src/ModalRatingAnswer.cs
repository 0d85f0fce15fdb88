using System;

/// <summary>
/// Yes/no question of the rating flow (enjoying the game? leave feedback?); the answer goes back
/// through the callback, then the modal closes.
/// </summary>
public class ModalRatingAnswer : MonoModal, IRatingAnswer {

	private Action<bool> _afterAnswer;

    public void tapYes()
    {
    	_afterAnswer( true );
        close();
    }

    public void tapNo()
    {
    	_afterAnswer( false );
        close();
    }

    public void make ( Action<bool> afterAnswer )
    {
    	_afterAnswer = afterAnswer;
    }
}
