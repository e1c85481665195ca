// The start: does the engine's part for one race on the stand-in of stubs/UnityEngine. It boots
// scene 0, sets the race up as the absent menu screen would, goes to the track and runs frames,
// holding player 1's keys and moving each kart round the loop at its own pace.
// Usage: dotnet run --project example [track 0-15] [gp|tt]
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Runs one race unattended and prints how it goes. It first runs a frame of scene 0 so its scripts
/// start, then sets the mode and class on GameController, requests the track's scene and runs
/// frames until the change completes. The karts found there are ordered by x, front of the grid
/// first. Each frame the loop moves every racing kart through Scenes.Place before Engine.Frame,
/// then prints new laps, finishes and GUI mode changes. It stops on the next-race screen or after
/// 600 s of game time, then prints the standings, any saved time trial records and the first script
/// errors.
/// </summary>
static class Program {
    const float Step = 0.02f;

    static void Main(string[] args) {
        // int.Parse throws on text that is not a number, and a track outside 0 to 15 requests a
        // scene that Scenes.Register never added, which Engine fails on when it loads it.
        int track = args.Length > 0 ? int.Parse(args[0]) : 0;
        bool timeTrial = args.Length > 1 && args[1] == "tt";

        Scenes.Register();
        // A fixed seed makes every run draw the same random numbers.
        UnityEngine.Random.InitState(1);
        Engine.Boot(0);
        Engine.Frame(Step);

        GameController.GameMode = timeTrial ? GameController.GameModes.TimeTrials : GameController.GameModes.GrandPrix;
        GameController.RaceClass = GameController.Classes.CC150;
        GameController.MasterGC.InitializeRacers(1, !timeTrial, 1);
        GameController.MasterGC.GoToScene(4 + track);
        Console.WriteLine(GameController.GetClassName() + " " + (timeTrial ? "Time Trial" : "Grand Prix") +
                          ", CPU " + GameController.GetCPUDifficultyName() + ", items " + GameController.GetItemModeName());
        while (GameController.changingScenes) Engine.Frame(Step);
        Console.WriteLine(GameController.cupName + ": " + GameController.trackName + ", " + GameController.numberOfLaps + " laps");

        Engine.Frame(Step);
        KartController[] karts = UnityEngine.Object.FindObjectsOfType<KartController>().OrderBy(k => k.transform.position.x).ToArray();
        // On the side that ends at the finish line s = 400 - x, so a kart at x = 6 starts at 394,
        // which is 6 behind the line.
        float[] along = karts.Select(k => Scenes.Length - k.transform.position.x).ToArray();
        for (int i = 0; i < karts.Length; i++) Console.WriteLine("Grid " + (i + 1) + ": " + karts[i].name);

        byte[] laps = new byte[karts.Length];
        bool[] done = new bool[karts.Length];
        GameController.GUIModes mode = GameController.GUIMode;
        Console.WriteLine(mode);
        while (GameController.GUIMode != GameController.GUIModes.NextRaceScreen && Time.time < 600) {
            bool go = GameController.GUIMode >= GameController.GUIModes.Countdown;
            if (go) Input.held.Add(LKInput.Keyboard1.accelerate);
            // Pace in units per second is 26 + 0.7 × (playerID % 5): playerID 3 gives 28.1, or
            // 0.562 per 0.02 s frame.
            for (int i = 0; i < karts.Length; i++) {
                // The host plays the physics: each kart goes round at its own pace.
                if (karts[i].racing) along[i] += (26 + 0.7f * (karts[i].playerID % 5)) * Step;
                Scenes.Place(karts[i], along[i], Scenes.Lane(i), Step);
            }
            // From the frame player 1's kart finishes, the Universal Select axis stays at 1 for
            // every later frame, because nothing resets it.
            if (GameController.racer[0].car.GetComponent<KartController>().finished) Input.axes["Universal Select"] = 1;
            Engine.Frame(Step);

            for (int i = 0; i < karts.Length; i++) {
                if (karts[i].highestLap != laps[i] && !karts[i].finished && karts[i].highestLap > 1)
                    Console.WriteLine(string.Format("{0,7:F2} s  {1}: lap {2}", Time.time, karts[i].name, karts[i].highestLap));
                if (karts[i].finished && !done[i])
                    Console.WriteLine(string.Format("{0,7:F2} s  {1}: finished in {2:F2} s, place {3}", Time.time, karts[i].name, karts[i].time, karts[i].place));
                laps[i] = karts[i].highestLap;
                done[i] = karts[i].finished;
            }
            if (GameController.GUIMode != mode) Console.WriteLine(string.Format("{0,7:F2} s  {1}", Time.time, mode = GameController.GUIMode));
        }

        Console.WriteLine("Result:");
        foreach (Racer r in GameController.racer.Where(r => r.participating).OrderBy(r => r.place))
            Console.WriteLine(string.Format("  {0}. {1,-40} {2:F2} s", r.place, r.car.name, r.car.GetComponent<KartController>().time));
        Engine.Quit();
        if (timeTrial)
            Console.WriteLine(string.Format("Best time {0:F2} s, best lap {1:F2} s (saved in {2})",
                PlayerPrefs.GetFloat("LK8TTDt" + track + "bt", 0), PlayerPrefs.GetFloat("LK8TTDt" + track + "bl", 0), PlayerPrefs.path));
        foreach (Exception e in Engine.errors.Take(3)) Console.WriteLine("Script error: " + e.Message);
    }
}
