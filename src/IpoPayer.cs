/*
 * Pays currency row "2","1" with the summed "dps" of profile 1's ipo rows. The sum is rebuilt on
 * Start and on every ipo update. Update compares server time to the first ipo's last_collect and
 * moves that stamp forward after each payment.
 */
using UnityEngine;
using Ralnorex.Paradigm;

public class IpoPayer : MonoBehaviour
{
	double _lastCollect;
	BigInteger _netDps;
	int _profileId = 1;
    
	float COLLECT_RATE = 1f;

	// Use this for initialization
	void Start ()
	{
		Game.Me["currencies"].getOrCreate("2", "1");
		updateDps ();
		Game.Me["ipos"].onUpdate += updateDps;
	}
	
	void updateDps (ParadigmRow row = null)
	{
		// Rebuilt from zero each call, so removed or changed rows drop out of the sum.
		_netDps = new BigInteger ("0");
		ParadigmRowSet ipos = Game.Me["ipos"].where ("profile", "=", _profileId);
		foreach (ParadigmRow ipo in ipos) {
			_netDps += new BigInteger (ipo.getString ("dps"));
		}
	}

	// Update is called once per frame
	void Update ()
	{
		_lastCollect = Game.Me["ipos"].where ("profile", "=", _profileId).first.getDouble ("last_collect");

		double ellapsed = ServerTime.getAccurate () - _lastCollect;

		// One payment per check however long the gap: 3.5 seconds elapsed still adds _netDps once,
		// then restarts from now.
		if (ellapsed > COLLECT_RATE) {
			Game.Me["currencies"].get ("2", "1")["amount"] = (BigInteger)Game.Me["currencies"].get ("2", "1")["amount"] + _netDps;
			_lastCollect = ServerTime.getAccurate ();
			Game.Me["ipos"].where ("profile", "=", _profileId).first ["last_collect"] = _lastCollect;
		}
	}

	void OnDestroy ()
	{
		Game.Me["ipos"].onUpdate -= updateDps;
	}
}
