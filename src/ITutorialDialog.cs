/*
 * Contract to play a speaker's line of text with a callback, and clear.
 */
using System;

public interface ITutorialDialog
{
	void play(string speaker, string text, Action callback);
	void clear();
}
