/*
 * Opens the new-game modal when its tap handler is called.
 */
using UnityEngine;

public class GameList : MonoBehaviour
{

	public void tapMakeGame ()
	{
		ModalNewGame.Make ();
	}
}
