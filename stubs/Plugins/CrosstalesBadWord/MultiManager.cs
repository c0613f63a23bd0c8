// Stand-in for Crosstales BadWord: a small word list per source; ReplaceAll masks each listed word with '*'.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Crosstales.BadWord
{
	[System.Flags]
	public enum ManagerMask
	{
		BadWord = 1
	}

	public static class MultiManager
	{
		/// <summary>
		/// Far shorter lists than the plugin's own, so most words it would mask pass through
		/// unchanged here.
		/// </summary>
		public static readonly Dictionary<string, string[]> Sources = new Dictionary<string, string[]>
		{
			{ "english", new[] { "fuck", "fucking", "shit", "bitch", "bastard", "asshole", "cunt", "dick", "piss", "crap" } },
			{ "_global", new[] { "wtf", "stfu", "fck", "sh1t" } },
			{ "iana", new[] { "porn", "xxx" } }
		};

		public static string ReplaceAll(string text, ManagerMask mask, params string[] sources)
		{
			if (string.IsNullOrEmpty(text) || (mask & ManagerMask.BadWord) == 0)
			{
				return text;
			}
			List<string> words = new List<string>();
			foreach (KeyValuePair<string, string[]> source in Sources)
			{
				if (sources == null || sources.Length == 0 || System.Array.IndexOf(sources, source.Key) >= 0)
				{
					foreach (string word in source.Value)
					{
						words.Add(Regex.Escape(word));
					}
				}
			}
			if (words.Count == 0)
			{
				return text;
			}
			Regex regex = new Regex(@"\b(" + string.Join("|", words) + @")\b", RegexOptions.IgnoreCase);
			return regex.Replace(text, m => new string('*', m.Length));
		}
	}
}
