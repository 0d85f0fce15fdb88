// Stand-in for Unity's UnityEngine.Events (runtime listeners added by code; no persistent listeners)
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public abstract class UnityEventBase
	{
		internal List<Delegate> _listeners = new List<Delegate>();
		protected void Add(Delegate d) { if (d != null) _listeners.Add(d); }
		protected void Remove(Delegate d) { _listeners.Remove(d); }
		// A copy, so listeners added or removed while invoking take effect on the next Invoke.
		protected Delegate[] Snapshot() { return _listeners.ToArray(); }
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }
		public void RemoveListener(UnityAction call) { Remove(call); }
		public void Invoke() { foreach (var d in Snapshot()) ((UnityAction)d)(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void RemoveListener(UnityAction<T0> call) { Remove(call); }
		public void Invoke(T0 arg0) { foreach (var d in Snapshot()) ((UnityAction<T0>)d)(arg0); }
	}
}
