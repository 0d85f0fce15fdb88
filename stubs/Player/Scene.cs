// The scene as the Unity player loads it (scenes aren't in the repo): the root objects the scripts look up or
// need first. Used by the start (stubs/Player) and linked into the tests (tests/SceneTest.cs adds their part).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public static partial class Scene
{
	/// <summary>
	/// Builds the main camera, the event system, "Canvas" (CanvasScaler, CanvasManager), the music player, and
	/// "Game" with its context prefabs:
	/// 0 ContextMain (PromoManager, MusicPlayList), 1 the reset context (ResetDataModule), 2 ContextPortfolio
	/// (IpoPayer, IpoAwayPayer, MusicPlayList). Game.Start, and with it the boot, runs on the next PlayerLoop.Step.
	/// </summary>
	public static Game Build()
	{
		new GameObject("Main Camera").AddComponent<Camera>();
		new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
		GameObject canvas = new GameObject("Canvas");
		canvas.AddComponent<Canvas>();
		CanvasScaler scaler = canvas.AddComponent<CanvasScaler>();
		scaler.referenceResolution = new Vector2(750, 1334);
		canvas.AddComponent<CanvasManager>();

		GameObject music = new GameObject("MusicPlayer");
		music.SetActive(false);
		music.AddComponent<AudioSource>();
		music.AddComponent<MusicPlayer>().masterMusicMixer = new AudioMixer();
		music.SetActive(true);

		Game game = new GameObject("Game").AddComponent<Game>();
		List<GameObject> contexts = (List<GameObject>)Get(game, "_contexts");
		contexts.Add(Playlist(Context("ContextMain", typeof(PromoManager)), "main"));
		contexts.Add(Context("ContextReset", typeof(ResetDataModule)));
		contexts.Add(Playlist(Context("ContextPortfolio", typeof(IpoPayer), typeof(IpoAwayPayer)), "portfolio"));
		Set(game, "_initialContext", 0);
		return game;
	}

	// A context prefab: a blank placeholder (as Resources gives for prefabs) holding what the code needs there.
	static GameObject Context(string name, params Type[] components)
	{
		GameObject prefab = Resources.Load<GameObject>("contexts/" + name);
		foreach (Type t in components) prefab.AddComponent(t);
		return prefab;
	}

	// The context's playlist (MusicPlayList) with its one track, music/<clip>.
	static GameObject Playlist(GameObject context, string clip)
	{
		MusicPlayList.MusicTrack track = new MusicPlayList.MusicTrack();
		Set(track, "_clip", Resources.Load<AudioClip>("music/" + clip));
		((List<MusicPlayList.MusicTrack>)Get(context.AddComponent<MusicPlayList>(), "_tracks")).Add(track);
		return context;
	}

	/// <summary>
	/// A field of o, or of the type o when o is a Type (then a static one), looked up through its base types.
	/// </summary>
	public static FieldInfo Field(object o, string name)
	{
		for (Type t = o as Type ?? o.GetType(); t != null; t = t.BaseType)
		{
			FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			if (f != null) return f;
		}
		throw new MissingFieldException(name);
	}

	public static object Get(object o, string name) { return Field(o, name).GetValue(o is Type ? null : o); }

	/// <summary>Sets a field as Field finds it; an enum field also takes its number.</summary>
	public static void Set(object o, string name, object value)
	{
		FieldInfo f = Field(o, name);
		f.SetValue(o is Type ? null : o, f.FieldType.IsEnum ? Enum.ToObject(f.FieldType, value) : value);
	}
}
