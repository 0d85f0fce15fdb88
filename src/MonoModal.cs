using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the modal windows. Keeps the list of open modals; close tells the onClose listeners and
/// the OnModalClose listeners, sends the OnModalClose message (ModalBlocker removes its blocker on
/// it) and destroys the window.
/// </summary>
public class MonoModal : MonoStateMachine {

	public static readonly List<MonoModal> OpenModals = new List<MonoModal>();
	public static event Action<MonoModal> OnModalClose;

	public event Action onClose;

	/// <summary>
	/// Registers on enable rather than in Awake, which the subclasses and MonoStateMachine use.
	/// </summary>
	void OnEnable()
	{
		if ( !OpenModals.Contains( this ) ) OpenModals.Add( this );
	}

	/// <summary>
	/// The modal leaves OpenModals before the listeners run, so a listener that counts the open
	/// modals no longer sees it.
	/// </summary>
	public virtual void close()
	{
		OpenModals.Remove( this );
		if ( onClose != null ) onClose();
		if ( OnModalClose != null ) OnModalClose( this );
		SendMessage( "OnModalClose", SendMessageOptions.DontRequireReceiver );
		Destroy( gameObject );
	}

	public static void CloseAll()
	{
		foreach ( MonoModal m in OpenModals.ToArray() ) m.close();
	}

	public override void OnDestroy()
	{
		OpenModals.Remove( this );
		base.OnDestroy();
	}
}
