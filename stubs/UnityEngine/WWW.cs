// Stand-in for Unity's WWW and WWWForm (UnityEngine): real HTTP GET and multipart POST through
// HttpClient, running in the background while the game polls isDone.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine {
	public class WWWForm {
		internal readonly MultipartFormDataContent content = new MultipartFormDataContent();
		public void AddField(string fieldName, string value) { content.Add(new StringContent(value ?? ""), fieldName); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType) {
			var part = new ByteArrayContent(contents);
			part.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(mimeType);
			content.Add(part, fieldName, fileName);
		}
	}

	public class WWW : IDisposable {
		static readonly HttpClient client = new HttpClient();
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		readonly Task task;
		readonly int frame = Time.frameCount;
		byte[] body = new byte[0];
		string failure;

		public WWW(string url) : this(url, null) { }
		public WWW(string url, WWWForm form) {
			task = Task.Run(async () => {
				try {
					HttpResponseMessage r = form == null ? await client.GetAsync(url, cancel.Token) : await client.PostAsync(url, form.content, cancel.Token);
					body = await r.Content.ReadAsByteArrayAsync(cancel.Token);
					if (!r.IsSuccessStatusCode) failure = (int)r.StatusCode + " " + r.ReasonPhrase;
				} catch (Exception e) { failure = e.Message; }
			});
		}

		// An answer comes in a later frame, and a frame of the running game lasts real time: polling
		// waits up to one frame for the answer.
		public bool isDone { get { return Time.frameCount != frame && task.Wait(TimeSpan.FromSeconds(EngineLoop.FrameTime)); } }
		public string error { get { return isDone ? failure : null; } }
		public byte[] bytes { get { return isDone ? body : new byte[0]; } }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
		public void Dispose() { cancel.Cancel(); }

		// Escapes as a form value: spaces become '+'.
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s).Replace("%20", "+"); }
	}
}
