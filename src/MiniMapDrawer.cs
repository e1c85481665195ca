/*
 * Draws the track map and a marker for each kart using the immediate-mode GUI.
 * UpdateKartControllers caches karts in a static array indexed by playerID. DrawMinimap must be
 * called during a GUI pass; it reads that cache along with GameController state to place, size and
 * fade each icon.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(GUIController))]
public class MinimapDrawer : MonoBehaviour {
	public static bool drawMinimap = true;

	public Texture2D[] charIcons = new Texture2D[9];
	public Texture2D[] placeNumbers = new Texture2D[8];
	public TrackMap[] trackMaps = new TrackMap[16];

	private static KartController[] kcs = new KartController[8];

	/// <summary>
	/// Fills slots by playerID. Slots without a kart stay null, and a playerID of 8 or more
	/// would overflow the array.
	/// </summary>
	public static void UpdateKartControllers() {
		kcs = new KartController[8];

		for(int q = 0; q < 8; q++) {
			foreach(KartController kc in GameObject.FindObjectsOfType<KartController>())
				if(kc.playerID == q) kcs[q] = kc;
		}
	}

	void OnGUI()  {
	}

	public void DrawMinimap() {
		int trackID;
		Scene s = SceneManager.GetActiveScene();
		// The track number is the scene build index minus 4, wrapped by the trackMaps length to
		// pick a map.
		trackID = s.buildIndex - 4;
		int size = Screen.height;
		int width = Screen.width;
		Vector2 position;
		Vector2 mapSize = new Vector2(size / 2, size / 2);
		byte players;

		// Sizes scale with screen height. With one player at 1280×720, the map is 360 px square at
		// (875, 144), near the top right. Two players get a third-height map on the right, and
		// more players get a centred one.
		switch(players = GameController.humanPlayers) {
		case 1: position = new Vector2(width - size / 2 - size / 16 , size / 5); break;
		case 2: position = new Vector2(width - size / 3 - size / 16, size / 2 - size / 64);
			    mapSize = new Vector2(size / 3, size / 3); break;
		default:position = new Vector2(width / 2 - size / 6, size / 2 - size / 64);
			    mapSize = new Vector2(size / 3, size / 3); break;
		}

		GUI.color = Color.white;
		GUI.DrawTexture(new Rect((int)position.x, (int)position.y, (int)mapSize.x, (int)mapSize.y),
		                trackMaps[trackID % trackMaps.Length].map);
		
		// Walks playerIDs from 7 down to 0, so lower IDs are drawn last and appear on top.
		for(int q = 7; q >= 0; q--) {
			if(kcs[q] != null) {
				// World x and z are normalised against the map's bounds and clamped to 0..1. The z
				// value is flipped because GUI y grows downward.
				Vector2 kartpos = new Vector2(Mathf.Clamp01((kcs[q].transform.position.x - trackMaps[trackID % trackMaps.Length].bounds.x)
			                                       / trackMaps[trackID % trackMaps.Length].bounds.width),
			                              Mathf.Clamp01(1.0f - (kcs[q].transform.position.z - trackMaps[trackID % trackMaps.Length].bounds.y)
			                                       / trackMaps[trackID % trackMaps.Length].bounds.height));
				kartpos.Scale(mapSize);
				kartpos += position;
				// Humans get a radius of size/24, unfinished AI size/32, and finished AI size/48;
				// at 720 px height that is 30, 22 and 15 px.
				int rad = size / (!kcs[q].movement.AIControlled ? 24 : (!kcs[q].finished ? 32 : 48));

				// Icons fade to 70% opacity while the kart's disabledTime is at least 0.05.
				GUI.color = new Color (1f, 1f, 1f, kcs[q].movement.disabledTime >= 0.05f ? 0.7f : 1f);
				GUI.DrawTexture(new Rect((int)kartpos.x - rad, (int)kartpos.y - rad, 2*rad, 2*rad),
				                charIcons[kcs[q].characterID % charIcons.Length]);
				// A place number is overlaid for finished karts and for the leader, except in Time
				// Trials. place is 1-based here.
				if((kcs[q].finished || kcs[q].place == 1) && GameController.GameMode != GameController.GameModes.TimeTrials)
					GUI.DrawTexture(new Rect((int)kartpos.x - rad, (int)kartpos.y - rad, rad, rad), placeNumbers[kcs[q].place-1]);
				// A racer name containing "(" adds that slot's player token over the icon.
				if(GameController.racer[q].getRacerName(GameController.racer, q).Contains("("))
					GUI.DrawTexture(new Rect((int)kartpos.x - rad / 2, (int)kartpos.y - rad / 2, rad, rad),
					                GetComponent<GUIController>().pTokens[q]);
			} 
		}
		GUI.color = Color.white;
	}

	[Serializable]
	public struct TrackMap {
		public Texture2D map;
		public Rect bounds;
	}
}
