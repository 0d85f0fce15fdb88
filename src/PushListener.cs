/*
 * Watches the users row of Game.Me for pending push messages, queues them and hands them one at a
 * time to Game.Me.processPush. Each next message starts only when the previous one calls back.
 * After queueing a batch, it sends a PushClear request and checks the row again once that request
 * answers.
 */
using Ralnorex.Paradigm;
using MiniJSON;
using System;
using System.Collections.Generic;

public class PushListener
{
	private static ParadigmRow _ME;

	private static bool _STARTED = false;

	private static bool _BUSY = false;

	private static bool _QUEUE_BUSY = false;

	private static List<Dictionary<string, object>> _QUEUE = new List<Dictionary<string, object>>();

	public static void start()
	{
		if (!PushListener._STARTED)
		{
			PushListener._STARTED = true;
			PushListener.addListener();
		}
	}

	private static void addListener()
	{
		if (Game.Me != null && Game.Me["users"].get(new object[]
		{
			string.Empty
		}) != null)
		{
			PushListener._ME = Game.Me["users"].get(new object[]
			{
				string.Empty
			});
			PushListener._ME.onUpdate += PushListener.userUpdated;
			PushListener.userUpdated(null);
		}
		else
		{
			// Retries every second until Game.Me and its users row are available.
			Game.Singleton.DelayedCallback(PushListener.addListener, 1f);
		}
	}

	private static void userUpdated(ParadigmRow row = null)
	{
		// While a PushClear request is outstanding, further row updates are ignored; its callback
		// rechecks the row.
		if (PushListener._BUSY)
		{
			return;
		}
		string pending = Convert.ToString(PushListener._ME["push"]);
		// An empty value, 0 and an empty JSON list all mean nothing is pending.
		if (pending != string.Empty && pending != "0" && pending != "[]")
		{
			List<object> messages = Json.Deserialize(pending) as List<object>;
			if (messages.Count > 0)
			{
				PushListener._BUSY = true;
				foreach (object entry in messages)
				{
					Dictionary<string, object> message = entry as Dictionary<string, object>;
					PushListener._QUEUE.Add(message);
				}
				PushListener.queueNext();
				new ServerRequest("PushClear", delegate(ServerRequest s)
				{
					PushListener._BUSY = false;
					PushListener.userUpdated(null);
				}, null, null, true, true, ServerRequest.SendBehaviour.InQueue);
			}
		}
	}

	private static void queueNext()
	{
		if (PushListener._QUEUE_BUSY)
		{
			return;
		}
		if (PushListener._QUEUE.Count > 0)
		{
			PushListener._QUEUE_BUSY = true;
			Dictionary<string, object> message = PushListener._QUEUE[0];
			// Removing the head before processing keeps the queue first in, first out.
			PushListener._QUEUE.RemoveAt(0);
			Game.Me.processPush(message, PushListener.doneProcess);
		}
	}

	private static void doneProcess()
	{
		PushListener._QUEUE_BUSY = false;
		PushListener.queueNext();
	}
}
