// Stand-in for Unity's built-in components (no rendering, no sound): cameras, canvases, renderers, audio, particles.
using System.Linq;

namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera }
	public enum AudioRolloffMode { Linear }

	public sealed class Camera : Behaviour
	{
		public int cullingMask = -1;
		public float orthographicSize = 5;
		public static Camera main => PlayerLoop.SceneComponents().OfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled);
		/// <summary>
		/// Returns the point unchanged; Unity projects it through the camera.
		/// </summary>
		public Vector3 WorldToScreenPoint(Vector3 p) => p;
		public Ray ScreenPointToRay(Vector3 p) => new Ray();
	}

	public sealed class Canvas : Behaviour
	{
		public bool pixelPerfect;
		public RenderMode renderMode;
		public int sortingOrder, targetDisplay;
		public Camera worldCamera;
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha = 1;
		public bool blocksRaycasts = true, interactable = true;
	}

	public class CanvasRenderer : Component { }

	public class Renderer : Component
	{
		public string sortingLayerName = "Default";
		public int sortingOrder;
	}
	public class SpriteRenderer : Renderer { }

	public sealed class ParticleSystem : Component
	{
		public void Play() { }
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1, pitch = 1, dopplerLevel = 1, maxDistance = 500, spatialBlend;
		public AudioRolloffMode rolloffMode;
		public bool isPlaying { get; private set; }
		/// <summary>
		/// Nothing plays; the flag stays true until Stop is called.
		/// </summary>
		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume = 1;
	}
}
