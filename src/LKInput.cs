/*
 * Keeps six static control schemes (two keyboard, four joystick), loads and saves their key
 * bindings through PlayerPrefs, and turns held keys into smoothed axis values each frame. Start
 * fills ControlSchemes from the static instances and then calls Load, so Save, Update, OnGUI and
 * GetKey all depend on Start having run first. Update writes horizontal and vertical for the two
 * keyboard schemes and throttle for every scheme. GetKey answers for each scheme either from its
 * bound KeyCode or, for a Touchscreen scheme, from the TouchControls flags. The static Get helpers
 * return the first key or joystick button pressed this frame.
 */
using UnityEngine;

public class LKInput : MonoBehaviour {
	/// <summary>
	/// Keys which determine how the kart works
	/// </summary>
	public enum LKKeys : byte {
		Accelerate = 0,
		Decelerate,
		Left,
		Right,
		Up,
		Down,
		Drift,
		Item,
		LookBehind,
	}

	private static string prefsKeyPrefix = "LK8KYBDSm";

	/// <summary>
	/// One suffix per LKKeys value, in the same order. A full key is prefsKeyPrefix, then the
	/// scheme prefix, then "c", then the suffix, so Keyboard2's drift binding is stored under
	/// prefsKeyPrefix + "K2c6drift".
	/// </summary>
	private static string[] prefsKeySuffixes = new string[] { "0accel", "1decel", "2left", "3right", "4up", "5down", "6drift", "7item", "8behnd" };

	/// <summary>
	/// Menu keys shared by all schemes, loaded and saved beside them under keys starting with "U".
	/// </summary>
	public static KeyCode Pause;
	public static KeyCode PauseAlt;
	public static KeyCode Back;
	public static KeyCode BackAlt;

	/// <summary>
	/// Null until Start runs; entries 0 and 1 must be the keyboard schemes, because Update smooths
	/// steering only for those indexes.
	/// </summary>
	public static ControlScheme[] ControlSchemes;
	
	// Control schemes
	public static ControlScheme Keyboard1 = new ControlScheme("Keyboard", false, ControlType.Keyboard1);
	/// <summary>
	/// Both keyboard schemes share a display name. TouchControls.Start may rename Keyboard1 and
	/// change its type at runtime.
	/// </summary>
	public static ControlScheme Keyboard2 = new ControlScheme("Keyboard", false, ControlType.Keyboard2);
	public static ControlScheme Joystick1 = new ControlScheme("Joystick 1", true, ControlType.Joystick1);
	public static ControlScheme Joystick2 = new ControlScheme("Joystick 2", true, ControlType.Joystick2);
	public static ControlScheme Joystick3 = new ControlScheme("Joystick 3", true, ControlType.Joystick3);
	public static ControlScheme Joystick4 = new ControlScheme("Joystick 4", true, ControlType.Joystick4);

	/// <summary>
	/// A keyboard and joystick configuration.
	/// </summary>
	public class ControlScheme {
		public string name = string.Empty;
		public bool joystick = false;
		public ControlType type = ControlType.Keyboard1;
		
		public KeyCode accelerate;
		public KeyCode decelerate;
		public KeyCode left;
		public KeyCode right;
		public KeyCode up;
		public KeyCode down;
		public KeyCode drift;
		public KeyCode item;
		public KeyCode lookbehind;

		/// <summary>
		/// Smoothed values written by LKInput.Update. Horizontal and vertical are updated only for
		/// the keyboard schemes, while joystick schemes read real axes instead.
		/// </summary>
		public float horizontal = 0f;
		public float vertical = 0f;
		public float throttle = 0f;

		public ControlScheme(string name , bool joystick, ControlType type) {
			this.name = name;
			this.joystick = joystick;
			this.type = type;
		}
		
		/// <summary>
		/// Writes each binding without calling PlayerPrefs.Save; LKInput.Save flushes the writes
		/// afterward.
		/// </summary>
		public void SetPrefs() {
			LKInput.SetKeycode(GetPrefix(type) + "c" + prefsKeySuffixes[0], accelerate);
			LKInput.SetKeycode(GetPrefix(type) + "c" + prefsKeySuffixes[1], decelerate);
			LKInput.SetKeycode(GetPrefix(type) + "c" + prefsKeySuffixes[2], left);
			LKInput.SetKeycode(GetPrefix(type) + "c" + prefsKeySuffixes[3], right);
			LKInput.SetKeycode(GetPrefix(type) + "c" + prefsKeySuffixes[4], up);
			LKInput.SetKeycode(GetPrefix(type) + "c" + prefsKeySuffixes[5], down);
			LKInput.SetKeycode(GetPrefix(type) + "c" + prefsKeySuffixes[6], drift);
			LKInput.SetKeycode(GetPrefix(type) + "c" + prefsKeySuffixes[7], item);
			LKInput.SetKeycode(GetPrefix(type) + "c" + prefsKeySuffixes[8], lookbehind);
		}

		/// <summary>
		/// Each binding falls back to its matching default when no PlayerPrefs entry exists for its
		/// key.
		/// </summary>
		public void GetFromPrefs(KeyCode defaccelerate, KeyCode defdecelerate, KeyCode defleft, KeyCode defright, KeyCode defup, KeyCode defdown, KeyCode defdrift, KeyCode defitem, KeyCode deflookbehind) {
			accelerate = LKInput.GetKeycode(GetPrefix(type) + "c" + prefsKeySuffixes[0], defaccelerate);
			decelerate = LKInput.GetKeycode(GetPrefix(type) + "c" + prefsKeySuffixes[1], defdecelerate);
			left = LKInput.GetKeycode(GetPrefix(type) + "c" + prefsKeySuffixes[2], defleft);
			right = LKInput.GetKeycode(GetPrefix(type) + "c" + prefsKeySuffixes[3], defright);
			up = LKInput.GetKeycode(GetPrefix(type) + "c" + prefsKeySuffixes[4], defup);
			down = LKInput.GetKeycode(GetPrefix(type) + "c" + prefsKeySuffixes[5], defdown);
			drift = LKInput.GetKeycode(GetPrefix(type) + "c" + prefsKeySuffixes[6], defdrift);
			item = LKInput.GetKeycode(GetPrefix(type) + "c" + prefsKeySuffixes[7], defitem);
			lookbehind = LKInput.GetKeycode(GetPrefix(type) + "c" + prefsKeySuffixes[8], deflookbehind);
		}
		
		/// <summary>
		/// Changes only the in-memory bindings; SetPrefs or LKInput.Save is needed to persist them.
		/// </summary>
		public void Reset(KeyCode defaccelerate, KeyCode defdecelerate, KeyCode defleft, KeyCode defright, KeyCode defup, KeyCode defdown, KeyCode defdrift, KeyCode defitem, KeyCode deflookbehind) {
			accelerate = defaccelerate;
			decelerate = defdecelerate;
			left = defleft;
			right = defright;
			up = defup;
			down = defdown;
			drift = defdrift;
			item = defitem;
			lookbehind = deflookbehind;
		}
		
		/// <summary>
		/// The index follows LKKeys order. An index outside 0–8 reads as 0 (KeyCode.None), and
		/// writes to it are ignored.
		/// </summary>
		public KeyCode this[int index] {
			get {
				switch(index) {
				case 0: return accelerate;
				case 1: return decelerate;
				case 2: return left;
				case 3: return right;
				case 4: return up;
				case 5: return down;
				case 6: return drift;
				case 7: return item;
				case 8: return lookbehind;
				default: return 0;
				}
			}
			set {
				switch(index) {
				case 0: accelerate = value; break;
				case 1: decelerate = value; break;
				case 2: left = value; break;
				case 3: right = value; break;
				case 4: up = value; break;
				case 5: down = value; break;
				case 6: drift = value; break;
				case 7: item = value; break;
				case 8: lookbehind = value; break;
				default: break;
				}
			}
		}
		
		/// <summary>
		/// Keyboard keys show their enum name in upper case. Joystick buttons show their number
		/// within one stick: the offset from JoystickButton0 is taken modulo 20, so
		/// Joystick2Button3 shows as BUTTON 3.
		/// </summary>
		public string ToString(int index) {
			KeyCode k = this[index];
			return (k < KeyCode.JoystickButton0) ? k.ToString().ToUpper() : "BUTTON " + ((int)k - (int)KeyCode.JoystickButton0) % 20;
		}

		public float GetHorizontalAxis() {
			// Joystick schemes read the Unity axis named after their stick number. Joystick1's
			// type value is 2, which gives "Horizontal Joystick 1".
			return !joystick ? horizontal : Input.GetAxis(string.Format("Horizontal Joystick {0}", (int)type - 1));
		}

		public float GetVerticalAxis() {
			return !joystick ? vertical : Input.GetAxis(string.Format("Vertical Joystick {0}", (int)type - 1));
		}
		
		public float GetThrottleAxis() {
			return throttle;
		}
	}
	
	/// <summary>
	/// Each joystick value sits one above its stick number, which the axis names in
	/// GetHorizontalAxis and GetVerticalAxis rely on.
	/// </summary>
	public enum ControlType : byte {
		Keyboard1 = 0,
		Keyboard2 = 1,
		Joystick1 = 2,
		Joystick2 = 3,
		Joystick3 = 4,
		Joystick4 = 5,
		Touchscreen = 255
	};

	/// <summary>
	/// The prefix for the current control scheme. 
	/// Used when checking PlayerPrefs
	/// </summary>
	public static string GetPrefix(ControlType ct) {
		// Touchscreen shares Keyboard1's prefix, so a touchscreen scheme reads and writes the same
		// stored bindings. Any other value logs an error and returns "?".
		switch(ct) {
		case ControlType.Keyboard1:
		case ControlType.Touchscreen: return "K1";
		case ControlType.Keyboard2: return "K2";
		case ControlType.Joystick1: return "J1";
		case ControlType.Joystick2: return "J2";
		case ControlType.Joystick3: return "J3";
		case ControlType.Joystick4: return "J4";
		default: Debug.LogError("Invalid ControlType value!"); return "?";
		}
	}
	
	/// <summary>
	/// Joystick schemes get 0 (KeyCode.None) as the default for all four direction keys.
	/// </summary>
	public static void Load() {
		LKInput.Keyboard1.GetFromPrefs(KeyCode.W, KeyCode.S, KeyCode.A, KeyCode.D, KeyCode.W, KeyCode.S, KeyCode.Space, KeyCode.LeftShift, KeyCode.Q);
		LKInput.Keyboard2.GetFromPrefs(KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.Return, KeyCode.RightShift, KeyCode.RightControl);
		LKInput.Joystick1.GetFromPrefs(KeyCode.Joystick1Button0, KeyCode.Joystick1Button1, 0, 0, 0, 0, KeyCode.Joystick1Button5, KeyCode.Joystick1Button4, KeyCode.Joystick1Button3);
		LKInput.Joystick2.GetFromPrefs(KeyCode.Joystick2Button0, KeyCode.Joystick2Button1, 0, 0, 0, 0, KeyCode.Joystick2Button5, KeyCode.Joystick2Button4, KeyCode.Joystick2Button3);
		LKInput.Joystick3.GetFromPrefs(KeyCode.Joystick3Button0, KeyCode.Joystick3Button1, 0, 0, 0, 0, KeyCode.Joystick3Button5, KeyCode.Joystick3Button4, KeyCode.Joystick3Button3);
		LKInput.Joystick4.GetFromPrefs(KeyCode.Joystick4Button0, KeyCode.Joystick4Button1, 0, 0, 0, 0, KeyCode.Joystick4Button5, KeyCode.Joystick4Button4, KeyCode.Joystick4Button3);
		Pause = GetKeycode("Uc0pause", KeyCode.Escape);
		PauseAlt = GetKeycode("Uc1pause2", KeyCode.JoystickButton7);
		Back = GetKeycode("Uc2back", KeyCode.Backspace);
		BackAlt = GetKeycode("Uc3back2", KeyCode.JoystickButton1);
	}
	
	public static void Save() {
		// Saves every scheme in ControlSchemes, so this requires Start to have filled that array.
		for(int i = 0; i < LKInput.ControlSchemes.Length; i++) {
			ControlSchemes[i].SetPrefs();
		}
		SetKeycode("Uc0pause", Pause);
		SetKeycode("Uc1pause2", PauseAlt);
		SetKeycode("Uc2back", Back);
		SetKeycode("Uc3back2", BackAlt);
		// Writes out all the pending SetInt changes above in one step.
		PlayerPrefs.Save();
	}
	
	private static void SetKeycode(string key, KeyCode code) {
		PlayerPrefs.SetInt(LKInput.prefsKeyPrefix + key, (int)code);
	}
	
	private static KeyCode GetKeycode(string key, KeyCode defValue) {
		// The stored int is cast back to KeyCode without any check; a missing key returns
		// defValue.
		return (KeyCode)PlayerPrefs.GetInt(LKInput.prefsKeyPrefix + key, (int)defValue);
	}

	/// <summary>
	/// Maps a digit key to a joystick button code. Alpha digits and Keypad digits both give 0–9,
	/// because the modulo by the gap between the two digit rows strips the keypad offset; for
	/// example, Keypad5 and Alpha5 both give 5. Holding shift adds 10, covering buttons 10–19. For
	/// joystick 1 a further 20 is added, so shift+Keypad5 becomes JoystickButton0 + 35. Any key
	/// that is not a digit returns None.
	/// </summary>
	public static KeyCode ConvertNumToJoystick(ref Event cur, KeyCode number, int joystick) {
		int bn = -1;
		int output = (int)KeyCode.JoystickButton0;
		if(((int)number >= (int)KeyCode.Keypad0 && (int)number < (int)KeyCode.Keypad0 + 10) ||
		   ((int)number >= (int)KeyCode.Alpha0 && (int)number < (int)KeyCode.Alpha0 + 10))
			bn = ((int)number - (int)KeyCode.Alpha0) % ((int)KeyCode.Keypad0 - (int)KeyCode.Alpha0) + (cur.shift ? 10 : 0);
		else return KeyCode.None;

		// Each stick owns a block of 20 button codes after JoystickButton0, so joystick 0 is the
		// block for any stick.
		output = (int)KeyCode.JoystickButton0 + bn + 20 * joystick;
		return (KeyCode)output;
	}

	public static KeyCode GetJoystickButton(int joystick) {
		KeyCode codeEnum = KeyCode.None;
		
		// Checks the stick's 20 buttons in order and returns the first one pressed this frame, or
		// None.
		for(int q = 0; q < 20; q++) {

			KeyCode i = (KeyCode)(KeyCode.JoystickButton0 + 20 * joystick + q);
			if(Input.GetKeyDown(i)) {
				codeEnum = i;
				break;
			}
		}
		
		return codeEnum;
	}
	
	public static KeyCode GetAnyKey() {
		KeyCode codePress = KeyCode.None;
		
		// Scans KeyCode values 8 through 329 in ascending order and returns the lowest one pressed
		// this frame, or None if nothing in that range was pressed.
		for(int m = 8; m < 330; m++) {
			if(Input.GetKeyDown((KeyCode)m)) {
				codePress = (KeyCode)m;
				break;
			}
		}
		
		return codePress;
	}

	void Start ()  {
		LKInput.ControlSchemes = new ControlScheme[] {
			LKInput.Keyboard1,
			LKInput.Keyboard2,
			LKInput.Joystick1,
			LKInput.Joystick2,
			LKInput.Joystick3,
			LKInput.Joystick4
		};
		// Load runs right after the array is built, so every scheme has its bindings before Update
		// reads them.
		Load();
	}

	void Update ()  {
		for(int i = 0; i < LKInput.ControlSchemes.Length; i++) {
			
			// Only the two keyboard schemes get smoothed steering; joystick schemes read real axes
			// in GetHorizontalAxis and GetVerticalAxis.
			if(i < 2) { // Keyboard controls
				// Holding Left and Right together cancels to 0. The blend rate is 8 per second
				// while a direction is held and 64 while none is. At 60 fps, t is about 0.13 per
				// frame while steering and about 1.07 on release; Mathf.Lerp clamps that to 1, so
				// steering snaps straight back to centre.
				LKInput.ControlSchemes[i].horizontal = Mathf.Lerp(LKInput.ControlSchemes[i].horizontal, 
					     (LKInput.GetKey(i, LKKeys.Left) ? -1f : 0f) + (LKInput.GetKey(i, LKKeys.Right) ? 1f : 0f),
					     Time.unscaledDeltaTime * 8f * ((LKInput.GetKey(i, LKKeys.Right) || LKInput.GetKey(i, LKKeys.Left)) ? 1f : 8f));
				// Down counts as -3 and Up as +1, clamped to -1..1, so holding both still gives -1
				// and Down wins. At a rate of 100 per second, t reaches 1 at any frame rate below
				// 100 fps, so the value follows the keys almost at once.
				LKInput.ControlSchemes[i].vertical = Mathf.Lerp(LKInput.ControlSchemes[i].vertical, 
					     Mathf.Clamp((LKInput.GetKey(i, LKKeys.Down) ? -3f : 0f) + (LKInput.GetKey(i, LKKeys.Up) ? 1f : 0f), -1, 1),
					     Time.unscaledDeltaTime * 100f);
			}

			// Holding Accelerate and Decelerate together gives 0. Scenes with a build index of 4
			// or above blend at 3 per second, about 0.05 per frame at 60 fps. Lower indexes blend
			// ten times faster. MinimapDrawer treats this same index minus 4 as the track number.
			LKInput.ControlSchemes[i].throttle = Mathf.Lerp(LKInput.ControlSchemes[i].throttle, 
				 (LKInput.GetKey(i, LKKeys.Decelerate) ? -1f : 0f) + (LKInput.GetKey(i, LKKeys.Accelerate) ? 1f : 0f),
					Time.unscaledDeltaTime * 3f * (UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex >= 4 ? 1f : 10f));
		}
	}

	void OnGUI() {
		// A debug panel for each scheme appears only while P and Backslash are both held; each box
		// sits 110 pixels to the right of the previous one.
		if(Input.GetKey(KeyCode.P) && Input.GetKey(KeyCode.Backslash)) {
			for(int i = 0; i < LKInput.ControlSchemes.Length; i++) {
				GUI.Box(new Rect(10 + (110 * i), 100, 100, 100),
					"DEBUG CONTROLS\n " + ControlSchemes[i].name +
					"\nHorizontal: " + ControlSchemes[i].GetHorizontalAxis() +
					"\nVertical: " + ControlSchemes[i].GetVerticalAxis() +
					"\nThrottle: " + ControlSchemes[i].GetThrottleAxis() +
					"\n");
			}
		}
	}
	
	public static bool GetKey(int ID, LKKeys k) {
		// Schemes that are not touch-based look up the bound KeyCode through the indexer, using
		// the LKKeys value. ID must be a valid ControlSchemes index.
		if(ControlSchemes[ID].type != ControlType.Touchscreen)
			return Input.GetKey(ControlSchemes[ID][(byte)k]);

		switch(k) {
		case LKKeys.Accelerate:  return TouchControls.btn_accel;
		case LKKeys.Decelerate:  return TouchControls.btn_decel;
		case LKKeys.Left:        return TouchControls.btn_left;
		case LKKeys.Right:       return TouchControls.btn_right;
		case LKKeys.Up:          return TouchControls.btn_up;
		case LKKeys.Down:        return TouchControls.btn_down;
		case LKKeys.Drift:       return TouchControls.btn_drift;
		case LKKeys.Item:        return TouchControls.btn_item;
		case LKKeys.LookBehind:  return TouchControls.btn_behind;
		default: return false;
		}
	}
}
