/*
 * Exercises the kart item system end to end. Each test boots the game, often runs a race past its
 * start, then sets item state on karts directly: held item ids, star timers and the network
 * button. It then moves karts or items, feeds keys through Input.held and steps frames with
 * Engine.Frame or Game.Run. The asserts show what several ids mean: 5 is one shell, 8 three shells
 * and 21 lightning. Every test ends by asserting that Engine.errors stayed empty.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ItemTests {
    /// <summary>
    /// Instances are named with the prefab name plus "(Clone)", so Count matches dropped mushrooms
    /// by this exact string.
    /// </summary>
    const string Mushroom = "item_mushroomPrefab(Clone)";

    /// <summary>Boots a race and runs it through the countdown to the start (the intro skipped).</summary>
    static KartController Racing() {
        Game.Boot();
        Game.Race();
        Object.FindObjectOfType<TrackCameraBehavior>().timePassed = 11.9f;
        Game.Run(3.2f);
        return Game.Kart(0);
    }

    /// <summary>
    /// The key is held for one frame and released on the next, so the item code sees both edges.
    /// Shells fire on the release, as the first test shows.
    /// </summary>
    static void Press() {
        Input.held.Add(KeyCode.LeftShift);
        Engine.Frame(Game.Step);
        Input.held.Remove(KeyCode.LeftShift);
        Engine.Frame(Game.Step);
    }

    /// <summary>
    /// Only objects tagged Items with exactly this name are counted. Other items lying on the track
    /// don't change the count.
    /// </summary>
    static int Count(string name) => GameObject.FindGameObjectsWithTag("Items").Count(g => g.name == name);

    [Fact]
    public void ItemBoxRouletteGivesAnItemOfThePlaceThenAShellIsHeldAndThrownOnRelease() {
        KartController kart = Racing(), other = Game.Kart(1);
        KartItems items = kart.items;
        Assert.True(kart.racing);
        // After one frame at this spot the roulette is running, so the kart has touched an item
        // box. The next assert then finds 7 objects still tagged Item Box.
        Game.Put(kart, 150);
        Engine.Frame(Game.Step);
        Assert.True(items.choosingItem);
        Assert.Equal(7, GameObject.FindGameObjectsWithTag("Item Box").Length);

        // The placeholder changes only on every 5th frame, for 2.5 s.
        byte shown = items.myItem;
        int changes = 0;
        // Over 115 frames the placeholder may change only on frames whose renderedFrameCount is a
        // multiple of 5. That gives about 23 chances, so more than 10 changes are required while
        // the roulette is still running.
        for (int f = 0; f < 115; f++) {
            Engine.Frame(Game.Step);
            if (items.myItem != shown) {
                Assert.Equal(0, Time.renderedFrameCount % 5);
                Assert.InRange(items.myItem, 1, 21);
                changes++;
            }
            shown = items.myItem;
        }
        Assert.True(items.choosingItem && changes > 10);
        Game.Run(0.2f);
        Assert.False(items.choosingItem);
        Assert.Equal(8, kart.place);
        // The kart is in 8th place, and this list is exactly the 8th-place row of the Normal table
        // in the next test.
        Assert.Contains(items.myItem, new byte[] { 12, 17, 18, 20, 21, 22, 23 });

        // Id 5 is a single shell. While the button is held it is parented to the kart; on release
        // it is unparented and the held id drops to 0.
        items.myItem = 5;
        Input.held.Add(KeyCode.LeftShift);
        Game.Run(0.5f);
        GameObject shell = items.itemInstances[0];
        Assert.Same(kart.transform, shell.transform.parent);
        Input.held.Remove(KeyCode.LeftShift);
        Engine.Frame(Game.Step);
        Assert.Null(shell.transform.parent);
        Assert.Equal(0, items.myItem);
        // With no aim a shell goes ahead; a kart faces -x in its own space.
        Assert.True(Vector3.Dot(shell.GetComponent<Rigidbody>().velocity, -kart.transform.right) > 0);

        // Down (S) aims behind.
        items.myItem = 5;
        Input.held.Add(KeyCode.S);
        Press();
        Input.held.Remove(KeyCode.S);
        // The last shell that FindObjectsOfType returns is taken as the one just thrown.
        Assert.True(Vector3.Dot(Object.FindObjectsOfType<shell>().Last().GetComponent<Rigidbody>().velocity, -kart.transform.right) < 0);

        // A shell just thrown does not hit before its trackDelay; after it, it does.
        items.myItem = 5;
        Press();
        shell = Object.FindObjectsOfType<shell>().Last().gameObject;
        shell.transform.position = other.transform.position;
        Engine.Frame(Game.Step);
        Assert.True(shell && other.movement.disabledTime == 0);
        // Lifting the shell 10 units for a frame ends the overlap. The physics step reports only
        // new overlaps, so moving it back counts as a fresh hit once trackDelay has passed.
        shell.transform.position += Vector3.up * 10;
        Engine.Frame(Game.Step);
        shell.transform.position = other.transform.position;
        Engine.Frame(Game.Step);
        Assert.False(shell);
        // The victim is stunned for close to 2 s. The range allows for the frame that has already
        // run since the hit.
        Assert.InRange(other.movement.disabledTime, 1.9f, 2f);
        // The thrower celebrates the hit, as with every other item's hit; the victim does not.
        Assert.True(kart.kartParts.character.GetComponent<Animator>().GetBool("CelebrateT"));
        Assert.False(other.kartParts.character.GetComponent<Animator>().GetBool("CelebrateT"));

        // A network kart's button reaches its items as sent. It counts as up while the roulette
        // runs, so no shown item is used or kept; held to the end, it presses on the item drawn.
        KartController remote = Game.Kart(7);
        remote.movement.networkRemote = true;
        remote.items.itemButton = true;
        Assert.Equal(1, remote.place);
        // The item box is moved onto the 1st-place remote kart instead of moving the kart.
        GameObject.FindGameObjectWithTag("Item Box").transform.position = remote.transform.position;
        Engine.Frame(Game.Step);
        Assert.True(remote.items.choosingItem);
        int things = GameObject.FindGameObjectsWithTag("Items").Length;
        // The button is held 1 s, released for one frame, then held 1.3 s: about 2.3 s in all,
        // inside the 2.5 s roulette. The unchanged Items count and zero boost and star time show
        // that nothing was used. The last 0.3 s ends the roulette with the button down, so the
        // drawn item is pressed and spawns.
        Game.Run(1f);
        remote.items.itemButton = false;
        Engine.Frame(Game.Step);
        remote.items.itemButton = true;
        Game.Run(1.3f);
        Assert.True(remote.items.choosingItem);
        Assert.Equal(things, GameObject.FindGameObjectsWithTag("Items").Length);
        Assert.Equal(0, remote.movement.boostSeconds + remote.items.starTimer);
        Game.Run(0.3f);
        Assert.NotNull(remote.items.itemInstances[0]);
        Assert.Empty(Engine.errors);
    }

    [Fact]
    public void ItemTablesKeepEachPlaceAndModeToItsIds() {
        // Ids a place can draw (8 racers), by mode; 8 and 9 may become 24.
        string[] normal = { "1 4 5 8 9 13", "1 4 5 8 9 12 13 14 15", "4 5 8 9 12 14 15 17 19", "4 5 8 9 12 14 15 17 19",
            "5 8 9 12 14 15 17 19 20", "8 9 12 14 15 17 18 19 20", "8 9 12 17 18 19 20 21 22", "12 17 18 20 21 22 23" };
        string[] boring = { "1 4 5 8 9 13", "1 4 5 8 9 13 14 15", "4 5 8 9 14 15 17 19", "8 9 12 14 17 18 19 20" };
        string[] crazy = { "4 5 8 9 12 14 15 17 19", "8 9 12 14 15 17 19 20 23", "8 9 12 17 18 19 20 21 22 23", "12 17 18 20 21 22 23" };
        Game.Boot();
        Game.Race();
        int homing = 0, shells = 0;
        foreach ((GameController.ItemModes mode, string[] table) in new[] {
                (GameController.ItemModes.Normal, normal), (GameController.ItemModes.Boring, boring), (GameController.ItemModes.Crazy, crazy) }) {
            GameController.ItemMode = mode;
            SortedSet<byte>[] drawn = Enumerable.Range(0, 8).Select(_ => new SortedSet<byte>()).ToArray();
            // Each frame, every kart starts again with no item and the roulette on, and the id it
            // holds after the frame is recorded under its current place. The sets must equal the
            // rows exactly, so every id of a row has to turn up within 150 frames.
            for (int f = 0; f < 150; f++) {
                for (int i = 0; i < 8; i++) {
                    Game.Kart(i).items.myItem = 0;
                    Game.Kart(i).items.choosingItem = true;
                }
                Engine.Frame(Game.Step);
                for (int i = 0; i < 8; i++) {
                    byte item = Game.Kart(i).items.myItem;
                    drawn[Game.Kart(i).place - 1].Add(item);
                    if (item == 24) homing++;
                    if (item == 8 || item == 9 || item == 24) shells++;
                }
            }
            for (int place = 1; place <= 8; place++) {
                // Each row covers 8 / table.Length places. For the 4-row tables, place 5 reads row
                // (5 - 1) * 4 / 8 = 2, and places 7 and 8 both read row 3.
                string ids = table[(place - 1) * table.Length / 8];
                Assert.Equal(ids, string.Join(" ", drawn[place - 1].Where(id => id != 24)));
                // Id 24 is left out of the equality above. It may appear only for places whose row
                // holds 8 or 9.
                Assert.True(!drawn[place - 1].Contains(24) || ids.Split(' ').Intersect(new[] { "8", "9" }).Any());
            }
        }
        // The homing share is counted over every draw of 8, 9 or 24 across all three modes, and
        // must fall between 4% and 10%.
        Assert.InRange(homing / (float)shells, 0.04f, 0.1f);
        Assert.Empty(Engine.errors);
    }

    [Fact]
    public void TripleShellsOrbitThenFireOneAPressCountingDown() {
        KartController kart = Racing();
        KartItems items = kart.items;
        Game.Put(kart, 250);
        items.myItem = 8;
        Press();
        GameObject[] shells = items.itemInstances.ToArray();
        Assert.All(shells, s => Assert.Same(kart.transform, s.transform.parent));
        Vector3 before = shells[0].transform.localPosition;
        Engine.Frame(Game.Step);
        // The three shells stay parented to the kart and move in its local space from frame to
        // frame, which is the orbit.
        Assert.NotEqual(before, shells[0].transform.localPosition);
        Assert.Equal(8, items.myItem);

        List<byte> left = new List<byte>();
        for (int i = 0; i < 3; i++) {
            Press();
            left.Add(items.myItem);
        }
        // Each press fires one shell. The id goes from 8 (three shells) to 7 and 6, and the third
        // throw clears it to 0.
        Assert.Equal(new byte[] { 7, 6, 0 }, left);
        Assert.All(shells, s => Assert.Null(s.transform.parent));
        Assert.Empty(Engine.errors);
    }

    [Fact]
    public void LightningHitsEachOtherRacerByPlaceButNotTheUserOrAStar() {
        KartController kart = Racing(), star = Game.Kart(3), loaded = Game.Kart(5);
        star.items.starTimer = 6.5f;
        Engine.Frame(Game.Step);
        kart.items.myItem = 21;
        // Kart 5 holds the triple shell, so the lightning test also shows that a struck kart loses
        // its held item.
        loaded.items.myItem = 8;
        Input.held.Add(KeyCode.LeftShift);
        Engine.Frame(Game.Step);
        foreach (KartController other in Enumerable.Range(1, 7).Select(Game.Kart).Where(k => k != star)) {
            // 1st place is stunned 8 s, 8th 1 s
            Assert.Equal(9 - other.place, other.items.lightningLeft, 0.03);
            Assert.True(other.movement.disabledTime > 1);
        }
        Assert.Equal(0, loaded.items.myItem);
        Assert.Equal(0, star.items.lightningLeft);
        Assert.Equal(0, star.movement.disabledTime);
        Assert.Equal(0, kart.items.lightningLeft);
        Assert.Equal(0, kart.movement.disabledTime);
        Assert.Equal(0, kart.items.myItem);
        Assert.Empty(Engine.errors);
    }

    [Fact]
    public void BumpedByAStarLosesItemsDroppingBoostsAndStarUnlessItHasAStar() {
        Game.Boot();
        Game.Race();
        KartController kart = Game.Kart(0), other = Game.Kart(1);
        Game.Put(kart, 250);
        Game.Put(other, 300);
        kart.items.starTimer = 6.5f;
        // Kart 0 has the star and sits at 250, while the other kart waits at 300 until it is put
        // onto kart 0.
        Engine.Frame(Game.Step);
        foreach ((byte item, string drop, int count) in new[] {
                ((byte)15, Mushroom, 1), ((byte)16, Mushroom, 2), ((byte)17, Mushroom, 3), ((byte)20, "item_starPrefab(Clone)", 1) }) {
            int before = Count(drop);
            other.items.myItem = item;
            Game.Put(other, 250);
            Engine.Frame(Game.Step);
            Assert.Equal(before + count, Count(drop));
            Assert.Equal(0, other.items.myItem);
            Assert.True(other.movement.disabledTime > 1);
            // Moving the victim away to 300 ends the overlap, so the next Put at 250 is a new
            // contact the physics step reports again. The 1.5 s run lets the stun wear off in
            // between.
            Game.Put(other, 300);
            Game.Run(1.5f);
        }
        other.items.starTimer = 6.5f;
        other.items.myItem = 17;
        Game.Put(other, 250);
        Engine.Frame(Game.Step);
        Assert.Equal(17, other.items.myItem);
        // The loop dropped 1 + 2 + 3 = 6 mushrooms. The bump on a kart with its own star adds none
        // and leaves id 17 held.
        Assert.Equal(6, Count(Mushroom));
        Assert.Empty(Engine.errors);
    }
}
