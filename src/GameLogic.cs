/*
 * Builds and runs a side-scrolling level. A pool of pattern prefabs is loaded once per process
 * from an additively loaded scene. For the current level it picks a difficulty and candidate
 * patterns, then lays instantiated copies end to end along x. Each frame it switches patterns near
 * the player on or off and updates level progress from the player's x. Game over branches on death
 * or win into a coroutine that may offer a revive or level skip, try an ad, or advance to the next
 * level. Awake loads Var before anything else reads it, and seeds random with the level number so
 * its draws repeat for a given level.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public enum GameMode {
	None,
	MainMenu,
	Gameplay,
	GameOver,
}

/// <summary>
/// GameOver ignores a repeat of the current type, so None acts as the "not over" state that lets
/// Death or Win fire once until SetGameMode clears it.
/// </summary>
public enum GameOverType {
	None,
	Death,
	Win,
}

public class GameLogic : MonoBehaviour {
	public GameMode mode;
	public GameOverType gameOverType;

	[Header("Levels")]
	[Reorderable]
	public Level[] levels;
	/// <summary>
	/// Set by LoadLevel; while it is unset, GenerateCurrentLevelPatterns and GeneratePattern return
	/// without building anything.
	/// </summary>
	internal Level currentLevel;
	/// <summary>
	/// Each entry adds its named patterns once Var.currentLevel reaches its unlock level,
	/// regardless of difficulty or puzzle flag.
	/// </summary>
	public UnlockedPatterns[] LateLevelPatterns;
	/// <summary>
	/// Instantiated in this order with seed 0 near the level start when Var.needsTutorial is set
	/// and the level is not 1.
	/// </summary>
	public string[] tutorialPatterns;

	/// <summary>
	/// First20 arrays are indexed by level - 1 and need 20 entries; Next10 arrays are indexed by
	/// level % 10 and need 10.
	/// </summary>
	[Header("Progression values")]
	public int[] First20LvlMinDiff;
	public int[] First20LvlMaxDiff;
	public int[] Next10LvlMinDiff;
	public int[] Next10LvlMaxDiff;
	public int startingLevelLenght;
	public int levelLengthStep;

	[Header("Physics")]
	public LayerMask waterLayer;
	public LayerMask solidLayers;

	[Header("Misc")]
	public Skin[] skins;
	/// <summary>
	/// Max difficulty of the current level, passed to every Pattern.Generate call.
	/// </summary>
	[HideInInspector] public int difficulty;
	/// <summary>
	/// Pattern whose span contains the player's x, updated by LevelPatternCulling and reported in
	/// death analytics.
	/// </summary>
	internal Pattern currentPattern;
	//  \//\\//\\///\\///\\///\\///\\_CONSTANTS_///\\///\\///\\///\\///\\//\\//\\//\\  \\

	public static bool patternsLoaded = false;
	/// <summary>
	/// Static together with patternsLoaded, so the pattern scene is loaded only once and these
	/// references survive scene restarts.
	/// </summary>
	public static Pattern[] allPatterns;
	/// <summary>
	/// RunPiece patterns; index 0 is always the first piece of a Random level.
	/// </summary>
	public static List<Pattern> sprintPieces = new List<Pattern>();
	//  \//\\//\\///\\///\\///\\///\\_DYNAMIC DATA_///\\///\\///\\///\\///\\//\\//\\//\\  \\

	internal bool loadingScreen;
	internal float startPosition,	// x position of player when level starts - 5
				 levelProgress,		// 0 -> 1 progress of level
				 endPoint;			// x position of end of level

	internal TilePiece[] tiles = new TilePiece[0];	// referances to all tiles in world
	internal Block[] blocks = new Block[0];
	internal Platform[] platforms = new Platform[0];
	internal Ledge[] ledges = new Ledge[0];
	internal Trigger[] triggers = new Trigger[0];

	internal List<Pattern> activePatterns = new List<Pattern>();	// all possible patterns in this level
	internal List<Pattern> generatedPatterns = new List<Pattern>();	// patterns already generated
	/// <summary>
	/// Copy of activePatterns drawn without replacement and refilled when empty, so each entry
	/// comes up once per cycle.
	/// </summary>
	internal List<Pattern> shuffleBag = new List<Pattern>();
	/// <summary>
	/// Cursor for GetManualPattern into currentLevel.startPatterns.
	/// </summary>
	internal int currentManualIndex;

//  \//\\//\\///\\///\\///\\///\\_pattern combination specific variables_///\\///\\///\\///\\///\\//\\//\\//\\  \\
	
	internal int puzzleAmount = 1;
	/// <summary>
	/// -1 means nothing has been placed yet; afterwards it counts puzzle pieces since the last
	/// sprint piece and is compared with puzzleAmount.
	/// </summary>
	internal int currentPuzzleAmount = -1;
	private System.Random random;

#region INITIALIZATION
	/// <summary>
	/// Registers the instance and loads Var before seeding random with Var.currentLevel; the seed
	/// would be wrong if Var.Load came later.
	/// </summary>
	private void Awake() {
		The.gameLogic = this;
		Application.targetFrameRate = 120;
		
		Var.interstitialTried = false;
		Var.Load();
		Rennotra.Prefs.LoadGameSettings();

		// System Random seeded with Current level.
		random = new System.Random(Var.currentLevel);
	}

	private void Start() {
		SetGameMode(GameMode.MainMenu);
		// Runs before the Var.Save below, as CheckIfTutorialNeeded requires.
		if(Var.firstRunInSession) Var.needsTutorial = CheckIfTutorialNeeded();
		StartCoroutine(LoadingSequence());
		
		Var.canRevive = true;

		// Login, promo and ad setup happen only on the first scene load of a session; StartGame
		// clears the flag so restarts skip this block.
		if (Var.firstRunInSession) {
			if (Var.hadSuccessfulLogin) SocialSystem.SocialLogIn();
			TelbetorPromo.InitTelbetor();
			if (Var.adsEnabled) {
				if (Var.firstRunInSession) Heyzap.HeyzapAds.SetGdprConsent(TelbetorPromo.IsTelbetorGdprOptin());
				Ads.StartAds();
				bool isTelbetorGdprCheckRequired = TelbetorPromo.IsTelbetorCountryGdpr();
				// On the very first launch the consent window is shown instead of a promo request,
				// but only in countries that need the check.
				if (!Var.firstRunEver) {
					TelbetorPromo.RequestTelbetorPromo();
				} else if(isTelbetorGdprCheckRequired) {
					TelbetorPromo.OpenTelbetorGdprWindow();
				}
			}
			Var.firstRunEver = false;
			Var.Save();
		}
	}

	/// <summary>
	/// timeScale 0 freezes gameplay while loading, so the waits here use realtime; progress bar
	/// moves run as coroutines on the UI object.
	/// </summary>
	private IEnumerator LoadingSequence() {
		loadingScreen = true;
		Time.timeScale = 0f;

		yield return new WaitForSecondsRealtime(0.25f);
		yield return The.gameUI.StartCoroutine(The.gameUI.MoveLoadingBarTo(0.1f));
		if (!patternsLoaded)
		{
			// The pattern scene may already be open, in which case the async load is skipped.
			if (!SceneManager.GetSceneByName("Patterns").isLoaded) {
				AsyncOperation load = SceneManager.LoadSceneAsync("Patterns", LoadSceneMode.Additive);
				while (!load.isDone) {
					yield return null;
				}
			}
			yield return The.gameUI.StartCoroutine(The.gameUI.MoveLoadingBarTo(0.2f));
			GameObject[] patternSceneObjects = SceneManager.GetSceneByName("Patterns").GetRootGameObjects();
			// Only the first root object's children are searched, inactive ones included; every
			// root is deactivated.
			allPatterns = patternSceneObjects[0].GetComponentsInChildren<Pattern>(true);
			foreach (GameObject g in patternSceneObjects) {
				g.SetActive(false);
			}
			foreach (Pattern p in allPatterns) {
				p.gameObject.SetActive(false);
				if (p.type == Pattern.Type.RunPiece) { 
					sprintPieces.Add(p);
				}
			}
			// Keeping the first root alive lets allPatterns stay valid after the scene is unloaded
			// and on later restarts.
			DontDestroyOnLoad(patternSceneObjects[0]);
			SceneManager.UnloadSceneAsync("Patterns");
			patternsLoaded = true;
		}
		
		The.finishDoor = null;

		// No restart here, since loading is in progress; this sets currentLevel and the
		// environment that the steps below read.
		GotoSpecificLevel(Var.currentLevel, false);

		// generate levelPatterns

		// assign progression values
		difficulty = GetMaxDifficulty(Var.currentLevel);

		// Needs currentLevel and Var.currentLevel from GotoSpecificLevel, and difficulty must be
		// set before GenerateCurrentLevelPatterns passes it to each pattern.
		activePatterns = GetActivePatterns();
		FillShuffleBag();

		yield return The.gameUI.StartCoroutine(The.gameUI.MoveLoadingBarTo(0.4f));

		GenerateCurrentLevelPatterns();
		yield return The.gameUI.StartCoroutine(The.gameUI.MoveLoadingBarTo(1f));
		yield return new WaitForSecondsRealtime(0.25f);
		Time.timeScale = 1f;
		The.gameUI.top.SetActive(true);
		MenuScreen.Open(The.gameUI.mainMenuScreen, true);
		The.gameUI.RefreshArcGraphics();

		The.gameUI.FadeToGame();
		// The first generated pattern is the start piece; the player stands 5.5 units past its
		// origin.
		The.player.SnapToPosition(generatedPatterns[0].transform.position + new Vector3(5.5f, 0, 0));
		The.player.isKinematic = false;
		loadingScreen = false;

		// t grows by 2 per second, so the ambient sound fades in over about half a second.
		float t = 0;
		while (t < 1f) {
			t += Time.deltaTime * 2f;
			The.world.ambientSource.volume = Mathf.Lerp(0f, 1f, t);
			yield return null;
		}
	}

	/// <summary>
	/// Linear growth per level, e.g. start 100 and step 10 give level 4 a length of 130.
	/// </summary>
	public int GetLevelLength(int level) {
		return startingLevelLenght + (level - 1) * levelLengthStep;
	}
	
	// checks last session time and returns true if tutorial is needed
	// has to be called before Var.Save
	public bool CheckIfTutorialNeeded() {
		long lastSessionTime = long.Parse(PlayerPrefs.GetString("lastSessionTime", "-1"));
		// With no stored time (first run) or on level 1, the current time is stored and no
		// tutorial is needed.
		if (lastSessionTime == -1 || Var.currentLevel == 1) {
			PlayerPrefs.SetString("lastSessionTime", System.DateTime.Now.ToFileTime().ToString());
			PlayerPrefs.Save();
			return false;
		}
		// FileTime counts 100 ns ticks, so dividing by 10,000,000 gives whole seconds, e.g. 90,000
		// s is 25 hours and returns true.
		float downTimeSec = (System.DateTime.Now.ToFileTime() - lastSessionTime) / 10000000;
		float downTimeHours = downTimeSec / 3600;
		return (downTimeHours >= 24f);
	}

#endregion INITALIZATION

#region PATTERN GENERATION
	/// <summary>
	/// Levels inside the authored array use currentLevel's values; up to 20 use
	/// First20LvlMinDiff[level - 1]; beyond that Next10LvlMinDiff[level % 10], e.g. level 27 reads
	/// index 7 and level 30 index 0.
	/// </summary>
	public int GetMinDifficulty(int level) {
		if (level < levels.Length) {
			return currentLevel.minDifficulty;
		} else if (level <= 20) {
			return First20LvlMinDiff[level - 1];
		} else {
			return Next10LvlMinDiff[level % 10];
		}
	}
	
	/// <summary>
	/// Same branches as GetMinDifficulty, reading the max arrays.
	/// </summary>
	public int GetMaxDifficulty(int level) {
		if (level < levels.Length) {
			return currentLevel.maxDifficulty;
		} else if (level <= 20) {
			return First20LvlMaxDiff[level - 1];
		} else {
			return Next10LvlMaxDiff[level % 10];
		}
	}

	/// <summary>
	/// Unlocked named patterns come first, then every puzzle pattern with difficulty in [min, max]
	/// inclusive; a pattern matching both is added twice and so gets two slots in the bag.
	/// </summary>
	private List<Pattern> GetActivePatterns() {
		List<Pattern> patterns = new List<Pattern>();
		
		foreach (UnlockedPatterns unlockedPatterns in LateLevelPatterns) {
			if (Var.currentLevel >= unlockedPatterns.UnlockPatternsAtLevel) {
				foreach (string PatternToUnlock in unlockedPatterns.PatternsToUnlock) {
					var pattern = GetPatternByName(PatternToUnlock);
					// An unknown name is logged and skipped rather than adding null.
					if (pattern == null) {
						Debug.LogError("pattern: \"" + PatternToUnlock + "\" not found!");
					} else {
						patterns.Add(pattern);
					}
				}
			}
		}
		foreach (Pattern p in allPatterns) {
			if (p.difficulty >= GetMinDifficulty(Var.currentLevel) 
				&& p.difficulty <= GetMaxDifficulty(Var.currentLevel) 
				&& p.isPuzzle) {
				
				patterns.Add(p);
			}
		}
		return patterns;
	}

	private void FillShuffleBag() {
		// A new list, so removals from the bag never touch activePatterns.
		shuffleBag = new List<Pattern>();
		foreach (Pattern p in activePatterns) {
			shuffleBag.Add(p);
		}
	}

	/// <summary>
	/// Runs after Update, so culling and progress use the player's position for this frame.
	/// </summary>
	private void LateUpdate() {
		LevelPatternCulling();
		RefreshLevelProgress();
	}

	public void RefreshLevelProgress() {
		// InverseLerp clamps to 0..1, so being behind startPosition reads 0 and passing the finish
		// door reads 1.
		levelProgress = Mathf.InverseLerp(startPosition, Var.levelLength, The.player.transform.position.x);
	}

	/// <summary>
	/// Skipped when the camera is in XLock mode. A pattern becomes current when the player is
	/// strictly inside it, and stays active from spawnDistance before its start to 0.45 *
	/// spawnDistance past its end, e.g. spawnDistance 20 and a pattern spanning 100 to 140 is
	/// active for x between 80 and 149.
	/// </summary>
	private void LevelPatternCulling() {
		if (The.gameCamera.type == GameCamera.Type.XLock) return;
		float targetX = The.player.transform.position.x;
		
		foreach (Pattern p in generatedPatterns) {
			// Skips destroyed patterns, which Unity's bool conversion treats as false.
			if (!p) continue;
			if (targetX > p.transform.position.x) {
				if (targetX < p.endPoint.position.x) {
					currentPattern = p;
				}
			}
			if (targetX > p.transform.position.x - Var.spawnDistance) {
				if (targetX < p.endPoint.position.x + Var.spawnDistance * 0.45f) {
					p.gameObject.SetActive(true);
					continue;
				}
			}
			p.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Places patterns from x = 0, each at the running currentPoint, which advances by that
	/// pattern's GetEndPoint for the same seed. It finishes with the end pattern, sets
	/// Var.levelLength to the finish door's x, and runs the tile passes.
	/// </summary>
	private void GenerateCurrentLevelPatterns() {
		if (!currentLevel) {
			Debug.LogError("There's no current level, we can't generate any patterns without one :(");
			return;
		}
		Vector3 currentPoint = Vector3.zero;
		Pattern targetPattern = null;
		Pattern generatedPattern = null;

		switch (currentLevel.progressionType) {
			case Level.ProgressionType.Random: {
				// Places pieces until currentPoint.x reaches the target, so the last piece may
				// overshoot it.
				float targetLength = currentLevel.length;
				bool firstPuzzleUsed = true;
				int seed;
				while (currentPoint.x < targetLength) {
					if (currentPuzzleAmount == -1) {
						Debug.Log("Starting piece. amount: " + The.gameLogic.currentPuzzleAmount);
						targetPattern = sprintPieces[0];
						currentPuzzleAmount = 0;
					} else {
						// Inserted once, right after the start piece; the target grows by
						// currentPoint.x, e.g. length 200 with the tutorial ending at 40 becomes
						// 240.
						if (Var.needsTutorial && Var.currentLevel != 1 && firstPuzzleUsed) {
							foreach (string n in tutorialPatterns) {
								targetPattern = GetPatternByName(n);
								Pattern tutPattern = GeneratePattern(targetPattern, 0, currentPoint);
								generatedPatterns.Add(tutPattern);
								currentPoint += tutPattern.GetEndPoint(0);
							}
							targetLength += currentPoint.x;
							firstPuzzleUsed = false;
							continue;
						}
						else if (currentPuzzleAmount < puzzleAmount)  // amount of puzzle pieces per 1 sprint piece
						{
							Debug.Log("Puzzle piece. amount: " + The.gameLogic.currentPuzzleAmount);
							targetPattern = GetRandomPuzzlePattern();
							currentPuzzleAmount += 1;
							if (targetPattern == null) {
								Debug.LogError("Couldn't initialize a pattern for some reason :/");
								targetPattern = sprintPieces[UnityEngine.Random.Range(0, sprintPieces.Count)];
							}
						} else {
							Debug.Log("Straight piece. amount: " + The.gameLogic.currentPuzzleAmount);
							targetPattern = sprintPieces[UnityEngine.Random.Range(0, sprintPieces.Count)];
							currentPuzzleAmount = 0;
						}
					}
					// Seeds come from the level-seeded random, but the sprint piece choice above
					// uses UnityEngine.Random and so varies between runs.
					seed = random.Next();
					generatedPattern = GeneratePattern(targetPattern, seed, currentPoint);
					generatedPatterns.Add(generatedPattern);
					currentPoint += generatedPattern.GetEndPoint(seed);
				}
				break;
			}

			// Order is startPatterns[0], then any tutorial, then the remaining names; there is no
			// length target, so at least one entry is required.
			case Level.ProgressionType.Manual: {
				int seed = random.Next();
				targetPattern = GetPatternByName(currentLevel.startPatterns[0]);
				generatedPattern = GeneratePattern(targetPattern, seed, currentPoint);
				generatedPatterns.Add(generatedPattern);
				currentPoint += generatedPattern.GetEndPoint(seed);
				if (Var.needsTutorial && Var.currentLevel != 1) {
					foreach (string t in tutorialPatterns) {
						targetPattern = GetPatternByName(t);
						generatedPattern = GeneratePattern(targetPattern, 0, currentPoint);
						generatedPatterns.Add(generatedPattern);
						currentPoint += generatedPattern.GetEndPoint(0);
					}
				}
				
				for (int i = 1; i < currentLevel.startPatterns.Length; i++) {
					string patternName = currentLevel.startPatterns[i];
					targetPattern = GetPatternByName(patternName);
					seed = random.Next();
					generatedPattern = GeneratePattern(targetPattern, seed, currentPoint);
					generatedPatterns.Add(generatedPattern);
					currentPoint += generatedPattern.GetEndPoint(seed);
				}
				break;
			}
			default: {
				break;
			}
		}

		// The end pattern must contain a FinishDoor, whose world x becomes the level length used
		// for progress.
		Pattern endPiece = GeneratePattern(GetPatternByName(currentLevel.endPattern), random.Next(), currentPoint);
		generatedPatterns.Add(endPiece);
		Var.levelLength = currentPoint.x + endPiece.GetComponentInChildren<FinishDoor>().transform.localPosition.x;

		// GeneratePattern activates every pattern and culling has not run yet, so the active-only
		// search finds all tiles.
		tiles = The.world.GetComponentsInChildren<TilePiece>();
		platforms = The.world.GetComponentsInChildren<Platform>();
		blocks = The.world.GetComponentsInChildren<Block>();
		ledges = The.world.GetComponentsInChildren<Ledge>();
		triggers = The.world.GetComponentsInChildren<Trigger>();


		// Each pass finishes on every tile before the next starts, so a later pass can rely on the
		// earlier results of all tiles.
		foreach (TilePiece t in tiles) t.Setup();
		foreach (TilePiece t in tiles) t.Generate();
		foreach (TilePiece t in tiles) t.LateGenerate();
		The.world.BatchWorld();
	}

	/// <summary>
	/// Returns null when there is no level or template. The template's name is copied to drop
	/// Unity's "(Clone)" suffix so analytics show the pattern's own name.
	/// </summary>
	public Pattern GeneratePattern(Pattern targetPattern, int seed, Vector3 spawnPos) {
		if (!currentLevel || targetPattern == null) {
			return null;
		}
		Pattern newPattern = Instantiate(targetPattern, spawnPos, Quaternion.identity);
		newPattern.gameObject.name = targetPattern.gameObject.name;
		newPattern.transform.SetParent(The.world.transform);
		newPattern.gameObject.SetActive(true);
		
		newPattern.Generate(seed, difficulty);
		return newPattern;
	}

	private Pattern GetRandomPuzzlePattern() {
		if (!currentLevel) {
			return null;
		}
		Debug.Log("Getting puzzle piece. Count: " + shuffleBag.Count);
		if (shuffleBag.Count == 0) {
			FillShuffleBag();
		}

		// Next() is non-negative, so the modulo gives a valid index into a non-empty bag.
		int index = random.Next() % shuffleBag.Count;
		Pattern targetPattern = shuffleBag[index];

		// Removes the first matching entry, so a pattern listed twice can still be drawn once more
		// in this cycle.
		shuffleBag.Remove(targetPattern);

		return targetPattern;
	}

	/// <summary>
	/// Returns the names in order and null once the cursor passes the end.
	/// </summary>
	private Pattern GetManualPattern() {
		if (currentManualIndex >= currentLevel.startPatterns.Length) {
			return null;
		}
		int currentIndex = currentManualIndex;
		currentManualIndex += 1;
		return GetPatternByName(currentLevel.startPatterns[currentIndex]);
	}

	private string GetRandomPatternName(string[] patternArray) {
		return patternArray[UnityEngine.Random.Range(0, patternArray.Length)];
	}

	/// <summary>
	/// Linear search by object name; the first match wins and null means not found.
	/// </summary>
	public Pattern GetPatternByName(string patternName) {
		foreach (Pattern p in allPatterns) {
			if (p.gameObject.name == patternName) {
				return p;
			}
		}
		return null;
	}
#endregion PATTERN GENERATION

#region GAME_MODE
	public void StartGame(){
		The.gameUI.StartGame();

		SetGameMode(GameMode.Gameplay);
		The.player.SwitchState(Pawn.State.Running);
		Var.firstRunInSession = false;

	}

	/// <summary>
	/// The restart itself runs on the UI object.
	/// </summary>
	public void RestartGame() {
		The.gameUI.StartCoroutine(The.gameUI.RestartSequence());
		TelbetorPromo.RemoveTelbetorSquare();
	}

	/// <summary>
	/// Setting the current mode again does nothing; entering MainMenu or Gameplay clears
	/// gameOverType so GameOver can fire again.
	/// </summary>
	public void SetGameMode(GameMode targetMode) {
		if (targetMode == mode) return;
		
		mode = targetMode;
		switch (mode) {
			case GameMode.None: {
				break;
			}
			case GameMode.MainMenu: {
				gameOverType = GameOverType.None;
				break;
			}
			case GameMode.Gameplay: {
				gameOverType = GameOverType.None;
				break;
			}
			case GameMode.GameOver: {
				break;
			}
			default: {
				break;
			}
		}
	}

	/// <summary>
	/// Picks a wait of 0.7 s for spikes, slicer and landing deaths, 1.7 s for falling and fight
	/// deaths and 1.5 s otherwise, then switches mode, starts the sequence and saves.
	/// </summary>
	public void GameOver(GameOverType targetType) {
		if (gameOverType == targetType) return;
		gameOverType = targetType;
		float wait = 1.5f;

		switch (gameOverType) {
			case GameOverType.None: {
				break;
			}
			case GameOverType.Death: {
				Var.deathsInLevel += 1 ;
				switch (The.player.deathType) {
					case Pawn.DeathType.None: {
						break;
					}
					case Pawn.DeathType.Generic: {
						break;
					}
					case Pawn.DeathType.Spikes: {
						wait = 0.7f;
						break;
					}
					case Pawn.DeathType.Slicer: {
						wait = 0.7f;
						break;
					}
					case Pawn.DeathType.Landing: {
						wait = 0.7f;
						break;
					}
					case Pawn.DeathType.Falling: {
						wait = 1.7f;
						break;
					}
					case Pawn.DeathType.Fight: {
						wait = 1.7f;
						break;
					}
					default: {
						break;
					}
				}
				// Progress is truncated to a percent, e.g. 0.876 gives 87; currentPattern must
				// already be set by culling.
				GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(
					GameAnalyticsSDK.GAProgressionStatus.Fail,
					"Level " + Var.currentLevel.ToString(),
					"Percent completed " + ((int)(The.gameLogic.levelProgress * 100)),
					"Pattern " + The.gameLogic.currentPattern.name);

				break;
			}
			case GameOverType.Win: {
				if (The.player.state == Pawn.State.Running) {
					The.player.SwitchState(Pawn.State.Standing);
				}
				wait = 1.5f;
				// Cleared on a win so the next level's items are not destroyed by Item.Start.
				Var.collectedObjects = new List<CollectedObject>();
				GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(
					GameAnalyticsSDK.GAProgressionStatus.Complete,
					"Win",
					"Level " + Var.currentLevel.ToString(),
					"Deaths " + Var.deathsInLevel.ToString());

				break;
			}
			default: {
				break;
			}
		}

		SetGameMode(GameMode.GameOver);
		StartCoroutine(GameOverSequence(targetType, wait));
		Var.Save();

	}

	/// <summary>
	/// Runs in two phases around waitTime: the first decides on revive, skip or ads; the second
	/// shows the game over UI or advances.
	/// </summary>
	private IEnumerator GameOverSequence(GameOverType type, float waitTime) {
		bool secondChanceGranted = false;
		// Levels 0 and 1 count as tutorial: death revives at once with no screen or ad.
		bool isTutorialLevel = Var.currentLevel <= 1;

		ReviveScreen.Type secondChanceType = ReviveScreen.Type.Revive;
		
		switch (type) {
			case GameOverType.None: {
				break;
			}
			case GameOverType.Death: {
				yield return new WaitForSeconds(0.5f);
				if(isTutorialLevel) {
					Revive();
				} else {
					if (Var.canRevive) {
						// An offer needs either enough score for the revive cost or an available
						// rewarded ad.
						if (Var.score >= Var.GetReviveCost() || Heyzap.HZIncentivizedAd.IsAvailable()) { //if player cannot afford continue for points, he still has the option to watch ad

							// Skip-level is checked before revive; a revive is offered only past
							// minRevivePercentage of progress.
							if ((Var.deathsInLevel == Var.maxDeathsInLevel) || 
								(Var.deathsInLevel > Var.maxDeathsInLevel) && (Rennotra.Math.Math.IsInteger((Var.deathsInLevel - Var.maxDeathsInLevel) / Var.reviveDeathPeriod))) {
								secondChanceGranted = true;
								secondChanceType = ReviveScreen.Type.SkipLevel;
							} else if (The.gameLogic.levelProgress > Var.minRevivePercentage) {
								secondChanceGranted = true;	
								secondChanceType = ReviveScreen.Type.Revive;					}
						}
					}
					if (!secondChanceGranted)
						GameOverAdTest();
				}
				break;
			}
			case GameOverType.Win: {
				// Kept alive so the jingle is not cut off by the level restart.
				GameSound snd = Audio.PlayClip(The.sounds.winJingle);
				if (snd && snd.source) DontDestroyOnLoad(snd.gameObject);
				if (Var.adsEnabled) {
					// With ads on, the next level starts 0.4 s before the jingle ends; without ads
					// it starts in the second phase after a 0.5 s delay.
					yield return new WaitForSeconds(The.sounds.winJingle.GetClip().length - 0.4f);
					The.gameLogic.GotoNextLevel(0f);
					if (Var.interstitialTried) {
						Social.ReportScore(Var.currentLevel, Var.leaderboardAndroid, null);
					} else if(!isTutorialLevel){
						Ads.TryInterstitial();
					}
				} else {
					yield return new WaitForSeconds(0.8f);
				}
				Ads.CheckTelbetorSquare();
				break;
			}
			default: {
				break;
			}
		}

		yield return new WaitForSeconds(waitTime);

		switch (type) {
			case GameOverType.None: {
				break;
			}
			case GameOverType.Death: {
				if(!isTutorialLevel)
					The.gameUI.GameOver(type, secondChanceGranted, secondChanceType);
				break;
			}
			case GameOverType.Win: {
				if (!Var.adsEnabled) {
					The.gameLogic.GotoNextLevel(0.5f);
				}
				break;
			}
			default: {
				break;
			}
		}
	}

	/// <summary>
	/// Awake clears interstitialTried, so at most one attempt is made per scene load unless the
	/// flag is cleared again.
	/// </summary>
	public void GameOverAdTest() {
		if (!Var.interstitialTried) {
			Ads.TryInterstitial();
		}
	}

	public void CancelRevive() {
		Var.canRevive = false;
		GameOverAdTest();
		StartCoroutine(CancelReviveSequence());
	}

	private IEnumerator CancelReviveSequence() {
		yield return new WaitForSeconds(0.25f);
		The.gameUI.GameOver(GameOverType.Death, false);
	}

	/// <summary>
	/// Clears canRevive, which Start sets to true, so one revive is offered per scene load.
	/// </summary>
	public void Revive() {
		// A revive is ignored while one is already in progress.
		if (reviving) return;
		Var.canRevive = false;
		reviving = true;
		StartCoroutine(ReviveSequence());
	}

	internal bool reviving;
	/// <summary>
	/// Each pass moves spawnPos back by 1 and scans patterns from last to index 1, skipping those
	/// starting past the death point; the first RunPiece whose start + 3 is reached wins. For
	/// example, a death at 57.2 with a run piece at 40 spawns at (43, its y); below x = 3 it falls
	/// back to (3, 0).
	/// </summary>
	private IEnumerator ReviveSequence() {
		The.gameUI.FadeToBlack();
		yield return new WaitForSecondsRealtime(0.4f);
		
		float origPos = The.player.transform.position.x;
		Vector2 spawnPos = The.player.transform.position;
		bool checkpointFound = false;
		
		while (!checkpointFound) {
			spawnPos.x--;
			for (int i = generatedPatterns.Count - 1; i > 0; i--) {
				Pattern currentPattern = generatedPatterns[i];

				if (currentPattern.transform.position.x > origPos) continue;
				if (currentPattern.type == Pattern.Type.RunPiece ) { // or any other "safe" piece
					if (spawnPos.x <= currentPattern.transform.position.x + 3) {
						spawnPos = new Vector2(currentPattern.transform.position.x + 3, currentPattern.transform.position.y);
						checkpointFound = true;
						break;
					}
				}
			}
			if (spawnPos.x <= 3) {
				spawnPos = new Vector2(3, 0);
				checkpointFound = true;
			}
		}

		// The true argument includes culled, inactive tiles, so they reset too.
		TilePiece[] tilePieces = The.world.transform.GetComponentsInChildren<TilePiece>(true);
		foreach (TilePiece c in tilePieces) {
			c.Restart();
		}

		The.gameLogic.SetGameMode(GameMode.Gameplay);
		The.player.Revive(spawnPos);
		The.gameCamera.SwitchType(GameCamera.Type.Normal, false);
		RefreshLevelProgress();
		The.gameUI.RefreshProgressBar(true);

		The.gameUI.FadeToGame();
		reviving = false;
	}
#endregion GAME_MODE

#region MISC LOGIC
	private Coroutine timeScaleCoroutine;
	/// <summary>
	/// Stops any running ramp first so two ramps never write timeScale at once.
	/// </summary>
	public void ChangeTimeScale(float target, float duration) {
		if (timeScaleCoroutine != null) StopCoroutine(timeScaleCoroutine);
		timeScaleCoroutine = StartCoroutine(PauseTimeScale(target, duration));
	}

	/// <summary>
	/// Uses unscaled time so the duration is real seconds even at timeScale 0; Lerp clamps t, so
	/// the last step lands exactly on target.
	/// </summary>
	private IEnumerator PauseTimeScale(float target, float duration) {
		float t = 0;
		float origTimeScale = Time.timeScale;

		while (t < 1f) {
			t += Time.unscaledDeltaTime / duration;
			Time.timeScale = Mathf.Lerp(origTimeScale, target, t);
			yield return null;
		}
	}

	public void AddScore(double amount) {
		Var.score += amount;
		The.gameUI.RefreshScore();
	}

	/// <summary>
	/// Score is floored at 0.
	/// </summary>
	public void TakeScore(double amount) {
		Var.score -= amount;
		if (Var.score < 0) {
			Var.score = 0;
		}
		The.gameUI.RefreshScore(false);
	}

	/// <summary>
	/// Reports the level just finished, before GotoNextLevelSequence increments it.
	/// </summary>
	public void GotoNextLevel(float delay = 0.5f) {
		SocialSystem.OnAddScoreToLeaderborad(Var.currentLevel);
		Var.wonLastRun = true;
		StartCoroutine(GotoNextLevelSequence(delay));
	}

	/// <summary>
	/// Increments the level, resets the death count and saves before the restart reloads the scene.
	/// </summary>
	private IEnumerator GotoNextLevelSequence(float delay = 0.5f) {
		yield return new WaitForSeconds(delay);
		Var.currentLevel += 1;
		Var.deathsInLevel = 0;
		Var.Save();
		GotoSpecificLevel(Var.currentLevel);
	}

	/// <summary>
	/// Levels are numbered from 1, so the array index is shifted by one.
	/// </summary>
	public void GotoSpecificLevel(Level targetLevel, bool restartScene = true) {
		int targetLevelIndex = System.Array.IndexOf(levels, targetLevel);
		LoadLevel(targetLevelIndex + 1);
		if (restartScene) RestartGame();
	}

	public void GotoSpecificLevel(int lvl, bool restartScene = true) {
		LoadLevel(lvl);
		if (restartScene) RestartGame();
	}

	public static bool IsConnectedToInternet() {
		return !(Application.internetReachability == NetworkReachability.NotReachable);
	}

	/// <summary>
	/// Levels past the array reuse its last entry while Var.currentLevel keeps the real number,
	/// e.g. 5 levels and lvl 12 uses levels[4].
	/// </summary>
	private void LoadLevel(int lvl) {
		currentLevel = levels[Mathf.Min(levels.Length, lvl) - 1];
		Var.currentLevel = lvl;
		
		// load environment
		Environment targetEnv = currentLevel.environment;
		if (targetEnv == null) {
			// assign an environment depending on level(world switche every X levels)
			int w = (Mathf.Max(0, Var.currentLevel - The.gameLogic.levels.Length + The.world.environmentSwitchFrequency) / The.world.environmentSwitchFrequency) % The.world.environments.Length;
			// Without an environment, the index is (max(0, lvl - levels + freq) / freq) % envs,
			// e.g. 5 levels, freq 3, 4 environments and level 12 give 10 / 3 = 3, so index 3.
			targetEnv = The.world.environments[w];
		}
		The.world.SetEnvironment(targetEnv);
	}
#endregion MISC LOGIC
}
