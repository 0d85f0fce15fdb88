/*
 * Rating modal that moves itself to the Modal canvas layer and dispatches an empty data source,
 * kept in _d and _dataSource; the prefab alone defines its content.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Assets.Scripts;
using Ralnorex.Paradigm;

using static TieIn;


using DG.Tweening;

public class ModalRatingSimple : MonoModal {

	private Dictionary<string,object> _d = new Dictionary<string,object >();
	private DataSource _dataSource;

	public static ModalRatingSimple Make ()
	{
		return Helpers.create( "modal/modalRatingSimple" ).GetComponent<ModalRatingSimple>().make();
	}

	public ModalRatingSimple make ()
	{
		transform.SetCanvasLayer( CanvasManager.Layer.Modal );
		_dataSource = new DataSource( _d );
		GetComponent<TieInDispatcher>().dispatch( _dataSource );

		return this;
	}
}
