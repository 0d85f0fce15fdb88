/*
 * Shows a tutorial speech panel with a typed line of text and a character portrait made from head
 * and body sprites; it also serves as an ITutorialDialog through play and clear. Make creates the
 * prefab and calls setText before Unity runs Start. Start then reparents the panel to the top
 * canvas layer, disables buttons on whichever main interface it finds, and slides the panel up by
 * 500. Taps finish the typing first and only then reach the tap callback. close reverses the slide
 * and destroys the object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SharedTutorial : MonoBehaviour,ITutorialDialog {

	public static readonly string[] Heads = {
		"01-mouth_open_medium",
		"02-mouth_open_small",
		"03-mouth_open_large",
		"04-smile",
		"05-embarrassed",
		"06-bigsmile"
	};

	public static readonly string[] Bodies = {
		"ronald_tshirt-01",
		"ronald_tshirt-02",
		"ronald_suit-01"
	};

	[SerializeField] Teletype _text;
	[SerializeField] GameObject _bottomArea;
	[SerializeField] Button _blocker;
	[SerializeField] Image _head;
	[SerializeField] Image _body;

	Action _tapCallback;
    
    static GameObject MusicObject;

    // Only the first setText call (Make's, before Start) gets the half-second delay, so typing waits
    // for the slide-in; setText then clears it, so later lines type at once.
    float _delay = .5f;

    MainInterface _mainInterface;
    IpoInterfaceView _ipoInterface;

	public static SharedTutorial Make(string text,Action textCallback=null,Action tapCallback=null,int headId=3,int bodyId=0) {
		return Helpers.create("shared/sharedTutorial").GetComponent<SharedTutorial>().setText(text,textCallback,tapCallback,headId,bodyId);
	}
	
	void Start () {
        SoundPlayer.PlaySound("squeakIn");
		transform.SetParent(CanvasManager.GetLayer(CanvasManager.Layer.TopMost),false);
        var mi= Helpers.findByPath("MainInterface(Clone)");
        if (mi != null)
        {
            _mainInterface = mi.GetComponent<MainInterface>();
            _mainInterface.enableButtons(false);
        }
        else {
            var ii= Helpers.findByPath("IpoInterface(Clone)");
            if (ii != null)
            {
                _ipoInterface = ii.GetComponent<IpoInterfaceView>();
                _ipoInterface.enableButtons(false);
            }
        }

        _bottomArea.transform.DOLocalMoveY(500,  .5f).SetRelative();
	}

	/// <summary>
	/// Returns this so that Make can hand back the instance. headId must index Heads (0–5) and
	/// bodyId must index Bodies (0–2), or the array lookup throws.
	/// </summary>
	public SharedTutorial setText(string s,Action callback = null,Action tapCallback=null,int headId=3,int bodyId=0) {
		_tapCallback = tapCallback;
		_text.regularPlayDelay = _delay;
		_delay = 0;
		_text.play(s,callback);
		setHead(headId);
		setBody(bodyId);
		return this;
	}

	public void setHead(int id) {
		_head.sprite = Helpers.create<Sprite>("flats/heads/"+Heads[id]);
	}

	public void setBody(int id) {
		_body.sprite = Helpers.create<Sprite>("flats/bodies/"+Bodies[id]);
	}

	/// <summary>
	/// A tap while the line is still typing only completes the line; the tap callback runs on a
	/// later tap.
	/// </summary>
	public void tapAnywhere() {
		if(_text.isTyping) {
			_text.endNow();
		} else {
			if(_tapCallback!=null) _tapCallback();
		}
	}

	/// <summary>
	/// The default of false stops the blocker from catching raycasts, so taps pass through it.
	/// </summary>
	public void toggleBlocker(bool active=false) {
		_blocker.GetComponent<NonDrawingGraphic>().raycastTarget = active;
	}

	/// <summary>
	/// Re-enables the same interface that Start disabled, then waits for the 500-unit slide down to
	/// finish before destroying the panel.
	/// </summary>
	public void close() {
        if (_mainInterface != null)
        {
            _mainInterface.enableButtons(true);
        }
        else if (_ipoInterface != null)
        {
            _ipoInterface.enableButtons(true);
        }
        SoundPlayer.PlaySound("squeakOut");
        _bottomArea.transform.DOLocalMoveY(-500,  .5f).SetRelative().OnComplete(()=>{
			Destroy(gameObject);
		});
	}

	/// <summary>
	/// Maps speaker names to portrait indices; any unknown name keeps the default smile head 3 on
	/// t-shirt body 0. For example, "SuitOhBig" gives head 2 on the suit body 2.
	/// </summary>
	public void play(string speaker, string text, Action callback) {
		int head = 3;
		int body = 0;
		if(speaker.Equals("NormalSmileBig")) {
			head = 5;
		} else if(speaker.Equals("SuitSmileBig")) {
			head = 5;
			body = 2;
		} else if(speaker.Equals("SuitOhBig")) {
			head = 2;
			body = 2;
		} else if(speaker.Equals("SuitEmbarrassed")) {
			head = 4;
			body = 2;
		}

		setText(text,null,callback,head,body);
	}

	public void clear() {
		close();
	}
    
    public static void MakeTutorialMusic()
    {
        MusicObject = Helpers.create("shared/sharedTutorialMusic");
    }
    
    public static void StopTutorialMusic()
    {
        if (MusicObject == null)
        {
            return;
        }
        Destroy(MusicObject);
        Game.Context.GetComponent<MusicPlayList>().forcePlay();
    }
}
