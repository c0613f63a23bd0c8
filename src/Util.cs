/*
 * Utility helpers for Unity game code. They cover a character-rotation cipher, weighted random
 * choice, recursive layer setting, child search and listing, signed angles, time formatting, and
 * reading the status code from a WWW response. GetResponseCode relies on the private
 * ParseResponseCode. ParseQueryString shares one static regex across every call.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Text = System.Text;
using TextReg = System.Text.RegularExpressions;

public class Util
{
	/// <summary>
	/// Matches a key of word characters or dots after ?, | or &amp;, then takes the value up to the
	/// next ?, |, ^ or &amp;.
	/// </summary>
	private static readonly TextReg.Regex _regex = new TextReg.Regex(@"[?|&]([\w\.]+)=([^?|^&]+)");

	/// <summary>
	/// apply rot39 encipher to the given string
	/// </summary>
	public static string Rot39(string input)
	{
		string source = "QDXkW<_(V?cqK.lJ>-*y&zv9prf8biYCFeMxBm6ZnG3H4OuS1UaI5TwtoA#Rs!,7d2@L^gNhj)EP$0";
		char[] charArray = (input == null ? string.Empty : input).ToCharArray();
		for (int i = 0; i < charArray.Length; i++)
		{
			// A character not found in the table gets -1 and passes through unchanged. Null input
			// is treated as empty and returns an empty string.
			int pos = source.IndexOf(charArray [i]);
			// Shifts 39 places through the 78-character table, wrapping past the end with the
			// modulus.
			charArray [i] = (pos >= 0) ? source [(pos + 39) % 78] : charArray [i];
		}
		return new string(charArray);
	}

	public static T WeightedChoice<T>(float[] weights, params T[] choices)
	{
		float weightTotal = 0.0f;
		foreach (float weight in weights)
		{
			weightTotal += weight;
		}

		// Picks a point in [0, total]. The loop below returns the first choice whose running sum
		// reaches it. For weights {1, 3} and a point of 2.5, the sum goes 1 and then 4, so
		// choices[1] is returned. choices must be at least as long as weights.
		float randomWeight = UnityEngine.Random.Range(0.0f, weightTotal);

		weightTotal = 0;
		for (int i = 0; i < weights.Length; i++)
		{
			weightTotal += weights[i];
			if (randomWeight <= weightTotal)
			{
				return choices[i];
			}
		}
		//should never reach this spot...
		return choices[0];
	}

	//--------------------
	// Sets the layer of an object and all children to newLayer
	//--------------------
	public static void SetLayerRecursively(GameObject obj, int newLayer)
	{
		if (obj == null)
		{
			return;
		}
		obj.layer = newLayer;

		// Depth-first walk, so every descendant gets the layer, not only the direct children.
		foreach (Transform child in obj.transform)
		{
			if (child == null)
			{
				continue;
			}
			SetLayerRecursively(child.gameObject, newLayer);
		}
	}

	public static float AngleSigned(Vector3 v0, Vector3 v1, Vector3 n)
	{
		// The result runs from -180 to 180 degrees, and its sign follows the direction of
		// cross(v0, v1) along n. For v0 = x, v1 = y and n = z, this is atan2(1, 0), which gives
		// 90.
		return Mathf.Atan2(
			Vector3.Dot(n, Vector3.Cross(v0, v1)),
			Vector3.Dot(v0, v1)) * Mathf.Rad2Deg;
	}

	public static Transform FindChildRecursive(Transform transform, string name)
	{
		Transform returnTransform = null;
		if (transform.name == name)
		{
			return transform;
		}

		// A direct child matching by name wins over any deeper match in earlier siblings'
		// subtrees. A subtree search that finds nothing leaves null and the loop moves on.
		foreach (Transform t in transform)
		{
			if (t.name == name)
			{
				returnTransform = t;
				break;
			}
			if (t.childCount > 0)
			{
				returnTransform = FindChildRecursive(t, name);
				if (returnTransform)
				{
					return returnTransform;
				}
			}
		}
		return returnTransform;
	}

	public static void GetTransformList(Transform transform, List<Transform> tList)
	{
		foreach (Transform t in transform)
		{
			GetTransformList(t, tList);
		}
		// Added after its children, so the caller's list ends with the root. The list is not
		// cleared first.
		tList.Add(transform);
	}

	// used for expressing so little or so big time values
	public static string TimeToString(float time, bool includeHour = true)
	{
		string str = string.Empty;
		if (time <= 0.0f)
		{
			str = "0:00";
		}
		else if (!includeHour)
		{
			int timeMinutes = Mathf.FloorToInt(time / 60);
			int timeSeconds = Mathf.FloorToInt(time) % 60;
			str = timeMinutes + ":" + timeSeconds.ToString().PadLeft(2, '0');
		}
		// use the alternative formatting to retain hours data
		else if (includeHour)
		{
			int timeHours = Mathf.FloorToInt(time / 3600);
			// For 3725 seconds, this gives hours 1, minutes 2 and seconds 5, shown as "1:02:05".
			// Without hours the same input gives "62:05". Fractions of a second are dropped.
			int timeMinutes = Mathf.FloorToInt(time) % 3600 / 60;
			int timeSeconds = Mathf.FloorToInt(time) % 60;

			str = timeHours + ":" + timeMinutes.ToString().PadLeft(2, '0') + ":" + timeSeconds.ToString().PadLeft(2, '0');
		}
		return str;
	}

	public static string OrdinalSuffix(int number)
	{
		// Puts the number after a fixed prefix. The text does not depend on the number's value.
		return string.Format("第 {0}", number);
	}

	public static int GetResponseCode(WWW request)
	{
		int code = 0;

		if (null == request.responseHeaders)
		{
			Debug.LogError("no response headers.");
		}
		else
		{
			if (!request.responseHeaders.ContainsKey("STATUS"))
			{
				Debug.LogError("response headers has no STATUS.");
			}
			else
			{
				code = ParseResponseCode(request.responseHeaders["STATUS"]);
			}
		}

		return code;
	}

	private static int ParseResponseCode(string statusLine)
	{
		int code = 0;

		// A line such as "HTTP/1.1 200 OK" splits into three parts, and parts[1] parses to 200. A
		// line with no reason phrase fails the length check and returns 0.
		string[] components = statusLine.Split(' ');
		if (3 > components.Length)
		{
			Debug.LogError("invalid response status: " + statusLine);
		}
		else
		{
			// TryParse leaves code at 0 on failure, so callers see 0 for any unreadable status.
			if (false == int.TryParse(components[1], out code))
			{
				Debug.LogError("invalid response code: " + components[1]);
			}
		}

		return code;
	}

	public static System.Collections.Generic.Dictionary<string, string> ParseQueryString(Uri uri)
	{
		var match = _regex.Match(uri.PathAndQuery);
		var paramaters = new System.Collections.Generic.Dictionary<string, string>();
		while (match.Success)
		{
			// Dictionary.Add throws if a key repeats. Values are not URL-decoded.
			paramaters.Add(match.Groups[1].Value, match.Groups[2].Value);
			match = match.NextMatch();
		}
		return paramaters;
	}
}
