// Stand-in for the AndroidDeepLink plugin: the launch link comes from the setting GAME_DEEP_LINK; "null" when there is none.
using System;

public static class AndroidDeepLink
{
	public static string GetURL()
	{
		string url = Environment.GetEnvironmentVariable("GAME_DEEP_LINK");
		return string.IsNullOrEmpty(url) ? "null" : url;
	}

	public static string GetValueInString(string key)
	{
		string url = GetURL().Split('#')[0];
		int query = url.IndexOf('?');
		if (query < 0)
		{
			return "null";
		}
		foreach (string pair in url.Substring(query + 1).Split('&'))
		{
			int eq = pair.IndexOf('=');
			if (eq > 0 && pair.Substring(0, eq) == key)
			{
				return Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
			}
		}
		return "null";
	}
}
