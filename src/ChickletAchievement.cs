/*
 * Builds the display data for one achievement category card. process reads the category id and its
 * comma-separated achievement list from the incoming data source, and takes the player's current
 * position in that list from the achievement_groups row. It evaluates the current achievement's
 * requirement and returns a new data source holding the trophy image, the name and the category
 * progress text. It then notifies OnUpdate and picks a state. StateInProgress reads the fields
 * that process has just set, so process must run before any state is entered.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using Ralnorex.Paradigm;

public class ChickletAchievement : MonoChicklet, IDispatchInterceptor
{
	public static string[] TrophyImages = { "flats/trophies/trophy1", "flats/trophies/trophy2", "flats/trophies/trophy3", "flats/trophies/trophy4" };

	[SerializeField]
	private GameObject _contentContainer;

	private int _profileId = 1;

	private ParadigmRow _userRow;
	private TypeRow _achieveType;
	private ulong _curProgress   = 0;
	private ulong _reqProgress   = 1;
	private int _category        = 1;

	public static Action<int, int> OnUpdate;

	public TieIn.DataSource process(TieIn.DataSource d)
	{
		Dictionary<string, object> outgoing = new Dictionary<string, object>();
		_category        = d.type().getInt("id");
		_userRow        = Game.Me["achievement_groups"].getOrCreate(_profileId, _category);
		// The stored index selects which entry of the comma-separated list is the current
		// achievement.
		int achieveIndex = Convert.ToInt32(_userRow["cur_index"]);
		string[] achieveList = d.type().getString("achievements").Split(',');
		_achieveType   = TypeSelect.Select("achievements", achieveList[achieveIndex]);
		ParadigmML ml   = ParadigmML.Make(_achieveType.getString("requires"), _profileId);
		_curProgress     = ml.progress<ulong>();
		_reqProgress             = ml.target<ulong>();
		// Once the current requirement is met, the index counts one past it, so the shown count
		// includes the finished achievement.
		achieveIndex    += _curProgress < _reqProgress ? 0 : 1;
		// The trophy scales with progress through the list. With 4 achievements and index 1 this
		// is floor(2 * 3 / 4) = 1, and with index 4 it is floor(5 * 3 / 4) = 3, the last image.
		outgoing["trophy"] = TrophyImages[(int)Math.Floor((double)( achieveIndex + 1) * (TrophyImages.Length - 1) / achieveList.Length)];
        outgoing["name"] = d.getString("name");
		outgoing["category_progress"] = Stringuistics.Get("ChickletAchievement", "category_progress", achieveIndex.ToString(), achieveList.Length.ToString());
		// Listeners receive the category id and the adjusted index.
		if(OnUpdate != null) OnUpdate(_category, achieveIndex);
		detectState();
		return new TieIn.DataSource(outgoing);
	}

	private void detectState()
	{
		// The completed check uses the same comparison that advanced the index, so the state and
		// the count agree.
		if(_curProgress >= _reqProgress)
		{
			toState<StateCompleted>();
		}
		else
		{
			toState<StateInProgress>();
		}
	}

	private class StateInProgress : MonoStateMachine.MonoState
	{
		public override void enter()
		{
			base.enter();
			ChickletAchievement chicklet = machine<ChickletAchievement>();
			string progress = string.Empty;

			// Category 9 formats both values with Helpers.TimeToHuman; every other category shows
			// the raw numbers.
			if(chicklet._category == 9)
			{
				progress = Helpers.TimeToHuman(chicklet._curProgress, 2) + "/" + Helpers.TimeToHuman(chicklet._reqProgress, 2);
			}
			else
			{
				progress = chicklet._curProgress + "/" + chicklet._reqProgress;
			}

			Dictionary<string, object> data = new Dictionary<string, object>();
			data["title"]       = chicklet._achieveType.getString("name");
			data["description"] = chicklet._achieveType.getString("description");
			data["progressText"]     = Stringuistics.Get("ChickletAchievement", "progress", progress);
			// The bar fill is a fraction, so 3 of 12 gives 0.25.
			data["progressBar"]      = (float)chicklet._curProgress / chicklet._reqProgress;
			transform.FindChild("bottomSection/StateInProgress").GetComponent<TieInDispatcher>().dispatch(new TieIn.DataSource(data));
		}
	}

	/// <summary>
	/// The completed state adds nothing to the base state's enter behaviour.
	/// </summary>
	private class StateCompleted : MonoStateMachine.MonoState
	{

	}
}
