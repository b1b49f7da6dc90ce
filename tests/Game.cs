using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the console player afresh, as the program starts, and drives it in world units of the
/// play scene's camera at rest (48 pixels a unit, origin at the screen's centre).
/// </summary>
public class Game
{
	public readonly StringWriter Output = new StringWriter();
	public readonly ScenePlayer Player;

	public Game(SystemLanguage language = SystemLanguage.English)
	{
		Time.time = 0;
		PlayerPrefs.DeleteAll();
		Input.touches = new Touch[0];
		MainMenuScript.CurrentLevel = 0;
		Application.targetFrameRate = -1;
		Application.systemLanguage = language;
		SceneManager.requestedScene = null;
		Player = new ScenePlayer(Output);
	}

	public string Scene { get { return SceneManager.GetActiveScene().name; } }
	public FreestyleMenuScript Play { get { return (FreestyleMenuScript)Player.Script; } }
	public ChallengesMenuScript Menu { get { return (ChallengesMenuScript)Player.Script; } }

	/// <summary>Free mode from the main menu, until play begins.</summary>
	public static Game FreeMode()
	{
		Game g = new Game();
		g.Player.Click("OnClickFreestyle");
		g.Player.Frames(12 + 80);
		return g;
	}

	/// <summary>Challenge k from the challenges menu, until play begins.</summary>
	public Game Challenge(int k)
	{
		Player.Click("OnClickChallenges");
		Player.Frames(12);
		Player.Click("OnClickCh" + k);
		Player.Frames(12 + 80);
		return this;
	}

	public static Vector2 Screen(float x, float y) { return new Vector2(400 + 48 * x, 240 + 48 * y); }

	public void Touch(TouchPhase phase, float x, float y) { Player.Touch(phase, 1, Screen(x, y)); }

	public void Tap(float x, float y)
	{
		Touch(TouchPhase.Began, x, y);
		Touch(TouchPhase.Ended, x, y);
	}

	public void Drag(float x1, float y1, float x2, float y2)
	{
		Touch(TouchPhase.Began, x1, y1);
		Touch(TouchPhase.Moved, (x1 + x2) / 2, (y1 + y2) / 2);
		Touch(TouchPhase.Moved, x2, y2);
		Touch(TouchPhase.Ended, x2, y2);
	}

	/// <summary>Joints tapped in with the joint tool, then bars dragged between them by index.</summary>
	public void Build(float[,] joints, int[,] bars)
	{
		Player.Click("OnClickButAddNode");
		for (int i = 0; i < joints.GetLength(0); i++) Tap(joints[i, 0], joints[i, 1]);
		Player.Click("OnClickButAddBar");
		for (int i = 0; i < bars.GetLength(0); i++)
		{
			Vector2 a = Joint(bars[i, 0]), b = Joint(bars[i, 1]);
			Drag(a.x, a.y, b.x, b.y);
		}
	}

	public void RunUntil(string status)
	{
		for (int i = 0; i < 4000 && Play.GameStatus != status; i++) Player.Frame();
	}

	public Vector2 Joint(int i) { return Play._joint_properties[i].Position.ToV2(); }
}
