/*
 * Plays the challenge menu and levels through the Game helper and checks what the stored best
 * scores, PlayerPrefs floats under HS_L plus the level number, decide: which level buttons open,
 * how far the badge sprites grow, and what the hidden reset and unlock tools do. A solved level
 * must save its score, star and layout, a broken bar or a third foot on the ground must score
 * zero, and each of the 24 levels must load with rising thresholds.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ChallengeTests
{
	[Fact]
	public void MenuLocksLevelsAndGrowsBadgesFromBestScores()
	{
		Game g = new Game();
		PlayerPrefs.SetFloat("HS_L2", 150);
		PlayerPrefs.SetFloat("HS_L3", 50);
		g.Player.Click("OnClickChallenges");
		g.Player.Frames(12 + 52);
		Assert.Equal(75f, g.Menu.NutList[3]);
		// With a best of 150 on level 2, S21 is full after 64 frames while S22 has not begun; 60
		// frames later S22 is full and S23 has stayed at zero.
		Assert.Equal(1f, g.Menu.S21.transform.localScale.x, 1);
		Assert.Equal(0f, g.Menu.S22.transform.localScale.x);
		g.Player.Frames(60);
		Assert.Equal(1f, g.Menu.S22.transform.localScale.x, 3);
		Assert.Equal(0f, g.Menu.S23.transform.localScale.x);
		// A button opens on the previous level's best alone: B2 stays locked because level 1 has
		// no score, yet B3 opens from HS_L2.
		Assert.True(g.Menu.B1.interactable);
		Assert.False(g.Menu.B2.interactable);
		Assert.True(g.Menu.B3.interactable);
		// A best score equal to the first threshold opens the next level but earns no badge.
		Assert.True(g.Menu.B4.interactable);
		Assert.Equal(0f, g.Menu.S31.transform.localScale.x);
		Assert.False(g.Menu.B5.interactable);
	}

	[Fact]
	public void ChoosingAChallengeOpensItsLevelWithSupportToolsDisabled()
	{
		Game g = new Game();
		PlayerPrefs.SetFloat("HS_L1", 300);
		PlayerPrefs.SetFloat("HS_L2", 100);
		g.Challenge(3);
		Assert.Equal(3, MainMenuScript.CurrentLevel);
		Assert.Equal("Challenge # 3", g.Play.TextLevel.text);
		Assert.Equal("\"Do you roll?\"", g.Play.DialogText.text);
		Assert.Equal(new[] { 2, 1, 0 }, g.Play._joint_properties.Select(j => j.Constraint));
		Assert.Equal(50, g.Play._joint_properties[2].Weight);
		Assert.Equal(2, g.Play._joint_properties[0].Edit);
		Assert.False(g.Play.ButtonAddPin.interactable);
		Assert.False(g.Play.ButtonAddRoller.interactable);
		Assert.False(g.Play.ButtonIncreaseLoad.interactable);
		// ScenePlayer.Click refuses the disabled tool and prints "ButtonIncreaseLoad is disabled"
		// instead of calling the handler.
		g.Player.Click("OnClickButIncreaseLoad");
		Assert.Contains("ButtonIncreaseLoad is disabled", g.Output.ToString());
	}

	[Fact]
	public void BackGoesToTheMainMenu()
	{
		Game g = new Game();
		g.Player.Click("OnClickChallenges");
		g.Player.Frames(12);
		// CurrentLevel is static, so it survives the scene load, and leaving for the main menu
		// must set it back to 0.
		MainMenuScript.CurrentLevel = 4;
		g.Player.Click("OnClickMenu");
		g.Player.Frames(12);
		Assert.Equal("MainMenuScene", g.Scene);
		Assert.Equal(0, MainMenuScript.CurrentLevel);
	}

	[Fact]
	public void HiddenToolsResetUnlockAndLockLevels()
	{
		Game g = new Game();
		PlayerPrefs.SetFloat("HS_L1", 500);
		g.Player.Click("OnClickChallenges");
		g.Player.Frames(12 + 100);
		// ButUnlock starts disabled, so this first click is refused and B3 stays locked.
		g.Player.Click("UnlockLevels");
		Assert.False(g.Menu.B3.interactable);
		// Two fingers with a tap count of 4 enable the hidden tools, after which the same unlock
		// click opens every button.
		g.Player.Run("touch Stationary 100 100 200 200 taps 4");
		Assert.True(g.Menu.ButReset.interactable);
		g.Player.Click("UnlockLevels");
		Assert.True(g.Menu.BList.All(b => b.interactable));
		g.Player.Click("LockFinals");
		// LockFinals leaves 21 buttons open, B22 among the locked ones.
		Assert.Equal(21, g.Menu.BList.Count(b => b.interactable));
		Assert.False(g.Menu.B22.interactable);
		g.Player.Click("ResetLevels");
		Assert.Equal(0f, PlayerPrefs.GetFloat("HS_L1", 0));
		Assert.Equal(0f, g.Menu.S11.transform.localScale.x);
		// A hundred more frames do not regrow the badge, since the stored best is gone.
		g.Player.Frames(100);
		Assert.Equal(0f, g.Menu.S11.transform.localScale.x);
	}

	[Fact]
	public void SolvedLevelIsScoredStarredSavedAndOpensTheNext()
	{
		// Level 1: a joint between the pin and the load, and a bar to each.
		Game g = new Game().Challenge(1);
		g.Build(new float[,] { { 0, 1.2f } }, new int[,] { { 0, 2 }, { 2, 1 } });
		g.Player.Click("OnClickButStart");
		g.RunUntil("Scoring");
		// The hundred frames after scoring begins let the score, star and saved layout settle
		// before they are read.
		g.Player.Frames(100);
		float best = PlayerPrefs.GetFloat("HS_L1", 0);
		Assert.True(best > 240);
		Assert.Equal("Score: " + best.ToString("f0"), g.Play.TextScore.text);
		Assert.Equal(Color.white, g.Play.Img1S.color);
		Assert.Contains("<bar>", PlayerPrefs.GetString("HS_State_L1"));
		// A second start rewinds the run; New then clears the bars and LoadHS brings back both
		// bars of the best layout from HS_State_L1.
		g.Player.Click("OnClickButStart");
		g.Player.Click("OnClickButNew");
		Assert.Empty(g.Play._bars);
		g.Player.Click("LoadHS");
		Assert.Equal(2, g.Play._bars.Count);
		g.Player.Click("OnClickButMenu");
		g.Player.Frames(12 + 100);
		Assert.Equal("ChallengesMenuScene", g.Scene);
		Assert.True(g.Menu.B2.interactable);
		Assert.Equal(1f, g.Menu.S11.transform.localScale.x, 3);
		// The layout is also kept under State_1, apart from the best-score copy.
		Assert.Contains("<bar>", PlayerPrefs.GetString("State_1"));
	}

	[Fact]
	public void ScoreIsZeroWhenABarBreaksOrTooManyJointsTouchTheGround()
	{
		Game g = new Game();
		// A best of 1000 on levels 1 to 16 opens level 17.
		for (int k = 1; k < 17; k++) PlayerPrefs.SetFloat("HS_L" + k, 1000);
		g.Challenge(17);
		// DefaultArea 0 is the same setting the free-mode tests use to make bars break or buckle.
		g.Play.DefaultArea.value = 0;
		// Two joints hanging still under the pins let the run come to rest with the load on the floor.
		g.Build(new float[,] { { -6, 1.5f }, { 6, 1.5f } }, new int[,] { { 0, 2 }, { 1, 2 }, { 0, 3 }, { 1, 4 } });
		g.Player.Click("OnClickButStart");
		g.RunUntil("Scoring");
		g.Player.Frames(100);
		Assert.NotEmpty(g.Play._broken_bar_properties);
		Assert.Equal("Score: 0", g.Play.TextScore.text);
		Assert.Equal(0f, PlayerPrefs.GetFloat("HS_L17", 0));
		Assert.NotEqual(Color.white, g.Play.Img1S.color);

		// The lander may rest on two feet; a third one on the ground zeroes the score.
		g.Player.Click("OnClickButMenu");
		g.Player.Frames(12);
		g.Challenge(14);
		g.Build(new float[,] { { -1, -3.3f }, { 1, -3.3f }, { 0, -3.3f } }, new int[,] { { 0, 1 }, { 0, 2 }, { 0, 3 }, { 1, 3 }, { 3, 2 } });
		g.Player.Click("OnClickButStart");
		g.RunUntil("Scoring");
		g.Player.Frames(100);
		// With no buckled or broken bar, the zero score here can come only from the three feet on
		// the ground.
		Assert.Empty(g.Play._buckled_bar_properties);
		Assert.Empty(g.Play._broken_bar_properties);
		Assert.Equal("Score: 0", g.Play.TextScore.text);
	}

	[Fact]
	public void EveryLevelLoadsWithAscendingThresholds()
	{
		Game g = new Game().Challenge(1);
		for (int k = 1; k <= 24; k++)
		{
			g.Play.LoadLevel(k);
			Assert.NotEmpty(g.Play._joints);
			// Each level's one_nut, two_nuts and three_nuts must be positive and strictly rising,
			// and at least one joint must carry a load.
			Assert.True(0 < g.Play.one_nut && g.Play.one_nut < g.Play.two_nuts && g.Play.two_nuts < g.Play.three_nuts, "level " + k);
			Assert.Contains(g.Play._joint_properties, j => j.Weight > 0);
		}
	}
}
