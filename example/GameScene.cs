// The engine's part, as Unity would play it: builds the scene that the scripts hold, calls their Start,
// FixedUpdate and Update by name, and turns typed clicks and keys into calls of the public methods.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public class GameScene
{
	/// <summary>
	/// Stakes and Hands are indexed in step with BetChooseBtns and HandChooseBtns, which are built
	/// from them in the same order, so a typed stake or hand finds its button by position; "bet
	/// 100" gives index 2, the third stake button.
	/// </summary>
	public static readonly int[]    Stakes = { 10, 50, 100, 500, 1000 };
	public static readonly string[] Hands  = { "paper", "rock", "scissors" };
	public MainController           Game;
	public StartAppBackPlugin       BackPlugin;
	public Button                   NewGameBtn;
	public Button                   ExitBtn;
	public Button                   BackBtn;
	public Button                   SoundBtn;
	public GameObject               SoundIcon;
	public bool                     Quit;

	public GameScene()
	{
		// Application.Quit raises quitting, so this flag is what ends Program's read loop and what
		// ExitQuits checks.
		Application.quitting += () => Quit = true;
		var canvas = new GameObject("Canvas");
		Game = canvas.AddComponent<MainController>();
		var betPanel = Child(canvas, "TotalBetPanel");
		// Each stake button sits under TotalBetPanel and carries an Image, whose color alpha the
		// tests read to see which stakes are dimmed.
		Game.BetChooseBtns = Stakes.Select(stake => {
			var bet = Child(betPanel, "bet " + stake);
			bet.AddComponent<Image>();
			return bet.AddComponent<Button>();
		}).ToList();
		Game.HandChooseBtns = Hands.Select(hand => Add<Button>(canvas, hand)).ToList();
		Game.TakeBetBtn     = Add<Button>(canvas, "take");
		BackBtn             = Add<Button>(canvas, "menu");
		SoundBtn            = Add<Button>(canvas, "sound");
		// SoundIcon hangs under the sound button and is the object passed to SoundOnOff when
		// "sound" is typed.
		SoundIcon           = Child(SoundBtn.gameObject, "SoundIcon");
		SoundIcon.AddComponent<Image>();
		Game.Money          = Add<Image>(canvas, "Money");
		Game.MyHand         = Add<Image>(canvas, "MyHand");
		Game.EnemyHand      = Add<Image>(canvas, "EnemyHand");
		Game.RoundImg       = Add<Image>(canvas, "RoundImg");
		Game.WinImage       = Add<Image>(canvas, "WinImage");
		Game.SelectBet      = Add<Image>(canvas, "SelectBet");
		Game.SelectGesture  = Add<Image>(canvas, "SelectGesture");
		Game.SelectBet.gameObject.AddComponent<Outline>();
		Game.SelectGesture.gameObject.AddComponent<Outline>();
		Game.BalanceTxt     = Label(canvas, "BalanceTxt");
		Game.TotalBetTxt    = Label(canvas, "TotalBetTxt");
		Game.HighScoreTxt   = Label(canvas, "HighScoreTxt");
		// The best-score label and the continue, new and exit buttons are children of SelectMent;
		// Command uses that parentage to refuse them while the menu is hidden.
		Game.SelectMent     = Child(canvas, "SelectMent");
		Game.MainMenuShcore = Label(Game.SelectMent, "MainMenuShcore");
		Game.Continue       = Add<Button>(Game.SelectMent, "continue");
		NewGameBtn          = Add<Button>(Game.SelectMent, "new");
		ExitBtn             = Add<Button>(Game.SelectMent, "exit");
		Game.GameOver       = Child(canvas, "GameOver");
		Game.OverScore      = Label(Game.GameOver, "OverScore");
		// Sound effects go through this child's AudioSource, while Status and the tests read music
		// from an AudioSource on the canvas object itself.
		Game.SoundsSource   = Add<AudioSource>(canvas, "SoundsSource");
		// Clips carry only a name, and the tests tell which sound played by comparing
		// SoundsSource.clip.name with these names.
		Game.ListSound      = new[] { "loss", "cash-in", "win", "draw", "third loss", "stake", "gesture", "game over", "click", "music" }
			.Select(clip => new AudioClip { name = clip }).ToList();
		Game.SoundSprites   = Sprites("sound", 3);
		Game.WinSprites     = Sprites("win", 10);
		Game.DrawSprites    = Sprites("draw", 4);
		Game.LooseSprites   = Sprites("loss", 4);
		Game.RoundSprites   = Sprites("round", 10);
		Game.MoneySprites   = Sprites("money", 11);
		Game.HandMainAnim   = Sprites("hand", 2);
		Game.PaperAnim      = Sprites("paper", 4);
		Game.RockAnim       = Sprites("rock", 4);
		Game.ScissorsAnim   = Sprites("scissors", 4);
		Game.AnimDelay      = 2;
		BackPlugin = new GameObject("StartAppBackPlugin").AddComponent<StartAppBackPlugin>();
	}

	/// <summary>
	/// SetParent also records the child in the parent's child list, so the parent's transform
	/// enumerates it and activeInHierarchy follows the parent.
	/// </summary>
	private static GameObject Child(GameObject parent, string name)
	{
		var child = new GameObject(name);
		child.transform.SetParent(parent.transform);
		return child;
	}
	private static T Add<T>(GameObject parent, string name) where T : Component, new()
	{
		return Child(parent, name).AddComponent<T>();
	}
	/// <summary>
	/// A label starts as "0" rather than null, so int.Parse in the tests succeeds even on a label
	/// the game has not written yet.
	/// </summary>
	private static Text Label(GameObject parent, string name)
	{
		var label = Add<Text>(parent, name);
		label.text = "0";
		return label;
	}
	/// <summary>
	/// Names each sprite by its list and index; Sprites("win", 10) gives "win 0" to "win 9", and
	/// Status splits on the space to get the first word.
	/// </summary>
	private static List<Sprite> Sprites(string name, int count)
	{
		return Enumerable.Range(0, count).Select(i => new Sprite { name = name + " " + i }).ToList();
	}
	/// <summary>
	/// Finds a non-public instance method by name and calls it with no arguments, as Unity calls
	/// its message methods; a public or missing method is not found, and the call then throws.
	/// </summary>
	private static void Call(object script, string method)
	{
		script.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(script, null);
	}

	/// <summary>
	/// Game starts before BackPlugin.
	/// </summary>
	public void Start()
	{
		Call(Game, "Start");
		Call(BackPlugin, "Start");
	}
	// One frame: a fixed step, then Update.
	public void Step()
	{
		// Game gets only FixedUpdate and BackPlugin only Update, as these are the only methods
		// either script is driven through.
		Call(Game, "FixedUpdate");
		Call(BackPlugin, "Update");
	}
	// The Escape key held down through one fixed step and released in the next Update.
	public void Back()
	{
		// The key is down only during Game's FixedUpdate and up only during BackPlugin's Update,
		// and both are cleared afterwards, so later Steps don't see Escape again.
		Input.keyDown = KeyCode.Escape;
		Call(Game, "FixedUpdate");
		Input.keyDown = null;
		Input.keyUp   = KeyCode.Escape;
		Call(BackPlugin, "Update");
		Input.keyUp   = null;
	}
	// A round plays while neither the gesture nor the stake buttons can be pressed.
	private bool Playing()
	{
		// True while the first gesture and stake buttons are both not interactable, or while
		// GameOver shows with its x scale still below 1; Command steps frames until this turns
		// false.
		return !Game.HandChooseBtns[0].interactable && !Game.BetChooseBtns[0].interactable
			|| Game.GameOver.activeSelf && Game.GameOver.transform.localScale.x < 1f;
	}

	public string Command(string line)
	{
		// Empty entries are dropped, so extra spaces don't matter. hand is -1 unless the first
		// word is a hand. stake is -1 unless the line is exactly "bet N" with N in Stakes; "bet
		// 20" parses but gives -1 and falls through to the help text.
		var words  = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		var hand   = Array.IndexOf(Hands, words.FirstOrDefault());
		var stake  = words.Length == 2 && words[0] == "bet" && int.TryParse(words[1], out var bet) ? Array.IndexOf(Stakes, bet) : -1;
		Button button;
		Action press;
		// "back" has no button, so the interactable check below is skipped for it.
		if (words.FirstOrDefault() == "back") {
			button = null;
			press  = Back;
		} else if (hand >= 0) {
			button = Game.HandChooseBtns[hand];
			press  = () => Game.ChooseHand(hand);
		} else if (stake >= 0) {
			button = Game.BetChooseBtns[stake];
			press  = () => Game.BetBtn(Stakes[stake]);
		} else {
			// The remaining commands must match the whole trimmed line, so "new game" gets the
			// help text.
			switch (line.Trim()) {
				case "new":      button = NewGameBtn;      press = Game.NewGame;          break;
				case "continue": button = Game.Continue;   press = Game.ContinueGame;     break;
				case "exit":     button = ExitBtn;         press = Game.Exit;             break;
				case "take":     button = Game.TakeBetBtn; press = Game.TakeBet;          break;
				case "menu":     button = BackBtn;         press = Game.BeckToMainScreen; break;
				case "sound":    button = SoundBtn;        press = () => Game.SoundOnOff(SoundIcon); break;
				default:
					return "commands: new, continue, exit, bet 10|50|100|500|1000, paper, rock, scissors, take, menu, sound, back";
			}
		}
		// As in Unity, a button takes a click only while it is interactable and its panel shows.
		if (button != null && (!button.interactable || (button.transform.parent == Game.SelectMent.transform) != Game.SelectMent.activeSelf)) {
			// "take" while the menu shows compares false with true and is refused; "new" while the
			// menu is hidden compares true with false.
			return button.gameObject.name + " can't be pressed now";
		}
		press();
		// Playing is checked before each Step, so a command that starts no round steps zero times,
		// and the 1000-step cap keeps a round that never ends from hanging the loop.
		for (var i = 0; i < 1000 && Playing(); i++) {
			Step();
		}
		return Status();
	}

	public string Status()
	{
		// The panel shown is "menu" whenever SelectMent is active, even if GameOver is active too,
		// and enemy shows "-" while EnemyHand has no sprite.
		var music = Game.GetComponent<AudioSource>();
		return "balance " + Game.BalanceTxt.text + " | pot " + Game.TotalBetTxt.text
			+ " | score " + Game.HighScoreTxt.text + " | best " + Game.MainMenuShcore.text
			+ " | enemy " + (Game.EnemyHand.sprite == null ? "-" : Game.EnemyHand.sprite.name.Split(' ')[0])
			+ " | " + (Game.SelectMent.activeSelf ? "menu" : Game.GameOver.activeSelf ? "game over" : "game")
			+ " | continue " + (Game.Continue.interactable ? "on" : "off")
			+ " | music " + (music.isPlaying ? "playing" : "stopped") + " at " + music.volume
			+ " | effects at " + Game.SoundsSource.volume;
	}
}
