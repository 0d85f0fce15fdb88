using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Support form: sends what the player typed to support through ServerBase.SendSupportEmail.
/// </summary>
public class ModalSupport : MonoModal {

	[SerializeField]
	private InputField _title;
	[SerializeField]
	private InputField _message;
	[SerializeField]
	private InputField _replyEmail;

	public static GameObject Make ()
	{
		var go = Helpers.create( "modals/ModalSupport" );
		go.GetComponent<ModalSupport>().setup();

		return go;
	}

	/// <summary>
	/// The form opens empty.
	/// </summary>
	private void setup ()
	{
		_title.text = _message.text = _replyEmail.text = string.Empty;
	}

	public void tapSend ()
	{
		new ServerBase.SendSupportEmail( _title.text, "support", _message.text, _replyEmail.text );
		close();
	}
}
