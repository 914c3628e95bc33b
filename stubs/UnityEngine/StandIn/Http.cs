// Stand-in host API: the single HTTP path of every stand-in (WWW, the table client, the blob service).
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace StandIn
{
	public static class Http
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		public class Response
		{
			public int Status;
			public byte[] Body = new byte[0];
			public string ContentType;
			/// <summary>Null when the status is 2xx.</summary>
			public string Error;

			public string Text { get { return Encoding.UTF8.GetString(Body); } }
		}

		/// <summary>Synchronous; applies Settings.Rewrite; never throws: status 0 and the error text on a transport failure.</summary>
		public static Response Send(string method, string url, byte[] body = null, string contentType = null)
		{
			Response response = new Response();
			try
			{
				HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), Settings.Rewrite(url));
				if (body != null)
				{
					request.Content = new ByteArrayContent(body);
					if (contentType != null)
						request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
				}
				using (HttpResponseMessage answer = client.Send(request))
				{
					response.Status = (int)answer.StatusCode;
					response.ContentType = answer.Content.Headers.ContentType?.ToString();
					using (MemoryStream bytes = new MemoryStream())
					{
						answer.Content.ReadAsStream().CopyTo(bytes);
						response.Body = bytes.ToArray();
					}
					if (!answer.IsSuccessStatusCode)
						response.Error = response.Status + " " + answer.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				response.Status = 0;
				response.Error = e.Message;
			}
			return response;
		}
	}
}
