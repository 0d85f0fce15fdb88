/*
 * Shows one column of a Paradigm row in a Text, optionally formatted by Helpers.NumberToHuman and
 * wrapped in a prefix and suffix. Awake subscribes to the row's frame-after-change event, and each
 * change rewrites the text. Setting any public property unsubscribes and clears the text, swaps
 * the value, then resubscribes and writes again at once.
 */
using UnityEngine;
using UnityEngine.UI;
using Ralnorex.Paradigm;

public class ValueToText : MonoBehaviour {

	[SerializeField] private string _rowSet;
	[SerializeField] private string _rowKey;
	[SerializeField] private string _rowColumn;
	[SerializeField] private string _prefix;
	[SerializeField] private string _suffix;
	[SerializeField] private Format _format;
	[SerializeField] private int _formatLengthCutoff = 3;

	private Text _text;
	#region RuntimeUpdates

	public void disable (){
		Game.Me [_rowSet].getOrCreate (_rowKey).OnFrameAfterChange -= write;
		GetComponent<Text> ().text = string.Empty;
	}

	public void enable(){
		Game.Me [_rowSet].getOrCreate (_rowKey).OnFrameAfterChange += write;
		// The first write happens right away, so the text is filled before any change arrives.
		write (Game.Me [_rowSet] [_rowKey]);
	}
	#endregion

	void Awake () {
		Game.Me [_rowSet].getOrCreate (_rowKey).OnFrameAfterChange += write;
		write (Game.Me [_rowSet] [_rowKey]);
	}

	void write (ParadigmRow row){
		string formattedValueString = string.Empty;
		switch (_format) {
		case Format.Standard:
			// Every formatted case passes 60 and the length cutoff, which defaults to 3, to
			// NumberToHuman; only the style differs between the cases.
			formattedValueString = Helpers.NumberToHuman (row.getString(_rowColumn), Helpers.NumberToHumanFormat.Standard, 60, _formatLengthCutoff);
			break;
		case Format.TwoLine:
			formattedValueString = Helpers.NumberToHuman (row.getString(_rowColumn), Helpers.NumberToHumanFormat.TwoLine, 60, _formatLengthCutoff);
			break;
		case Format.TwoLineSmallWord:
			formattedValueString = Helpers.NumberToHuman (row.getString(_rowColumn), Helpers.NumberToHumanFormat.TwoLineSmallWord, 60, _formatLengthCutoff);
			break;
		case Format.SmallWord:
			formattedValueString = Helpers.NumberToHuman (row.getString(_rowColumn), Helpers.NumberToHumanFormat.SmallWord, 60, _formatLengthCutoff);
			break;
		case Format.None:
			// None shows the column's raw string unchanged.
			formattedValueString = row.getString (_rowColumn);
			break;
		}
		string combinedString = _prefix + formattedValueString + _suffix;
		GetComponent<Text> ().text = combinedString;
	}

	void OnDestroy (){
		Game.Me [_rowSet] [_rowKey].OnFrameAfterChange -= write;
	}


	public string rowSet { 
		get { return _rowSet; }
		// Setting a key moves the subscription to the new row: disable detaches from the old row
		// before the field changes, and enable attaches to the new one.
		set { disable (); _rowSet = value; enable (); }
	}

	public string rowKey {
		get { return _rowKey; }
		set { disable (); _rowKey = value; enable (); }
	}

	public string rowColumn {
		get { return _rowColumn; }
		set { disable (); _rowColumn = value; enable (); }
	}

	public string prefix {
		get { return _prefix; }
		set { disable (); _prefix = value; enable (); }
	}

	public string suffix {
		get { return _suffix; }
		set { disable (); _suffix = value; enable (); }
	}

	public enum Format {
		Standard,
		TwoLine,
		SmallWord,
		TwoLineSmallWord,
		None
	} 
}
