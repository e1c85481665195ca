using UnityEngine;

/// <summary>
/// The track's start and clock, on the camera tagged "TrackCamera". It counts the track and spawns
/// the karts, shows the intro, starts the countdown at 12 s and the race at 15 s.
/// </summary>
public class TrackCameraBehavior : MonoBehaviour {
	[System.NonSerialized] public float timePassed = 0;
	[System.NonSerialized] public bool someoneOnFinalLap = false;

	void Start() {
		// The counts must be set before any kart starts, since KartController.Start reads them.
		GameController.MasterGC.RecountCheckpoints();
		FindObjectOfType<startingPositionsController>().InitCars();
		SetCam(true);
		if(GameController.musicEnabled)
			GetComponent<AudioSource>().Play();
	}

	void Update() {
		float before = timePassed;
		timePassed += Time.deltaTime;

		// The intro fades the track in; GameController fades in only the menu scenes.
		if(!GameController.changingScenes) {
			GUIController gui = GameController.Master.GetComponent<GUIController>();
			gui.fadeBlack = Mathf.Max(0, gui.fadeBlack - Time.deltaTime);
		}

		// The karts' own cameras come on during the countdown (KartController).
		if(before < 12 && timePassed >= 12) {
			GameController.GUIMode = GameController.GUIModes.Countdown;
			foreach(KartController kc in FindObjectsOfType<KartController>())
				kc.activated = true;
			SetCam(false);
		}
		if(before < 15 && timePassed >= 15) {
			GameController.GUIMode = GameController.GUIModes.InRace;
			foreach(KartController kc in FindObjectsOfType<KartController>())
				kc.racing = true;
		}
	}

	public void SetCam(bool on) {
		GetComponent<Camera>().enabled = on;
	}
}
