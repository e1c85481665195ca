using UnityEngine;

/// <summary>
/// The master object's screen overlay: the fade to black and, during a race, the minimap. Also
/// keeps the timers that the race screens wait on.
/// </summary>
public class GUIController : MonoBehaviour {
	public static bool drawSpeedo = false;
	public static bool metric = true;
	public static bool useVSync = true;
	public static bool fpsCounter = false;
	public static bool canchangequality = true;

	public GUIStyle mainStyle;
	public Font[] font = new Font[2];
	public Texture2D[] pTokens = new Texture2D[8];

	/// <summary>
	/// Seconds since each local player finished. A slot with no local player counts from the start
	/// of the race.
	/// </summary>
	[System.NonSerialized] public float[] timeFinished = new float[4];
	[System.NonSerialized] public float animationTimer = 0;
	[System.NonSerialized] public float fadeBlack = 0;
	bool touchPauseHeld = false;

	void Update() {
		// Screen animations keep running while the game is paused.
		animationTimer += Time.unscaledDeltaTime;

		// A press of a pause key or of the touch pause button pauses or resumes the race.
		bool pausePressed = Input.GetKeyDown(LKInput.Pause) || Input.GetKeyDown(LKInput.PauseAlt) || (TouchControls.btn_pause && !touchPauseHeld);
		touchPauseHeld = TouchControls.btn_pause;
		if(pausePressed && GameController.inRace && !GameController.raceOver) {
			if(GameController.paused) GameController.Unpause();
			else GameController.Pause();
		}

		if(GameController.inRace)
			for(int i = 0; i < 4; i++) {
				GameObject car = GameController.racer[Client.localPlayerIDs[i]].car;
				if(i >= GameController.humanPlayers || (car != null && car.GetComponent<KartController>().finished))
					timeFinished[i] += Time.deltaTime;
			}
	}

	void OnGUI() {
		// The minimap waits for the track scene, which loads after inRace is set.
		if(GameController.inRace && !GameController.changingScenes && MinimapDrawer.drawMinimap)
			GetComponent<MinimapDrawer>().DrawMinimap();

		if(fadeBlack > 0) {
			GUI.color = new Color(0, 0, 0, fadeBlack);
			GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), mainStyle.normal.background);
			GUI.color = Color.white;
		}
	}
}
