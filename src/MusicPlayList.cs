/*
 * Describes a list of music tracks, each with its own fade times and pitch, and hands itself to
 * the MusicPlayer singleton. On Awake it asks the player to play it when set to AlwaysPlay, or
 * when set to PlayIfNothingElsePlaying while the player is idle; NeverPlay leaves playback to
 * forcePlay. When destroyed with StopPlaying it asks the player to transition the music off.
 */
using UnityEngine;
using System;


using System.Collections.Generic;

public class MusicPlayList : MonoBehaviour {

    //==============================================================================================
    [Serializable]
    public class MusicTrack {
        public AudioClip clip { get { return _clip; } }
        public float pitchPercent { get { return _pitchPercent; } }

        [SerializeField]
        AudioClip _clip;
        [SerializeField]
        float _fadeInTime = 2f;
        [SerializeField]
        float _fadeOutTime = 2f;
        [SerializeField]
        float _pitchPercent = 1f;

        public float fadeInTime { get { return _fadeInTime; } }
        public float fadeOutTime { get { return _fadeOutTime; } }
    }

    public enum OnContextStart { AlwaysPlay, PlayIfNothingElsePlaying, NeverPlay }
    public enum OnContextEnd { KeepPlaying, StopPlaying }

    [SerializeField]
    OnContextStart _onContextStart;
    [SerializeField]
    OnContextEnd _onContextEnd;

    [SerializeField]
    bool _shuffle;
    [SerializeField]
    List<MusicTrack> _tracks;

    //====================================================================================
    //====================================================================================
    public int trackCount { get { return _tracks.Count; } }
    public bool shuffle { get { return _shuffle; } }
    /// <summary>
    /// Indexes straight into the track list, so i must lie between 0 and trackCount - 1.
    /// </summary>
    public MusicTrack this[int i] { get { return _tracks[i]; } }


    //====================================================================================
    void Awake()
    {
        MusicPlayer player = MusicPlayer.Singleton;

        // Example: with PlayIfNothingElsePlaying and the player already playing, nothing starts
        // and the current music keeps going.
        if ((_onContextStart == OnContextStart.AlwaysPlay)
            || (_onContextStart == OnContextStart.PlayIfNothingElsePlaying && player.isPlaying == false))
        {
            player.play(this);
        }

    }

    //============================================================================
    public void forcePlay()
    {
        MusicPlayer.Singleton.play(this);
    }
    //============================================================================
    void OnDestroy()
    {
        // KeepPlaying does nothing here, so the music continues after this list is gone.
        if (_onContextEnd == OnContextEnd.StopPlaying) { MusicPlayer.Singleton.transitionMusicOff(); }
    }
}
