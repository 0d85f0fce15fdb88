/*
 * Shows the achievements modal with a completed-count label, kept in step with
 * ChickletAchievement's static OnUpdate event. Make creates the prefab and runs setup, which
 * subscribes, reads the total achievement count and, for a nonzero index, scrolls the tray one
 * frame later. close unsubscribes before the base close.
 */
using Assets.Scripts;

using Ralnorex;
using Ralnorex.Paradigm;

using UnityEngine;
using UnityEngine.UI;

using static TieIn;

public class ModalAchievements : MonoModal {

    [SerializeField]
	private Text _counter;
	[SerializeField]
	private MonoTray _tray;
    private int _maxAchievements;
	/// <summary>
	/// Holds one progress value per achievement group row, sized when the component is constructed;
	/// updateCounter indexes it by id minus one, so ids run from 1.
	/// </summary>
	private int[] curAchievements = new int[TypeSelect.Select( "achievement_groups" ).count];

	public static ModalAchievements Make ( int scrollToChickletIndex = 0 )
	{
		return Helpers.create( "modals/ModalAchievements" ).GetComponent<ModalAchievements>().setup( scrollToChickletIndex );
	}

	private ModalAchievements setup( int scrollToChickletIndex )
	{
		ChickletAchievement.OnUpdate += updateCounter;
		_maxAchievements = TypeSelect.Select("achievements").count;
        
        if (scrollToChickletIndex > 0)
        {    
            Game.Singleton.WaitOneFrame(() => 
            {
                _tray.scrollToChicklet(_tray.chicklets.GetChild(scrollToChickletIndex).gameObject);
            });      
		}

		return this;
	}

	private void updateCounter ( int id, int progress )
	{
		// Progress replaces the group's earlier value rather than adding to it.
		curAchievements[id-1] = progress;

		// The label shows the sum over all groups: groups at 3 and 2 with 40 achievements give
		// "5/40".
		int completed = 0;
		foreach ( int i in curAchievements )
		{
			completed += i;
		}

		_counter.text = Stringuistics.Get( "ModalAchievements","achievement_count",(completed + "/" + _maxAchievements) );
	}

    public override void close()
    {
		ChickletAchievement.OnUpdate -= updateCounter;
		base.close();
	}

}
