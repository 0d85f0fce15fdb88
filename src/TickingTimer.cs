using System;
using UnityEngine;

/// <summary>
/// Repeating timer: calls tick every interval seconds of game time until disposed. A hidden
/// object of its own drives it from the frame loop, so it outlives the context that made it.
/// </summary>
public class TickingTimer
{
	private Ticker _ticker;

	public TickingTimer(float interval, Action tick)
	{
		_ticker = new GameObject("TickingTimer").AddComponent<Ticker>();
		_ticker.interval = interval;
		_ticker.tick = tick;
	}

	public void dispose()
	{
		if (_ticker == null) return;
		_ticker.tick = null;
		GameObject.Destroy(_ticker.gameObject);
		_ticker = null;
	}

	private class Ticker : MonoBehaviour
	{
		public float interval;
		public Action tick;
		private float _elapsed;

		/// <summary>
		/// A long frame gives one tick per whole interval it covered.
		/// </summary>
		private void Update()
		{
			_elapsed += Time.deltaTime;
			while (tick != null && _elapsed >= interval)
			{
				_elapsed -= interval;
				tick();
			}
		}
	}
}
