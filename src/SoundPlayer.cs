/*
 * Plays audio clips through a shared pool of reusable AudioSource objects. Each clip gets a
 * SoundEffectList, kept in _EffectQueues under its key, which caps how many voices of that clip
 * play at once and hands voices back to a static stack once their clip ends. The first play call
 * runs Start, which reads the stored mute flag and subscribes to Game.Singleton.onContextChange,
 * so that a context change disposes every list's voices. Both PlaySound overloads pick a random
 * pitch, play, and optionally schedule a callback for when the clip should end.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class SoundPlayer
{
    #region Static Public
    /// <summary>
    /// Prefix inside Resources used by the string overload, e.g. "click" loads "audio/click".
    /// </summary>
    public static string SoundFileLocation = "audio/";

    /// <summary>
    /// Cached copy of Mute, read once in Start and afterwards updated only by the Mute setter.
    /// </summary>
    private static bool _Muted = false;

    public static void PlaySound(AudioClip ac, Vector3? position = null, float volume = 1.0f,bool ignoreSimultaneousPlayLimits = false, float pitchMin = 1.0f, float pitchMax = 1.0f, Action callback = null,int maxVoices = 10, bool stopOldSoundsToPlayNewOne = false)
    {
        if(!_Started)
        {
            Start();
        }

        // When muted, nothing plays and no callback is scheduled.
        if (_Muted)
        {
            return;
        }

        // Clips are keyed by name, so the list created first for a name, with its clip and voice
        // limit, serves every later call that uses that name.
        string soundName = "CLIP_" + ac.name;

        if (!_EffectQueues.ContainsKey(soundName))
        {
            _EffectQueues.Add(soundName, new SoundEffectList(ac,maxVoices));
        }

        float pitch = UnityEngine.Random.Range(pitchMin, pitchMax);

        _EffectQueues[soundName].playSound(position, volume, ignoreSimultaneousPlayLimits, pitch,stopOldSoundsToPlayNewOne);

        if(callback != null)
        {
            // The callback delay is the clip length divided by the pitch, e.g. a 1.5 second clip
            // at pitch 1.5 fires after 1 second.
            Game.Singleton.DelayedCallback(callback, _EffectQueues[soundName].clip.length * (1.0f/pitch));
        }
    }

    public static void PlaySound(string soundName, Vector3? position = null, float volume = 1.0f, bool ignoreSimultaneousPlayLimits = false, float pitchMin = 1.0f, float pitchMax = 1.0f, Action callback = null, int maxVoices = 10, bool stopOldSoundsToPlayNewOne = false)
    {
        if (!_Started)
        {
            Start();
        }
        if (_Muted)
        {
            return;
        }

        if (!_EffectQueues.ContainsKey(soundName))
        {
            // This overload passes no voice limit, so its lists use the constructor's default of
            // ten.
            AudioClip ac = Resources.Load(SoundFileLocation + soundName) as AudioClip;
            _EffectQueues.Add(soundName, new SoundEffectList(ac));
        }

        float pitch = UnityEngine.Random.Range(pitchMin, pitchMax);

        _EffectQueues[soundName].playSound(position, volume, ignoreSimultaneousPlayLimits,pitch, stopOldSoundsToPlayNewOne);

        if (callback != null)
        {
            Game.Singleton.DelayedCallback(callback, _EffectQueues[soundName].clip.length * (1.0f / pitch));
        }
    }
    #endregion

    static private Dictionary<string, SoundEffectList> _EffectQueues = new Dictionary<string, SoundEffectList>();

    class SoundEffectList
    {
        /// <summary>
        /// Shared by every list: one parent object for all voices and one stack of idle voices.
        /// </summary>
        static private GameObject _Pool;
        static private Stack<AudioSource> _AudioSourcePool;

        int _maxVoices;
        float _lastPlayed = 1.0f;
        float _minPlayInterval;

        AudioClip _clip;

        List<AudioSource> _playingAudioList;

        public SoundEffectList(AudioClip clip,int maxVoices = 10, float minPlayInterval = 0.2f)
        {
            _clip = clip;
            _maxVoices = maxVoices;
            _minPlayInterval = minPlayInterval;
            _playingAudioList = new List<AudioSource>();

            if(_AudioSourcePool == null)
            {
                _AudioSourcePool = new Stack<AudioSource>();
            }
            validateSoundPool();
        }

        void validateSoundPool()
        {
            // A destroyed pool object compares equal to null in Unity, so this recreates it, which
            // is why playSound checks again before each play.
            if(_Pool == null)
            {
                _Pool = new GameObject();
                _Pool.name = "soundPersistantPool";
            }
        }

        public AudioSource playSound(Vector3? position, float volume = 1.0f, bool ignoreSimultaneousPlayLimits = false, float pitch = 1.0f, bool stopOldSoundsToPlayNewOne = false)
        {
            AudioSource audio = null;

            validateSoundPool();

            // Stopped voices stay in _playingAudioList until their scheduled return, and this flag
            // also lifts the voice limit below.
            if(stopOldSoundsToPlayNewOne)
            {
                foreach(AudioSource a in _playingAudioList)
                {
                    a.Stop();
                }
            }

            // A voice is used when fewer than _maxVoices are playing or when either flag overrides
            // the cap. For example, with ten of ten voices playing and no flags set, the call
            // plays nothing and returns null. A _maxVoices of zero blocks every play made without
            // a flag.
            if ((_maxVoices > 0 && _playingAudioList.Count < _maxVoices)  || ignoreSimultaneousPlayLimits || stopOldSoundsToPlayNewOne)
            {
                if(_AudioSourcePool.Count > 0)
                {
                    audio = _AudioSourcePool.Pop();
                }
                else
                {
                    GameObject holder = new GameObject();
                    holder.name = "Sound Effect";

                    holder.transform.SetParent(_Pool.transform);

                    audio = holder.AddComponent<AudioSource>();
                    // New voices fade linearly to silence over 2500 units and ignore Doppler
                    // shift.
                    audio.rolloffMode = AudioRolloffMode.Linear;
                    audio.maxDistance = 2500;
                    audio.dopplerLevel = 0.0f;
                }

                if(audio == null){
                    return null;
                }

                // A null position plays a 2D sound at the origin, while a given position makes the
                // sound fully 3D.
                audio.transform.position = position ?? Vector3.zero;
                audio.spatialBlend = (position == null ? 0.0f : 1.0f);
                audio.volume = volume;
                audio.clip = _clip;
                audio.pitch = pitch;
                _playingAudioList.Add(audio);
                audio.Play();
                // The voice returns to the pool once the clip has played at its pitch, e.g. a 2
                // second clip at pitch 0.5 after 4 seconds.
                Game.Singleton.DelayedCallback(() =>
                {
                    returnAudioSource(audio);
                }, _clip.length * (1.0f / pitch));
            }
            return audio;
        }

        void returnAudioSource(AudioSource source)
        {
            // After dispose has emptied the list, delayed returns for its voices end here.
            if(_playingAudioList == null || _playingAudioList.Count <= 0){
                return;
            }
            bool didRemove = _playingAudioList.Remove(source);

            // If the source is null or the playing audio list doesn't contain the source we don't want to push it to the pool
            if(source == null || !didRemove)
            {
                return;
            }
            source.Stop();
            _AudioSourcePool.Push(source);
        }

        public void dispose(){
            
            while(_playingAudioList.Count > 0){
                AudioSource source = _playingAudioList[0];
                _playingAudioList.RemoveAt(0);

                if(source == null){
                    continue;
                }
                source.Stop();                
                // This destroys the parent of the voice's holder object. For voices made in
                // playSound that parent is the shared pool object, so every voice under it, in
                // every list, goes with it, and validateSoundPool makes a new pool object later.
                MonoBehaviour.Destroy(source.transform.parent.gameObject);
            }

            // The idle stack is static, so disposing any list empties it for all lists.
            while(_AudioSourcePool.Count > 0){
                AudioSource source = _AudioSourcePool.Pop();
                if(source == null){
                    continue;
                }
                source.Stop();                
                MonoBehaviour.Destroy(source.transform.parent.gameObject);
            }
            _AudioSourcePool.Clear();
            _playingAudioList.Clear();
        }

        public AudioClip clip
        {
            get { return _clip; }
        }
    }

    static private bool _Started = false;

    static void Start()
    {
        if (!_Started)
        {
            // Runs only once, because later calls see _Started already set.
            _Started = true;
            Game.Singleton.onContextChange += onContextChange;

            _Muted = SoundMute;
        }
    }

    public static bool Mute
    {
        get
        {
            // Stored in PlayerPrefs under "soundMute" as 1 or 0, so the setting survives restarts.
            return (PlayerPrefs.GetInt("soundMute", 0) == 1);
        }
        set
        {
            PlayerPrefs.SetInt("soundMute", value ? 1 : 0);
            _Muted = value;
        }
    }

    public static bool SoundMute
    {
        get { return Mute; }
        set { Mute = value; }
    }

    /// <summary>
    /// Lists stay in _EffectQueues after disposal and make new voices on their next play.
    /// </summary>
    public static void Clear(){
        foreach(SoundEffectList list in _EffectQueues.Values){
            list.dispose();
        }
    }

    static void onContextChange(GameObject oldContext,GameObject newContext)
    {
        Clear();
    }
}
