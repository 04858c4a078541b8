// Stand-in for the Unity engine: WWW and WWWForm over HttpClient; failures come back in .error.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		readonly List<KeyValuePair<string, byte[]>> files = new List<KeyValuePair<string, byte[]>>();
		readonly string boundary = "stand-in-" + Guid.NewGuid().ToString("N");

		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
		public void AddBinaryData(string fieldName, byte[] contents) { files.Add(new KeyValuePair<string, byte[]>(fieldName, contents)); }
		public Dictionary<string, string> headers
		{
			get { return new Dictionary<string, string> { { "Content-Type", files.Count == 0 ? "application/x-www-form-urlencoded" : "multipart/form-data; boundary=\"" + boundary + "\"" } }; }
		}
		public byte[] data
		{
			get
			{
				if (files.Count == 0) return new FormUrlEncodedContent(fields).ReadAsByteArrayAsync().Result;
				var content = new MultipartFormDataContent(boundary);
				foreach (var f in fields) content.Add(new StringContent(f.Value), f.Key);
				foreach (var f in files) content.Add(new ByteArrayContent(f.Value), f.Key, f.Key + ".dat");
				return content.ReadAsByteArrayAsync().Result;
			}
		}
	}

	public sealed class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
		readonly Task task;
		byte[] body = new byte[0];
		string failure;
		readonly Dictionary<string, string> headersIn = new Dictionary<string, string>();
		bool bundle;

		public WWW(string url) : this(url, (byte[])null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			task = Fetch(url, postData, headers);
		}

		async Task Fetch(string address, byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, address);
				if (postData != null) request.Content = new ByteArrayContent(postData);
				if (headers != null)
					foreach (var h in headers)
						if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
							request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
				using (HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false))
				{
					body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					headersIn["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
					foreach (var h in response.Headers.Concat(response.Content.Headers)) headersIn[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e) { failure = e.InnerException != null ? e.InnerException.Message : e.Message; }
		}

		void Complete() { try { task.Wait(); } catch (AggregateException) { } }

		public string url { get; private set; }
		/// <summary>
		/// Blocks until the request ends and then gives true, unlike Unity, whose isDone is false
		/// while the download runs; progress below also waits and then gives 1.
		/// </summary>
		public bool isDone { get { Complete(); return true; } }
		public float progress { get { Complete(); return 1f; } }
		public string error { get { Complete(); return failure; } }
		public byte[] bytes { get { Complete(); return body; } }
		public string text { get { Complete(); return Encoding.UTF8.GetString(body); } }
		public Dictionary<string, string> responseHeaders { get { Complete(); return headersIn; } }
		public void LoadImageIntoTexture(Texture2D tex) { if (!tex.LoadImage(bytes)) tex.Resize(8, 8); }
		public ThreadPriority threadPriority { get; set; }
		public AssetBundle assetBundle { get { Complete(); return bundle && failure == null ? new AssetBundle { name = url } : null; } }
		/// <summary>
		/// Empty in this stub; Unity's Dispose aborts an unfinished download.
		/// </summary>
		public void Dispose() { }

		public static string EscapeURL(string s) { return System.Net.WebUtility.UrlEncode(s); }
		/// <summary>
		/// The version is ignored and nothing is cached here, so each call downloads again, unlike
		/// Unity's versioned cache.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url) { bundle = true }; }
	}
}
