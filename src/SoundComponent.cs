/*
 * Plays configured clips through SoundPlayer when the object starts, when its Button is clicked or
 * its Toggle changes, and when it is destroyed. Each event uses its own clip and volume, and an
 * event with no clip stays silent.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class SoundComponent : MonoBehaviour
{
    [Serializable]
    public class SoundEventData
    {
        [SerializeField] private AudioClip _clip;
        [SerializeField] private float _volume = 1.0f;

        public AudioClip clip
        {
            get { return _clip; }
            set { _clip = value; }
        }

        public float volume
        {
            get { return _volume; }
            set { _volume = value; }
        }
    }

    [SerializeField] SoundEventData _onStart;
    [SerializeField] SoundEventData _onClick;
    [SerializeField] SoundEventData _onDestroy;

    public SoundEventData onStart
    {
        get { return _onStart; }
        set
        {
            _onStart = value;
        }
    }

    public SoundEventData onClick
    {
        get { return _onClick; }
        set
        {
            _onClick = value;
        }
    }

    public SoundEventData onDestroy
    {
        get { return _onDestroy; }
        set
        {
            _onDestroy = value;
        }
    }

    public void Awake()
    {
        // Listeners are added only if a click clip is set when Awake runs, so assigning onClick
        // later does not hook up the Button or Toggle.
        if(_onClick.clip != null)
        {
            Button but = GetComponent<Button>();
            if(but != null)
            {
                but.onClick.AddListener(() => { OnClick(); });
            }

            Toggle toggle = GetComponent<Toggle>();
            if (toggle != null)
            {
                // Any toggle change plays the click sound, whether it switches on or off.
                toggle.onValueChanged.AddListener((bool state) => { OnClick(); });
            }
        }
    }

    public void Start()
    {
        if(_onStart.clip != null)
        {
            // With no position the sound plays in 2D. A pitch range of 1 to 1 keeps normal pitch,
            // and ten voices is the limit applied if this clip is registered for the first time
            // here.
            SoundPlayer.PlaySound(_onStart.clip, null, _onStart.volume,false, 1,1, null, 10, false);
        }
    }

    public void OnClick()
    {
        if (_onClick.clip != null)
        {
            SoundPlayer.PlaySound(_onClick.clip, null, _onClick.volume, false, 1, 1, null, 10, false);
        }
    }

    public void OnDestroy()
    {
        if (_onDestroy.clip != null)
        {
            SoundPlayer.PlaySound(_onDestroy.clip, null, _onDestroy.volume, false, 1, 1, null, 10, false);
        }
    }
}
