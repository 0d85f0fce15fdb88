/*
 * Provides the shared base for parsed requirement expressions; Make always builds a node whose
 * children are leaf tokens that measure progress against a target. Progress events bubble from a
 * leaf through its parent node to onProgress subscribers. When an event frequency above zero is
 * active, a leaf that reports progress unhooks its listeners. It then polls its own progress on a
 * delayed callback until the value stops changing, and hooks the listeners again.
 */
using Ralnorex.Paradigm;
using MiniJSON;
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class ParadigmML
{
	public event Action<ParadigmML> onProgress;

	public static ParadigmML Make(string ml, int funcLevel = 1, ParadigmObject who = null, params object[] vars)
	{
		return new ParadigmMLNode(ml, funcLevel, who, vars);
	}

	public static ParadigmML Make(List<object> tokens, int funcLevel = 1, ParadigmObject who = null, params object[] vars)
	{
		return new ParadigmMLNode(tokens, funcLevel, who, vars);
	}

	public abstract bool canAfford<T>() where T : IConvertible;

	public abstract T progress<T>() where T : IConvertible;

	public abstract T target<T>() where T : IConvertible;

	public abstract void charge<T>() where T : IConvertible;

	public abstract void pay<T>() where T : IConvertible;

	public abstract void merge<T>(ParadigmML with) where T : IConvertible;

	public abstract void multiplyBy(float multAmount);

	public abstract bool isSimilarTo(ParadigmML token);

	/// <summary>
	/// Only the first call takes effect, and later calls keep the first frequency.
	/// </summary>
	public void activateEvents(float eventFrequency = 0f)
	{
		if (this._events)
		{
			return;
		}
		this._events = true;
		this.eventFrequency = eventFrequency;
		this.addEventListeners();
	}

	internal virtual void addEventListeners()
	{
	}

	internal virtual void removeEventListeners()
	{
	}

	protected void sendProgress()
	{
		if (this.onProgress != null)
		{
			this.onProgress(this);
		}
		if (this._parent != null)
		{
			this._parent.sendProgress();
		}
		// Throttling applies to leaves only. With a frequency of 0.5, the first update reports at
		// once. Later changes are then reported at most once per half second, until a check finds
		// the value unchanged.
		if (this.eventFrequency > 0f && !(this is ParadigmMLNode) && !this._eventsTemporarilyOff)
		{
			this._offProgress = this.progress<double>();
			this._eventsTemporarilyOff = true;
			this.removeEventListeners();
			Game.Singleton.DelayedCallback(new Action(this.afterTemporaryOff), this.eventFrequency);
		}
	}

	private void afterTemporaryOff()
	{
		if (this._disposed)
		{
			return;
		}
		if (this._offProgress != this.progress<double>())
		{
			Game.Singleton.DelayedCallback(new Action(this.afterTemporaryOff), this.eventFrequency);
			this._offProgress = this.progress<double>();
			if (this.onProgress != null)
			{
				this.onProgress(this);
			}
			if (this._parent != null)
			{
				this._parent.sendProgress();
			}
		}
		else if (this._eventsTemporarilyOff)
		{
			this._eventsTemporarilyOff = false;
			this.addEventListeners();
		}
	}

	public virtual void dispose()
	{
		this._disposed = true;
		// While events are temporarily off, the listeners are already removed, so they are not
		// removed twice. The disposed flag ends the pending polling.
		if (this._events && !this._eventsTemporarilyOff)
		{
			this.removeEventListeners();
		}
	}

	internal abstract float eventFrequency { get; set; }

	protected bool _events;

	protected bool _eventsTemporarilyOff;

	private bool _disposed;

	protected ParadigmMLNode _parent;

	private double _offProgress;
}
