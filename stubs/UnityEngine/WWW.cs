// Stand-in for Unity's WWW and WWWForm (UnityEngine): real HTTP. Every address the game names is sent
// to the base address in ISLANDRACER_WEB (the stand-in servers on this machine), path and query kept;
// with it unset the request fails as on an offline machine.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string name, string value) => fields.Add(new KeyValuePair<string, string>(name, value ?? ""));
		public void AddField(string name, int value) => AddField(name, value.ToString());
	}

	public class WWW
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
		readonly Task task;
		public string url { get; }
		public string error { get; private set; }
		public string text { get; private set; } = "";
		// The frame waits for an answer, so a run does not depend on how fast this machine is.
		internal bool Wait() { task.Wait(); return true; }

		public WWW(string url) : this(url, null) { }
		public WWW(string url, WWWForm form)
		{
			this.url = url;
			task = Fetch(url, form);
		}

		public static string Redirect(string url)
		{
			string baseUrl = Environment.GetEnvironmentVariable("ISLANDRACER_WEB");
			if (string.IsNullOrEmpty(baseUrl)) return null;
			var u = new Uri(url);
			return baseUrl.TrimEnd('/') + (u.PathAndQuery + u.Fragment).Replace("#", "%23");
		}

		async Task Fetch(string url, WWWForm form)
		{
			try
			{
				string target = Redirect(url);
				if (target == null) { error = "Couldn't resolve host name"; return; }
				HttpResponseMessage r = form == null ? await client.GetAsync(target) : await client.PostAsync(target, new FormUrlEncodedContent(form.fields));
				if (!r.IsSuccessStatusCode) { error = (int)r.StatusCode + " " + r.ReasonPhrase; return; }
				text = await r.Content.ReadAsStringAsync();
			}
			catch (Exception e) { error = e.Message; text = ""; }
		}
	}
}
