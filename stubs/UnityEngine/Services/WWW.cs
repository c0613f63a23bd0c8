// Stand-in for UnityEngine.WWW and the game's web server: a URL's file name (the last part of its path) names a file under GAME_SERVER_DIR (default stubs/server).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
	public static class LocalWebServer
	{
		public static string Folder
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAME_SERVER_DIR");
				if (!string.IsNullOrEmpty(dir))
				{
					return dir;
				}
				for (DirectoryInfo d = new DirectoryInfo(Directory.GetCurrentDirectory()); d != null; d = d.Parent)
				{
					if (Directory.Exists(Path.Combine(d.FullName, "stubs")))
					{
						return Path.Combine(d.FullName, "stubs", "server");
					}
				}
				return Path.Combine(Directory.GetCurrentDirectory(), "stubs", "server");
			}
		}

		// The file for a URL: the last part of its path (no scheme, host, query or fragment) under Folder; null if there is none.
		public static string FileFor(string url)
		{
			string path = url.Split('?', '#')[0];
			int scheme = path.IndexOf("://", StringComparison.Ordinal);
			if (scheme >= 0)
			{
				int slash = path.IndexOf('/', scheme + 3);
				path = slash < 0 ? "" : path.Substring(slash);
			}
			path = Uri.UnescapeDataString(path).Replace('\\', '/').Trim('/');
			path = path.Substring(path.LastIndexOf('/') + 1);
			if (path.Length == 0 || path == "..")
			{
				return null;
			}
			return Path.Combine(Folder, path);
		}
	}
}

namespace UnityEngine
{
	// Completes in the constructor, so a coroutine that yields it resumes with the answer.
	// A POST body of only zero bytes (src's cache-busting new byte[1]) carries no content and reads like a GET.
	public class WWW : IDisposable
	{
		public readonly string url;
		public byte[] bytes = new byte[0];
		public string error;
		public Dictionary<string, string> responseHeaders = new Dictionary<string, string>();

		public bool isDone
		{
			get { return true; }
		}

		public string text
		{
			get { return Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'); }
		}

		public WWW(string url) : this(url, null, null)
		{
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers = null)
		{
			this.url = url;
			string file = Networking.LocalWebServer.FileFor(url);
			try
			{
				if (file == null)
				{
					Answer(404);
				}
				else if (postData != null && Array.Exists(postData, b => b != 0))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(file));
					File.WriteAllBytes(file, postData);
					Answer(200);
				}
				else if (File.Exists(file))
				{
					bytes = File.ReadAllBytes(file);
					Answer(200);
				}
				else
				{
					Answer(404);
				}
			}
			catch (Exception e)
			{
				Debug.LogError("WWW " + url + ": " + e.Message);
				Answer(500);
			}
		}

		private void Answer(int code)
		{
			string reason = code == 200 ? "OK" : code == 404 ? "Not Found" : "Internal Server Error";
			responseHeaders["STATUS"] = "HTTP/1.1 " + code + " " + reason;
			error = code == 200 ? null : code.ToString();
		}

		public void Dispose()
		{
		}

		public static string EscapeURL(string s)
		{
			return System.Net.WebUtility.UrlEncode(s);
		}
	}
}
