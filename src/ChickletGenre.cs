/*
 * Shows a checkmark on one genre option and reports taps to the enclosing ModalNewGame, using the
 * id from the row its TieInDispatcher last received.
 */
using Ralnorex.Paradigm;
using UnityEngine;

public class ChickletGenre : MonoBehaviour
{
  #region Lifecycle

  private void Awake()
  {
    _checkmark.SetActive(false);
  }

  #endregion

  #region Serialized Fields

  [SerializeField] private GameObject _checkmark;

  #endregion

  public void TapCheckmark()
  {
    GetComponentInParent<ModalNewGame>().tapGenre(GetComponent<TieInDispatcher>().lastDataSource.getInt("id"));
  }

  public void setCheckmark(int id)
  {
    _checkmark.SetActive(GetComponent<TieInDispatcher>().lastDataSource.getInt("id") == id);
  }
}
