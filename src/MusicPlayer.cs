/*
 * Plays playlists through one AudioSource and crossfades between them with two mixer snapshots
 * found by name in Awake. play resets to the first track. When a clip is already loaded, it fades
 * to the off snapshot and starts the new list after that track's fade-out time. Lists with more
 * than one track advance on a coroutine timed to each clip's length, either shuffled or in order.
 * The mute flag is kept in PlayerPrefs, and the static properties reach the last instance that ran
 * Awake.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

public class MusicPlayer : MonoBehaviour
{
	private static MusicPlayer _Singleton;

	public AudioMixer masterMusicMixer;

	private AudioSource _audioSource;

	private AudioMixerSnapshot _musicOn;

	private AudioMixerSnapshot _musicOff;

	private MusicPlayList _currentPlaylist;

	private int _currentTrack;

	private IEnumerator _playNextTrackCoroutine;

	public static MusicPlayer Singleton
	{
		get
		{
			return MusicPlayer._Singleton;
		}
	}

	/// <summary>
	/// Mute and MusicMute both read and write the same instance flag.
	/// </summary>
	public static bool Mute
	{
		get
		{
			return MusicPlayer._Singleton.musicMute;
		}
		set
		{
			MusicPlayer._Singleton.musicMute = value;
		}
	}

	public static bool MusicMute
	{
		get
		{
			return MusicPlayer._Singleton.musicMute;
		}
		set
		{
			MusicPlayer._Singleton.musicMute = value;
		}
	}

	public bool musicMute
	{
		get
		{
			return PlayerPrefs.GetInt("musicMute", 0) == 1;
		}
		set
		{
			// Writing the current value does nothing. Muting stops the source at once, while
			// unmuting restarts the list through transitionMusicOn.
			if (value != this.musicMute)
			{
				PlayerPrefs.SetInt("musicMute", (!value) ? 0 : 1);
				if (value)
				{
					this._audioSource.Stop();
				}
				else
				{
					this.transitionMusicOn();
				}
			}
		}
	}

	public bool isPlaying
	{
		get
		{
			return this._audioSource.isPlaying;
		}
	}

	private void Awake()
	{
		MusicPlayer._Singleton = this;
		this._audioSource = base.GetComponent<AudioSource>();
		this._musicOn = this.masterMusicMixer.FindSnapshot("MusicOn");
		this._musicOff = this.masterMusicMixer.FindSnapshot("MusicOff");
	}

	public void play(MusicPlayList playList)
	{
		this._currentPlaylist = playList;
		this._currentTrack = 0;
		if (this._playNextTrackCoroutine != null)
		{
			base.StopCoroutine(this._playNextTrackCoroutine);
			this._playNextTrackCoroutine = null;
		}
		if (this._audioSource.clip == null)
		{
			this.playCurrentTrack();
		}
		else
		{
			this.transitionMusicOff();
			// The delay uses the fade-out time of the new list's first track, because
			// _currentTrack was reset to 0 above.
			Game.Singleton.DelayedCallback(this.transitionMusicOn, this.getTrackInfo().fadeOutTime);
		}
	}

	private void playCurrentTrack()
	{
		if (this._audioSource == null)
		{
			return;
		}
		// A clip that is not set to preload has its sample data unloaded before it is replaced.
		if (this._audioSource.clip != null && !this._audioSource.clip.preloadAudioData)
		{
			this._audioSource.clip.UnloadAudioData();
		}
		this._audioSource.clip = this._currentPlaylist[this._currentTrack].clip;
		// While muted, the clip is still assigned, but nothing plays and no timer starts.
		if (this.musicMute)
		{
			return;
		}
		if (this._currentPlaylist.trackCount > 1)
		{
			// The wait divides by the pitch: at pitch 1.25 a 100 s clip is timed at 80 s.
			// Single-track lists rely on the source itself and get no timer.
			float inversePitch = 1f / this._currentPlaylist[this._currentTrack].pitchPercent;
			if (this._playNextTrackCoroutine != null)
			{
				base.StopCoroutine(this._playNextTrackCoroutine);
			}
			this._playNextTrackCoroutine = this.songIsDone(this._audioSource.clip.length * inversePitch);
			base.StartCoroutine(this._playNextTrackCoroutine);
		}
		this.masterMusicMixer.SetFloat("MasterPitch", this._currentPlaylist[this._currentTrack].pitchPercent);
		this._audioSource.Play();
	}

	private IEnumerator songIsDone(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		this.playNextTrack();
	}

	private void playNextTrack()
	{
		if (this._currentPlaylist == null)
		{
			return;
		}
		if (this._currentPlaylist.shuffle)
		{
			this._currentTrack = UnityEngine.Random.Range(0, this._currentPlaylist.trackCount);
			this.playCurrentTrack();
		}
		else
		{
			// Sequential play wraps around, so in a three-track list track 2 is followed by track
			// 0.
			this._currentTrack = (this._currentTrack + 1) % this._currentPlaylist.trackCount;
			this.playCurrentTrack();
		}
	}

	public void transitionMusicOff()
	{
		if (this._currentPlaylist == null)
		{
			return;
		}
		this._musicOff.TransitionTo(this.getTrackInfo().fadeOutTime);
	}

	private void transitionMusicOn()
	{
		if (this._currentPlaylist == null)
		{
			return;
		}
		// Starting at -1 makes playNextTrack pick track 0 in order, or a random track when
		// shuffled. The fade-in time is then read from that chosen track.
		this._currentTrack = -1;
		this.playNextTrack();
		this._musicOn.TransitionTo(this.getTrackInfo().fadeInTime);
	}

	private MusicPlayList.MusicTrack getTrackInfo()
	{
		return this._currentPlaylist[this._currentTrack];
	}
}
