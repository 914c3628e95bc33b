// Stand-in for the Unity engine: WWW, a GET done at once (synchronously) through StandIn.Http, or a file:// read.
using System;
using System.IO;
using System.Text;
using StandIn;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		public string url { get; private set; }
		public byte[] bytes { get; private set; }
		/// <summary>Null on success.</summary>
		public string error { get; private set; }
		public bool isDone { get { return true; } }

		public WWW(string url)
		{
			this.url = url;
			if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				try
				{
					bytes = File.ReadAllBytes(new Uri(url).LocalPath);
				}
				catch (Exception e)
				{
					bytes = new byte[0];
					error = e.Message;
				}
				return;
			}
			Http.Response response = Http.Send("GET", url);
			bytes = response.Body;
			error = response.Error;
		}

		public string text { get { return Encoding.UTF8.GetString(bytes); } }

		public Texture2D texture
		{
			get
			{
				Texture2D t = new Texture2D(2, 2);
				t.LoadImage(bytes);
				return t;
			}
		}

		public void Dispose()
		{
		}
	}
}
