/*
 * Holds one inspector-filled table of translated strings per text id and serves it through static
 * methods once Awake has stored the instance in _singleton and kept it alive across scene loads.
 * Every static call reads _singleton, so calling one before Awake throws. The language comes from
 * overrideLanguage unless it is Unknown, otherwise from the device. Translate reads a given Entry,
 * while String looks one up by id and fills in placeholders.
 */
using System;
using UnityEngine;

public class Localizer : MonoBehaviour 
{
	private const string placeholderText = "_placeholder{0}_";

	[Serializable]
	public class Entry
	{
		public string id;
		public string English;
		public string French;
		public string German;
		public string Korean;
		public string Portuguese;
		public string Russian;
		public string Spanish;
		public string Chinese;
	}

    [SerializeField]
    SystemLanguage overrideLanguage;           // if you want to test a specific language

	[SerializeField]
	Entry[] entries;

	static Localizer _singleton;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        _singleton = this;
    }

    public static SystemLanguage CurrentSystemLanguage()
    {
        // Unknown means no override, so the device language is used.
        return _singleton.overrideLanguage != SystemLanguage.Unknown ? _singleton.overrideLanguage : Application.systemLanguage;
    }

    public static string Translate(Entry e, SystemLanguage language = SystemLanguage.Unknown)
    {
        if(language == SystemLanguage.Unknown)
            language = CurrentSystemLanguage();
        string t = string.Empty;

        switch (language)
        {
            case SystemLanguage.French: t = e.French; break;
            case SystemLanguage.German: t = e.German; break;
            case SystemLanguage.Portuguese: t = e.Portuguese; break;
            case SystemLanguage.Russian: t = e.Russian; break;
            case SystemLanguage.ChineseSimplified:
            case SystemLanguage.ChineseTraditional:
            case SystemLanguage.Chinese: t = e.Chinese; break;
            case SystemLanguage.Korean: t = e.Korean; break;
            case SystemLanguage.Spanish: t = e.Spanish; break;
            default: t = e.English; break;
        }
        // Any language whose field is null or empty falls back to English.
        if (string.IsNullOrEmpty(t))
            t = e.English;
        return t;
    }

	public static string String(string id, bool allcaps = false, params string[] replacements)
	{
        SystemLanguage cur = CurrentSystemLanguage();

		string text = string.Empty;

		// The scan does not stop at a match, so with duplicate ids the last entry wins; an unknown
		// id leaves text empty.
		foreach (Entry e in _singleton.entries)
			if (string.Equals(id, e.id))
			{
				switch(cur)
				{
                    case SystemLanguage.French: text = e.French; break;
                    case SystemLanguage.German: text = e.German; break;
                    case SystemLanguage.Portuguese: text = e.Portuguese; break;
					case SystemLanguage.Russian: text = e.Russian; break;
					case SystemLanguage.ChineseSimplified:
					case SystemLanguage.ChineseTraditional:
					case SystemLanguage.Chinese: text = e.Chinese; break;
                    case SystemLanguage.Korean: text = e.Korean; break;
                    case SystemLanguage.Spanish: text = e.Spanish; break;
                    default: text = e.English; break;
				}
			}

		// Index 0 replaces "_placeholder_", index 1 "_placeholder2_", index 2 "_placeholder3_"; no
		// "_placeholder1_" is ever matched.
		if(replacements.Length > 0)
			for(int i = 0; i < replacements.Length; ++i)
				text = text.Replace(string.Format(placeholderText, i == 0 ? string.Empty : (i+1).ToString()), replacements[i]);

		if (allcaps)
			return text.ToUpper();
		return text;
	}
}
