/*
 * Drives whole races and checks the game's flow: the master object at boot, scene changes with
 * fades, kart spawning, intro and countdown timing, checkpoint and lap counting, the finish and
 * standings, and saved time trial records. Tests boot with Game.Boot and load a track with
 * Game.Race or Game.GoTo. They then advance time with Engine.Frame or Game.Run. Karts are moved by
 * setting their positions through Game.Put or Scenes.Place rather than by driving. Results are
 * read from GameController's statics and each kart's KartController.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class RaceTests {
    /// <summary>
    /// Gathers the controllers of racers that have a spawned car, in slot order, so the array is
    /// shorter than eight when some slots sit out.
    /// </summary>
    static KartController[] Karts() => GameController.racer.Where(r => r.car != null).Select(r => r.car.GetComponent<KartController>()).ToArray();
    /// <summary>
    /// The track camera's audio source plays the race sounds; its oneShots and isPlaying are
    /// checked at the finish.
    /// </summary>
    static AudioSource TrackAudio() => GameObject.FindGameObjectWithTag("TrackCamera").GetComponent<AudioSource>();

    [Fact]
    public void GameStartMakesOneLastingMasterWithEightRacers() {
        GameController gc = Game.Boot();
        Assert.Same(gc.gameObject, GameController.Master);
        Assert.False(GameController.racer[0].isAI);
        Assert.All(GameController.racer.Skip(1), r => Assert.True(r.isAI));
        // The eight racers get eight different characters and karts in the range 0 to 8.
        Assert.Equal(8, GameController.racer.Select(r => r.characterID).Distinct().Count());
        Assert.All(GameController.racer, r => Assert.InRange(r.kartID, 0, 8));
        // The CPU bias is a product of floats, so it is compared to five decimals.
        Assert.Equal(0.9f * 1.26f, GameController.racer[1].cpuBias, 5);
        // Control schemes repeat 0 to 3 across the eight slots.
        Assert.Equal(new byte[] { 0, 1, 2, 3, 0, 1, 2, 3 }, GameController.racer.Select(r => r.controlScheme));
        Assert.True(GameController.musicEnabled && MinimapDrawer.drawMinimap && !GameController.mute);

        AudioSource music = gc.GetComponent<AudioSource>();
        Assert.False(music.isPlaying);
        // The menu music is silent at boot and playing within two seconds.
        Game.Run(2);
        Assert.True(music.isPlaying);

        // Settings changed before scene 0 reloads must survive. The reload keeps a single
        // GameController, the same master, the same values and the same racer objects.
        gc.InitializeRacers(2, true, 2);
        Racer first = GameController.racer[0];
        Game.GoTo(0);
        Assert.Single(Object.FindObjectsOfType<GameController>());
        Assert.Same(gc, GameController.MasterGC);
        Assert.Equal((2, 2), (GameController.humanPlayers, GameController.cpuDifficulty));
        Assert.Same(first, GameController.racer[0]);
    }

    [Fact]
    public void SceneChangeFadesOutThenLoadsTheSceneWithItsInfoAndMusic() {
        GameController gc = Game.Boot();
        GUIController gui = gc.GetComponent<GUIController>();
        gc.GoToScene(4 + 6);
        // The fade to black takes about a second. It is half dark at 0.5 s and shows the Loading
        // text by 0.92 s while scene 0 is still active, and the new scene is loaded by 0.98 s.
        Game.Run(0.5f);
        Assert.InRange(gui.fadeBlack, 0.45f, 0.55f);
        Assert.DoesNotContain(GUI.drawn, d => d.text == "Loading...");
        Game.Run(0.42f);
        Assert.Contains(GUI.drawn, d => d.text == "Loading...");
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        Game.Run(0.06f);
        Assert.Equal(10, SceneManager.GetActiveScene().buildIndex);
        Assert.False(GameController.changingScenes);
        // Loading a track fills in its cup, track name and lap count, sets the intro GUI mode and
        // marks race 1 as under way.
        Assert.Equal(("Clogan Cup", "Sea-Tac Circuit", 3), (GameController.cupName, GameController.trackName, (int)GameController.numberOfLaps));
        Assert.Equal(GameController.GUIModes.RaceIntro, GameController.GUIMode);
        Assert.True(GameController.inRace);
        Assert.Equal(1, GameController.currentRaceNumber);
        // Within 1.1 s of loading, the fade clears and the music is back at full volume.
        Game.Run(1.1f);
        Assert.Equal(0, gui.fadeBlack);
        Assert.Equal(1, gc.GetComponent<AudioSource>().volume);

        // Menu scenes 1 and 2 switch the music clip and reset the in-race flag and race number.
        foreach (int scene in new[] { 1, 2 }) {
            Game.GoTo(scene);
            Assert.Equal(scene == 1 ? "menu music" : "elevator music", gc.GetComponent<AudioSource>().clip.name);
            Assert.False(GameController.inRace);
            Assert.Equal(0, GameController.currentRaceNumber);
        }
    }

    [Fact]
    public void TrackStartCountsTheTrackAndSpawnsTheKartsSetUpForTheirRacers() {
        Game.Boot();
        Game.Race();
        // Both counts are one less than the length of the matching position array in Scenes.
        Assert.Equal(Scenes.CheckpointAt.Length - 1, GameController.numberOfCheckpoints);
        Assert.Equal(Scenes.WaypointAt.Length - 1, GameController.numberOfWaypoints);
        GameObject[] spots = Object.FindObjectOfType<startingPositionsController>().StartingPositions;
        // On a first race, karts line up in reverse: kart i stands on spot 7 - i, so kart 0 takes
        // the last spot.
        for (int i = 0; i < 8; i++) Assert.Equal(spots[7 - i].transform.position, Game.Kart(i).transform.position);

        KartController human = Game.Kart(0);
        Racer racer = GameController.racer[0];
        Assert.Equal("Player 1 - " + Racer.getRacerNameUnbiased(racer.characterID) + " (" + Racer.getKartNameUnbiased(racer.kartID) + ") / Human", human.name);
        Assert.EndsWith(") / AI", Game.Kart(1).name);
        // Max speed is stat 0 times the class factor. For example, a total weight of 650 gives
        // mass 162.5 and spring stiffness 8125.
        Assert.Equal(racer.getKartStats()[0] * GameController.GetClassSpeedFactor(), human.movement.nominalMaxSpeed);
        Assert.Equal(racer.getKartStats()[2] * 0.25f, human.GetComponent<Rigidbody>().mass);
        Assert.Same(human.init.kartModels[racer.kartID], human.kartParts.kartModel.GetComponent<MeshFilter>().mesh);
        Assert.Same(human.kartParts.kartModel.transform, human.kartParts.character.transform.parent);
        Assert.Equal(human.GetComponent<Rigidbody>().mass * 50, human.kartParts.wheelColliders[3].suspensionSpring.spring);
        // One human gets the whole screen for its camera; kart 1 is still given Keyboard2 although
        // it is AI.
        Assert.Equal(new Rect(0, 0, 1, 1), human.kartParts.myCamera.rect);
        Assert.Equal(LKInput.ControlType.Keyboard1, human.movement.inputMethod);
        Assert.Equal(LKInput.ControlType.Keyboard2, Game.Kart(1).movement.inputMethod);
        // Only the human kart's audio is active, and it starts with item 0.
        Assert.True(human.effects.audioActive);
        Assert.False(Game.Kart(1).effects.audioActive);
        Assert.Equal(0, human.items.myItem);
    }

    [Fact]
    public void GridFollowsTheLastRacePositions() {
        GameController gc = Game.Boot();
        gc.InitializeRacers(1, true, 1);
        // This sets positions 4, 5, 6, 7, 8, 1, 2, 3 for slots 0 to 7. Each kart should then stand
        // on spot lastRacePosition - 1; for example, slot 0, in fourth place, stands on spot 3.
        for (int i = 0; i < 8; i++) GameController.racer[i].lastRacePosition = (byte)((i + 3) % 8 + 1);
        Game.GoTo(4);
        GameObject[] spots = Object.FindObjectOfType<startingPositionsController>().StartingPositions;
        for (int i = 0; i < 8; i++) Assert.Equal(spots[(i + 3) % 8].transform.position, Game.Kart(i).transform.position);
    }

    [Fact]
    public void CountdownAtTwelveSecondsThenTheRaceAtFifteen() {
        Game.Boot();
        Game.Race();
        TrackCameraBehavior track = Object.FindObjectOfType<TrackCameraBehavior>();
        KartController human = Game.Kart(0);
        Assert.True(track.GetComponent<Camera>().enabled);
        Assert.True(TrackAudio().isPlaying);
        // The intro GUI mode holds on every frame before the track camera reaches 12 s.
        while (track.timePassed < 12) {
            Assert.Equal(GameController.GUIModes.RaceIntro, GameController.GUIMode);
            Engine.Frame(Game.Step);
        }
        // From 12 s the karts are activated but not racing, and the human's camera replaces the
        // track camera while AI cameras stay off.
        Assert.Equal(GameController.GUIModes.Countdown, GameController.GUIMode);
        Assert.All(Karts(), k => Assert.True(k.activated && !k.racing));
        Assert.True(human.kartParts.myCamera.enabled);
        Assert.False(Game.Kart(1).kartParts.myCamera.enabled);
        Assert.False(track.GetComponent<Camera>().enabled);
        while (track.timePassed < 15) Engine.Frame(Game.Step);
        Assert.Equal(GameController.GUIModes.InRace, GameController.GUIMode);
        Assert.All(Karts(), k => Assert.True(k.racing));
        float time = human.time;
        Engine.Frame(Game.Step);
        Assert.Equal(time + Game.Step, human.time, 4);
    }

    [Fact]
    public void CheckpointsCountForwardSkippedBackwardsAndOverTheLine() {
        Game.Boot();
        Game.Race();
        KartController kart = Game.Kart(0);
        void Through(params int[] checkpoints) {
            // Puts the kart 0.3 past each given checkpoint, one frame each, so every crossing is
            // seen in order.
            foreach (int c in checkpoints) { Game.Put(kart, Scenes.CheckpointAt[c] + 0.3f); Engine.Frame(Game.Step); }
        }
        Through(7);
        Assert.Equal(-1, kart.checkpointsPassed);  // the last checkpoint before the first crossing adds nothing
        Through(0);
        Assert.Equal((0, 1), (kart.checkpointsPassed, (int)kart.highestLap));
        Through(1, 3);
        Assert.Equal(3, kart.checkpointsPassed);   // skipping 2 still counts it
        // Going back over 2 lowers the count by one.
        Through(2);
        Assert.Equal(2, kart.checkpointsPassed);
        // Completing the lap through 0 makes the count 8 and the highest lap 2.
        Through(3, 4, 5, 6, 7, 0);
        Assert.Equal((8, 2), (kart.checkpointsPassed, (int)kart.highestLap));
        Through(1, 0);
        Assert.Equal(8, kart.checkpointsPassed);   // reversed over the line
        // Backing over 7 and then crossing 0 again returns the count to 8 without raising
        // highestLap, so the lap is not counted twice.
        Through(7, 0);
        Assert.Equal((8, 2), (kart.checkpointsPassed, (int)kart.highestLap));
    }

    [Fact]
    public void RaceRunsToTheStandingsOnceBothHumansHaveSeenThreeSecondsOfTheirFinish() {
        GameController gc = Game.Boot();
        Game.Race(11, humans: 2);   // two laps
        KartController[] karts = Karts();
        // along is each kart's distance down the track, taken from its x position, and lane keeps
        // its z fixed; Scenes.Place moves the karts from both.
        float[] along = karts.Select(k => Scenes.Length - k.transform.position.x).ToArray();
        float[] lane = karts.Select(k => k.transform.position.z).ToArray();
        float[] finishedAt = new float[2];
        // The loop ends at the finish screen, or after 120 s so a stall cannot hang the test.
        while (GameController.GUIMode != GameController.GUIModes.RaceFinish && Time.time < 120) {
            for (int i = 0; i < karts.Length; i++) {
                // Racer 0 is the fastest and racer 1 the slowest; the others in between by slot.
                if (karts[i].racing) along[i] += (i == 0 ? 34 : i == 1 ? 14 : 30 - 2 * i) * Game.Step;
                Scenes.Place(karts[i], along[i], lane[i], Game.Step);
            }
            Input.axes["Universal Select"] = 1;
            Engine.Frame(Game.Step);
            for (int i = 0; i < 2; i++) if (karts[i].finished && finishedAt[i] == 0) finishedAt[i] = Time.time;
            // Racer 0 must already be first by the time any AI in slots 2 to 7 finishes.
            if (GameController.racer.Skip(2).Any(r => r.car.GetComponent<KartController>().finished))
                Assert.True(GameController.racer[0].place == 1);
        }
        Assert.Equal(GameController.GUIModes.RaceFinish, GameController.GUIMode);
        // The finish screen waits for the second human. The first finished more than 3 s earlier,
        // and the screen comes 3 to 3.1 s after the second.
        Assert.True(finishedAt[0] > 0 && finishedAt[1] > finishedAt[0] + 3);
        Assert.InRange(Time.time - finishedAt[1], 3, 3.1f);
        Assert.Equal(new byte[] { 1, 8 }, new[] { GameController.racer[0].place, GameController.racer[1].place });
        // The slow human is eighth.
        Assert.True(karts[1].finished && karts[1].movement.AIControlled);   // the last kart finishes when all the others have
        Assert.Contains(TrackAudio().oneShots, s => s.clip == karts[0].effects.finalLapSound);
        Assert.Contains(TrackAudio().oneShots, s => s.clip == karts[0].effects.victorySound);
        Assert.False(TrackAudio().isPlaying);
        Assert.True(Object.FindObjectOfType<TrackCameraBehavior>().GetComponent<Camera>().enabled);

        // The standings copy each place into lastRacePosition, which sets the next grid; 2.1 s
        // later the next race screen follows.
        Game.Run(2.1f);
        Assert.Equal(GameController.GUIModes.RaceStandings, GameController.GUIMode);
        Assert.All(GameController.racer, r => Assert.Equal(r.place, r.lastRacePosition));
        Game.Run(2.1f);
        Assert.Equal(GameController.GUIModes.NextRaceScreen, GameController.GUIMode);
        // No errors are logged over the whole race.
        Assert.Empty(Engine.errors);
    }

    [Fact]
    public void TimeTrialSavesTheBestTimeAndLap() {
        Game.Boot();
        Client.localPlayerIDs = new byte[] { 2, 0, 1, 3 };   // the player races in slot 2
        Game.Race(15, timeTrial: true);   // two laps
        KartController kart = Game.Kart(2);
        // A time trial spawns only the player's kart, which starts holding item 17.
        Assert.Single(Karts());
        Assert.Equal(17, kart.items.myItem);
        float along = Scenes.Length - kart.transform.position.x;
        while (GameController.GUIMode != GameController.GUIModes.RaceFinish && Time.time < 100) {
            // The kart moves at 40 units per second once racing, and Select is held only after it
            // finishes.
            if (kart.racing) along += 40 * Game.Step;
            Game.Put(kart, along);
            Input.axes["Universal Select"] = kart.finished ? 1 : 0;
            Engine.Frame(Game.Step);
        }
        // Quitting and booting again with the prefs kept shows that the records were saved, not
        // just held in memory.
        Engine.Quit();
        Game.Boot(keepPrefs: true);
        // For track 15, index 0 holds the total time and index 1 the best lap, the faster of laps
        // 1 and 2. At 40 per second, a lap takes about Length / 40.
        Assert.Equal(kart.time, GameController.bestTimes[15, 0]);
        Assert.Equal(Mathf.Min(kart.lapTime[1], kart.lapTime[2]), GameController.bestTimes[15, 1]);
        Assert.InRange(GameController.bestTimes[15, 1], Scenes.Length / 40 - 0.1f, Scenes.Length / 40 + 0.1f);
    }
}
