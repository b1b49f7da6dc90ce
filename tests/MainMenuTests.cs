/*
 * Checks the main menu through a freshly started Game: its fade-in and Spanish labels, the
 * free-mode and challenges buttons loading their scenes after a twelve-frame delay, and the exit
 * button ending the run.
 */
using UnityEngine;
using Xunit;

public class MainMenuTests
{
	[Fact]
	public void MenuFadesInWithSpanishLabels()
	{
		Game g = new Game(SystemLanguage.Spanish);
		g.Player.Frames(5);
		MainMenuScript menu = (MainMenuScript)g.Player.Script;
		// Five frames in, the canvas is at 0.4 alpha; six more frames bring it to full.
		Assert.Equal(0.4f, menu.myCanvas.GetComponent<CanvasGroup>().alpha, 3);
		Assert.Equal("Modo libre", menu.FBText.text);
		Assert.Equal("Desaf\u00edos", menu.CBText.text);
		g.Player.Frames(6);
		Assert.Equal(1f, menu.myCanvas.GetComponent<CanvasGroup>().alpha);
	}

	[Fact]
	public void FreeModeButtonOpensThePlaySceneInFreeMode()
	{
		Game g = new Game();
		// A nonzero level is set first so the next assertion shows the click resets it to 0.
		MainMenuScript.CurrentLevel = 5;
		g.Player.Click("OnClickFreestyle");
		Assert.Equal(0, MainMenuScript.CurrentLevel);
		g.Player.Frames(5);
		// The scene has not changed five frames after the click but has by twelve, and its level
		// label is set one frame later.
		Assert.Equal("MainMenuScene", g.Scene);
		g.Player.Frames(7);
		Assert.Equal("FreestyleMenuScene", g.Scene);
		g.Player.Frame();
		Assert.Equal("Freestyle Mode", g.Play.TextLevel.text);
	}

	[Fact]
	public void ChallengesButtonOpensTheChallengesMenu()
	{
		Game g = new Game();
		g.Player.Click("OnClickChallenges");
		g.Player.Frames(12);
		Assert.Equal("ChallengesMenuScene", g.Scene);
	}

	[Fact]
	public void ExitEndsTheProgram()
	{
		Game g = new Game();
		// Run returns false for the exit command, and Quit records that the program ended.
		Assert.False(g.Player.Run("click OnClickExit"));
		Assert.True(g.Player.Quit);
	}
}
