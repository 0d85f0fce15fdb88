// Stand-in for Unity's WWW (no device network): real HTTP through HttpClient, hosts mapped by UNITY_HOSTS to local servers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string name, string value) => fields.Add(new KeyValuePair<string, string>(name, value ?? ""));
	}

	public sealed class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		readonly Task task;
		volatile bool done;
		string _error;
		byte[] _bytes = Array.Empty<byte>();

		public bool isDone => done;
		public string error { get { Wait(); return _error; } }
		public byte[] bytes { get { Wait(); return _bytes; } }
		public string text => System.Text.Encoding.UTF8.GetString(bytes);
		public Texture2D texture { get { var t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }

		public WWW(string url) : this(url, (WWWForm)null) { }
		public WWW(string url, WWWForm form)
		{
			string target = Map(url, out var why);
			if (target == null) { Fail(why); return; }
			var request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, target);
			if (form != null) request.Content = new FormUrlEncodedContent(form.fields);
			task = Task.Run(async () =>
			{
				try
				{
					using var response = await client.SendAsync(request);
					_bytes = await response.Content.ReadAsByteArrayAsync();
					if (!response.IsSuccessStatusCode) _error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
				catch (Exception e) { _error = e.Message; }
				done = true;
			});
		}
		void Fail(string why) { _error = why; done = true; }
		// Reading a result before isDone blocks until it is there (Unity would give a partial answer).
		void Wait() { if (!done) task?.Wait(); }
		// A coroutine waiting on a request gets its answer on its next frame (up to 15 s of real time), so
		// stepped frames don't race the network.
		internal bool WaitDone() { if (!done) task?.Wait(TimeSpan.FromSeconds(15)); return done; }

		// UNITY_HOSTS="host=http://127.0.0.1:5080,...": the URL's scheme and host (and port) go to the mapped base.
		// Loopback URLs go as they are; any other host fails here, so no run reaches a real host.
		static string Map(string url, out string why)
		{
			why = null;
			if (Application.internetReachability == NetworkReachability.NotReachable) { why = "internet not reachable (UNITY_INTERNET)"; return null; }
			if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || !uri.Scheme.StartsWith("http")) { why = "bad url: " + url; return null; }
			foreach (var entry in (Environment.GetEnvironmentVariable("UNITY_HOSTS") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
			{
				var kv = entry.Split('=', 2);
				if (kv.Length == 2 && string.Equals(kv[0].Trim(), uri.Host, StringComparison.OrdinalIgnoreCase))
					return kv[1].Trim().TrimEnd('/') + uri.PathAndQuery;
			}
			if (uri.IsLoopback) return url;
			why = "host not reachable here: " + uri.Host + " (map it in UNITY_HOSTS)";
			return null;
		}
		public void Dispose() { }
	}
}
