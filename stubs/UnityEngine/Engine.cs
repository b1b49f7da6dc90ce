// Stand-in for the Unity engine: application, time, screen, input, saved preferences and resources.
// The host program sets what the engine would read from the device.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public enum SystemLanguage { English, Spanish }

	public static class Application
	{
		public static int targetFrameRate { get; set; } = -1;
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

		/// <summary>Raised by Quit; the host ends the program.</summary>
		public static event Action quitting;

		public static void Quit()
		{
			if (quitting != null) quitting();
		}

		public static void OpenURL(string url) { Console.WriteLine("open url: " + url); }
	}

	public static class Time
	{
		public static float time { get; set; }
	}

	public static class Screen
	{
		public static int width { get; set; }
		public static int height { get; set; }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended }

	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
		public int tapCount { get; set; }
	}

	public static class Input
	{
		public static Touch[] touches = new Touch[0];
		/// <summary>Mouse button 0 this frame: held, pressed and released.</summary>
		public static bool mouseHeld, mouseDown, mouseUp;

		public static int touchCount { get { return touches.Length; } }
		public static Vector3 mousePosition { get; set; }

		public static Touch GetTouch(int index) { return touches[index]; }
		public static bool GetMouseButton(int button) { return button == 0 && mouseHeld; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && mouseUp; }
	}

	/// <summary>Keys live in memory; Save writes them to PlayerPrefs.json beside the program, which
	/// the next start reads back.</summary>
	public static class PlayerPrefs
	{
		static readonly string path = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.json");
		static Dictionary<string, string> keys = File.Exists(path)
			? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
			: new Dictionary<string, string>();

		static string Get(string key, char kind)
		{
			string v;
			return keys.TryGetValue(key, out v) && v[0] == kind ? v.Substring(2) : null;
		}

		public static float GetFloat(string key, float defaultValue)
		{
			string v = Get(key, 'f');
			return v == null ? defaultValue : float.Parse(v, CultureInfo.InvariantCulture);
		}

		public static int GetInt(string key, int defaultValue)
		{
			string v = Get(key, 'i');
			return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture);
		}

		public static string GetString(string key) { return Get(key, 's') ?? ""; }

		public static void SetFloat(string key, float value) { keys[key] = "f:" + value.ToString("R", CultureInfo.InvariantCulture); }
		public static void SetInt(string key, int value) { keys[key] = "i:" + value.ToString(CultureInfo.InvariantCulture); }
		public static void SetString(string key, string value) { keys[key] = "s:" + value; }
		public static void DeleteAll() { keys.Clear(); }
		public static void Save() { File.WriteAllText(path, JsonSerializer.Serialize(keys)); }
	}

	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }

		public string text { get; }
	}

	public static class Resources
	{
		/// <summary>Reads the file name.* from the Resources folder beside the program, or null.</summary>
		public static Object Load(string name)
		{
			string dir = Path.Combine(AppContext.BaseDirectory, "Resources");
			string[] files = Directory.Exists(dir) ? Directory.GetFiles(dir, name + ".*") : new string[0];
			return files.Length == 0 ? null : new TextAsset(File.ReadAllText(files[0])) { name = name };
		}
	}
}
