/*
 * Drives the freestyle scene through the Game helper: a tool is chosen by clicking its handler,
 * then taps, drags and touches, given in world coordinates or screen pixels, act on the joints and
 * bars. Assertions read the script's lists of joints, bars and their properties, the dialog text
 * and PlayerPrefs, covering placing and editing, undo and redo, saved options, the simulation with
 * breaking and buckling, two-finger zoom and pan, and the hints shown when a tool has nothing to
 * act on.
 */
using System;
using UnityEngine;
using Xunit;

public class FreeModeTests
{
	/// <summary>
	/// Joints at (-2, 0), (2, 0) and (0, 1), with bars from each base end to the apex and one along
	/// the base.
	/// </summary>
	static readonly float[,] Triangle = { { -2, 0 }, { 2, 0 }, { 0, 1 } };
	static readonly int[,] TriangleBars = { { 0, 2 }, { 2, 1 }, { 0, 1 } };

	[Fact]
	public void SceneOpensWithSavedSettingsShowsTheTitleThenPlays()
	{
		Game g = new Game();
		// These preferences are written before the scene opens, so the settings shown come from
		// what is read back at load.
		PlayerPrefs.SetInt("SoundEffects", 1);
		PlayerPrefs.SetInt("DrawGrid", 1);
		PlayerPrefs.SetInt("DefaultArea", 3);
		g.Player.Click("OnClickFreestyle");
		g.Player.Frames(15);
		Assert.Equal("FreestyleMenuScene", g.Scene);
		Assert.True(g.Play.SoundToggle.isOn);
		Assert.True(g.Play.gridImg.enabled);
		Assert.Equal(3, g.Play.DefaultArea.value);
		Assert.Empty(g.Play._joints);
		Assert.Equal("Freestyle", g.Play.DialogText.text);
		Assert.Equal(1f, g.Play.DialogBox.GetComponent<CanvasGroup>().alpha);
		Assert.Equal("Loading", g.Play.GameStatus);
		// The title dialog is fully visible while the status is Loading; 80 more frames later the
		// game is in Play and the dialog has faded to 0.
		g.Player.Frames(80);
		Assert.Equal("Play", g.Play.GameStatus);
		Assert.Equal(0f, g.Play.DialogBox.GetComponent<CanvasGroup>().alpha);
		Assert.Equal("Structure Mass: 0.0 kg", g.Play.TextWeight.text);
	}

	[Fact]
	public void JointToolAddsMovesMergesAndSplits()
	{
		Game g = Game.FreeMode();
		g.Player.Click("OnClickButAddNode");
		// The joint lands at (1, 1) rather than at the tapped (1.03, 0.96), so placement snaps to
		// a grid.
		g.Player.Touch(TouchPhase.Began, 1, Game.Screen(1.03f, 0.96f));
		g.Player.Touch(TouchPhase.Ended, 1, Game.Screen(1.03f, 0.96f));
		Assert.Equal(new Vector2(1.0f, 1.0f), g.Joint(0));
		g.Drag(1, 1, -2, 0);
		Assert.Equal(new Vector2(-2f, 0f), g.Joint(0));
		// Taps add joints at (2, 0) and (0, 2); dragging the second onto the first merges them,
		// leaving two joints.
		g.Tap(2, 0);
		g.Tap(0, 2);
		g.Drag(0, 2, 2, 0);
		Assert.Equal(2, g.Play._joints.Count);

		// A bar joins (-2, 0) and (2, 0), and a joint dragged from the empty (0, 2) down onto its
		// middle splits it into two bars of rest length 2.
		g.Build(new float[0, 2], new int[,] { { 0, 1 } });
		g.Player.Click("OnClickButAddNode");
		g.Drag(0, 2, 0, 0);
		Assert.Equal(3, g.Play._joints.Count);
		Assert.Equal(2, g.Play._bars.Count);
		Assert.All(g.Play._bar_properties, b => Assert.Equal(2.0, b.L0, 4));
	}

	[Fact]
	public void BarToolAddsABarOfTheDefaultAreaOnce()
	{
		Game g = Game.FreeMode();
		g.Play.DefaultArea.value = 3;
		// The bar list asks twice for the same pair, but only one bar is made; DefaultArea 3 gives
		// it twice refArea.
		g.Build(new float[,] { { -1, 0 }, { 1, 0 } }, new int[,] { { 0, 1 }, { 1, 0 } });
		Assert.Single(g.Play._bars);
		Assert.Equal(2 * g.Play.refArea, g.Play._bar_properties[0].A, 9);
		Assert.Equal(2.0, g.Play._bar_properties[0].L0, 4);
		// Example: that one 2-unit bar of twice refArea gives a mass of 10.0 kg.
		Assert.Equal("Structure Mass: 10.0 kg", g.Play.TextWeight.text);
	}

	[Fact]
	public void AreaToolsDoubleAndHalveWithinLimitsAndSkipLockedBars()
	{
		Game g = Game.FreeMode();
		g.Build(new float[,] { { -1, 0 }, { 1, 0 }, { -1, 2 }, { 1, 2 } }, new int[,] { { 0, 1 }, { 2, 3 } });
		double reference = g.Play.refArea;
		// Edit 2 on bar 1 puts it outside the area tools' reach, as its unchanged area below
		// shows.
		g.Play._bar_properties[1].Edit = 2;
		g.Player.Click("OnClickButIncreaseBar");
		g.Tap(0, 0);
		Assert.Equal(2 * reference, g.Play._bar_properties[0].A, 9);
		// A second doubling is refused, so twice refArea is the upper limit.
		g.Tap(0, 0);
		Assert.Equal(2 * reference, g.Play._bar_properties[0].A, 9);
		g.Tap(0, 2);
		Assert.Equal(reference, g.Play._bar_properties[1].A, 9);
		g.Player.Click("OnClickButDecreaseBar");
		// Four halvings from twice refArea go 2 → 1 → 0.5 → 0.25 and then stop, so a quarter of
		// refArea is the lower limit.
		for (int i = 0; i < 4; i++) g.Tap(0, 0);
		Assert.Equal(0.25 * reference, g.Play._bar_properties[0].A, 9);
		// J follows the area as A² · 265 / 276, checked to 15 places.
		Assert.Equal(0.25 * reference * 0.25 * reference * 265 / 276, g.Play._bar_properties[0].J, 15);
	}

	[Fact]
	public void LoadPinAndRollerTools()
	{
		Game g = Game.FreeMode();
		g.Build(new float[,] { { -1, 0 }, { 1, 0 } }, new int[0, 2]);
		g.Player.Click("OnClickButIncreaseLoad");
		for (int i = 0; i < 5; i++) g.Tap(-1, 0);
		Assert.Equal(100, g.Play._joint_properties[0].Weight);
		Assert.True(g.Play._weights[0].GetComponent<SpriteRenderer>().enabled);
		g.Player.Click("OnClickButAddPin");
		g.Tap(-1, 0);
		Assert.Equal(2, g.Play._joint_properties[0].Constraint);
		// A pin placed on a loaded joint sets Constraint 2 and removes the load, hiding its
		// sprite.
		Assert.Equal(0, g.Play._joint_properties[0].Weight);
		Assert.False(g.Play._weights[0].GetComponent<SpriteRenderer>().enabled);
		g.Player.Click("OnClickButAddRoller");
		g.Tap(1, 0);
		Assert.Equal(1, g.Play._joint_properties[1].Constraint);
		// A roller sets Constraint 1, a TRoller x of 1 and shows the roller sprite.
		Assert.Equal(1, g.Play._joint_properties[1].TRoller.x);
		Assert.True(g.Play._roller_cs[1].GetComponent<SpriteRenderer>().enabled);
	}

	[Fact]
	public void EraseToolRemovesBarSupportLoadStepJointAndJoinsAlignedBars()
	{
		Game g = Game.FreeMode();
		g.Build(new float[,] { { -2, 0 }, { 0, 0 }, { 2, 0 }, { 0, 2 } }, new int[,] { { 0, 1 }, { 1, 2 }, { 1, 3 } });
		g.Player.Click("OnClickButAddPin");
		g.Tap(-2, 0);
		g.Player.Click("OnClickButIncreaseLoad");
		g.Tap(2, 0);
		g.Tap(2, 0);
		g.Player.Click("OnClickButRemove");
		// The eraser works one step at a time: the tap at (0, 1) removes the bar to (0, 2), the
		// tap on the pin clears its constraint, and the tap on the load lowers it one step to 25.
		g.Tap(0, 1);
		Assert.Equal(2, g.Play._bars.Count);
		g.Tap(-2, 0);
		Assert.Equal(0, g.Play._joint_properties[0].Constraint);
		g.Tap(2, 0);
		Assert.Equal(25, g.Play._joint_properties[2].Weight);
		g.Tap(0, 2);
		Assert.Equal(3, g.Play._joints.Count);
		// Erasing the joint where two aligned bars meet joins them into one bar of rest length 4.
		g.Tap(0, 0);
		Assert.Equal(2, g.Play._joints.Count);
		Assert.Single(g.Play._bars);
		Assert.Equal(4.0, g.Play._bar_properties[0].L0, 4);
	}

	[Fact]
	public void TapOnTwoBarsPicksTheOneWhoseMiddleIsNearer()
	{
		Game g = Game.FreeMode();
		g.Build(new float[,] { { -3, 0 }, { 1, 0 }, { -2, 0.4f }, { 2, 0.4f } }, new int[,] { { 0, 1 }, { 2, 3 } });
		g.Player.Click("OnClickButRemove");
		// The tap is 0.2 from both bars' lines, but the middle of the upper bar, (0, 0.4), is 0.2
		// away against about 1.02 for the lower bar's (-1, 0), so the upper bar goes and the
		// remaining bar still starts at joint 0.
		g.Tap(0, 0.2f);
		Assert.Single(g.Play._bars);
		Assert.Equal(0, g.Play._bar_properties[0].node_i);
	}

	[Fact]
	public void UndoRedoKeepFifteenStatesAndNewClears()
	{
		Game g = Game.FreeMode();
		g.Build(new float[,] { { -3, 0 }, { -2, 0 }, { -1, 0 } }, new int[0, 2]);
		g.Player.Click("OnClickButUndo");
		Assert.Equal(2, g.Play._joints.Count);
		g.Player.Click("OnClickButRedo");
		Assert.Equal(3, g.Play._joints.Count);
		// After redoing every undone step there is nothing left to redo, so the redo button is
		// disabled.
		Assert.False(g.Play.ButRedo.interactable);
		g.Player.Click("OnClickButAddNode");
		// Twenty taps add joints at x = -3 + 0.5 · (i % 12), on y = 1 for i up to 11 and y = 2
		// after, so no two land on the same point.
		for (int i = 0; i < 20; i++) g.Tap(-3 + 0.5f * (i % 12), 1 + i / 12);
		Assert.Equal(15, g.Play.UndoList.Count);
		for (int i = 0; i < 20; i++) g.Player.Click("OnClickButUndo");
		// Example: 23 joints and a list of 15 states allow only 14 undos, leaving 9 joints.
		Assert.Equal(9, g.Play._joints.Count);
		g.Player.Click("OnClickButNew");
		Assert.Empty(g.Play._joints);
	}

	[Fact]
	public void OptionsAreSavedAndSoundsPlayOnlyWithSoundOn()
	{
		Game g = Game.FreeMode();
		var console = Console.Out;
		var heard = new System.IO.StringWriter();
		// AudioSource.Play writes "sound: " and the object's name to the console, so the console
		// is captured here and restored in finally for later tests.
		Console.SetOut(heard);
		try
		{
			g.Build(new float[,] { { 0, 0 } }, new int[0, 2]);
			// With sound off, adding a joint writes nothing.
			Assert.Equal("", heard.ToString());
			g.Player.Run("set SoundToggle true");
			g.Player.Click("OnClickSound");
			g.Build(new float[,] { { 1, 0 } }, new int[0, 2]);
			Assert.Contains("sound: NodeSound", heard.ToString());
		}
		finally
		{
			Console.SetOut(console);
		}
		g.Player.Run("set GridToggle true");
		// Set only changes the control, so each change is followed by its click handler, which
		// applies and saves the setting.
		g.Player.Click("OnClickGrid");
		g.Player.Run("set DefaultArea 1");
		g.Player.Click("OnClickDefaultArea");
		Assert.Equal(1, PlayerPrefs.GetInt("SoundEffects", 0));
		Assert.Equal(1, PlayerPrefs.GetInt("DrawGrid", 0));
		Assert.Equal(1, PlayerPrefs.GetInt("DefaultArea", 2));
		Assert.True(g.Play.gridImg.enabled);
	}

	[Fact]
	public void StartSimulatesToRestAndRewindRestores()
	{
		Game g = Game.FreeMode();
		g.Build(Triangle, TriangleBars);
		g.Player.Click("OnClickButAddPin");
		g.Tap(-2, 0);
		g.Player.Click("OnClickButAddRoller");
		g.Tap(2, 0);
		g.Player.Click("OnClickButIncreaseLoad");
		g.Tap(0, 1);
		g.Player.Run("set SlowMotion 0");
		g.Player.Click("OnClickButStart");
		g.Player.Frames(40);
		// With SlowMotion at 0 the run makes no progress: after 40 frames the apex has not moved.
		Assert.Equal(new Vector2(0, 1), g.Joint(2));
		g.Player.Run("set SlowMotion 1");
		g.RunUntil("Converged");
		Assert.Equal("Converged", g.Play.GameStatus);
		Assert.Equal(new Vector2(-2, 0), g.Joint(0));
		Assert.Equal(0f, g.Joint(1).y);
		Assert.True(g.Joint(1).x > 2f);
		// At rest the pin has not moved, the roller has slid outward along y = 0, and the apex has
		// sagged a little below 1.
		Assert.InRange(g.Joint(2).y, 0.95f, 0.9999f);
		// Starting again after convergence rewinds every joint to its place before the run and
		// returns to Play.
		g.Player.Click("OnClickButStart");
		Assert.Equal("Play", g.Play.GameStatus);
		Assert.Equal(new Vector2(0, 1), g.Joint(2));
		Assert.Equal(new Vector2(2, 0), g.Joint(1));
	}

	[Fact]
	public void OverloadedBarBreaksIntoTwoStubs()
	{
		Game g = Game.FreeMode();
		g.Play.DefaultArea.value = 0;
		g.Build(new float[,] { { 0, 2 }, { 0, 0 } }, new int[,] { { 0, 1 } });
		g.Player.Click("OnClickButAddPin");
		g.Tap(0, 2);
		g.Player.Click("OnClickButIncreaseLoad");
		// Four load taps on the thinnest bar break it, leaving two stubs and two loose joints and
		// hiding the original bar.
		for (int i = 0; i < 4; i++) g.Tap(0, 0);
		g.Player.Click("OnClickButStart");
		g.RunUntil("Converged");
		Assert.True(g.Play._bar_properties[0].broken);
		Assert.Equal(2, g.Play._broken_bars.Count);
		Assert.Equal(2, g.Play._broken_joints.Count);
		Assert.False(g.Play._bars[0].GetComponent<SpriteRenderer>().color.a > 0);
	}

	[Fact]
	public void BuckledStrutIsDrawnAsAKinkAndItsLoadFallsToTheFloor()
	{
		Game g = Game.FreeMode();
		g.Play.DefaultArea.value = 0;
		g.Build(new float[,] { { -1, -2 }, { 1, 1 } }, new int[,] { { 0, 1 } });
		g.Player.Click("OnClickButAddPin");
		g.Tap(-1, -2);
		g.Player.Click("OnClickButIncreaseLoad");
		g.Tap(1, 1);
		g.Player.Click("OnClickButStart");
		g.RunUntil("Converged");
		Assert.True(g.Play._bar_properties[0].buckled);
		Assert.Equal(2, g.Play._buckled_bars.Count);
		Vector3 kink = g.Play._buckled_bars[0].transform.position;
		Vector2 a = g.Joint(0), b = g.Joint(1);
		// The test reads the first drawn half's position as its centre between joint a and the
		// kink, so 2 · its x − a.x is the kink's x, which must be off the straight midpoint.
		Assert.NotEqual(0.5f * (a.x + b.x), 2 * kink.x - a.x, 2);
		// The loaded joint falls until it rests on the floor, its centre at y = -3.5 plus its
		// radius.
		Assert.Equal(-3.5f + (float)g.Play._joint_properties[1].Radius, b.y, 2);
	}

	[Fact]
	public void MenuButtonSavesTheLayoutThatFreeModeReopens()
	{
		Game g = Game.FreeMode();
		g.Build(new float[,] { { -1, 0 }, { 1, 0 } }, new int[,] { { 0, 1 } });
		g.Player.Click("OnClickButMenu");
		g.Player.Frames(12);
		Assert.Equal("MainMenuScene", g.Scene);
		Assert.Contains("<bar><i>0</i><j>1</j>", PlayerPrefs.GetString("State_Freestyle"));
		g.Player.Click("OnClickFreestyle");
		// Reopening freestyle rebuilds the saved two joints and one bar from State_Freestyle.
		g.Player.Frames(13);
		Assert.Equal(2, g.Play._joints.Count);
		Assert.Single(g.Play._bars);
	}

	[Fact]
	public void TwoFingersZoomAndPanAndDropAHalfPlacedJoint()
	{
		Game g = Game.FreeMode();
		g.Build(new float[,] { { -2, 0 }, { 2, 0 } }, new int[,] { { 0, 1 } });
		g.Player.Click("OnClickButAddNode");
		// A joint that was already there, grabbed by the first finger, stays.
		g.Touch(TouchPhase.Began, 2, 0);
		// Two fingers touching down do not remove a joint that already existed and was grabbed by
		// the first finger.
		g.Player.Touch(TouchPhase.Began, 1, new Vector2(300, 240), new Vector2(500, 240));
		Assert.Equal(2, g.Play._joints.Count);
		g.Touch(TouchPhase.Began, 0, 0);
		Assert.Equal(3, g.Play._joints.Count);
		// A joint placed by the last touch is dropped when a second finger arrives.
		g.Player.Touch(TouchPhase.Began, 1, new Vector2(300, 240), new Vector2(500, 240));
		Assert.Equal(2, g.Play._joints.Count);
		g.Player.Touch(TouchPhase.Moved, 1, new Vector2(250, 240), new Vector2(550, 240));
		// Example: the fingers move from 200 to 300 pixels apart, so the size shrinks from 5 by
		// 200 / 300 to about 3.33.
		Assert.Equal(5f * 200 / 300, g.Player.Camera.orthographicSize, 3);
		g.Player.Touch(TouchPhase.Moved, 1, new Vector2(-2600, 240), new Vector2(-1600, 240));
		// Spreading them 1000 pixels apart would shrink the size further, but it stops at 1.
		Assert.Equal(1f, g.Player.Camera.orthographicSize);
		// Panning is held inside the model area: x at most 10 - size * aspect.
		Assert.Equal(10f - 800f / 480f, g.Player.Camera.transform.position.x, 3);
		g.Player.Touch(TouchPhase.Moved, 1, new Vector2(350, 240), new Vector2(400, 240));
		// Pinching to 50 pixels apart would grow the size past 5, where it stops.
		Assert.Equal(5f, g.Player.Camera.orthographicSize);
	}

	[Fact]
	public void HintsShowWhenAToolHasNothingToActOn()
	{
		Game g = Game.FreeMode();
		g.Player.Click("OnClickButRemove");
		g.Player.Frame();
		// With no joints, the eraser tool shows this hint and lights Arrow1.
		Assert.StartsWith("There are no joints to delete.", g.Play.DialogText.text);
		Assert.Equal(Color.white, g.Play.Arrow1.color);
		g.Player.Click("OnClickButAddPin");
		g.Player.Frame();
		Assert.StartsWith("Pins can only be added", g.Play.DialogText.text);
		Assert.Equal(Color.white, g.Play.Arrow1.color);
		g.Build(new float[,] { { 0, 0 } }, new int[0, 2]);
		g.Player.Frame();
		// With a single joint the pin tool's hint asks for a second joint.
		Assert.StartsWith("You need at least two joints", g.Play.DialogText.text);
		g.Player.Click("OnClickButIncreaseBar");
		g.Player.Frame();
		Assert.StartsWith("There are no bars!", g.Play.DialogText.text);
		Assert.Equal(Color.white, g.Play.Arrow2.color);
		// The bar tool with no bars shows its hint with Arrow2, and the dialog is fully visible.
		Assert.Equal(1f, g.Play.DialogBox.GetComponent<CanvasGroup>().alpha);
	}
}
