// Each job of the game played as the example plays it. The engine's stand-in and SaveFile.trl in the
// working folder are shared, so the tests stay in this one class and run one at a time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// xUnit builds a new instance for each test, so every test begins with a fresh scene, a fresh
/// output capture and no save file.
/// </summary>
public class GameTests
{
	/// <summary>
	/// The field initializer only builds the scene; Start runs in the constructor body, after the
	/// save file is deleted.
	/// </summary>
	private readonly GameScene    scene  = new GameScene();
	/// <summary>
	/// Debug.Log and the ad stubs write to Console, so this capture is where the tests look for ads
	/// and logs.
	/// </summary>
	private readonly StringWriter output = new StringWriter();
	private MainController Game    { get { return scene.Game; } }
	/// <summary>
	/// These parse the labels and throw if the game ever writes text that is not a number.
	/// </summary>
	private int            Balance { get { return int.Parse(Game.BalanceTxt.text); } }
	private int            Pot     { get { return int.Parse(Game.TotalBetTxt.text); } }
	private int            Score   { get { return int.Parse(Game.HighScoreTxt.text); } }
	/// <summary>
	/// The last clip put on SoundsSource, which tells the tests how a round ended.
	/// </summary>
	private string         Sound   { get { return Game.SoundsSource.clip.name; } }
	private AudioSource    Music   { get { return Game.GetComponent<AudioSource>(); } }
	/// <summary>
	/// Counts rounds over the whole test for the cap in Play.
	/// </summary>
	private int            played;

	public GameTests()
	{
		// File.Delete does nothing when the file is missing, so this is needed only after an
		// earlier test left a save.
		File.Delete("SaveFile.trl");
		// Redirected before Start so the ad and SDK lines that Start writes are captured.
		Console.SetOut(output);
		scene.Start();
	}

	/// <summary>
	/// Builds a second scene in the same process, reading the same save file, as a relaunch of the
	/// game would.
	/// </summary>
	private static GameScene Restart()
	{
		var restarted = new GameScene();
		restarted.Start();
		return restarted;
	}

	// Plays a round: where a rule never lets the awaited result come, the test fails here instead of looping.
	private void Play(string hand)
	{
		Assert.InRange(++played, 1, 5000);
		scene.Command(hand);
	}

	// Stakes 100 and plays until a round is won or lost, then goes back to the menu.
	private void PlayAGameToTheMenu()
	{
		// A won round doubles the pot to 200 and a lost one empties it, while a draw leaves 100,
		// so the loop plays until the pot leaves 100.
		scene.Command("new");
		scene.Command("bet 100");
		while (Pot == 100) {
			Play("paper");
		}
		scene.Command("menu");
	}

	[Fact]
	public void StartWithoutASaveFileOffersANewGame()
	{
		Assert.Equal((500, 0), (Balance, Score));
		Assert.False(Game.Continue.interactable);
		Assert.True(Game.SelectMent.activeSelf);
		Assert.False(Game.GameOver.activeSelf);
		Assert.Contains("Chartboost interstitial", output.ToString());
		Assert.Contains("StartApp: initialised", output.ToString());
		Assert.Contains("StartApp: interstitial loaded", output.ToString());
	}

	[Fact]
	public void ContinueKeepsTheProgressSavedBeforeARestart()
	{
		PlayAGameToTheMenu();
		var restarted = Restart();
		Assert.Equal(
			(Game.BalanceTxt.text, Game.HighScoreTxt.text, Game.MainMenuShcore.text),
			(restarted.Game.BalanceTxt.text, restarted.Game.HighScoreTxt.text, restarted.Game.MainMenuShcore.text));
		// Going to the menu after a won round gives 400 + 200 = 600, and after a lost one 400, so
		// "500" here would mean nothing was saved or loaded.
		Assert.NotEqual("500", restarted.Game.BalanceTxt.text);
		restarted.Command("continue");
		Assert.Equal(Game.BalanceTxt.text, restarted.Game.BalanceTxt.text);
		Assert.False(restarted.Game.SelectMent.activeSelf);
		Assert.True(restarted.Game.GetComponent<AudioSource>().isPlaying);
	}

	[Fact]
	public void AnUnreadableSaveFileIsDeleted()
	{
		File.WriteAllText("SaveFile.trl", "unreadable\n");
		var restarted = Restart();
		Assert.False(File.Exists("SaveFile.trl"));
		Assert.Equal("500", restarted.Game.BalanceTxt.text);
		Assert.False(restarted.Game.Continue.interactable);
	}

	[Fact]
	public void NewGameStartsAgainAt500()
	{
		PlayAGameToTheMenu();
		// Cleared so that only what "new" writes is searched for the interstitial.
		output.GetStringBuilder().Clear();
		scene.Command("new");
		Assert.Equal((500, 0), (Balance, Score));
		Assert.False(Game.SelectMent.activeSelf);
		Assert.True(Music.isPlaying && Music.loop);
		Assert.Equal("music", Music.clip.name);
		Assert.Contains("StartApp: interstitial shows", output.ToString());
	}

	[Fact]
	public void AStakeMovesFromTheBalanceIntoThePotUnlessItIsTooHigh()
	{
		scene.Command("new");
		// 1000 is more than the 500 balance and is refused, with nothing moved.
		scene.Command("bet 1000");
		Assert.Equal((500, 0), (Balance, Pot));
		scene.Command("bet 50");
		Assert.Equal((450, 50), (Balance, Pot));
		Assert.All(Game.HandChooseBtns, button => Assert.True(button.interactable));
		Assert.All(Game.BetChooseBtns, button => Assert.False(button.interactable));
	}

	[Fact]
	public void ARoundAgainstARandomHandFollowsTheTable()
	{
		scene.Command("new");
		var seen = new HashSet<(int, int)>();
		// Runs until all nine pairs of own and enemy hand have been seen; mine cycles through
		// paper, rock and scissors.
		for (var round = 0; seen.Count < 9; round++) {
			if (Pot == 0) {
				scene.Command("bet 10");
			}
			var mine  = round % 3;
			var pot   = Pot;
			Play(GameScene.Hands[mine]);
			var enemy = Array.IndexOf(GameScene.Hands, Game.EnemyHand.sprite.name.Split(' ')[0]);
			seen.Add((mine, enemy));
			// In Hands order each hand beats the next one round; paper 0 against rock 1 gives (1 -
			// 0 + 3) % 3 = 1, a win, and rock 1 against paper 0 gives 2, a loss.
			var outcome = new[] { "draw", "win", "loss" }[(enemy - mine + 3) % 3];
			// Own hand ends on frame 3, the last of its four sprites.
			Assert.Equal(GameScene.Hands[mine] + " 3", Game.MyHand.sprite.name);
			Assert.StartsWith(outcome, Game.WinImage.sprite.name);
			// The tenth round without a loss plays the cash-in sound instead.
			if (Sound != "cash-in") {
				Assert.EndsWith(outcome, Sound);
				// A pot of 10 becomes 20 on a win, stays 10 on a draw and becomes 0 on a loss.
				Assert.Equal(outcome == "win" ? pot * 2 : outcome == "draw" ? pot : 0, Pot);
			}
		}
		Assert.True(File.Exists("SaveFile.trl"));
	}

	[Fact]
	public void AWinDoublesThePotAndAddsThePotBeforeToTheScore()
	{
		scene.Command("new");
		int score;
		do {
			if (Pot == 0) {
				scene.Command("bet 50");
			}
			// A stake is placed only on an empty pot, and the loop stops at the first win, so the
			// pot before that win is always 50.
			score = Score;
			Play("paper");
		} while (Sound != "win");
		Assert.Equal(100, Pot);
		Assert.Equal(score + 50, Score);
	}

	[Fact]
	public void TenRoundsWithoutALossCashThePotIn()
	{
		scene.Command("new");
		for (var rounds = 0; ; ) {
			if (Pot == 0) {
				// With less than 10 left no stake fits, so a new game restores 500.
				if (Balance < 10) {
					scene.Command("menu");
					scene.Command("new");
				}
				scene.Command("bet 10");
				rounds = 0;
			}
			var balance = Balance;
			Play("scissors");
			// Draws count too; a loss empties the pot and resets the count on the next stake.
			Assert.InRange(++rounds, 1, 10);
			if (Balance > balance) {
				Assert.Equal(10, rounds);
				Assert.Equal((0, "cash-in"), (Pot, Sound));
				return;
			}
		}
	}

	[Fact]
	public void EveryThirdLossInARowHasItsOwnSound()
	{
		scene.Command("new");
		for (var losses = 0; losses < 3; ) {
			if (Pot == 0) {
				scene.Command("bet 10");
			}
			Play("rock");
			// EndsWith("loss") matches both "loss" and "third loss", so the third loss still
			// counts.
			losses = Sound.EndsWith("loss") ? losses + 1 : 0;
			if (losses > 0) {
				Assert.Equal(losses == 3 ? "third loss" : "loss", Sound);
			}
		}
	}

	[Fact]
	public void TakingThePotAddsItToTheBalanceAndSaves()
	{
		scene.Command("new");
		scene.Command("bet 100");
		scene.Command("take");
		Assert.Equal((500, 0, "cash-in"), (Balance, Pot, Sound));
		Assert.True(File.Exists("SaveFile.trl"));
		Assert.True(Game.BetChooseBtns[0].interactable);
		// The balance is back at 500, so every stake up to 500 fits and only the 1000 button is
		// dimmed to 0.4.
		Assert.Equal(new[] { 1f, 1f, 1f, 1f, 0.4f }, Game.BetChooseBtns.Select(button => button.GetComponent<Image>().color.a));
	}

	[Fact]
	public void LosingTheLastMoneyEndsTheGame()
	{
		scene.Command("new");
		while (!Game.GameOver.activeSelf) {
			if (Pot == 0) {
				// Stakes the largest amount the balance allows, 500 at first, so one loss can end
				// the game quickly.
				scene.Command("bet " + GameScene.Stakes.Last(stake => stake <= Balance));
			}
			Play("rock");
		}
		// Command kept stepping until GameOver reached full scale.
		Assert.True(Game.GameOver.transform.localScale.x >= 1f);
		Assert.Equal("game over", Sound);
		Assert.False(Game.Continue.interactable);
		Assert.Equal(Game.HighScoreTxt.text, Game.OverScore.text);
		scene.Command("menu");
		var restarted = Restart();
		Assert.Equal(Game.BalanceTxt.text, restarted.Game.BalanceTxt.text);
		Assert.False(restarted.Game.Continue.interactable);
	}

	[Fact]
	public void BackToTheMenuCashesInAndOnlyEscapeOffersContinue()
	{
		scene.Command("new");
		scene.Command("bet 100");
		output.GetStringBuilder().Clear();
		scene.Command("menu");
		Assert.Equal((500, 0), (Balance, Pot));
		Assert.True(File.Exists("SaveFile.trl"));
		Assert.True(Game.SelectMent.activeSelf);
		Assert.False(Music.isPlaying);
		Assert.Contains("Chartboost interstitial", output.ToString());
		Assert.Contains("StartApp: interstitial shows", output.ToString());
		Assert.False(Game.Continue.interactable);
		scene.Command("new");
		scene.Command("bet 100");
		// Escape goes through Back, unlike the menu button, and is the only way here that makes
		// continue pressable.
		scene.Command("back");
		Assert.Equal((500, 0), (Balance, Pot));
		Assert.True(Game.SelectMent.activeSelf);
		Assert.True(Game.Continue.interactable);
	}

	[Fact]
	public void TheSoundButtonMutesMusicThenAllThenNeither()
	{
		// SoundIcon's Image shows the current mode's sprite, and three presses return to the
		// first.
		var icon = scene.SoundIcon.GetComponent<Image>();
		scene.Command("new");
		scene.Command("sound");
		Assert.Equal((0f, 1f, "sound 1"), (Music.volume, Game.SoundsSource.volume, icon.sprite.name));
		scene.Command("sound");
		Assert.Equal((0f, 0f, "sound 2"), (Music.volume, Game.SoundsSource.volume, icon.sprite.name));
		scene.Command("sound");
		Assert.Equal((1f, 1f, "sound 0"), (Music.volume, Game.SoundsSource.volume, icon.sprite.name));
	}

	[Fact]
	public void ExitQuits()
	{
		scene.Command("exit");
		Assert.True(scene.Quit);
		Assert.Equal("click", Sound);
	}

	[Fact]
	public void TheBackKeyClosesAStartAppAdOrQuits()
	{
		// "new" opens a StartApp interstitial, so the first back press is expected to close it and
		// only the second to quit.
		scene.Command("new");
		Input.keyUp = KeyCode.Escape;
		scene.Step();
		var quitWithAnAdShowing = scene.Quit;
		scene.Step();
		Input.keyUp = null;
		Assert.False(quitWithAnAdShowing);
		Assert.True(scene.Quit);
	}
}
