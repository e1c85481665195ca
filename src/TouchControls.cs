/*
 * Turns screen touches into static button flags, which LKInput.GetKey reads for a Touchscreen
 * scheme, and draws the on-screen pads. Update clears every flag and then sets those under current
 * touches, so a lifted finger releases its button on the same frame. OnGUI recomputes the pad
 * layout from the screen size. Update hit-tests against the last values, starting from the
 * 1280×720 defaults.
 */
using UnityEngine;

/// <summary>
/// Touch controls. Used for iOS and Android
/// </summary>
public class TouchControls : MonoBehaviour {
	public static bool useTouchControls = false; // Enable/Disable
	private const bool TOUCHDEBUG = false;

	public static bool btn_item;
	public static bool btn_drift;
	public static bool btn_behind;
	public static bool btn_pause;
	public static bool btn_accel;
	public static bool btn_decel;
	public static bool btn_up;
	public static bool btn_down;
	public static bool btn_left;
	public static bool btn_right;

	public Texture[] touchControlImages = new Texture[3];

	private int w = 1280, h = 720;
	private int margin = 11; // Margin = height/64
	private int size = 480; // Size = height/2

	void Start ()  {
		// Only on a mobile platform with touch support does this enable itself and switch
		// Keyboard1 to Touchscreen, which keeps the K1 prefs prefix.
		if(!Application.isMobilePlatform || !Input.touchSupported) return;
		useTouchControls = true;
		LKInput.Keyboard1.name = "Touchscreen";
		LKInput.Keyboard1.type = LKInput.ControlType.Touchscreen;
	}

	void Update ()  {
		btn_item = false;
		btn_drift = false;
		btn_behind = false;
		btn_pause = false;
		btn_accel = false;
		btn_decel = false;
		btn_up = false;
		btn_down = false;
		btn_left = false;
		btn_right = false;

		if(!Input.touchSupported || !useTouchControls) return;

		Touch[] touches = Input.touches;

		foreach(Touch t in touches) {
			// Touch y is measured from the bottom of the screen, so it is flipped to match GUI
			// coordinates.
			Vector2 pos = new Vector2(t.position.x, Screen.height - t.position.y);

			if(pos.x <= margin + size && pos.x >= margin && pos.y >= h - size - margin && pos.y <=  h - margin) { // Left control
				// d1 is the touch position as a 0..1 fraction of the pad. The centre sets no
				// direction, and touches near the corners set two flags at once.
				Vector2 d1 = new Vector2((pos.x - margin) / size, (pos.y - (h - size - margin)) / size);
				if(d1.x <= 160f/470f) btn_left = true;
				if(d1.x >= 310f/470f) btn_right = true;
				if(d1.y <= 127f/410f) btn_up = true;
				if(d1.y >= 283f/410f) btn_down = true;
			}
		
			if(pos.x <= w - margin && pos.x >= w - size - margin && pos.y <= h - margin && pos.y >= h - size - margin) { // Right control
				Vector2 d2 = new Vector2((pos.x - (w - size - margin)) / size, (pos.y - (h - size - margin)) / size);
				// Acceleration covers all of the right pad except its leftmost strip, so a touch
				// on the drift third also accelerates.
				if(d2.x <= 140f/480f) btn_decel         = true;
				else                  btn_accel         = true;
				if(d2.x >= 0.6666666f) btn_drift        = true;
				if(d2.y <= 116f/410f) btn_item          = true;
				if(d2.y >= 304f/410f) btn_behind        = true;
			}

			if(pos.x <= w - margin && pos.x >= w - h/4 - margin && pos.y >= margin && pos.y <= margin + h/4) { // Pause button
				btn_pause = true;
			}
		}
	}

	void OnGUI()  {
		// The negative depth draws these pads over GUI elements that have a higher depth.
		GUI.depth = -11;
		if(!Input.touchSupported || !useTouchControls) return;
		w = Screen.width;
		h = Screen.height;
		margin = h / 64;
		size = h / 2;
		
		GUI.color = new Color(1, 1, 1, 0.15f);
		GUI.DrawTexture(new Rect(margin, h - size - margin, size, size), touchControlImages[0]); // Left stick
		GUI.DrawTexture(new Rect(w - size - margin, h - size - margin, size, size), touchControlImages[1]); // Right buttons
		GUI.DrawTexture(new Rect(w - h/4 - margin, margin, h/4, h/4), touchControlImages[2]); // Pause button
	}
}
