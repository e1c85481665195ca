// Test helper: a fresh run of the game on the example's scenes, as the engine would start it.
using System.IO;
using UnityEngine;
using Xunit;

// The game keeps its state in statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Game {
    public const float Step = 0.02f;

    /// <summary>Boots scene 0 with empty PlayerPrefs (unless kept) on a desktop, and runs one frame.</summary>
    public static GameController Boot(bool keepPrefs = false) {
        if (!keepPrefs) {
            PlayerPrefs.path = Path.Combine(Path.GetTempPath(), "kart-tests-" + System.Environment.ProcessId + ".prefs");
            File.Delete(PlayerPrefs.path);
        }
        // What a new process would hold: the game's statics as first loaded.
        GameController.Master = null;
        GameController.MasterGC = null;
        GameController.GUIMode = GameController.GUIModes.MainMenu;
        GameController.GameMode = GameController.GameModes.GrandPrix;
        GameController.RaceClass = GameController.Classes.CC100;
        GameController.ItemMode = GameController.ItemModes.Normal;
        GameController.inRace = GameController.raceOver = GameController.changingScenes = GameController.paused = false;
        GameController.sceneChangeDelay = 0;
        GameController.sceneChangingTo = 0;
        GameController.currentRaceNumber = 0;
        GameController.cpuDifficulty = 0;
        GameController.gameSpeed = 1;
        Client.localPlayerIDs = new byte[] { 0, 1, 2, 3 };
        TouchControls.useTouchControls = false;
        LKInput.Keyboard1.type = LKInput.ControlType.Keyboard1;
        Application.isMobilePlatform = Application.isWebPlayer = Application.isEditor = false;
        Screen.SetResolution(1280, 720, false);
        Scenes.Register();
        Random.InitState(7);
        Engine.Boot(0);
        Engine.Frame(Step);
        return GameController.MasterGC;
    }

    /// <summary>Sets a race up as the menu would, goes to the track and runs until its first frame.</summary>
    public static void Race(int track = 0, bool timeTrial = false, byte humans = 1, byte difficulty = 1) {
        GameController.GameMode = timeTrial ? GameController.GameModes.TimeTrials : GameController.GameModes.GrandPrix;
        GameController.MasterGC.InitializeRacers(humans, !timeTrial, difficulty);
        GoTo(4 + track);
    }

    /// <summary>Goes to a scene as the menus do and runs until its first frame.</summary>
    public static void GoTo(int scene) {
        GameController.MasterGC.GoToScene(scene);
        while (GameController.changingScenes) Engine.Frame(Step);
        Engine.Frame(Step);
    }

    public static void Run(float seconds) => Engine.Run(seconds, Step);

    public static KartController Kart(int player) => GameController.racer[player].car.GetComponent<KartController>();

    /// <summary>Moves a kart to a point of the loop (the finish line is at 0) for the next frame.</summary>
    public static void Put(KartController kart, float along, int lane = 0) => Scenes.Place(kart, along, Scenes.Lane(lane), Step);
}
