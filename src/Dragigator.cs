using System;
using System.Reflection;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Drag hint, the drag sibling of Tapigator: an arrow slides from one object to another, over and
/// over, until its terminator reports that the drag was made; then the arrow goes and the callback
/// runs.
/// </summary>
public class Dragigator
{
	public enum TerminationMethod
	{
		UnityEvent,
		ParadigmML
	}

	/// <summary>
	/// Says when the drag is done: wait calls done once, dispose stops listening.
	/// </summary>
	public abstract class DragTerminator
	{
		public abstract void wait(Action done);
		public abstract void dispose();
	}

	/// <summary>
	/// Done when the module's public UnityEvent field or property of that name is invoked.
	/// </summary>
	public class DragTerminatorEvent : DragTerminator
	{
		private UnityEvent _event;
		private Action _done;

		public DragTerminatorEvent(MonoBehaviour module, string eventName)
		{
			MemberInfo member = module.GetType().GetMember(eventName)[0];
			_event = (member is FieldInfo ? (member as FieldInfo).GetValue(module) : (member as PropertyInfo).GetValue(module, null)) as UnityEvent;
		}

		public override void wait(Action done)
		{
			_done = done;
			_event.AddListener(fire);
		}

		private void fire()
		{
			dispose();
			_done();
		}

		public override void dispose()
		{
			_event.RemoveListener(fire);
		}
	}

	/// <summary>
	/// Done once the requirement can be afforded, checked at once and then on each progress event.
	/// </summary>
	public class DragTerminatorML : DragTerminator
	{
		private ParadigmML _ml;
		private Action _done;

		public DragTerminatorML(ParadigmML ml)
		{
			_ml = ml;
		}

		public override void wait(Action done)
		{
			_done = done;
			if (_ml.canAfford<double>())
			{
				done();
				return;
			}
			_ml.activateEvents(0);
			_ml.onProgress += onProgress;
		}

		private void onProgress(ParadigmML obj)
		{
			if (_ml.canAfford<double>())
			{
				dispose();
				_done();
			}
		}

		public override void dispose()
		{
			_ml.onProgress -= onProgress;
			_ml.dispose();
		}
	}

	private GameObject _arrow;
	private Tween _tween;
	private Action _callback;

	/// <summary>
	/// Starts at once: the arrow is put in the canvas layer of from and loops one second slides to
	/// to.
	/// </summary>
	public Dragigator(GameObject from, GameObject to, GameObject arrowPrefab, DragTerminator terminator, Action callback)
	{
		_callback = callback;
		_arrow = MonoBehaviour.Instantiate(arrowPrefab);
		_arrow.transform.SetParent(CanvasManager.GetLayerOf(from), false);
		_arrow.transform.position = from.transform.position;
		_tween = _arrow.transform.DOMove(to.transform.position, 1f).SetLoops(-1);

		terminator.wait(finish);
	}

	private void finish()
	{
		_tween.Kill();
		MonoBehaviour.Destroy(_arrow);

		if (_callback != null)
		{
			_callback();
		}
	}
}
