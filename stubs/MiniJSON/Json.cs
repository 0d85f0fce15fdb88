// Stand-in for MiniJSON: Json.Deserialize / Json.Serialize with MiniJSON's value types, parsed and written by System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		// Gives Dictionary<string,object>, List<object>, long, double, string, bool or null; null for invalid JSON.
		public static object Deserialize(string json)
		{
			if (json == null)
				return null;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
					return Read(doc.RootElement);
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object Read(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					var d = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject())
						d[p.Name] = Read(p.Value);
					return d;
				case JsonValueKind.Array:
					var l = new List<object>();
					foreach (JsonElement i in e.EnumerateArray())
						l.Add(Read(i));
					return l;
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				case JsonValueKind.Number:
					long n;
					// 1e3 or a 20-digit integer gives a double here; MiniJSON reads any number
					// without a dot as a long, yielding 0 when that fails.
					if (e.GetRawText().IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && e.TryGetInt64(out n))
						return n;
					return e.GetDouble();
				default: return null;
			}
		}

		// Writes dictionaries, lists, strings, numbers, bools and null; anything else as its ToString() string.
		public static string Serialize(object obj)
		{
			using (var ms = new MemoryStream())
			{
				using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, SkipValidation = true }))
					Write(w, obj);
				return Encoding.UTF8.GetString(ms.ToArray());
			}
		}

		static void Write(Utf8JsonWriter w, object v)
		{
			if (v == null) w.WriteNullValue();
			else if (v is string s) w.WriteStringValue(s);
			else if (v is bool b) w.WriteBooleanValue(b);
			else if (v is IDictionary d)
			{
				w.WriteStartObject();
				foreach (DictionaryEntry e in d)
				{
					w.WritePropertyName(e.Key.ToString());
					Write(w, e.Value);
				}
				w.WriteEndObject();
			}
			else if (v is IList l)
			{
				w.WriteStartArray();
				foreach (object i in l)
					Write(w, i);
				w.WriteEndArray();
			}
			else if (v is char c) w.WriteStringValue(c.ToString());
			else if (v is float f && float.IsFinite(f)) w.WriteNumberValue(f);
			else if (v is double x && double.IsFinite(x)) w.WriteNumberValue(x);
			else if (v is float || v is double) w.WriteNullValue();
			else if (v is decimal m) w.WriteNumberValue(m);
			else if (v is ulong u) w.WriteNumberValue(u);
			else if (v is sbyte || v is byte || v is short || v is ushort || v is int || v is uint || v is long)
				w.WriteNumberValue(Convert.ToInt64(v, CultureInfo.InvariantCulture));
			else w.WriteStringValue(v.ToString());
		}
	}
}
