/*
 * Checks the options layer: preference save and load, key and joystick bindings, touch controls,
 * pause, screen resolution rules and sound routing. It works mostly through statics of
 * GameController, GUIController, MinimapDrawer, LKInput and TouchControls, imported with using
 * static. Tests set values, save them to PlayerPrefs, boot again and compare, or feed Input.held,
 * Input.axes and Input.touches and step frames. Game.Boot does not reset some of these statics, so
 * Dispose puts them back after each test.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Key = UnityEngine.KeyCode;
using static GameController;
using static GUIController;
using static MinimapDrawer;
using static LKInput;
using static TouchControls;

/// <summary>
/// xUnit makes a new instance for each test and calls Dispose after it, so the restore runs after
/// every test.
/// </summary>
public class OptionsInputTests : System.IDisposable {
    // Statics that Game.Boot keeps.
    public void Dispose() {
        // The touch tests rename Keyboard1 to Touchscreen, the web-player screen case clears
        // canchangequality, and the screen tests change currentResolution. These three lines undo
        // those changes.
        Keyboard1.name = "Keyboard";
        canchangequality = true;
        Screen.currentResolution = new Resolution { width = 1920, height = 1080 };
    }

    [Fact]
    public void OptionsBindingsAndBestTimesSurviveARestart() {
        Game.Boot();
        musicEnabled = drawMinimap = false;
        mute = true;
        curresID = 0;
        Keyboard2.item = Key.X;
        LKInput.Pause = Key.P;
        BackAlt = Key.B;
        bestTimes[3, 0] = 61.5f;
        bestTimes[3, 1] = 20.25f;
        SaveBestLapTimes();
        SavePrefs();
        // The binding is stored as the KeyCode's numeric value.
        Assert.Equal((int)Key.X, PlayerPrefs.GetInt("LK8KYBDSmK2c7item", 0));
        Engine.Quit();

        // Erasing brings back the defaults; the restart reads the file written on quitting.
        EraseData();
        // These are the defaults: music on, not muted, minimap on, resolution index 1, item key
        // RightShift, pause key Escape and best time 0.
        Assert.Equal((true, false, true, 1, Key.RightShift, Key.Escape, 0f), (musicEnabled, mute, drawMinimap, curresID, Keyboard2.item, LKInput.Pause, bestTimes[3, 0]));

        Game.Boot(keepPrefs: true);
        Assert.Equal((false, true, false), (musicEnabled, mute, drawMinimap));
        // Keyboard1's accelerate key and Back were never changed, so they come back at their
        // defaults W and Backspace.
        Assert.Equal((0, Key.X, Key.W), (curresID, Keyboard2.item, Keyboard1.accelerate));
        Assert.Equal((Key.P, Key.B, Key.Backspace, 61.5f, 20.25f), (LKInput.Pause, BackAlt, Back, bestTimes[3, 0], bestTimes[3, 1]));
    }

    // The nine flags in the order of their bits.
    static bool[] Flags() => new[] { musicEnabled, mute, drawSpeedo, metric,
        imageEffectsManager.fx_image_enabled, useVSync, fpsCounter, Screen.fullScreen, drawMinimap };

    [Fact]
    public void PrefsBitmaskDefaultsTo297AndRoundTripsEachFlag() {
        Game.Boot();
        // 297 = 256+32+8+1: music, metric, vsync and the minimap.
        Assert.Equal(new[] { true, false, false, true, false, true, false, false, true }, Flags());
        SavePrefs();
        Assert.Equal(297, PlayerPrefs.GetInt("LK8OPtf", 0));
        // Loading each single-bit mask turns on only that flag, and saving writes the same number
        // back. So each flag maps to one bit in both directions.
        for (int bit = 0; bit < 9; bit++) {
            PlayerPrefs.SetInt("LK8OPtf", 1 << bit);
            LoadPrefs();
            Assert.Equal(Enumerable.Range(0, 9).Select(i => i == bit), Flags());
            SavePrefs();
            Assert.Equal(1 << bit, PlayerPrefs.GetInt("LK8OPtf", 0));
        }
    }

    [Fact]
    public void InputHelpersSmoothKeysReadJoysticksAndFindPressedButtons() {
        // Every entry starts false, so the later assert shows that Boot and the frames set only
        // the entries for the pads named.
        joystickConnected = new bool[4]; // as a new process holds it
        Game.Boot();
        Input.held.UnionWith(new[] { Key.D, Key.W, Key.S, Key.UpArrow });
        Input.axes["Horizontal Joystick 2"] = 0.5f;
        Input.joystickNames = new[] { "pad 1", "pad 2" };
        Game.Run(0.1f);
        Assert.True(Keyboard2.throttle > 0.9f); // ten times faster off the tracks
        Game.Run(1);
        // Down counts as -3, so holding up and down (W and S) gives -1.
        Assert.Equal((1, -1), (Mathf.Round(Keyboard1.horizontal), Mathf.Round(Keyboard1.vertical)));
        Assert.Equal(0.5f, Joystick2.GetHorizontalAxis());
        // Only two joystick names are given, so only the first two entries turn true.
        Assert.Equal(new[] { true, true, false, false }, joystickConnected);

        // Index 7 holds the item key (LeftShift on Keyboard1), and ToString gives its name in
        // capitals. Index 9 holds no binding on Joystick4.
        Assert.Equal((Key.LeftShift, "LEFTSHIFT"), (Keyboard1[7], Keyboard1.ToString(7)));
        Assert.Equal((Key.Joystick4Button5, "BUTTON 5", Key.None), (Joystick4[6], Joystick4.ToString(6), Joystick4[9]));
        // Setting index 8 of Keyboard2 to E makes GetKey(1, LookBehind) true below, so index 8 is
        // the look-behind binding and player 1 is Keyboard2.
        Keyboard2[8] = Key.E;
        Input.held.Clear();
        // Keys are cleared for one frame, so the keys added next are newly down.
        Engine.Frame(Game.Step);
        Input.held.UnionWith(new[] { Key.Joystick2Button4, Key.E, Key.Space, Key.Backslash });
        Assert.True(GetKey(1, LKKeys.LookBehind));
        Assert.Equal((Key.Joystick2Button4, Key.Space), (GetJoystickButton(2), GetAnyKey()));
        Engine.Frame(Game.Step);
        // Only on the frame the key goes down.
        Assert.Equal((Key.None, Key.None), (GetJoystickButton(2), GetAnyKey()));
        // No text is drawn before P is held. Holding P for one frame outside a race draws six
        // labels that start with DEBUG CONTROLS.
        Assert.DoesNotContain(GUI.drawn, d => d.text != null);
        Input.held.Add(Key.P);
        Engine.Frame(Game.Step);
        Assert.Equal(6, GUI.drawn.Count(d => d.text?.StartsWith("DEBUG CONTROLS") == true));

        Input.held.Clear();
        Game.Race();
        Input.held.Add(Key.UpArrow);
        Game.Run(0.1f);
        // In a race the same 0.1 s of UpArrow raises throttle only to between 0.05 and 0.5, the
        // slower rate that the comment at the top of this test contrasts.
        Assert.InRange(Keyboard2.throttle, 0.05f, 0.5f);
    }

    [Fact]
    public void BindingPrefixesAndNumbersToJoystickButtons() {
        // Keyboard1 and 2, Joystick1 to 4, Touchscreen.
        Assert.Equal(new[] { "K1", "K2", "J1", "J2", "J3", "J4", "K1" }, new[] { 0, 1, 2, 3, 4, 5, 255 }.Select(t => GetPrefix((ControlType)t)));
        Event plain = new Event(), shift = new Event { shift = true };
        // The last argument picks the joystick (0 for any), the digit picks the button, and shift
        // adds 10. Alpha9 with shift on joystick 1 gives Joystick1Button19, and Keypad0 with shift
        // on joystick 4 gives Joystick4Button10.
        Assert.Equal(new[] { Key.JoystickButton3, Key.Joystick2Button3, Key.Joystick1Button19, Key.Joystick4Button10 }, new[] {
            ConvertNumToJoystick(ref plain, Key.Alpha3, 0), ConvertNumToJoystick(ref plain, Key.Keypad3, 2),
            ConvertNumToJoystick(ref shift, Key.Alpha9, 1), ConvertNumToJoystick(ref shift, Key.Keypad0, 4) });
        // Codes just outside the digit rows, and a letter.
        foreach (int code in new[] { 47, 58, 255, 266, (int)Key.A })
            Assert.Equal(Key.None, ConvertNumToJoystick(ref shift, (Key)code, 1));
    }

    // Boots again as a touch phone, so that TouchControls.Start sees one.
    static Texture[] BootOnTouchPhone() {
        // Master and MasterGC are cleared before booting again with the mobile flag set. MasterGC
        // is read only after a frame, so the textures come from what that boot assigned.
        Game.Boot();
        Master = null;
        MasterGC = null;
        Application.isMobilePlatform = true;
        Engine.Boot(0);
        Input.touchSupported = true;
        Engine.Frame(Game.Step);
        return MasterGC.GetComponent<TouchControls>().touchControlImages;
    }

    /// <summary>
    /// Single throws unless the texture was drawn exactly once, which is how a pad that is not
    /// drawn fails the test.
    /// </summary>
    static Rect Drawn(Texture t) => GUI.drawn.Single(d => d.texture == t).rect;

    // Touches the drawn pads (fractions across, down) for a frame; gives what is pressed.
    static string Press(params (Rect pad, float x, float y)[] at) {
        // GUI rects measure y down from the top of the screen, while Unity's touch positions
        // measure it up from the bottom, so y is flipped through Screen.height.
        Input.touches = at.Select(a => new Touch { position = new Vector2(a.pad.x + a.x * a.pad.width, Screen.height - a.pad.y - a.y * a.pad.height) }).ToArray();
        Engine.Frame(Game.Step);
        // The flags are listed in the same order as the names split below.
        bool[] on = { btn_left, btn_right, btn_up, btn_down, btn_accel, btn_decel, btn_drift, btn_item, btn_behind, btn_pause };
        return string.Join(" ", "left right up down accel decel drift item behind pause".Split(' ').Where((_, i) => on[i]));
    }

    [Fact]
    public void TouchControlsTakeOverKeyboard1OnATouchPhone() {
        Texture[] pads = BootOnTouchPhone();
        Assert.Equal((ControlType.Touchscreen, "Touchscreen"), (Keyboard1.type, Keyboard1.name));
        Rect left = Drawn(pads[0]), right = Drawn(pads[1]); // fails unless drawn

        Input.held.Add(Key.D); // Keyboard1's own keys no longer count
        // On the right pad, the corner at (0.9, 0.1) falls in both the drift and the item regions,
        // as the next test shows. It also accelerates, which gives the throttle and the two keys
        // asserted.
        Press((left, 0.1f, 0.5f), (right, 0.9f, 0.1f));
        Game.Run(1);
        Assert.True(Keyboard1.horizontal < -0.9f && Keyboard1.throttle > 0.9f);
        Assert.True(GetKey(0, LKKeys.Drift) && GetKey(0, LKKeys.Item) && !GetKey(0, LKKeys.LookBehind));
    }

    [Fact]
    public void TouchRegionsFollowTheDrawnPads() {
        Texture[] pads = BootOnTouchPhone();
        Rect left = Drawn(pads[0]), right = Drawn(pads[1]), pause = Drawn(pads[2]);
        Assert.Equal("left up", Press((left, 0.1f, 0.1f)));
        Assert.Equal("right", Press((left, 0.9f, 0.5f)));
        Assert.Equal("down", Press((left, 0.5f, 0.9f)));
        Assert.Equal("decel", Press((right, 0.1f, 0.5f)));
        Assert.Equal("accel drift", Press((right, 0.9f, 0.5f)));
        Assert.Equal("accel item", Press((right, 0.5f, 0.1f)));
        Assert.Equal("decel behind", Press((right, 0.1f, 0.9f)));
        Assert.Equal("pause", Press((pause, 0.5f, 0.5f)));
        // A point at 1.5 of the pad's width lies outside the pad and presses nothing.
        Assert.Equal("", Press((left, 1.5f, 0.5f)));
        Assert.Equal("", Press());
    }

    [Fact]
    public void PauseStopsTheRaceClockAndUnpauseResumesAtGameSpeed() {
        Game.Boot();
        Input.held.Add(LKInput.Pause); // outside a race the key does nothing
        Game.Run(0.1f);
        Assert.False(paused);
        Input.held.Clear();
        Game.Race();
        TrackCameraBehavior track = Object.FindObjectOfType<TrackCameraBehavior>();
        Game.Run(1);
        GameController.Pause();
        float clock = track.timePassed;
        // The race is paused 1 s in. During 12 more seconds timeScale stays 0, the clock stays
        // frozen and the GUI stays in the intro.
        Game.Run(12);
        // The countdown would have begun at 12 s.
        Assert.Equal((true, 0f, clock, GUIModes.RaceIntro), (paused, Time.timeScale, track.timePassed, GUIMode));
        gameSpeed = 2;
        Unpause();
        Game.Run(1);
        Assert.Equal((false, 2f), (paused, Time.timeScale));
        // At timeScale 2, one second of Game.Run moves the race clock forward by two.
        Assert.Equal(clock + 2, track.timePassed, 1);

        // Each press of the pause key toggles; holding it does not.
        Input.held.Add(LKInput.Pause);
        // Held for a whole second, the key pauses only on the frame it goes down. After release
        // the clock stays frozen, and a single PauseAlt press unpauses.
        Game.Run(1);
        clock = track.timePassed;
        Input.held.Clear();
        Game.Run(1);
        Assert.Equal((true, clock), (paused, track.timePassed));
        Input.held.Add(PauseAlt);
        Game.Run(1);
        Assert.True(!paused && track.timePassed > clock);

        Texture[] pads = BootOnTouchPhone();
        Game.Race();
        Press((Drawn(pads[2]), 0.5f, 0.5f));
        Game.Run(1);
        Assert.True(paused);
    }

    static (int, int, bool) Size() => (Screen.width, Screen.height, Screen.fullScreen);

    [Fact]
    public void ScreenFollowsTheResolutionIndexAndPlatformRules() {
        Game.Boot();
        // No saved index: the last resolution; 297 is windowed.
        Assert.Equal((1, (1920, 1080, false)), (curresID, Size()));
        EnterFullscreen();
        Assert.Equal((1920, 1080, true), Size());
        curresID = 0;
        ExitFullscreen();
        Assert.Equal((1280, 720, false), Size());
        curresID = 9;
        UpdateResolution();
        Assert.Equal((1, (1920, 1080, false)), (curresID, Size()));

        Application.isMobilePlatform = true;
        EnterFullscreen();
        Assert.False(Screen.fullScreen);
        UpdateResolution(); // a 1920x1080 phone renders at half size
        Assert.Equal((960, 540, true), Size());

        Application.isMobilePlatform = false;
        // On the web player the size stays 1280x720 whatever the index or screen. Entering
        // fullscreen there also turns canchangequality off, which Dispose restores.
        Application.isWebPlayer = true;
        ExitFullscreen();
        Assert.Equal((1280, 720, false), Size());
        UpdateResolution();
        Assert.Equal((1280, 720, false), Size());
        Screen.currentResolution = new Resolution { width = 2560, height = 1440 };
        EnterFullscreen();
        Assert.Equal(((1280, 720, true), false), (Size(), canchangequality));
    }

    static Vector3 Ear(int player) => Game.Kart(player).GetComponent<KartParts>().myCamera.transform.position;

    [Fact]
    public void SoundsReachTheNearestRacingCameraAndMusicFollowsFadeAndMute() {
        GameController gc = Game.Boot();
        AudioSource music = gc.GetComponent<AudioSource>();
        MenuSounds menu = gc.GetComponent<MenuSounds>();
        music.pitch = 0.5f;
        menu.Change(); menu.Confirm(); menu.Invalid(); menu.Cancel();
        // Menu sounds play as one-shots on the music source, and they reset its pitch to 1.
        Assert.Equal(new[] { menu.changeSound, menu.confirmSound, menu.invalidSound, menu.cancelSound }, music.oneShots.Select(s => s.clip));
        Assert.Equal(1, music.pitch);

        musicEnabled = false;
        gc.ReevaluateMusic();
        Assert.False(music.isPlaying);
        musicEnabled = mute = true;
        gc.ReevaluateMusic();
        Assert.True(music.isPlaying);
        // With mute on, ReevaluateMusic starts the music, but one frame later it has stopped.
        Engine.Frame(Game.Step);
        Assert.False(music.isPlaying);
        mute = false;
        gc.GoToScene(1);
        Game.Run(0.5f);
        Assert.Equal(0.5f, music.volume, 2); // half way to black

        Game.Race(humans: 2);
        Game.Run(12.1f); // the countdown turns the human karts' cameras on
        AudioClip bang = new AudioClip();
        music.oneShots.Clear();
        // 20 of 40 from player 2's camera, farther from player 1's.
        gc.Play3DSoundKartCameras(bang, Ear(1) + (Ear(1) - Ear(0)).normalized * 20, 40, 0.8f, 0.9f);
        Assert.Equal((bang, 0.9f), (music.oneShots.Single().clip, music.pitch));
        // Loudness falls off linearly: (1 - 20 / 40) * 0.8 = 0.4.
        Assert.Equal(0.4f, music.oneShots[0].volume, 3);
        // CPU karts' cameras are off, and a finished kart's camera no longer listens.
        gc.Play3DSoundKartCameras(bang, Ear(5), 1, 1, 1);
        Game.Kart(1).finished = true;
        gc.Play3DSoundKartCameras(bang, Ear(1), 1, 1, 1);
        Assert.Single(music.oneShots);
    }

    [Fact]
    public void Play3DSoundTakesTheNearestListenerAndSkipsQuietSounds() {
        GameController gc = Game.Boot();
        AudioSource music = gc.GetComponent<AudioSource>();
        AudioClip clip = new AudioClip();
        Vector3[] ears = { new Vector3(0, 0, 10), new Vector3(0, 4, 0), new Vector3(100, 0, 0) };
        // The nearest ear is (0, 4, 0), 4 away, not (0, 0, 10).
        gc.Play3DSound(clip, Vector3.zero, 8, 1, 1, ears);     // 4 of 8 away: 0.5
        gc.Play3DSound(clip, Vector3.zero, 8, 0.2f, 1, ears);  // 0.1 is still heard
        // 0.19 * 0.5 = 0.095 is dropped while 0.1 plays, so the cut-off lies between the two.
        gc.Play3DSound(clip, Vector3.zero, 8, 0.19f, 1, ears);
        // The nearest ear is 4 away, beyond the range of 3, so nothing plays even at volume 10.
        gc.Play3DSound(clip, Vector3.zero, 3, 10, 1, ears);
        // With no ears nothing plays, yet the pitch is still set to 0.7.
        gc.Play3DSound(clip, Vector3.zero, 8, 1, 0.7f, new Vector3[0]);
        Assert.Equal(new[] { 0.5f, 0.1f }, music.oneShots.Select(s => s.volume));
        Assert.Equal(0.7f, music.pitch);
    }
}
