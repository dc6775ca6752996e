/*
 * Runs a betting rock-paper-scissors game from one Unity component. The player stakes chips from a
 * balance into a pot, then plays up to ten rounds against a random opponent: each win doubles the
 * pot and a loss forfeits it. Button handlers (BetBtn, ChooseHand, TakeBet) set flags and the
 * round index. FixedUpdate then advances the hand and result animations tick by tick, decides the
 * outcome, and calls ShowWinner when they finish. Balance, high score and best score live both in
 * fields and in UI texts; Save reads the texts, and Load rebuilds the fields through the Change
 * methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ChartboostSDK;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class MainController : MonoBehaviour
{
	public Image                  Money;
	public List<Button>           HandChooseBtns;
	public List<Button>           BetChooseBtns;
	public Button                 TakeBetBtn;
	public Image                  MyHand;
	public Image                  EnemyHand;
	public Image                  RoundImg;
	public Image                  SelectBet;
	public Image                  SelectGesture;
	public Image                  WinImage;
	public Text                   MainMenuShcore;
	public Button                 Continue;
	public GameObject             SelectMent;
	public Text                   TotalBetTxt;
	public GameObject             GameOver;
	public Text                   OverScore;
	public AudioSource            SoundsSource;
	private AudioSource           _BackSoundsSource;
	public List<AudioClip>        ListSound;
	public List<Sprite>           SoundSprites;
	public List<Sprite>           WinSprites;
	public List<Sprite>           DrawSprites;
	public List<Sprite>           LooseSprites;
	public List<Sprite>           RoundSprites;
	public List<Sprite>           HandMainAnim;
	public List<Sprite>           PaperAnim;
	public List<Sprite>           RockAnim;
	public List<Sprite>           ScissorsAnim;
	public List<Sprite>           MoneySprites;
	public Text                   HighScoreTxt;
	public Text                   BalanceTxt;
	public int                    AnimDelay;
    /// <summary>
    /// Outcome of the last round from the player's side: 0 win, 1 draw, 2 loss; indexes
    /// allWinSprites and picks the branch in ShowWinner.
    /// </summary>
    private int                   _win;
	private int                   _balance;
	private int                   _highScore;
	/// <summary>
	/// The pot: chips staked this game plus winnings, shown in TotalBetTxt; only TakeBet adds it to
	/// the balance, and Clear drops it to 0.
	/// </summary>
	private int                   _currentWinBalance;
	private bool                  endGameAnim;
	private bool                  ShowWinANim;
	/// <summary>
	/// Tick counter shared by the round animation and the game-over zoom; a frame advances once it
	/// reaches AnimDelay.
	/// </summary>
	private int                   _currentDelay;
	private int                   _currentGameNum    = 0;
	private int                   _currentGameWinNum = 0;
	private int                   _currentBet;
	private int                   _currentHand;
	private int                   _currentHandEnemy;
	private bool                  startGameAnim;
	private int                   _currentSpriteId;
	private int                   _currentSpriteWinId;
	private int                   _superHighScore;
	private int                   _currentDelayOutline = 0;
	private bool                  _endAnim;
	private List<List<Sprite>>    allWinSprites = new List<List<Sprite>>();
	/// <summary>
	/// Count of consecutive losses, reset by any win or draw and after the third loss.
	/// </summary>
	private int                   looser;
	private int                   _offSound;
	/// <summary>
	/// Hand animations indexed by hand id: 0 paper, 1 rock, 2 scissors, each prefixed in Start with
	/// the shared HandMainAnim frames.
	/// </summary>
	private List<List<Sprite>>    _HandAnims = new List<List<Sprite>>();
	private int                   _key            = 1910;
	/// <summary>
	/// True while starting from or returning to the menu; it silences the cash-out sound in TakeBet
	/// and skips the game-over check in Clear, which resets it.
	/// </summary>
	private bool                  _start          = true;
	private List<Image>           _betChildsList  = new List<Image>();
	/// <summary>
	/// High score captured when the bet is placed; Win adds the pot to this value rather than to
	/// the current high score.
	/// </summary>
	private int                   _oldHighScore;
	private bool                  _showVideo;
	private int                   _showVideoINt;
    private void Start()
	{
		// Clear tints the first five children of TotalBetPanel by index, so the panel needs at
		// least five Image children in that order.
		foreach (Transform child in GameObject.Find("TotalBetPanel").transform) {
			_betChildsList.Add(child.GetComponent<Image>());
		}
		GameOver.SetActive(false);
		_HandAnims.Add(PaperAnim);
		_HandAnims.Add(RockAnim);
		_HandAnims.Add(ScissorsAnim);
		allWinSprites.Add(WinSprites);
		allWinSprites.Add(DrawSprites);
		allWinSprites.Add(LooseSprites);
		// InsertRange changes the inspector-assigned lists themselves, so each hand list holds the
		// shared frames followed by its own.
		_HandAnims[0].InsertRange(0, HandMainAnim);
		_HandAnims[1].InsertRange(0, HandMainAnim);
		_HandAnims[2].InsertRange(0, HandMainAnim);
		_BackSoundsSource      = gameObject.AddComponent<AudioSource>();
		_BackSoundsSource.clip = ListSound.LastOrDefault();
		_BackSoundsSource.loop = true;
		// Load runs before Clear so Clear sees the restored balance; _start is still true, so a
		// low saved balance does not open the game-over panel here.
		Load();
		_showVideo = true;
		Clear();
		Chartboost.showInterstitial(CBLocation.HomeScreen);
		StartApp.StartAppWrapper.init();
		StartApp.StartAppWrapper.loadAd();
	}

	/// <summary>
	/// XORs each character code with key, so applying it twice restores the text; with key 1910,
	/// '5' (53) becomes 1859 and 1859 becomes 53 again.
	/// </summary>
	private static string XorCrypt(string text, int key)
	{
		var result = string.Empty;
		for(var i = 0; i < text.Length; i++) {
			var val = Convert.ToInt32(text[i]);
			val = val ^ key;
			result += char.ConvertFromUtf32(val);
		}
		return result;
	}

	private void Save()
	{
		string pScore         = XorCrypt(BalanceTxt.text,       _key);
		string pHighScore     = XorCrypt(HighScoreTxt.text,     _key);
		string pSuperHighScore= XorCrypt(MainMenuShcore.text,   _key);
		// Record layout: encrypted balance, a comma, encrypted high score, an apostrophe,
		// encrypted best score; Load splits on the first comma and first apostrophe.
		string str            = pScore + "," + pHighScore + "'" + pSuperHighScore;
		// On Android the file goes under persistentDataPath; elsewhere the bare file name is used
		// as a relative path.
		string filePath       = (Application.platform == RuntimePlatform.Android) ? Application.persistentDataPath + Path.DirectorySeparatorChar + "/" : string.Empty;
		try
		{
			using var sw = File.CreateText(filePath + "SaveFile.trl");
			sw.WriteLine(str);
			sw.Close();
		}
		catch (Exception e)
		{
			// A failed write deletes the file so a partial record is not read back; Load then
			// falls back to defaults.
			try
			{
				File.Delete(filePath + "SaveFile.trl");
			}
			catch (Exception)
			{
				// ignored
			}
			Debug.Log(e);
		}
	}
	public void ShowApp()
	{
	}
	private void Load()
	{
		string filePath = (Application.platform == RuntimePlatform.Android) ? Application.persistentDataPath + Path.DirectorySeparatorChar + "/" : string.Empty;
		if(File.Exists(filePath + "SaveFile.trl"))
		{

			try
			{
				using var sr  = File.OpenText(filePath + "SaveFile.trl");
				var str       = sr.ReadLine();
				sr.Close();
				// A missing separator or non-numeric text throws here or in int.Parse and lands in
				// the catch below.
				string pScore          = str.Substring(0, str.IndexOf(','));
				string pHighScore      = str.Substring(str.IndexOf(',') + 1, str.IndexOf('\'') - str.IndexOf(',') - 1);
				string pSuperHighScore = str.Substring(str.IndexOf('\'') + 1,  str.Length - str.IndexOf('\'') - 1);
				pScore                 = XorCrypt(pScore,          _key);
				pHighScore             = XorCrypt(pHighScore,      _key);
				pSuperHighScore        = XorCrypt(pSuperHighScore, _key);
				// The best score is set before the high score so ChangeHighScore can only raise
				// it, and the stored best value does not overwrite it afterward.
				ChangeSuperHighScore(int.Parse(pSuperHighScore));
				ChangeBalance(       int.Parse(pScore));
				ChangeHighScore(     int.Parse(pHighScore));
				if (_balance < 10) {
					Continue.interactable = false;
				}
			}
			catch (Exception e)
			{
				try
				{
					File.Delete(filePath + "SaveFile.trl");
				}
				catch (Exception ex)
				{
					Debug.Log(ex);
				}
				Debug.Log(e);
				Continue.interactable = false;
				// Reset branch; unlike the missing-file branch below, it also zeroes the best
				// score.
				ChangeHighScore(0);
				ChangeSuperHighScore(0);
				ChangeBalance(500);
			}
		} else {
			// Without a save file a new player starts with 500 and the Continue button is
			// disabled.
			Continue.interactable = false;
			ChangeHighScore(0);
			ChangeBalance  (500);
			Debug.Log("Could not Open the file: " + "SaveFile.trl" + " for reading.");
			return;
		}
	}
    public void Exit()
	{
		SoundsSource.clip = ListSound[8];
		SoundsSource.Play();
		Application.Quit();
	}
	public void NewGame()
	{
		StartApp.StartAppWrapper.showAd();
		SoundsSource.clip = ListSound[8];
		SoundsSource.Play();
		SelectMent.SetActive(false);
		looser = 0;
		ChangeBalance(500);
		ChangeHighScore(0);
		_BackSoundsSource.Play();
	}
	public void ContinueGame()
	{
		StartApp.StartAppWrapper.showAd();
		SoundsSource.clip = ListSound[8];
		SoundsSource.Play();
		SelectMent.SetActive(false);
		_BackSoundsSource.Play();
	}
	private void FixedUpdate()
	{
		// The round animation runs in three phases: hand frames until about three remain, at which
		// point the result is decided; then the result sprites (ShowWinANim); then the remaining
		// hand frames (endGameAnim) before ShowWinner.
		if (startGameAnim)
		{
			if (_currentDelay >= AnimDelay)
			{
				if (ShowWinANim) {
					// Restarting at 2 makes result frames advance every AnimDelay-2 ticks, faster
					// than hand frames, which restart at 0.
					_currentDelay = 2;
					WinImage.sprite = allWinSprites[_win][_currentSpriteWinId];
					if (!WinImage.enabled) {
						WinImage.enabled = true;
					}
					_currentSpriteWinId++;
					// On the tenth result frame of a win the pot graphic steps up;
					// _currentGameWinNum can reach 10, so MoneySprites is read up to index 10.
					if (_currentSpriteWinId == 10 && _win == 0) {
						_currentGameWinNum++;
						Money.sprite = MoneySprites[_currentGameWinNum];
					}
					if (_currentSpriteWinId >= allWinSprites[_win].Count) {
						_currentSpriteWinId = 0;
						// Setting the counter to AnimDelay makes the next phase start on the next
						// tick without waiting.
						_currentDelay  = AnimDelay;
						ShowWinANim    = false;
						endGameAnim    = true;
					}
				} else if (endGameAnim) {
					WinImage.enabled = false;
					_currentDelay = 0;
					MyHand.sprite    = _HandAnims[_currentHand][_currentSpriteId];
					EnemyHand.sprite = _HandAnims[_currentHandEnemy][_currentSpriteId];
					_currentSpriteId++;
					if (_currentSpriteId >= _HandAnims[_currentHand].Count)
					{
						_currentSpriteId = 0;
						endGameAnim      = false;
						startGameAnim    = false;
						ShowWinner();
					}
				} else {
					_currentDelay    = 0;
					MyHand.sprite    = _HandAnims[_currentHand][_currentSpriteId];
					EnemyHand.sprite = _HandAnims[_currentHandEnemy][_currentSpriteId];
					_currentSpriteId++;
					// The result is fixed near the end so the outcome animation plays between the
					// main hand frames and the last few.
					if (_currentSpriteId + 3 >= _HandAnims[_currentHand].Count)
					{
						// Outcome table with hand ids 0 paper, 1 rock, 2 scissors: player 0
						// against enemy 1 gives _win 0, a win; equal ids give a draw.
						switch (_currentHand) {
							case 0:
								switch (_currentHandEnemy) {
									case 0:
										_win = 1;
										break;
									case 1:
										_win = 0;
										break;
									case 2:
										_win = 2;
										break;
								}
								break;
							case 1:
								switch (_currentHandEnemy) {
									case 0:
										_win = 2;
										break;
									case 1:
										_win = 1;
										break;
									case 2:
										_win = 0;
										break;
								}
								break;
							case 2:
								switch (_currentHandEnemy) {
									case 0:
										_win = 0;
										break;
									case 1:
										_win = 2;
										break;
									case 2:
										_win = 1;
										break;
								}
								break;
						}
						switch (_win) {
							case 0:
								looser = 0;
								SoundsSource.clip = ListSound[2];
								break;
							case 1:
								looser = 0;
								SoundsSource.clip = ListSound[3];
								break;
							case 2:
								// Every third consecutive loss plays ListSound[4] and restarts the
								// count; other losses play ListSound[0].
								if (looser >= 2) {
									looser = 0;
									SoundsSource.clip = ListSound[4];
								} else {
									looser++;
									SoundsSource.clip = ListSound[0];
								}
								break;
						}
						SoundsSource.Play();
						_currentDelay  = AnimDelay;
						ShowWinANim    = true;
					}
				}
			}
			else
			{
				_currentDelay++;
			}
		}
		// Escape is ignored mid-round. It cashes out first; BeckToMainScreen then calls TakeBet
		// again, which adds nothing because Clear already zeroed the pot.
		if (!startGameAnim && Input.GetKeyDown(KeyCode.Escape)) {
			print("ESCAPE");
			TakeBet();
			if (_balance >= 10) {
				Continue.interactable = true;
			}
			BeckToMainScreen();
		}
		if (SelectBet.IsActive() || SelectGesture.IsActive()) {
			// Blinks the outline of the active prompt, toggling it every AnimDelay*4 ticks.
			if (_currentDelayOutline >= AnimDelay * 4f) {
				_currentDelayOutline = 0;
				if (SelectBet.IsActive()) {
					SelectBet.GetComponent<Outline>().enabled     = !SelectBet.GetComponent<Outline>().enabled;
				} else {
					SelectGesture.GetComponent<Outline>().enabled = !SelectGesture.GetComponent<Outline>().enabled;
				}
			}
			else
			{
				_currentDelayOutline++;
			}
		}
		if (_endAnim) {
			if (_currentDelay >= AnimDelay)
			{
				_currentDelay = 2;
				// Grows the game-over panel from scale 0 by 0.1 per step, so it takes ten steps to
				// reach 1.
				GameOver.transform.localScale = new Vector3(
					GameOver.transform.localScale.x + 0.1f,
					GameOver.transform.localScale.y + 0.1f,
					GameOver.transform.localScale.z + 0.1f
				);
				if (GameOver.transform.localScale.x >= 1f) {
					_endAnim = false;
				}
			} else {
				_currentDelay++;
			}
		}
	}
	private void ShowWinner()
	{
		MyHand.enabled    = false;
		EnemyHand.enabled = false;
		// Save reads the UI texts, so it stores the scores as they were before this round's result
		// is applied.
		Save();
		switch (_win)
		{
			case 0:
				Win();
				break;
			case 1:
				Draw();
				break;
			case 2:
				Loose();
				break;
		}
	}
	private void Win()
	{
		print("WIN");
		// Example: old high score 0 and a bet of 50 give a pot of 50; a win sets the high score to
		// 50 and the pot to 100, and the next win sets them to 100 and 200.
		ChangeHighScore(_currentWinBalance + _oldHighScore);
		CurrentTotalBet(_currentWinBalance * 2);
		ReadyToGo();
	}
	private void Draw()
	{
		print("DRAW");
		ReadyToGo();
	}
	private void Loose()
	{
		print("LOOSE");
		// A loss clears the pot without returning it to the balance.
		Clear();
	}
	private void Clear()
	{
		RoundImg.enabled     = false;
		SelectBet.enabled    = true;
		SelectGesture.enabled= false;
		_currentGameWinNum   = 0;
		_currentGameNum      = 0;
		CurrentTotalBet(0);
		MyHand.enabled       = false;
		EnemyHand.enabled    = false;
		Money.enabled        = false;
		for (var i = 0; i < HandChooseBtns.Count; i++) {
			HandChooseBtns[i].interactable = false;
		}
		for (var i = 0; i < BetChooseBtns.Count; i++) {
			BetChooseBtns[i].interactable = true;
		}
		TakeBetBtn.interactable = false;
		// A balance below 10, the lowest chip threshold below, ends the game unless the call comes
		// through the menu path.
		if (_balance < 10 && !_start) {
			GameOver.transform.localScale = new Vector3(0f, 0f, 0f);
			_endAnim = true;
			SoundsSource.clip = ListSound[7];
			SoundsSource.Play();
			NoMoneyToCont();
		}
		// Chips whose threshold exceeds the balance are dimmed to 40% alpha; only the tint changes
		// here, and BetBtn itself rejects only bets larger than the balance.
		_betChildsList[0].color = _balance < 10   ? new Color(1, 1, 1, 0.4f) : new Color(1, 1, 1, 1);
		_betChildsList[1].color = _balance < 50   ? new Color(1, 1, 1, 0.4f) : new Color(1, 1, 1, 1);
		_betChildsList[2].color = _balance < 100  ? new Color(1, 1, 1, 0.4f) : new Color(1, 1, 1, 1);
		_betChildsList[3].color = _balance < 500  ? new Color(1, 1, 1, 0.4f) : new Color(1, 1, 1, 1);
		_betChildsList[4].color = _balance < 1000 ? new Color(1, 1, 1, 0.4f) : new Color(1, 1, 1, 1);
		_start = false;
	}
	private void ReadyToGo()
	{
		// After ten rounds the pot is cashed out automatically, so RoundSprites is read only for
		// rounds 0 to 9.
		if (_currentGameNum >= 10) {
			TakeBet();
		} else {
			SelectBet.enabled    = false;
			SelectGesture.enabled= true;
			TakeBetBtn.interactable = true;
			Money.enabled = true;
			for (var i = 0; i < HandChooseBtns.Count; i++) {
				HandChooseBtns[i].interactable = true;
			}
			for (var i = 0; i < BetChooseBtns.Count; i++) {
				BetChooseBtns[i].interactable = false;
			}
		}
	}
	public void ChooseHand(int handId)
	{
		SelectGesture.enabled  = false;
		MyHand.enabled         = true;
		EnemyHand.enabled      = true;
		RoundImg.enabled       = true;
		RoundImg.sprite        = RoundSprites[_currentGameNum];
		_currentGameNum++;
		SoundsSource.clip      = ListSound[6];
		SoundsSource.Play();
		_currentHand           = handId;
		TakeBetBtn.interactable= false;
		for (var i = 0; i < HandChooseBtns.Count; i++) {
			HandChooseBtns[i].interactable = false;
		}
		// Random.Range with integer arguments excludes the upper bound, so the enemy picks 0, 1 or
		// 2.
		_currentHandEnemy = Random.Range(0,3);
		// Starts the animation on the next FixedUpdate; _currentSpriteId is 0 here because every
		// finished round resets it.
		_currentDelay     = AnimDelay;
		startGameAnim     = true;
		MyHand.sprite     = _HandAnims[_currentHand][_currentSpriteId];
		EnemyHand.sprite  = _HandAnims[_currentHandEnemy][_currentSpriteId];
	}
	public void TakeBet()
	{
		if (!_start) {
			SoundsSource.clip      = ListSound[1];
			SoundsSource.Play();
		}
		// Adds the pot to the balance; Clear then zeroes the pot, so a repeated call adds nothing.
		ChangeBalance(_balance + _currentWinBalance);
		Save();
		Clear();
	}
	public void BetBtn(int bet)
	{
		// Bets larger than the balance are ignored.
		if (_balance - bet < 0) {
			return;
		}
		_oldHighScore = _highScore;
		SoundsSource.clip = ListSound[5];
		SoundsSource.Play();
		ChangeBalance(_balance - bet);
		// Adds to the pot; ReadyToGo then disables the bet buttons, so one bet is placed per game.
		CurrentTotalBet(_currentWinBalance + bet);
		Money.sprite = MoneySprites[0];
		TakeBetBtn.interactable = true;
		_currentBet = bet;
		ReadyToGo();
		print("CurrentBet = " + bet);
	}
	public void SoundOnOff(GameObject icon)
	{
		// Cycles three states: music off, then all sound off, then all on; _offSound holds the
		// state the next click applies.
		switch (_offSound) {
			case 0:
				_BackSoundsSource.volume = 0;
				icon.GetComponent<Image>().sprite = SoundSprites[1];
				break;
			case 1:
				_BackSoundsSource.volume = 0;
				SoundsSource.volume      = 0;
				icon.GetComponent<Image>().sprite = SoundSprites[2];
				break;
			case 2:
				_BackSoundsSource.volume = 1;
				SoundsSource.volume      = 1;
				icon.GetComponent<Image>().sprite = SoundSprites[0];
				break;
		}
		_offSound++;
		if (_offSound > 2) {
			_offSound = 0;
		}
	}
	private void NoMoneyToCont()
	{
		GameOver.SetActive(true);
		Continue.interactable = false;
	}

	public void BeckToMainScreen()
	{
		Chartboost.showInterstitial(CBLocation.HomeScreen);
		StartApp.StartAppWrapper.showAd();
		_BackSoundsSource.Stop();
		SoundsSource.clip = ListSound[8];
		SoundsSource.Play();
		// _start silences TakeBet and keeps Clear from showing game over while leaving.
		_start = true;
		TakeBet();
		GameOver.SetActive(false);
		SelectMent.SetActive(true);
		
	}

	private void ChangeHighScore(int HighScore)
	{
		_highScore = HighScore;
		// The best score only rises, following the high score whenever the high score exceeds it.
		if (_highScore > _superHighScore) {
			ChangeSuperHighScore(HighScore);
		}
		OverScore.text    = _highScore.ToString();
		HighScoreTxt.text = _highScore.ToString();
	}
	private void ChangeSuperHighScore(int SHighScore)
	{
		_superHighScore        = SHighScore;
		MainMenuShcore.text    = _superHighScore.ToString();
	}
	private void ChangeBalance(int Balance)
	{
		_balance        = Balance;
		BalanceTxt.text = _balance.ToString();
	}

	private void CurrentTotalBet(int cb)
	{
		_currentWinBalance     = cb;
		TotalBetTxt.text       = _currentWinBalance.ToString();
	}
}
