using System;
using UnityEngine;

/// <summary>
/// The console player: one command a line from standard input (frames, click, set, touch, print,
/// quit). --lang Spanish sets the system language.
/// </summary>
public static class Program
{
	public static void Main(string[] args)
	{
		int lang = Array.IndexOf(args, "--lang");
		if (lang >= 0) Application.systemLanguage = (SystemLanguage)Enum.Parse(typeof(SystemLanguage), args[lang + 1]);
		ScenePlayer player = new ScenePlayer(Console.Out);
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			Console.WriteLine("> " + line);
			if (!player.Run(line)) break;
		}
		// Unity writes the preferences to disk when the application quits.
		PlayerPrefs.Save();
	}
}
