// Stand-in for Unity's assets and Resources (no rendering): text assets from disk, blank placeholders for art and prefabs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public string text { get; internal set; }
		public override string ToString() => text;
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public sealed class Texture2D : Texture
	{
		internal byte[] data;
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		// Keeps the bytes; a PNG's size is read from its header, other data leaves the size as it was.
		public bool LoadImage(byte[] bytes)
		{
			data = bytes;
			if (bytes == null || bytes.Length < 24 || bytes[1] != 'P' || bytes[2] != 'N' || bytes[3] != 'G') return bytes != null && bytes.Length > 0;
			width = bytes[16] << 24 | bytes[17] << 16 | bytes[18] << 8 | bytes[19];
			height = bytes[20] << 24 | bytes[21] << 16 | bytes[22] << 8 | bytes[23];
			return true;
		}
		/// <summary>
		/// Returns the stored bytes, or an empty array, where Unity encodes the texture's pixels as
		/// a new PNG.
		/// </summary>
		public byte[] EncodeToPNG() => data ?? Array.Empty<byte>();
	}

	public sealed class Sprite : Object
	{
		public Rect rect { get; private set; }
		public Texture2D texture { get; private set; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
	}

	public sealed class Shader : Object
	{
		/// <summary>
		/// Any name gives a new shader here; Unity returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name) => new Shader { name = name };
	}

	public class Material : Object
	{
		public Shader shader;
		public Texture mainTexture;
		public Material(Shader shader) { this.shader = shader; }
	}

	public class Font : Object { }

	public sealed class AudioClip : Object
	{
		public float length;
		public bool preloadAudioData = true;
		public bool UnloadAudioData() => true;
	}

	public static class Resources
	{
		static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();

		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static Object Load(string path, Type type)
		{
			if (cache.TryGetValue((path, type), out var o) && o) return o;
			o = Make(path, type);
			if (o != null) o.name = path.Split('/').Last();
			return cache[(path, type)] = o;
		}
		internal static void Clear() { cache.Clear(); Placeholders.Clear(); }

		/// <summary>
		/// Missing sprites, textures, materials and prefabs still come back as blank objects, where
		/// Unity's Resources.Load returns null.
		/// </summary>
		static Object Make(string path, Type type)
		{
			var file = Path.Combine(Application.dataPath, "Resources", path);
			var text = new[] { ".json", ".txt", "" }.Select(e => file + e).FirstOrDefault(File.Exists);
			if (type == typeof(TextAsset) || type == typeof(Object) && text != null)
				return text == null ? null : new TextAsset { text = File.ReadAllText(text) };
			// Untyped loads under an audio folder are sound clips; any other untyped load is a prefab.
			if (type == typeof(Object) && System.Text.RegularExpressions.Regex.IsMatch(path, "^(audio|sounds?|music)/", System.Text.RegularExpressions.RegexOptions.IgnoreCase)) type = typeof(AudioClip);
			if (type == typeof(GameObject) || type == typeof(Object)) return Placeholders.Prefab(path);
			if (type == typeof(Sprite)) return Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
			if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(4, 4);
			if (type == typeof(Material)) return new Material(Shader.Find("Default"));
			if (typeof(Component).IsAssignableFrom(type)) return Placeholders.Prefab(path).GetComponent(type);
			if (type.IsAbstract) return null;
			return (Object)Activator.CreateInstance(type, true);
		}
	}
}
