/*
 * Reveals a Text component's string character by character at charactersPerSecond. play clears the
 * text, waits regularPlayDelay in a waiting state, then switches to typing. Typing redraws every
 * frame and, once all characters are shown, calls back and goes idle. With autoPlay, the text set
 * on the component is played after autoPlayDelay.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Text;

public class Teletype : MonoStateMachine 
{
	public bool autoPlay;
	public float autoPlayDelay;
	public float regularPlayDelay;
	public float charactersPerSecond = 50f;
	
	class StateWaiting : MonoState
	{
	}

	class StateTyping : MonoState
	{
		private string _text;
		private int _index;
		private float _delta;
		private Action _callback;
		
		public void setText (string text, Action callback)
		{
			_callback = callback;
			
			GetComponent<Text>().supportRichText = true;
			
			_text = text;
			
			_index = 0;
			
			draw();
		}

		void draw()
		{
			StringBuilder b = new StringBuilder();
			b.Append(_text.Substring(0, Math.Min(_index, _text.Length)));
			// A fully transparent colour keeps hidden characters laid out, so revealed text does
			// not reflow.
			b.Append("<color=#00000000>");
			b.Append(_text.Substring(Math.Min(_index, _text.Length)));
			b.Append("</color>");

			GetComponent<Text>().text = b.ToString();
		}
		
		public override void Update()
		{
			if (_text == null) return;

			_delta += Time.deltaTime;
			
			var secondsPerChar = 1f/machine<Teletype>().charactersPerSecond;
			// Counted from total elapsed time: at 50 characters per second, 0.13 seconds gives
			// 6.5, floored to 6 characters shown.
			_index = Mathf.FloorToInt(_delta / secondsPerChar);
			
			draw();

			if (_index >= _text.Length)
			{
				if (_callback != null)
				{
					_callback();
				}
				
				toState<StateIdle>();
			}
		}

		internal void endNow()
		{
			// Shows the plain text at once without running the callback.
			GetComponent<Text>().text = _text;
			
			toState<StateIdle>();
		}
	}
	
	class StateIdle : MonoState
	{
	}

	// Use this for initialization
	void Awake () 
	{
		toState<StateIdle>();

		if (autoPlay)
		{
			string text = GetComponent<Text>().text;
			GetComponent<Text>().text = string.Empty;
			
			Game.Singleton.DelayedCallback(() => play(text), autoPlayDelay);
		}
	}
	
	public void play(string text, Action callback = null)
	{
		GetComponent<Text>().text = string.Empty;

		toState<StateWaiting>();
		
		Game.Singleton.DelayedCallback(
			() => 
			{
				// A destroyed Teletype compares equal to null, so the delayed call does nothing if
				// the object is gone.
				if (this == null)
				{
					return;
				}

				toState<StateTyping>().setText(text, callback);
			}, 
			regularPlayDelay);
	}

	public bool isTyping
	{
		get
		{
			return _state is StateTyping;
		}
	}

	public void endNow()
	{
		if (isTyping)
		{
			(_state as StateTyping).endNow();
		}
	}
}
