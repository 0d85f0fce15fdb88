/*
 * Sends one referral scan request when Game.Me's ref_by is above zero and the requirement of any
 * referral reward not yet marked paid is met, then stops looking.
 */
using Ralnorex.Paradigm;
using System.Collections.Generic;

public class Referrals
{
	public static void Scan()
	{
		if (Game.Me.valInt("ref_by") > 0)
		{
			TypeTable typeTable = TypeSelect.Select("referral_rewards");
			foreach (TypeRow row in typeTable)
			{
				ParadigmRow paradigmRow = Game.Me["referral_rewards"][new object[]
				{
					row.id
				}];
				if (paradigmRow == null || paradigmRow.getInt("paid") == 0)
				{
					CostML<FloatNumeric> costML = CostML<FloatNumeric>.Make(row.getString("requirement"), 1, null, new object[0]);
					if (costML.canAfford)
					{
						new ServerBase.ReferralScan(null);
						return;
					}
				}
			}
		}
	}
}
