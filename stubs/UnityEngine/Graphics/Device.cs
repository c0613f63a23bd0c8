// Stand-in for UnityEngine.Input, KeyCode, Screen, SleepTimeout, SystemInfo, Application and SystemLanguage: a fixed portrait phone, keys fed by the host, settings from the environment.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum KeyCode { None = 0, Escape = 27, Z = 122 }

	public static class Input
	{
		static HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static HashSet<KeyCode> nextDown = new HashSet<KeyCode>(), nextUp = new HashSet<KeyCode>();

		static Input()
		{
			Engine.FrameStart += () =>
			{
				down = nextDown;
				up = nextUp;
				nextDown = new HashSet<KeyCode>();
				nextUp = new HashSet<KeyCode>();
			};
		}

		// The host presses or releases a key; it counts as down or up during the next frame only.
		public static void SetKeyDown(KeyCode key) { nextDown.Add(key); }
		public static void SetKeyUp(KeyCode key) { nextUp.Add(key); }

		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1080;
		public static int height { get; private set; } = 1920;
		public static float dpi { get { return 440f; } }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		/// <summary>
		/// The fullscreen argument is ignored in this stub, and width and height change at once,
		/// unlike Unity, which applies a new resolution at the end of the frame.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
		}
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return "Headless Phone"; } }
		public static string operatingSystem { get { return "Android OS 8.0.0 / API-26"; } }
		public static int systemMemorySize { get { return 3072; } }
		public static int graphicsMemorySize { get { return 1024; } }
		public static int processorFrequency { get { return 2000; } }
		public static int processorCount { get { return 8; } }
	}

	// Unknown comes first so that an unset language field means "no override".
	public enum SystemLanguage { Unknown, English, Chinese, ChineseSimplified, ChineseTraditional, French, German, Korean, Portuguese, Russian, Spanish }

	public static class Application
	{
		public static int targetFrameRate { get; set; } = -1;
		public static bool isEditor { get { return false; } }
		public static string version { get { return "1.0"; } }
		public static string identifier { get { return "com.example.game"; } }
		public static string dataPath { get { return Path.Combine(AppContext.BaseDirectory, "Data"); } }

		public static SystemLanguage systemLanguage
		{
			get
			{
				SystemLanguage l;
				string s = Environment.GetEnvironmentVariable("GAME_LANGUAGE");
				return string.IsNullOrEmpty(s) ? SystemLanguage.English : Enum.TryParse(s, true, out l) ? l : SystemLanguage.Unknown;
			}
		}

		/// <summary>
		/// This stub only writes the URL to the console, unlike Unity, which hands it to the system
		/// to open.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }

		public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name); }
	}
}
