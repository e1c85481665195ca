/*
 * Checks the smaller game pieces against a booted game: class, mode and CPU difficulty names,
 * racer setup and naming, minimap icons, menu widgets, the trophy and track objects. Every test
 * starts from Game.Boot and reads the static state of GameController, Racer and the track
 * controllers, which the using static import brings into scope. That state outlives a single test.
 * So tests that change shared values such as Client.localPlayerIDs, Racer.charNames, the CPU
 * settings or trophy.place set them back.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static GameController;

public class PiecesTests {
    /// <summary>
    /// Lists, in ascending order, the slots 0 to 7 whose racer passes f, so a set of slots compares
    /// as one array; for example, humans in slots 2 and 6 give {2, 6}.
    /// </summary>
    static int[] Slots(System.Func<Racer, bool> f) => Enumerable.Range(0, 8).Where(i => f(racer[i])).ToArray();

    [Fact]
    public void RaceSetupScalesClassesAndPlacesHumansByLocalPlayerIDs() {
        GameController gc = Game.Boot();
        RaceClass = Classes.Mirror;
        Assert.Equal(2.3f, GetClassSpeedFactor());
        Assert.True(GetClassIsMirror());
        RaceClass = Classes.CC200;
        Assert.False(GetClassIsMirror());

        byte[] ids = Client.localPlayerIDs;
        // With two humans, only the first two IDs are used, so the humans land in slots 2 and 6
        // while 0 and 1 stay AI. Enabled CPUs fill every other slot, giving eight participants.
        Client.localPlayerIDs = new byte[] { 2, 6, 0, 1 };
        gc.InitializeRacers(2, true, 2);
        Assert.Equal(8, totalPlayers);
        Assert.Equal(new[] { 2, 6 }, Slots(r => !r.isAI));
        Assert.Equal(8, Slots(r => r.participating).Length);
        Assert.Equal("Hard", GetCPUDifficultyName());
        // With CPUs off, only the two human slots race, and the scene load spawns karts just for
        // them. The IDs are put back afterwards because later tests read them.
        gc.InitializeRacers(2, false, 0);
        Game.GoTo(4);
        Client.localPlayerIDs = ids;
        Assert.Equal(new[] { 2, 6 }, Slots(r => r.participating));
        Assert.Equal(new[] { 2, 6 }, Slots(r => r.car != null && !r.car.GetComponent<KartController>().movement.AIControlled));
        // The first human slot gets Keyboard1 and the second gets Keyboard2, whatever their slot
        // numbers.
        Assert.Equal(new[] { LKInput.ControlType.Keyboard1, LKInput.ControlType.Keyboard2 }, new[] { Game.Kart(2).movement.inputMethod, Game.Kart(6).movement.inputMethod });
        // After the IDs are restored, three humans with no CPUs fill slots 0 to 2, and the player
        // count shrinks to three.
        gc.InitializeRacers(3, false, 0);
        Assert.Equal("None", GetCPUDifficultyName());
        Assert.Equal(3, totalPlayers);
        Assert.Equal(new[] { 0, 1, 2 }, Slots(r => r.participating));

        // The shuffled order must be a permutation of courses 1 to 16, so sorting it gives each
        // course exactly once.
        gc.randomizeCourseOrder();
        Assert.Equal(Enumerable.Range(1, 16).Select(i => (byte)i), randomCourseOrder.OrderBy(b => b));
    }

    [Fact]
    public void ClassItemModeDifficultyAndCourseModeNamesFollowTheEnumValues() {
        Game.Boot();
        Assert.Equal("50cc", GetClassName(Classes.CC50));
        RaceClass = Classes.Mirror;
        Assert.Equal("Mirror", GetClassName());
        ItemMode = ItemModes.Crazy;
        Assert.Equal("Crazy", GetItemModeName());
        CourseSelectMode = CourseSelectModes.RandomOrder;
        Assert.Equal("Random", GetCourseSelectionModeName());
        CourseSelectMode = CourseSelectModes.InOrder;

        cpuDifficulty = 0;
        Assert.Equal("Easy", GetCPUDifficultyName());
        cpuDifficulty = 2;
        Assert.Equal("Hard", GetCPUDifficultyName());
        // With CPUs disabled, the name is None whatever the difficulty value.
        cpusEnabled = false;
        Assert.Equal("None", GetCPUDifficultyName());
        // These statics are set back to enabled CPUs and difficulty 0 because other tests read
        // them.
        cpusEnabled = true;
        cpuDifficulty = 0;
    }

    [Fact]
    public void RacerNameGetsSuffixOnlyWhenAHumanInAnotherSlotSharesTheCharacter() {
        Game.Boot().InitializeRacers(2, true, 1);
        Racer[] r = racer;
        byte c = r[0].characterID;
        string name = Racer.charNames[c];
        // Slot 3 now holds the character of the human in slot 0, so slot 3's name takes a suffix
        // from its 1-based slot, P4.
        r[3].characterID = c;
        Assert.Equal(name + " (P4)", r[3].getRacerName(r, 3));
        Assert.Equal(name, r[0].getRacerName(r, 0)); // only an AI shares it
        // Once a second human, in slot 1, shares the character, both humans get their own P
        // numbers.
        r[1].characterID = c;
        Assert.Equal(name + " (P1)", r[0].getRacerName(r, 0));
        Assert.Equal(name + " (P2)", r[1].getRacerName(r, 1));
    }

    [Fact]
    public void MinimapPlacesSizesFadesAndMarksKartIcons() {
        MinimapDrawer mm = Game.Boot().GetComponent<MinimapDrawer>();
        Texture2D[] tokens = mm.GetComponent<GUIController>().pTokens;
        Game.Race();
        // With bounds read as (x, z, width, height), x runs from -115 to 55, so -30 is the middle,
        // and z 90 lies beyond the top edge at 75.
        Game.Kart(0).transform.position = new Vector3(-30, 0, 90); // bounds (-115, -15, 170, 90): mid x, past the top
        Game.Kart(2).finished = true;
        Game.Kart(3).movement.disabledTime = 1;
        racer[1].characterID = racer[0].characterID;
        Game.Run(2 * Game.Step);

        // 1920x1080, one human: a 540 px map at (1313, 216); icon radius 1080/24, /32 or /48
        Assert.Contains(GUI.drawn, d => d.texture == mm.trackMaps[0].map && d.rect.Equals(new Rect(1313, 216, 540, 540)));
        // Finds the single draw that uses kart q's character icon; Single throws if two karts draw
        // the same icon.
        GUI.Drawn Icon(int q) => GUI.drawn.Single(d => d.texture == mm.charIcons[Game.Kart(q).characterID]);
        // Worked example: the map's middle x is 1313 + 540 / 2 = 1583 and the top edge is 216,
        // with radius 1080 / 24 = 45, so the icon is 90 px square.
        Assert.Equal(new Rect(1583 - 45, 216 - 45, 90, 90), Icon(0).rect);
        // Integer division sets the smaller sizes: 1080 / 32 = 33 gives 66 for an ordinary AI
        // kart, and 1080 / 48 = 22 gives 44 for the finished kart 2.
        Assert.Equal(66, Icon(1).rect.width);
        Assert.Equal(44, Icon(2).rect.width);
        Assert.Equal(0.7f, Icon(3).color.a);
        // The finished kart has a place number drawn at its icon's x position.
        Assert.Contains(GUI.drawn, d => d.texture == mm.placeNumbers[0] && d.rect.x == Icon(2).rect.x);
        // After racer 1 takes racer 0's character, tokens[1] is drawn and tokens[0] is not.
        Assert.Contains(GUI.drawn, d => d.texture == tokens[1]);
        Assert.DoesNotContain(GUI.drawn, d => d.texture == tokens[0]);

        // Time trials draw no place numbers, checked over one more frame.
        GameMode = GameModes.TimeTrials;
        Engine.Frame(Game.Step);
        Assert.DoesNotContain(GUI.drawn, d => mm.placeNumbers.Contains(d.texture));
    }

    [Fact]
    public void MenuPiecesFollowSelectionPulseShowVersionAndTrophyByPlace() {
        Game.Boot();
        Game.GoTo(1);
        Game.Run(0.3f);
        // After 0.3 s the indicator has moved onto the selected button, matching its y and growing
        // 10 px wider, 310 against 300.
        RectTransform sel = Object.FindObjectOfType<SelectorIndicator>().GetComponent<RectTransform>();
        // the button selected: at (0, -120), 300 x 60
        Assert.Equal(-120, sel.anchoredPosition3D.y, 1);
        Assert.Equal(310, sel.sizeDelta.x, 1);
        CanvasRenderer cr = sel.GetComponent<CanvasRenderer>();
        // The color is sampled 0.5 s apart. Alpha stays 1 while green pulses within 0 to 2/3, so
        // the two samples differ.
        Color before = cr.GetColor();
        Game.Run(0.5f);
        Assert.Equal(1, before.a);
        Assert.InRange(before.g, 0, 2 / 3f);
        Assert.NotEqual(before.g, cr.GetColor().g);
        // With nothing selected, the indicator fades to alpha 0 within one frame.
        EventSystem.current.SetSelectedGameObject(null);
        Engine.Frame(Game.Step);
        Assert.Equal(0, cr.GetColor().a);

        // The splash shows one of its own lines and pulses its scale within 3.5 percent of 1, so
        // the scale changes within 0.1 s.
        SplashText splash = Object.FindObjectOfType<SplashText>();
        Text text = splash.GetComponent<Text>();
        Assert.Contains(text.text, splash.splashes);
        float scale = text.rectTransform.localScale.x;
        Game.Run(0.1f);
        Assert.InRange(text.rectTransform.localScale.x, 0.965f, 1.035f);
        Assert.NotEqual(scale, text.rectTransform.localScale.x);
        Assert.All(Object.FindObjectsOfType<VersionNo>(), v => Assert.StartsWith("V 1.0 (2026-12-13)", v.GetComponent<GUIText>().text));

        Game.GoTo(2);
        trophy cup = Object.FindObjectOfType<trophy>();
        Renderer r = cup.GetComponent<Renderer>();
        Material[] medals = { cup.gold, cup.silver, cup.bronze };
        // Places 1 to 3 show the cup in gold, silver or bronze under the happy skybox; place 4
        // hides it and shows the sad skybox.
        for (byte place = 1; place <= 3; place++) {
            trophy.place = place;
            Engine.Frame(Game.Step);
            Assert.Same(medals[place - 1], r.material);
            Assert.True(r.enabled);
            Assert.Same(cup.happySkybox, RenderSettings.skybox);
        }
        trophy.place = 4;
        Engine.Frame(Game.Step);
        Assert.False(r.enabled);
        Assert.Same(cup.sadSkybox, RenderSettings.skybox);
        // trophy.place is static, so it is reset to 0 for later tests.
        trophy.place = 0;
    }

    [Fact]
    public void RacerDataGivesKartNamesStatsAndClampedNames() {
        Game.Boot();
        Racer r = racer[5];
        r.kartID = 3; r.characterID = 2;
        Assert.Equal("Cement Mixer", r.getKartName());
        // kart 3's stats, weight 550 + character 2's 100
        Assert.Equal(new[] { 38f, 1.5f, 650f, 0.9f }, r.getKartStats());
        // IDs past the tables fall back to a fixed kart name and default stats.
        r.kartID = r.characterID = 9;
        Assert.Equal("Invisible Car", r.getKartName());
        Assert.Equal(new[] { 30f, 2f, 270f, 1f }, r.getKartStats()); // the defaults, weight 200 + 70
        // The unbiased lookups clamp the ID, so -3 reads the first entry and 20 the last.
        Assert.Equal("Logan", Racer.getRacerNameUnbiased(-3));
        Assert.Equal("Speedy", Racer.getRacerNameUnbiased(20));
        Assert.Equal("Maserghini", Racer.getKartNameUnbiased(20));

        // Before the unlock, character 8 reads as the slot's player label, Player 6 for slot 5.
        r.characterID = 8;
        Assert.Equal("Player 6", r.getRacerName(racer, 5));
        // Racer.unlocLuc changes the static charNames. The old array is put back before the
        // assert, so a failure cannot carry the change into other tests.
        string[] names = Racer.charNames;
        Racer.unlocLuc();
        string lucario = r.getRacerName(racer, 5);
        Racer.charNames = names;
        Assert.Equal("Lucario", lucario);
    }

    [Fact]
    public void TrackPiecesSortCheckpointsMarkFinishLinesAndSwitchLooks() {
        Game.Boot();
        Game.Race();
        checkPointController Cp(GameObject g) => g.GetComponent<checkPointController>();
        // The course has eight checkpoints, and only the first, order 0, is a finish line.
        GameObject[] cps = checkPointController.checkpointObjects;
        Assert.Equal(8, checkPointController.numberOfCheckpoints);
        Assert.True(Cp(cps[0]).finishLine);
        Assert.All(cps.Skip(1), c => Assert.False(Cp(c).finishLine));
        // a checkpoint added later rebuilds the list, sorted by order
        Object.Instantiate(cps[2], cps[2].transform.position, Quaternion.identity);
        Assert.Equal(new byte[] { 0, 1, 2, 2, 3, 4, 5, 6, 7 }, checkPointController.checkpointObjects.Select(c => Cp(c).order));

        // The AI waypoints form a loop: the finish waypoint has order 0, and the order 6
        // waypoint's Next leads back to it.
        Assert.Equal(0, AIwaypointController.finishLine.GetComponent<AIwaypointController>().order);
        Assert.Same(AIwaypointController.finishLine, Object.FindObjectsOfType<AIwaypointController>().Single(w => w.order == 6).Next());

        ImageEffect[] fx = Object.FindObjectsOfType<ImageEffect>();
        Assert.Equal(9, fx.Count(e => !e.enabled)); // track and 8 kart cameras; 297 sets fx off
        // UpdateAll pushes the static flag to every effect, so all nine turn on. The flag is
        // cleared again for other tests.
        imageEffectsManager.fx_image_enabled = true;
        imageEffectsManager.UpdateAll();
        Assert.All(fx, e => Assert.True(e.enabled));
        imageEffectsManager.fx_image_enabled = false;

        string Roundabout() => Object.FindObjectOfType<rainbowRoundabout>().GetComponent<Renderer>().material.name;
        // Holding R while scene 5 loads gives the roundabout its rainbow material; loading again
        // without R gives the normal one.
        Input.held.Add(KeyCode.R);
        Game.GoTo(5);
        Input.held.Remove(KeyCode.R);
        Assert.Equal("rainbow", Roundabout());
        Game.GoTo(5);
        Assert.Equal("roundabout", Roundabout());
    }
}
