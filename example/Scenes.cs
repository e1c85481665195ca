// The example's scenes and prefabs, built as Unity would load them from the project's files.
// Art, sounds and textures are blank placeholders. One layout serves every track: a loop driven
// towards -x from the finish line, the grid just behind it.
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>Stands for a camera's image effect, which only renders and so does nothing here.</summary>
public class ImageEffect : MonoBehaviour { }

/// <summary>
/// Builds every scene the example loads and holds the track's geometry. A position s along the loop
/// is measured from the finish line in the direction of travel and is turned into a point by Side,
/// with lane offsetting it sideways. Register hands the scene builders to Engine, which runs one at
/// the end of the frame in which that scene is requested.
/// </summary>
public static class Scenes {
    /// <summary>
    /// The corners are walked in order, closing back to the first, so the sides are 100, 60, 140,
    /// 60 and 40 long.
    /// </summary>
    public static readonly Vector3[] Corners = {
        new Vector3(0, 0, 0), new Vector3(-100, 0, 0), new Vector3(-100, 0, 60), new Vector3(40, 0, 60), new Vector3(40, 0, 0) };
    /// <summary>
    /// Must equal the sides' sum, 400: Side walks the sides with no bound, so a larger Length runs
    /// past the array's end and a smaller one leaves the end of the loop unreached.
    /// </summary>
    public const float Length = 400;
    /// <summary>Along the loop: the checkpoints (the first is the finish line) and the AI
    /// waypoints by order (a fork at order 3).</summary>
    public static readonly float[] CheckpointAt = { 0, 45, 90, 130, 200, 260, 320, 345 };
    public static readonly float[] WaypointAt = { 5, 60, 110, 150, 230, 310, 340 };
    /// <summary>Grid slot i lies GridAt[i] behind the finish line, in lane i.</summary>
    public static float GridAt(int slot) => 6 + 4 * slot;
    /// <summary>
    /// Slots 0 to 7 spread from -10.5 to +10.5, 3 apart, centred on the track's middle line.
    /// </summary>
    public static float Lane(int slot) => -10.5f + 3 * slot;

    // The side of the loop that s lies on: its start, its direction and how far along it s is.
    static (Vector3 start, Vector3 direction, float along) Side(float s) {
        // Brings any s, negative or past a lap, into 0 to 400: -6 gives 394 and 405 gives 5.
        s = ((s % Length) + Length) % Length;
        for (int i = 0; ; i++) {
            Vector3 a = Corners[i], b = Corners[(i + 1) % Corners.Length];
            // For s = 150 the first side takes 100, leaving 50; that is under the second side's
            // 60, so the point is (-100, 0, 50) heading +z.
            if (s < Vector3.Distance(a, b)) return (a, (b - a).normalized, s);
            s -= Vector3.Distance(a, b);
        }
    }
    public static Vector3 DirectionAt(float s) => Side(s).direction;
    public static Vector3 PointAt(float s, float lane = 0) {
        (Vector3 start, Vector3 direction, float along) = Side(s);
        // Cross(up, direction) is the right of travel in Unity's axes, so a positive lane lies to
        // the right: heading -x, lane 3 adds 3 to z.
        return start + direction * along + Vector3.Cross(Vector3.up, direction) * lane;
    }
    /// <summary>The host's physics: puts a kart at that point of the loop, facing the way (a
    /// kart faces -x in its own space), its velocity set to match the move.</summary>
    public static void Place(KartController kart, float along, float lane, float deltaTime) {
        Vector3 before = kart.transform.position;
        kart.transform.position = PointAt(along, lane);
        // Looking along the right of travel makes the kart's local -x the direction of travel;
        // when heading -x this is the identity rotation.
        kart.transform.rotation = Quaternion.LookRotation(Vector3.Cross(Vector3.up, DirectionAt(along)), Vector3.up);
        // Velocity is the displacement over the step, so a kart left in place gets zero. PointAt
        // is continuous where along passes 400, so crossing the line causes no jump.
        kart.GetComponent<Rigidbody>().velocity = (kart.transform.position - before) / deltaTime;
    }

    static T Named<T>(string name) where T : UnityEngine.Object, new() => new T { name = name };
    static Texture2D Blank() => new Texture2D(1, 1);
    static Texture2D[] Blanks(int n) { Texture2D[] t = new Texture2D[n]; for (int i = 0; i < n; i++) t[i] = Blank(); return t; }

    /// <summary>
    /// Every such object gets exactly one BoxCollider of the given size, a trigger or solid as
    /// asked, besides the listed components.
    /// </summary>
    static GameObject Thing(string name, string tag, Vector3 position, Vector3 size, bool trigger, params Type[] components) {
        GameObject g = new GameObject(name, components) { tag = tag };
        g.transform.position = position;
        BoxCollider box = g.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = trigger;
        return g;
    }
    // A box across the track at s, thin along the way.
    static GameObject Across(string name, string tag, float s, float lane, params Type[] components) =>
        Thing(name, tag, PointAt(s, lane), DirectionAt(s).x != 0 ? new Vector3(1, 10, 30) : new Vector3(30, 10, 1), true, components);
    /// <summary>
    /// Adds a DestroyAfterTime set to the given seconds and returns the same object, so it can be
    /// used in place.
    /// </summary>
    static GameObject Lasting(GameObject g, float seconds) { g.AddComponent<DestroyAfterTime>().timeBeforeDestrucion = seconds; return g; }
    static GameObject Particles(string name) => Lasting(new GameObject(name, typeof(ParticleSystem)), 1);
    static GameObject Item(string name, bool trigger, params Type[] components) {
        GameObject g = Thing(name, "Items", Vector3.zero, new Vector3(1, 1, 1), trigger, components);
        g.AddComponent<Rigidbody>();
        return g;
    }

    public static void Register() {
        // The kart is built once inside Engine.Asset, so it and every object its builder makes are
        // assets: no messages reach them and no Find returns them. All sixteen tracks share this
        // one template.
        GameObject kart = Engine.Asset(Kart);
        Engine.AddScene(0, Master);
        Engine.AddScene(1, Menu);
        Engine.AddScene(2, Trophy);
        for (int scene = 4; scene < 20; scene++) {
            // Each scene's lambda captures its own copy of the index; otherwise it would read the
            // shared loop variable, which is 20 once the loop ends.
            int track = scene - 4;
            Engine.AddScene(scene, () => Track(track, kart));
        }
    }

    /// <summary>
    /// Builds scene 0's one object. Engine holds back Awake while a scene builds and then wakes
    /// components in the order they were added, so GameController, added last, wakes after all the
    /// others here.
    /// </summary>
    static void Master() {
        GameObject master = new GameObject("Master", typeof(AudioSource));
        master.GetComponent<AudioSource>().clip = Named<AudioClip>("title music");
        master.GetComponent<AudioSource>().loop = true;
        GUIController gui = master.AddComponent<GUIController>();
        gui.mainStyle = new GUIStyle();
        gui.mainStyle.normal.background = Blank();
        gui.font = new[] { new Font(), new Font() };
        gui.pTokens = Blanks(8);
        MinimapDrawer minimap = master.AddComponent<MinimapDrawer>();
        minimap.charIcons = Blanks(9);
        minimap.placeNumbers = Blanks(8);
        // Indexes 0 to 15, so trackMaps must already hold at least 16 entries. The bounds span x
        // -115 to 55 and z -15 to 75, which is the loop's corners with 15 to spare on each side.
        for (int i = 0; i < 16; i++) minimap.trackMaps[i] = new MinimapDrawer.TrackMap { map = Blank(), bounds = new Rect(-115, -15, 170, 90) };
        MenuSounds sounds = master.AddComponent<MenuSounds>();
        sounds.changeSound = Named<AudioClip>("change");
        sounds.confirmSound = Named<AudioClip>("confirm");
        sounds.invalidSound = Named<AudioClip>("invalid");
        sounds.cancelSound = Named<AudioClip>("cancel");
        sounds.menuMusic = Named<AudioClip>("menu music");
        sounds.elevatorMusic = Named<AudioClip>("elevator music");
        master.AddComponent<LKInput>();
        master.AddComponent<TouchControls>().touchControlImages = Blanks(3);
        master.AddComponent<GameController>();
    }

    /// <summary>
    /// Builds the menu scene: a button selected in a new EventSystem that is made current, plus the
    /// selector, the splash text and two VersionNo objects, of which only the first is marked
    /// master and given version values.
    /// </summary>
    static void Menu() {
        GameObject button = new GameObject("Button", typeof(RectTransform));
        button.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0, -120, 0);
        button.GetComponent<RectTransform>().sizeDelta = new Vector2(300, 60);
        EventSystem.current = new GameObject("EventSystem", typeof(EventSystem)).GetComponent<EventSystem>();
        EventSystem.current.SetSelectedGameObject(button);
        new GameObject("Selector", typeof(CanvasRenderer), typeof(SelectorIndicator));
        new GameObject("Splash", typeof(SplashText)).GetComponent<SplashText>().splashes = new[] { "Splash one", "Splash two", "Splash three" };
        VersionNo version = new GameObject("Version", typeof(GUIText), typeof(VersionNo)).GetComponent<VersionNo>();
        version.master = true;
        version.version = "1.0";
        version.month = 12; version.day = 13; version.year = 2026;
        new GameObject("Version copy", typeof(GUIText), typeof(VersionNo));
    }

    static void Trophy() {
        trophy cup = new GameObject("Trophy", typeof(Renderer), typeof(trophy)).GetComponent<trophy>();
        cup.happySkybox = Named<Material>("happy sky");
        cup.sadSkybox = Named<Material>("sad sky");
        cup.gold = Named<Material>("gold");
        cup.silver = Named<Material>("silver");
        cup.bronze = Named<Material>("bronze");
    }

    /// <summary>
    /// Every track index gets the same layout; only track 1 adds the roundabout.
    /// </summary>
    static void Track(int track, GameObject kart) {
        // A checkpoint's order is its index, so order 0 is the one at s = 0, the finish line.
        for (int i = 0; i < CheckpointAt.Length; i++)
            Across("Checkpoint " + i, "Checkpoint", CheckpointAt[i], 0, typeof(checkPointController)).GetComponent<checkPointController>().order = (byte)i;
        for (int i = 0; i < WaypointAt.Length; i++) {
            AIwaypointController w = Across("Waypoint " + i, "AI Waypoint", WaypointAt[i], 0, typeof(AIwaypointController)).GetComponent<AIwaypointController>();
            w.order = (byte)i;
            // This is the fork at order 3. This waypoint gets trackID 1, and a twin at the same s
            // but 40 to the right gets trackID 2; at s = 150 the twin sits at (-60, 0, 50).
            if (i == 3) {
                w.trackID = 1;
                AIwaypointController other = Across("Waypoint 3b", "AI Waypoint", WaypointAt[i], 40, typeof(AIwaypointController)).GetComponent<AIwaypointController>();
                other.order = 3;
                other.trackID = 2;
            }
        }
        // The zone is centred on (40, 0, 60), where travel turns from +x to -z, which is to the
        // right of travel. The box spans 30 each way.
        driftZone zone = Thing("Drift zone", "AI Drift Zone", Corners[3], new Vector3(30, 10, 30), true, typeof(driftZone)).GetComponent<driftZone>();
        zone.direction = driftZone.DriftDir.Right;
        // A flat box 2 high at y = -30 and 300 across, lying under the whole loop.
        Thing("Out of bounds", "Out of Bounds", new Vector3(-30, -30, 30), new Vector3(300, 2, 300), true);
        // One particle template, made an asset, serves all eight boxes.
        GameObject boxParticles = Engine.Asset(() => Particles("box burst"));
        // Eight boxes stand in a row across the track at s = 150, one in each grid lane.
        for (int lane = 0; lane < 8; lane++)
            Thing("Item box", "Item Box", PointAt(150, Lane(lane)), new Vector3(1.5f, 1.5f, 1.5f), true, typeof(itemBox)).GetComponent<itemBox>().particlePrefab = boxParticles;

        GameObject camera = new GameObject("Track camera", typeof(Camera), typeof(AudioSource), typeof(TrackCameraBehavior), typeof(ImageEffect)) { tag = "TrackCamera" };
        camera.transform.position = new Vector3(-30, 40, -40);
        camera.GetComponent<AudioSource>().clip = Named<AudioClip>("track " + track + " music");
        camera.AddComponent<imageEffectsManager>().imageEffects = new Behaviour[] { camera.GetComponent<ImageEffect>() };

        startingPositionsController grid = new GameObject("Starting positions", typeof(startingPositionsController)).GetComponent<startingPositionsController>();
        grid.kartObj = kart;
        // StartingPositions must hold at least 8 entries. The slots wrap to just behind the line:
        // slot 0 is at s = -6, that is 394, at (6, 0, -10.5).
        for (int i = 0; i < 8; i++) {
            grid.StartingPositions[i] = new GameObject("Start " + i);
            grid.StartingPositions[i].transform.position = PointAt(-GridAt(i), Lane(i));
        }
        if (track == 1) {
            rainbowRoundabout roundabout = new GameObject("Roundabout", typeof(Renderer), typeof(rainbowRoundabout)).GetComponent<rainbowRoundabout>();
            roundabout.GetComponent<Renderer>().material = Named<Material>("roundabout");
            roundabout.rainbowMaterial = Named<Material>("rainbow");
        }
    }

    /// <summary>
    /// Builds the kart template. The root carries the kart scripts and a 4 × 1 × 2 box, long along
    /// x because the kart faces -x; the wheels, model and camera are its children.
    /// </summary>
    static GameObject Kart() {
        GameObject kart = new GameObject("Kart", typeof(Rigidbody), typeof(AudioSource), typeof(KartController), typeof(KartMovement),
            typeof(KartInit), typeof(KartItems), typeof(KartParts), typeof(KartEffects)) { tag = "Kart" };
        kart.AddComponent<BoxCollider>().size = new Vector3(4, 1, 2);
        foreach (string wheel in new[] { "FL", "FR", "BL", "BR" }) {
            new GameObject("wheel" + wheel, typeof(Renderer)).transform.parent = kart.transform;
            new GameObject("wheelCollider" + wheel, typeof(WheelCollider)).transform.parent = kart.transform;
        }
        new GameObject("kartModel", typeof(MeshFilter), typeof(Renderer)).transform.parent = kart.transform;
        GameObject camera = new GameObject("Kart camera", typeof(Camera), typeof(KartCamera), typeof(ImageEffect)) { tag = "Kart Camera" };
        camera.AddComponent<imageEffectsManager>().imageEffects = new Behaviour[] { camera.GetComponent<ImageEffect>() };
        camera.transform.parent = kart.transform;
        // +9 on local x puts the camera 9 behind the kart, which faces -x, and 4 above it.
        camera.transform.localPosition = new Vector3(9, 4, 0);

        KartInit init = kart.GetComponent<KartInit>();
        init.driftSparkPrefab = new GameObject("drift sparks", typeof(ParticleSystem));
        init.exhaustEffeckPrefab = new GameObject("exhaust", typeof(ParticleSystem), typeof(exhaustSmokeEffect));
        // Nine drivers and nine kart meshes, so characterPrefabs and kartModels must already hold
        // at least nine slots; impactSounds below needs four.
        for (int i = 0; i < 9; i++) {
            init.characterPrefabs[i] = new GameObject("driver " + i, typeof(Animator));
            init.kartModels[i] = Named<Mesh>("kart " + i);
        }
        init.engineNoises = new[] { Named<AudioClip>("engine 0"), Named<AudioClip>("engine 1"), Named<AudioClip>("engine 2") };

        KartEffects effects = kart.GetComponent<KartEffects>();
        for (int i = 0; i < 4; i++) effects.impactSounds[i] = Named<AudioClip>("impact " + i);
        effects.lapCompleteSound = Named<AudioClip>("lap");
        effects.finalLapSound = Named<AudioClip>("final lap");
        effects.victorySound = Named<AudioClip>("victory");
        effects.defeatSound = Named<AudioClip>("defeat");
        effects.collisionSparkPrefab = Particles("collision sparks");

        GameObject burst = Particles("shell burst");
        // The shell's explosion and burst templates are built inside the same Asset call, so they
        // are assets like the rest of the kart.
        GameObject explosion = Thing("explosion", "Explosion", Vector3.zero, new Vector3(10, 10, 10), true, typeof(explosionControl));
        GameObject shell = Item("shell", true, typeof(shell), typeof(itemHolding));
        shell.GetComponent<shell>().explosionPrefab = explosion;
        shell.GetComponent<shell>().particlePrefab = burst;
        // The entries stay in the order listed. The bullet, star sparkle and lightning templates
        // live 6.2, 6.5 and 0.5 s, and the shock's DestroyAfterTime is left at its own default.
        kart.GetComponent<KartItems>().itemPrefabs = new[] {
            Item("bomb", true, typeof(itemHolding)),
            Lasting(Item("bullet", true, typeof(bulletBill)), 6.2f),
            Item("item_bananaPrefab", true, typeof(itemHolding)),
            Item("item_fakeItemBox", false, typeof(itemHolding)),
            Item("item_mushroomPrefab", false),
            shell,
            Item("item_starPrefab", false),
            Lasting(new GameObject("star sparkle", typeof(ParticleSystem)), 6.5f),
            new GameObject("shock", typeof(ParticleSystem), typeof(DestroyAfterTime)),
            Lasting(new GameObject("lightning"), 0.5f),
        };
        return kart;
    }
}
