/*
 * Shows an experience bar whose levels come from a type table in which each row holds a level and
 * the minimum XP for it. The component turns XP into level, fill fraction and next threshold by
 * querying that table, writes a level label and an inner label as Text or TextMeshPro, and
 * animates changes through the nested BarTween, which fills the bar one level at a time and
 * reports each level crossed through onLevelChange. setXP snaps everything at once; tweenTo
 * animates from the stored XP. When a ParadigmML string is set, its progress is read in Awake and
 * each later progress event tweens the bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;
using Ralnorex;
using Ralnorex.Paradigm;
using TMPro;

public class PolishingLevelingBar : MonoBehaviour
{
	public enum TextType
	{
		Text,
		TextMeshPro
	}
	
	public enum InternalDisplay
	{
		Detailed,
		Percent
	}
	
	/// <summary>
	/// Each step covers at most one level and lasts tweenSpeed seconds whatever XP it spans, so
	/// going from level 2 to level 5 at 0.5 s takes four steps, 2 s.
	/// </summary>
	public class BarTween
	{
		private int _xpStart = 0;
		private int _xpEnd = 0;
		private PolishingLevelingBar _bar = null;
		
		private int _levelEnd = 0;
		private int _levelStart = 0;
		private int _levelCurrent = 0;
		/// <summary>
		/// Null when levelMinXP finds no table row for that level.
		/// </summary>
		private int? _levelCurrentXPMin = null;
		private int? _levelNextXPMin = null;
		
		private Tweener _tween = null;
		private Action _callback = null;
		
		private float _tweenSpeed = default(float);
		
		public event Action<int> onLevelChange;
		
		public BarTween(PolishingLevelingBar bar)
		{
			_bar = bar;
		}
		
		public void run(int xpStart, int xpEnd)
		{
			// A tween still running is killed, and the new one starts from the XP it was heading to.
			if(_tween != null && _tween.IsActive())
			{
				_tween.Kill();
				xpStart = _xpEnd;
			}
			_xpStart = xpStart;
			_xpEnd = xpEnd;
			_levelStart = _bar.xpToLevel(_xpStart);
			_levelEnd = _bar.xpToLevel(_xpEnd);
			_tweenSpeed = _bar.tweenSpeed;
			// Snapping to the start first makes the first step begin from the starting fill and
			// labels.
			_bar.setXP(_xpStart);
			_levelCurrent = _levelStart;
			
			doNext();
		}
		
		public BarTween setOnComplete(Action callback)
		{
			_callback = callback;
			return this;
		}
		
		private void doNext()
		{
			_levelCurrentXPMin = _bar.levelMinXP(_levelCurrent);
			_levelNextXPMin = _bar.levelMinXP(_levelCurrent + 1);
			
			// At the max level the fill stays at 1, and the tween to 1 only gives maxUpdate a
			// timed run to count the number up to _xpEnd.
			if(_levelCurrent == _bar.maxLevel && _bar.maxLevel != null && _levelCurrent <= _levelEnd)
			{
				_bar.foreground.fillAmount = 1f;
				
				_tween = _bar.foreground.DOFillAmount(1f, _tweenSpeed ).OnComplete(end).OnUpdate(maxUpdate);
			}
			else
				if(_levelCurrent == _levelEnd)
			{
				_tween = _bar.foreground.DOFillAmount(_bar.xpToLevelProgress(_xpEnd), _tweenSpeed ).OnComplete(end).OnUpdate(update);
			}
			else
			{
				// Going down empties the bar; afterFill then steps one level back.
				float fillAmount = _levelCurrent < _levelEnd ? 1 : 0;
				
				_tween = _bar.foreground.DOFillAmount(fillAmount, _tweenSpeed ).OnComplete(afterFill).OnUpdate(update);
			}
		}
		
		private void maxUpdate()
		{
			float pct = _tween.ElapsedDirectionalPercentage();
			
			int xpDiff = _xpEnd - _levelCurrentXPMin.GetValueOrDefault();
			// With level min 1000, end 1300 and the tween halfway, this shows 1150, written as a
			// plain number rather than through setInternalText.
			int currentXP = Mathf.FloorToInt(xpDiff * pct) + _levelCurrentXPMin.GetValueOrDefault();
			
			if(_bar.textType == TextType.Text)
			{
				_bar.internalText.text = currentXP.ToString();
			}
			else
				if(_bar.textType == TextType.TextMeshPro)
			{
				_bar.internalTextMesh.text = currentXP.ToString();
			}
		}
		
		private void update()
		{
			if(_levelNextXPMin == null)
			{
				return;
			}
			
			int range = _levelNextXPMin.GetValueOrDefault() - _levelCurrentXPMin.GetValueOrDefault();
			int rangeDistance = Mathf.FloorToInt(range * _bar.foreground.fillAmount);
			// The shown XP is derived from the fill: min 100, next 200 and fill 0.42 give 142,
			// displayed as "142/200" in Detailed mode.
			int currentXP = rangeDistance + _levelCurrentXPMin.GetValueOrDefault();
			
			_bar.setInternalText(currentXP, _levelNextXPMin.GetValueOrDefault());
		}
		
		private void afterFill()
		{
			if(_levelCurrent < _levelEnd)
			{
				// Going up starts the next level empty; going down starts the previous level full.
				_bar.foreground.fillAmount = 0f;
				++_levelCurrent;
			}
			else
			{
				_bar.foreground.fillAmount = 1f;
				--_levelCurrent;
			}
			
			if(onLevelChange != null)
			{
				onLevelChange(_levelCurrent);
			}
			
			doNext();
		}
		
		private void end()
		{
			// setXP puts the exact final XP, labels and fill in place of the rounded tween values
			// before the callback runs; the callback stays set for later runs.
			_bar.setXP(_xpEnd);
			
			if(_callback != null)
			{
				_callback();
			}
		}
		
		public void dispose()
		{
			if(_tween != null)
			{
				_tween.Kill();
			}
		}
	}
	
	[ SerializeField ]
	private TextType _textType = default(TextType);
	[ SerializeField ]
	private string _typeTableName = default(string);
	[ SerializeField ]
	private string _typeTableLevelColumn = "id";
	/// <summary>
	/// Column holding the minimum XP needed for the row's level.
	/// </summary>
	[ SerializeField ]
	private string _typeTableXPColumn = default(string);
	[ SerializeField ]
	private Text _internalText = default(Text);
	[ SerializeField ]
	private TextMeshProUGUI _internalTextMesh = default(TextMeshProUGUI);
	[ SerializeField ]
	private InternalDisplay _internalDisplay = default(InternalDisplay);
	[ SerializeField ]
	private Text _levelText = default(Text);
	[ SerializeField ]
	private TextMeshProUGUI _levelTextMesh = default(TextMeshProUGUI);
	[ SerializeField ]
	private Image _foreground = default(Image);
	[ SerializeField ]
	private ParadigmMLString _paradigmMLProgress = default(ParadigmMLString); //if set, overrides existing
	[ SerializeField ]
	private float _tweenSpeed = 0.5f;
	
	private int _xp =  default(int);
	private BarTween _barTween = default(BarTween);
	private ParadigmML _pml = default(ParadigmML);
	
	void Awake()
	{
		_barTween = new BarTween(this);
		_barTween.onLevelChange += onTweenLevelChange;
		
		if(!String.IsNullOrEmpty(_paradigmMLProgress.ml))
		{
			_pml = ParadigmML.Make(_paradigmMLProgress.ml);
			_pml.activateEvents();
			_pml.onProgress += pmlProgress;
			// Initial progress is applied without animation; later changes arrive through
			// pmlProgress and tween.
			setXP(_pml.progress<int>());
		}
	}
	
	/// <summary>
	/// Level text shows the level the tween has reached, passed in.
	/// </summary>
	void onTweenLevelChange(int reachedLevel)
	{
		if(_textType == TextType.Text)
		{
			if(_levelText != null)
			{
				_levelText.text = reachedLevel.ToString();
			}
		}
		else
			if(_textType == TextType.TextMeshPro)
		{
			if(_levelTextMesh != null)
			{
				_levelTextMesh.text = reachedLevel.ToString();
			}
		}
	}
	
	private void pmlProgress(ParadigmML obj)
	{
		tweenTo(obj.progress<int>());
	}
	
	void OnDestroy()
	{
		// The tween is killed last, after the progress source stops sending events.
		_barTween.onLevelChange -= onTweenLevelChange;
		if(_pml != null)
		{
			_pml.dispose();
			_pml = null;
		}
		_barTween.dispose();
	}
	
	public void setXP(int xp)
	{
		_xp = xp;
		
		if(_textType == TextType.Text)
		{
			if(_levelText != null)
			{
				_levelText.text = level.ToString();
			}
		}
		else
			if(_textType == TextType.TextMeshPro)
		{
			if(_levelTextMesh != null)
			{
				_levelTextMesh.text = level.ToString();
			}
		}
		
		if(_foreground != null)
		{
			_foreground.fillAmount = xpToLevelProgress(_xp);
		}
		
		if(_textType == TextType.Text)
		{
			if(_internalText != null)
			{
				int? nextLevelXP = xpNeededForNextLevel(_xp);
				
				// With no next level, Detailed shows the raw XP and Percent shows 100%.
				if(nextLevelXP == null)
				{
					if(_internalDisplay == InternalDisplay.Detailed)
					{
						_internalText.text = _xp.ToString();
					}
					else
						if(_internalDisplay == InternalDisplay.Percent)
					{
						_internalText.text = "100%";
					}
				}
				else
				{
					setInternalText(_xp, nextLevelXP.Value);
				}
			}
		}
		else
			if(_textType == TextType.TextMeshPro)
		{
			if(_internalTextMesh != null)
			{
				int? nextLevelXP = xpNeededForNextLevel(_xp);
				
				if(nextLevelXP == null)
				{
					if(_internalDisplay == InternalDisplay.Detailed)
					{
						_internalTextMesh.text = _xp.ToString();
					}
					else
						if(_internalDisplay == InternalDisplay.Percent)
					{
						_internalTextMesh.text = "100%";
					}
				}
				else
				{
					setInternalText(_xp, nextLevelXP.Value);
				}
			}
		}
	}
	
	/// <summary>
	/// In Percent mode the arguments are ignored and xpToLevelProgress(_xp) is shown instead.
	/// </summary>
	private void setInternalText(int numerator, int denominator)
	{
		if(_textType == TextType.Text)
		{
			if(_internalDisplay == InternalDisplay.Detailed)
			{
				_internalText.text = numerator + "/" + denominator;
			}
			else
				if(_internalDisplay == InternalDisplay.Percent)
			{
				float pct = xpToLevelProgress(_xp);
				string str = pct.ToString("P2");
				
				// The P2 format depends on culture, and some cultures put a space before the
				// percent sign, as in "50,00 %"; that space is removed.
				if(str[str.Length - 2] == ' ')
				{
					str = str.Remove(str.Length - 2, 1);
				}
				
				_internalText.text = str;
			}
		}
		else
			if(_textType == TextType.TextMeshPro)
		{
			if(_internalDisplay == InternalDisplay.Detailed)
			{
				_internalTextMesh.text = numerator + "/" + denominator;
			}
			else
				if(_internalDisplay == InternalDisplay.Percent)
			{
				float pct = xpToLevelProgress(_xp);
				string str = pct.ToString("P2");
				
				if(str[str.Length - 2] == ' ')
				{
					str = str.Remove(str.Length - 2, 1);
				}
				
				_internalTextMesh.text = str;
			}
		}
	}
	
	public void tweenTo(int xp)
	{
		// Animates from the XP last set through setXP; BarTween updates _xp at its start and end.
		_barTween.run(_xp, xp);
	}
	
	public float xpToLevelProgress(int xp)
	{
		float progress = 1f;
		// Rows whose XP threshold is at most xp, sorted by id; rows[0] is treated as the level
		// reached.
		List< TypeRow > rows = TypeSelect.Select(_typeTableName).where(_typeTableXPColumn, xp, "<=").sort("id", true);
		
		if(rows.Count > 0)
		{
			TypeRow current = rows[0];
			TypeRow next = TypeSelect.Select(_typeTableName, current.id + 1);
			if(next != null)
			{
				// Level min 100, next 200 and xp 150 give 0.5; with no next row progress stays 1,
				// so the top level shows full.
				progress = (xp - current.getFloat(_typeTableXPColumn) ) / ( next.getFloat(_typeTableXPColumn) - current.getFloat(_typeTableXPColumn));
			}
		}
		else
		{
			TypeRow first = TypeSelect.Select(_typeTableName, 1);
			// Below the first threshold the fraction is taken against it, so 30 XP with a first
			// threshold of 60 gives 0.5.
			progress = xp / first.getFloat(_typeTableXPColumn);
		}
		
		progress = Mathf.Clamp01(progress);
		
		return progress;
	}
	
	public int? xpNeededForNextLevel(int xp)
	{
		if(xpToLevel(xp) == 0)
		{
			// The value returned is the next level's total threshold, not the XP still missing.
			return TypeSelect.Select(_typeTableName, 1).getInt(_typeTableXPColumn);
		}
		
		TypeRow current = TypeSelect.Select(_typeTableName, xpToLevel(xp) );
		TypeRow next = TypeSelect.Select(_typeTableName, current.id + 1);
		
		if(next == null)
		{
			return null;
		}
		
		return next.getInt(_typeTableXPColumn);
	}
	
	public int xpToLevel(int xp)
	{
		List< TypeRow > rows = TypeSelect.Select(_typeTableName).where(_typeTableXPColumn, xp, "<=").sort("id", true);
		return rows.Count > 0 ? rows[0].getInt(_typeTableLevelColumn): 0;
	}
	
	public int? levelMinXP(int level)
	{
		// The row is fetched by id equal to level, which matches xpToLevel's result when the level
		// column is the default id.
		TypeRow row = TypeSelect.Select(_typeTableName, level);
		
		if(row == null)
		{
			return null;
		}
		
		return row.getInt(_typeTableXPColumn);
	}
	
	public int? maxLevel
	{
		get
		{
			// The largest value in the level column.
			return System.Convert.ToInt32((TypeSelect.Select(_typeTableName).max(_typeTableLevelColumn)));
		}
	}
	
	public int xp
	{
		get{ return _xp; }
	}
	public int level
	{
		get{ return xpToLevel(_xp); }
	}
	
	public Image foreground
	{
		get{ return _foreground; }
	}
	public Text internalText
	{
		get{ return _internalText; }
	}
	public TextMeshProUGUI internalTextMesh
	{
		get{ return _internalTextMesh; }
	}
	public TextType textType
	{
		get{ return _textType; }
	}
	public float tweenSpeed
	{
		get{ return _tweenSpeed; }
	}
}
