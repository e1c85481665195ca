/*
 * Keeps one persistent controller alive across scenes that holds the race state, menu mode,
 * settings and racer slots as statics for other scripts to read. Update ranks the karts each
 * frame, detects the end of a race and moves the screens from finish to standings to the next-race
 * screen on a select press. GoToScene starts a fade, Update calls ChangeScene once the screen is
 * nearly black, and the sceneLoaded handler clears the fade state. Settings and time-trial records
 * go to PlayerPrefs, with options packed into one bitmask.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameController : MonoBehaviour {
	public static GameObject Master = null;
	public static GameController MasterGC = null;
	/// <summary>
	/// Build indices 0 to 3 are menu scenes and 4 onward are tracks, so best-time rows and track
	/// info use this value minus 4.
	/// </summary>
	int _CurrentSceneID { get { return SceneManager.GetActiveScene().buildIndex; } }
	public static byte totalPlayers = 0;

    public static byte numberOfCheckpoints = 0;
    public static byte numberOfWaypoints = 0;
    public static byte numberOfLaps = 1;
    public static bool raceOver = false;
    public static bool inRace = false;
    public static string cupName = "";
    public static string trackName = "";
    public static bool changingScenes = false;
    public static float sceneChangeDelay = 0;
    public static int sceneChangingTo = 0;
    public static GUIModes GUIMode = GUIModes.MainMenu;
	public static GameModes GameMode = GameModes.GrandPrix;
    public static byte currentRaceNumber = 0;
    public static CourseSelectModes CourseSelectMode = CourseSelectModes.InOrder;
    static string[] courseSelectModeNameArray = new string[] { "Host Select", "In Order", "Random" };
    public static Classes RaceClass = Classes.CC100;
    public static ItemModes ItemMode = ItemModes.Normal;
    static string[] itemModeNameArray = new string[] { "None", "Normal", "Boring", "Crazy" };
    /// <summary>
    /// These three arrays are indexed by the Classes enum value, so they must stay in the same
    /// order as that enum; Mirror reuses the 150cc speed.
    /// </summary>
    static float[] classSpeedArray = new float[] { 1.4f, 1.8f, 2.3f, 2.3f, 3.1f, 4.1f };
    static string[] classNameArray = new string[] { "50cc", "100cc", "150cc", "Mirror", "200cc", "M250cc" };
    static bool[] classIsMirror = new bool[] { false, false, false, true, false, true };

    /// <summary>
    /// Filled by randomizeCourseOrder with the values 1 to 16, each once.
    /// </summary>
    public static byte[] randomCourseOrder = new byte[16];
    public static bool[] joystickConnected = new bool[4];

    public static Racer[] racer = new Racer[8];
    public static byte humanPlayers = 1;
	public static byte networkPlayers = 0;
    public static byte totalPlayersFinished = 0;
    public static bool cpusEnabled = true;
    public static byte cpuDifficulty = 0;
    static string[] aiDifficultyNameArray = new string[] { "None", "Easy", "Normal", "Hard" };
    
    public static byte numberOfRaces = 4;
    public static int[] grandPrixResults = new int[4];
    
    public static bool[] courseEnabled = new bool[]{ true, true, true, true, true, false, true, true, 
    												 true, false, true, true, true, true, false, true };
    
    public static bool musicEnabled = true;
    public static bool mute = false;
    static bool canPause = true;
    public static bool paused = false;

    public static float gameSpeed = 1;

    /// <summary>
    /// One row per track: column 0 is the best total time and column 1 the best single lap, with 0
    /// meaning no record yet.
    /// </summary>
    public static float[,] bestTimes = new float[16,2];

    public static int curresID = 0;
	
	public enum CourseSelectModes : byte { Choose = 0, InOrder = 1, RandomOrder = 2 }	
    public enum GUIModes : byte {
        Nothing = 0,
        MainMenu = 1, ControlSetup = 2, CharacterSelect = 3, SelectPlayers = 4, RaceOptions = 5, 
        CourseSelect = 6, SelectCup = 7, RaceIntro = 8, Countdown = 9, InRace = 10, RaceFinish = 11, 
        RaceStandings = 12, NextRaceScreen = 13, TrophyScreen = 14, OptionsMenu = 15, EditControlsMenu = 16, 
        Credits = 17,
        NetworkMain = 18, NetworkLobby = 19, NetworkHost = 20, NetworkJoinIP = 21, NetworkConfirm = 22
    }

    public enum GameModes : byte { GrandPrix = 0, TimeTrials = 1, VSRace = 2, NetworkRace = 3 }
    public enum ItemModes : byte { None = 0, Normal = 1, Boring = 2, Crazy = 3 }
    public enum Classes : byte { CC50 = 0, CC100 = 1, CC150 = 2, Mirror = 3, CC200 = 4, Sanic = 5 }
    GUIController gui;

	void Awake() {
		// The first instance becomes the shared master; any later copy, such as one in a reloaded
		// menu scene, destroys itself and returns before touching settings or racers.
		if(Master == null) {
			Master = this.gameObject;
			MasterGC = this;
		} else {
			Destroy(this.gameObject);
			return;
		}
        
        // On mobile screens at least 600 pixels tall, the render resolution is halved in each
        // dimension.
        if (Application.isMobilePlatform && Screen.height >= 600)
        {
            Resolution curre = Screen.currentResolution;
            Screen.SetResolution(curre.width / 2, Screen.currentResolution.height / 2, true);
        }
        
        LoadBestLapTimes();
		LoadPrefs();
		Cursor.visible = false;
        gui = this.gameObject.GetComponent<GUIController>();
        
        DontDestroyOnLoad(this.gameObject);
        
        //initialize racers
		for (int i = 0; i < 8; i++)
			racer[i] = new Racer();
		
		// Default schemes repeat 0 to 3 across the eight slots; InitializeRacers then reassigns
		// the local human slots.
		racer[0].controlScheme = 0;
		racer[1].controlScheme = 1;
		racer[2].controlScheme = 2;
		racer[3].controlScheme = 3;
		racer[4].controlScheme = 0;
		racer[5].controlScheme = 1;
		racer[6].controlScheme = 2;
		racer[7].controlScheme = 3;

        // Starts with one human, CPUs on, difficulty 1, so all eight slots are filled before any
        // menu sets real values.
        InitializeRacers(1, true, 1);
        
        if (musicEnabled && _CurrentSceneID == 0)
            GetComponent<AudioSource>().PlayDelayed(2);
	}

	// Update is called once per frame
	void Update() {
        // Slot i is marked connected once at least i+1 joystick names are reported; this loop only
        // sets entries to true.
        for (int i = 0; i < 4; i++)
        {
            if (Input.GetJoystickNames().Length > i)
                joystickConnected[i] = true;
        }
        
        if (inRace) {
	    	// numFinished counts finished local humans and numPlayers counts finished remote
	    	// racers; together they are compared with all people in the race.
	    	byte numPlayers = 0;
	    	byte numFinished = 0;
			totalPlayersFinished = 0;
	    	
	    	//sort racers
            float[] ranks = new float[8] { float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity,
            							   float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity };
            for(int i = 0; i < 8; i++)
            	if(racer[i].car != null) {
            		// Unfinished karts rank by rawPosition, and finished karts by 99999 minus
            		// their time, so a finish at 120 s (99879) beats one at 130 s (99869) and both
            		// beat any unfinished kart. Empty slots stay at negative infinity and sort
            		// last.
            		ranks[i] = racer[i].car.GetComponent<KartController>().rawPosition;
            		if(racer[i].car.GetComponent<KartController>().finished)
            			ranks[i] = 99999 - racer[i].car.GetComponent<KartController>().time;
            		
            		if(racer[i].car.GetComponent<KartController>().finished) {
						totalPlayersFinished++;
            		
						if(!racer[i].isAI && !racer[i].isRemote)
							numFinished++;
						
		            	if(racer[i].isRemote)
		            		numPlayers++;
					}
            	}
            // The unsorted copy keeps each slot's key, so after the descending sort each rank can
            // be matched back to its racer.
            float[] keys = (float[])ranks.Clone();
            System.Array.Sort(ranks);
            System.Array.Reverse(ranks);
            
            int[] ranksInt = new int[8];
            bool[] added = new bool[8];
            bool add;
            
            // For each rank j, the lowest-index racer with a car, not yet placed and with a
            // matching key, gets place j+1; the added flags stop two tied racers taking the same
            // place.
            for(int j = 0; j < 8; j++) {
            	add = false;
	            for(int i = 0; i < 8; i++)
	            	if(racer[i].car != null)
	            		if(!add && !added[i] && keys[i] == ranks[j]) {
							added[i] = true;
							add = true;
							ranksInt[j] = i;
							racer[i].place = (byte)(j+1);
		            	}
            }
            
            // Select comes from the shared select axis, or from throttle on control scheme 0 when
            // that scheme is a touchscreen.
            bool click = Input.GetAxis("Universal Select") > 0.1f || (LKInput.ControlSchemes[0].GetThrottleAxis() > 0.3f && 
            					  LKInput.ControlSchemes[0].type == LKInput.ControlType.Touchscreen);
            					  
            // Network races treat select as always pressed, so the end screens advance on their
            // own timers.
            if(GameMode == GameModes.NetworkRace)
            	click = true;

            // The race ends when every local and network player has finished, or when all but one
            // racer has finished.
            if ((numFinished+numPlayers) == humanPlayers + networkPlayers ||
				totalPlayersFinished >= (totalPlayers-1)) {
                // Mathf.Min over the array means every entry of gui.timeFinished must have reached
                // 3.
                if (Mathf.Min(gui.timeFinished) >= 3)
                    if (click && GUIMode == GUIModes.InRace) {
                        GameObject.FindGameObjectWithTag("TrackCamera").GetComponent<TrackCameraBehavior>().SetCam(true);
                        imageEffectsManager.UpdateAll();
                        raceOver = true;
                        GUIMode = GUIModes.RaceFinish;
                        gui.animationTimer = 0;
                        //time trial stuff
                        if (GameMode == GameModes.TimeTrials) {
                            // Only local player 0's kart is checked; a stored 0 counts as empty,
                            // so the first result always becomes the record.
                            if (racer[Client.localPlayerIDs[0]].car.GetComponent<KartController>().time < bestTimes[_CurrentSceneID - 4, 0] ||
                                bestTimes[_CurrentSceneID - 4, 0] == 0)
                                bestTimes[_CurrentSceneID - 4, 0] = racer[Client.localPlayerIDs[0]].car.GetComponent<KartController>().time;
                            // Lap times are read from index 1 to numberOfLaps, so index 0 of
                            // lapTime is not compared.
                            for (int j = 1; j <= numberOfLaps; j++)
                                if (racer[Client.localPlayerIDs[0]].car.GetComponent<KartController>().lapTime[j] < bestTimes[_CurrentSceneID - 4, 1] ||
                                    bestTimes[_CurrentSceneID - 4, 1] == 0)
                                    bestTimes[_CurrentSceneID - 4, 1] = racer[Client.localPlayerIDs[0]].car.GetComponent<KartController>().lapTime[j];
                        }
                        // Records are written back for all 16 tracks whenever a race finish is
                        // accepted, whatever the mode.
                        SaveBestLapTimes();
                    }
            }

            if (GUIMode == GUIModes.RaceFinish && raceOver) {
                // An animationTimer above 2 stops one held press from skipping more than one
                // screen.
                if (click && gui.animationTimer > 2)
                {
                    Unpause();
                    GUIMode = GUIModes.RaceStandings;
                    gui.animationTimer = 0;
                    // The next race's grid follows this result.
                    for (int i = 0; i < 8; i++)
                        racer[i].lastRacePosition = racer[i].place;
                }
            }
            if (GUIMode == GUIModes.RaceStandings) {
                if (click && gui.animationTimer > 2)
                {
                    Unpause();
                    gui.animationTimer = 0;
                    GUIMode = GUIModes.NextRaceScreen;
                }
            }
        }

        if(changingScenes) {
			// The fade darkens over about one second, and the load starts at 0.95 s, just before
			// it is fully black.
			sceneChangeDelay += Time.deltaTime;
			gui.fadeBlack = Mathf.Min(sceneChangeDelay, 1);
			if(sceneChangeDelay >= 0.95f)
				ChangeScene(sceneChangingTo);
        } else if(sceneChangingTo < 4) {
        	gui.fadeBlack = Mathf.Max(0, gui.fadeBlack - Time.deltaTime);
        }

        // The music source fades in step with the black overlay.
        GetComponent<AudioSource>().volume = 1-gui.fadeBlack;
        GetComponent<AudioSource>().enabled = !mute;
    }

    /// <summary>
    /// Play restarts the current clip from the beginning rather than resuming it.
    /// </summary>
    public void ReevaluateMusic() {
		if(!musicEnabled)
			GetComponent<AudioSource>().Stop();
		else if(musicEnabled)
			GetComponent<AudioSource>().Play();
    }
    
    public void RecountCheckpoints() {
        GameObject[] checkPoints = GameObject.FindGameObjectsWithTag("Checkpoint");
        GameObject[] waypoints = GameObject.FindGameObjectsWithTag("AI Waypoint");
        byte highestOrder = 0;
        foreach (GameObject cp in waypoints)
            if (cp.GetComponent<AIwaypointController>().order > highestOrder)
                highestOrder = cp.GetComponent<AIwaypointController>().order;
        // One less than the number of tagged checkpoints; with none found, -1 wraps to 255 in the
        // byte cast.
        numberOfCheckpoints = (byte)(checkPoints.GetLength(0) - 1);
        // The waypoint count is the highest order value found, not the number of waypoint objects.
        numberOfWaypoints = highestOrder;
    }
    
    /// <summary>
    /// Only starts the fade; Update calls ChangeScene once the delay reaches 0.95.
    /// </summary>
    public void GoToScene(int SceneIndex) {
        changingScenes = true;
		sceneChangeDelay = 0;
		sceneChangingTo = SceneIndex;
    }

    /// <summary>
    /// Resets per-race state before loading so the ranking and finish logic in Update does not run
    /// on the old race's data.
    /// </summary>
    public void ChangeScene(int SceneIndex) {
    	gui.fadeBlack = 1;
        inRace = false;
        raceOver = false;
        gui.timeFinished = new float[4];

        GetComponent<AudioSource>().Stop();
        // Track scenes add one to the race count, open the intro screen and load track info, and
        // set inRace so Update starts ranking.
        if (SceneIndex > 3) {
        	currentRaceNumber++;
            GUIMode = GUIModes.RaceIntro;
        	SetTrackInfo(SceneIndex-4);
            inRace = true;
        } else {
            currentRaceNumber = 0;
            
            //change music for the menu scenes
            if (SceneIndex == 1) {
                // Pitch is reset because Play3DSound changes the pitch of this same audio source.
                GetComponent<AudioSource>().pitch = 1;
                GetComponent<AudioSource>().clip = GetComponent<MenuSounds>().menuMusic;
                GetComponent<AudioSource>().loop = true;
                if (musicEnabled)
                    GetComponent<AudioSource>().PlayDelayed(1.2f);
            } else if (SceneIndex == 2) {
                GetComponent<AudioSource>().pitch = 1;
                GetComponent<AudioSource>().clip = GetComponent<MenuSounds>().elevatorMusic;
                GetComponent<AudioSource>().loop = true;
                if (musicEnabled)
                    GetComponent<AudioSource>().PlayDelayed(3);
            }
        }

        gui.animationTimer = 0;

        // The R key is checked once, at the moment of loading.
        if (Input.GetKey(KeyCode.R))
            rainbowRoundabout.Enable();
        else
            rainbowRoundabout.Disable();

        SceneManager.LoadScene(SceneIndex);
    }
    
    void OnEnable()
    {
        SceneManager.sceneLoaded += _OnLevelWasLoaded;
    }
    void OnDisable()
    {
        SceneManager.sceneLoaded -= _OnLevelWasLoaded;
    }

    /// <summary>
    /// Ends the fade cycle that GoToScene started, so Update stops counting and the fade can clear.
    /// </summary>
    void _OnLevelWasLoaded(Scene s, LoadSceneMode m) {
		changingScenes = false;
        sceneChangeDelay = 0;
    }

	void SetTrackInfo(int TrackID) {
		string[] cupNameArray = new string[] {"Crappy Random Stages That Nobody Wants to Play Cup", 
											  "Clogan Cup", 
											  "Waluigi Cup", 
											  "VERY Special Cup"};
		// Four tracks per cup, so TrackID 6 gives 6/4 = 1.5, floored to cup 1, with track name 6
		// and 3 laps from the lap table.
		cupName = cupNameArray[Mathf.FloorToInt(TrackID/4f)];
		
		string[] trackNameArray = new string[] {"Harlan's Farm", "Roundabout", "Toddler Park", "Miserable Rainy Stage",
												"Clogan Circuit", "I-5 Loop", "Sea-Tac Circuit", "The Moon", 
												"Parking Lot", "Offshore Platform", "Funtastic Forest", "Waluigi Vending Machine", 
												"Lame Kiddie Pool", "Construction Zone", "Notréal", "Refracted Light Boulevard"};
		trackName = trackNameArray[TrackID];
		
		byte[] lapArray = new byte[] {5, 9, 7, 5, 3, 3, 3, 3, 3, 3, 3, 2, 3, 3, 2, 2};
		numberOfLaps = lapArray[TrackID];
	}
	
	/// <summary>
	/// The parameter hides the static field of the same name, so the static is written through the
	/// class name.
	/// </summary>
	public void InitializeRacers(byte numberOfHumanPlayers, bool cpuPlayers, byte cpuDifficulty) {
		humanPlayers = numberOfHumanPlayers;
		// The race's CPU settings, read by KartMovement and GetCPUDifficultyName.
		cpusEnabled = cpuPlayers;
		GameController.cpuDifficulty = cpuDifficulty;
		
		// With CPUs on, all eight slots race; otherwise only the humans do.
		if(cpuPlayers)
			totalPlayers = 8;
		else
			totalPlayers = humanPlayers;
		
		float[] CPUBiasArray = new float[] {0.8f, 0.9f, 0.84f, 0.92f, 1.12f, 1.07f, 0.99f, 0.94f};
		// CPU difficulty scales the bias: 0 keeps 1.04, 1 gives 1.26, 2 or higher gives 1.48. For
		// example, slot 4 at difficulty 1 gets 1.12 × 1.26 = 1.4112.
		float CPUDifficultyFactor = 1.04f; //changes CPU speed by some constant amount.
		
		if (cpuDifficulty == 1)
			CPUDifficultyFactor = 1.26f;
		else if (cpuDifficulty >= 2)
			CPUDifficultyFactor = 1.48f;

		for (int i = 0; i < 8; i++)
			racer[i].isAI = true;
		// Human slots come from Client.localPlayerIDs, not from the first indices, and local
		// player i takes control scheme i.
		for (int i = 0; i < 4; i++)
			if (i < numberOfHumanPlayers) {
				racer[Client.localPlayerIDs[i]].isAI = false;
				racer[Client.localPlayerIDs[i]].controlScheme = (byte)i;
			}
	        
        // This resets points and last positions for all eight slots, so calling it starts a new
        // series.
        for (int i = 0; i < 8; i++) {
			racer[i].participating = false;
			racer[i].points = 0;
			racer[i].lastRacePosition = 0;
			
			racer[i].cpuBias = CPUBiasArray[i] * CPUDifficultyFactor;
			racer[i].cpuDifficulty = cpuDifficulty;
			
			// With CPUs on, all 8 take part; with CPUs off, only the human slots.
			if(cpuPlayers || !racer[i].isAI)
				racer[i].participating = true;

			//set AI racer to random character
			if(racer[i].isAI) {
				// Redraws a character from 0 to 7 until no other slot holds it, counting human
				// slots and values left from earlier calls.
				bool valid = false;
				while(!valid) {
					valid = true;
					racer[i].characterID = (byte)Random.Range(0, 8);
					for(int j = 0; j < 8; j++)
						if(racer[i].characterID == racer[j].characterID && j != i)
							valid = false;
				}
				// Kart IDs 0 to 8 are drawn with no uniqueness check.
				racer[i].kartID = (byte)Random.Range(0, 9);
			}
		}
	}
	
	public void randomizeCourseOrder() {
		// The fresh array starts as zeros, which never clash with the drawn values 1 to 16.
		randomCourseOrder = new byte[16];
		for(int i = 0; i < 16; i++) {
			bool valid = false;
			// Rejection sampling: a value is redrawn until no other entry holds it, so later slots
			// take more tries as fewer values remain.
			while(!valid) {
				valid = true;
				randomCourseOrder[i] = (byte)Random.Range(1, 17);
				for(int j = 0; j < 16; j++)
					if(randomCourseOrder[j] == randomCourseOrder[i] && j != i)
						valid = false;
			}
		}
	}

	void OnGUI() {
		// The loading overlay appears only near the end of the fade, from 0.9 s on.
		if(sceneChangeDelay >= 0.9f) {
			// A negative depth draws the overlay above the GUI drawn at depth 0.
			GUI.depth = -1;
			
			GUI.color = Color.black;
			GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height),gui.mainStyle.normal.background);
			GUI.color = Color.gray;
			GUI.DrawTexture(new Rect(Screen.width-300,Screen.height-100,250f,50f),gui.mainStyle.normal.background);
			GUI.color = Color.white;
			
			GUI.backgroundColor = Color.clear;
			// The shared style's text colour is changed for this label and set back to white
			// afterwards, as other code draws with the same style.
			gui.mainStyle.normal.textColor = Color.black;
			gui.mainStyle.font = gui.font[1];
		    gui.mainStyle.fontSize = 36;
	    	gui.mainStyle.alignment = TextAnchor.MiddleCenter;
	    	GUI.Label(new Rect(Screen.width-300, Screen.height-100, 250, 50), "Loading...", gui.mainStyle);
	    	gui.mainStyle.normal.textColor = Color.white;
			
			GUI.depth = 0;
		}
	}

    public void Play3DSoundKartCameras(AudioClip sound, Vector3 soundPosition, float radius, float volume, float pitch) {
        // Listeners are the enabled kart cameras whose kart has not finished; the array grows by
        // one per match.
        GameObject[] tempAL = GameObject.FindGameObjectsWithTag("Kart Camera");
        Vector3[] listenerPositions = new Vector3[0];
        foreach(GameObject k in tempAL)
            if(k.GetComponent<Camera>().enabled && !k.GetComponent<KartCamera>().kc.finished) {
                System.Array.Resize(ref listenerPositions, listenerPositions.Length+1);
                listenerPositions[listenerPositions.Length-1] = k.transform.position;
            }

        Play3DSound(sound, soundPosition, radius, volume, pitch, listenerPositions);
    }
    
    public void Play3DSound(AudioClip sound, Vector3 soundPosition, float radius, float volume, float pitch, Vector3[] listenerPositions) {
        // Sets pitch on the same source that plays the music, so the music also plays at this
        // pitch until it is reset.
        GetComponent<AudioSource>().pitch = pitch;

        float closestVolume = 0;
        // Loudness falls off linearly per listener and the nearest one wins: radius 20 at distance
        // 15 gives 0.25.
        foreach(Vector3 pos in listenerPositions)
            closestVolume = Mathf.Max(closestVolume,
            	Mathf.Max(0f, 1f - Vector3.Distance(soundPosition, pos)/radius));
        
        closestVolume = Mathf.Min(1.1f, closestVolume);
        // Quiet sounds are dropped: 0.25 × volume 0.5 = 0.125 plays, but distance 17 gives 0.15 ×
        // 0.5 = 0.075, which is skipped.
        if (closestVolume * volume >= 0.1f)
            GetComponent<AudioSource>().PlayOneShot(sound, closestVolume * volume);
    }
    
    public static void LoadBestLapTimes() {
        for (int i = 0; i < 16; i++) {
            // Each track has two keys, its index plus a suffix for the total time and one for the
            // lap, and a missing key reads as 0, meaning no record.
            bestTimes[i,0] = PlayerPrefs.GetFloat("LK8TTDt" + i.ToString() + "bt", 0);
            bestTimes[i,1] = PlayerPrefs.GetFloat("LK8TTDt" + i.ToString() + "bl", 0);
        }
    }
    public static void SaveBestLapTimes() {
        for (int i = 0; i < 16; i++) {
            PlayerPrefs.SetFloat("LK8TTDt" + i.ToString() + "bt", bestTimes[i,0]);
            PlayerPrefs.SetFloat("LK8TTDt" + i.ToString() + "bl", bestTimes[i,1]);
        }
    }

    public static void SavePrefs() {
		// Packs nine flags into bits worth 1, 2, 4 and so on up to 256; LoadPrefs reads them back
		// with GetBit positions 1 to 9 in the same order.
		int options = (BoolToInt(musicEnabled) + (BoolToInt(mute)*2) + (BoolToInt(GUIController.drawSpeedo)*4) +
					  (BoolToInt(GUIController.metric)*8) + (BoolToInt(imageEffectsManager.fx_image_enabled)*16) +
					  (BoolToInt(GUIController.useVSync)*32) + (BoolToInt(GUIController.fpsCounter)*64) +
					  (BoolToInt(Screen.fullScreen)*128) + (BoolToInt(MinimapDrawer.drawMinimap)*256));
		imageEffectsManager.UpdateAll();
		PlayerPrefs.SetInt("LK8OPtf", options);
		// The resolution choice is an index into Screen.resolutions, not a width and height.
		PlayerPrefs.SetInt("LK8OPres", curresID);
		
		LKInput.Save();

		PlayerPrefs.Save();
    }

    public static void LoadPrefs() {
        // The default 297 is 256+32+8+1, which turns on music, metric units, VSync and the
        // minimap.
        int options = PlayerPrefs.GetInt("LK8OPtf", 297);
		musicEnabled = GetBit(options, 1);
		mute = GetBit(options, 2);
		GUIController.drawSpeedo = GetBit(options, 3);
		GUIController.metric = GetBit(options, 4);
		imageEffectsManager.fx_image_enabled = GetBit(options, 5);
		GUIController.useVSync = GetBit(options, 6);
		GUIController.fpsCounter = GetBit(options, 7);
		Screen.fullScreen = GetBit(options, 8);
		MinimapDrawer.drawMinimap = GetBit(options, 9);
		imageEffectsManager.UpdateAll();
		
		// With no saved choice, the last entry of Screen.resolutions is used.
		curresID = PlayerPrefs.GetInt("LK8OPres", Screen.resolutions.Length-1);
		
		LKInput.Load();

        // Called after curresID is read so the saved resolution applies, with the index clamped
        // there.
        UpdateResolution();
		QualitySettings.vSyncCount = (GUIController.useVSync) ? 1 : 0;
    }

    public static void EraseData() {
		PlayerPrefs.DeleteAll();
        // Everything in PlayerPrefs is cleared, so reloading brings back the defaults and empty
        // records.
        LoadPrefs();
		LoadBestLapTimes();
	}
	
	public static void Pause() {
		// canPause is false only if something else sets it; this code never changes it.
		if(!canPause) return;
		paused = true;
		Time.timeScale = 0f;
	}
	public static void Unpause() {
		paused = false;
		// Restores the set game speed, not a fixed 1.
		Time.timeScale = gameSpeed;
	}
	
	public static int BoolToInt(bool b) {
		return (b ? 1 : 0);
	}
	public static bool IntToBool(int i) {
		return (i != 0);
	}
	public static bool GetBit(int i, byte pos) {
		// Subtraction binds tighter than shift, so this tests 1 << (pos-1); positions are 1-based,
		// so pos 1 is the lowest bit.
		return ((i & (1 << pos-1)) != 0);
	}
	public static float GetClassSpeedFactor() {
		return classSpeedArray[(byte)RaceClass];
	}
	public static string GetClassName() {
		return classNameArray[(byte)RaceClass];
	}
	public static string GetClassName(Classes c) {
		return classNameArray[(byte)c];
	}
	public static bool GetClassIsMirror() {
		return classIsMirror[(byte)RaceClass];
	}
	public static string GetCourseSelectionModeName() {
		return courseSelectModeNameArray[(byte)CourseSelectMode];
	}
	public static string GetItemModeName() {
		return itemModeNameArray[(byte)ItemMode];
	}
	public static string GetCPUDifficultyName() {
		// Index 0 reads None when CPUs are off; otherwise difficulty 0 maps to index 1.
		return aiDifficultyNameArray[cpusEnabled ? cpuDifficulty+1 : 0];
	}
	public static void UpdateResolution() {
		if(!Application.isMobilePlatform) {
			Resolution[] rs = Screen.resolutions;
			// Clamps the saved index in case the display offers fewer resolutions than when it was
			// saved.
			curresID = Mathf.Clamp(curresID, 0, rs.Length-1);
			// Desktop builds and fullscreen web builds use the chosen resolution; a windowed web
			// build stays at 1280×720.
			if((Application.isWebPlayer && Screen.fullScreen) || !Application.isWebPlayer)
				Screen.SetResolution(rs[curresID].width, rs[curresID].height, Screen.fullScreen);
			else if(Application.isWebPlayer && !Screen.fullScreen)
				Screen.SetResolution(1280, 720, false);
		} else {
            Resolution curre = Screen.currentResolution;
            // On mobile, screens taller than 720 are halved and fullscreen; smaller ones only
            // switch to fullscreen.
            if (curre.height > 720)
            {
                Resolution curre2 = Screen.currentResolution;
                Screen.SetResolution(curre2.width / 2, Screen.currentResolution.height / 2, true);
            }
            else
            {
                Screen.fullScreen = true;
            }
        }
	}
    
    
	static public void EnterFullscreen() {
		if(Application.isEditor || Application.isMobilePlatform)
			return;
		if(Application.isWebPlayer) {
			Resolution curre = Screen.currentResolution;
			// On web, displays 1440 or more pixels tall go fullscreen at half their size, others
			// at full size.
			if(curre.height >= 1440)
			{
				Resolution curre2 = Screen.currentResolution;
				Screen.SetResolution(curre2.width/2, Screen.currentResolution.height/2, true);
			}
			else
			{
				Resolution curre3 = Screen.currentResolution;
				Screen.SetResolution(curre3.width,Screen.currentResolution.height, true);
			}
		} else
			Screen.SetResolution(Screen.width, Screen.height, true);
		if(Application.isWebPlayer)
			GUIController.canchangequality = false;
	}
	
	static public void ExitFullscreen() {
		if(Application.isEditor || Application.isMobilePlatform)
			return;
		// Returns to a window at the saved resolution, or at 1280×720 on web.
		Screen.SetResolution(!Application.isWebPlayer ? Screen.resolutions[curresID].width : 1280, 
							 !Application.isWebPlayer ? Screen.resolutions[curresID].height : 720, false);
		if(Application.isWebPlayer)
			GUIController.canchangequality = false;
	}
}
