using UnityEngine;
using Ralnorex.Paradigm;

/// <summary>
/// Pays what the IPOs earned while the game was away (every second since the last collect, which
/// IpoPayer's once-a-second pay leaves out) and tells the player in a message. The message is held
/// off until server time LastPopUp.
/// </summary>
public class IpoAwayPayer : MonoBehaviour
{
	public static int LastPopUp;
	static MonoModal _Last;

	int _profileId = 1;

	void Start ()
	{
		ParadigmRowSet ipos = Game.Me["ipos"].where ("profile", "=", _profileId);
		if (ipos.count == 0) return;

		int away = (int)(ServerTime.getAccurate () - ipos.first.getDouble ("last_collect"));
		if (away <= 1) return;

		BigInteger earned = new BigInteger ();
		foreach (ParadigmRow ipo in ipos) {
			earned += new BigInteger (ipo.getString ("dps")) * away;
		}

		ParadigmRow currency = Game.Me["currencies"].getOrCreate (new object[]{2, _profileId});
		currency["amount"] = (BigInteger)currency["amount"] + earned;
		ipos.first["last_collect"] = ServerTime.getAccurate ();

		if (ServerTime.get () < LastPopUp) return;
		LastPopUp = ServerTime.get ();
		_Last = ModalMessage.Make (Stringuistics.Get ("IpoAwayPayer", "earned_away", Helpers.NumberToHuman (earned.ToString (), Helpers.NumberToHumanFormat.Standard, 60, 3)));
	}

	/// <summary>
	/// Closes the last message if it is still open.
	/// </summary>
	public static void closeLast ()
	{
		if (_Last != null) _Last.close ();
		_Last = null;
	}
}
