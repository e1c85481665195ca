using System.Linq;
using UnityEngine;
using Xunit;

public class DrivingTests {
    float along;

    static TrackCameraBehavior Track => Object.FindObjectOfType<TrackCameraBehavior>();
    static void RunTo(float time) { while (Track.timePassed < time) Engine.Frame(Game.Step); }

    // The host's physics: the kart runs along the loop at this speed for a time or until done.
    void Drive(KartController k, float speed, float seconds, System.Func<bool> done = null, int lane = 4) {
        for (float t = 0; t < seconds - 1e-4f && done?.Invoke() != true; t += Game.Step) {
            along += speed * Game.Step;
            Game.Put(k, along, lane);
            Engine.Frame(Game.Step);
        }
    }

    // Player 1 on the long straight (160-300) at the start, W and D held.
    KartController Start() {
        Game.Race();
        along = 165;
        Game.Put(Game.Kart(0), along, 4);
        RunTo(15);
        Input.held.UnionWith(new[] { KeyCode.W, KeyCode.D });
        return Game.Kart(0);
    }

    // Holds drift for the given time, sliding slowly after the hop.
    void Slide(KartController k, float seconds) {
        Input.held.Add(KeyCode.Space);
        Drive(k, 0.6f * k.movement.nominalMaxSpeed, 2 * Game.Step);
        Drive(k, 0.3f * k.movement.nominalMaxSpeed, seconds - 2 * Game.Step);
    }

    // Slides, then lets go: the level reached and the boost paid.
    (int level, float boost) Drift(KartController k, float seconds) {
        Slide(k, seconds);
        int level = k.movement.driftBoostType;
        Input.held.Remove(KeyCode.Space);
        Drive(k, 0.3f * k.movement.nominalMaxSpeed, Game.Step);
        return (level, k.movement.boostSeconds);
    }

    class CullProbe : MonoBehaviour {
        public bool inverted;
        void OnPreRender() => inverted = GL.invertCulling;
    }

    [Fact]
    public void PlayerDrivesMirroredDriftsBoostsAndIsChasedByTheCamera() {
        Game.Boot();
        GameController.RaceClass = GameController.Classes.Mirror;
        KartController k = Start();
        KartMovement m = k.movement;
        WheelCollider[] w = k.kartParts.wheelColliders;
        Camera cam = k.kartParts.myCamera;
        CullProbe probe = cam.gameObject.AddComponent<CullProbe>();
        float n = m.nominalMaxSpeed;
        Drive(k, 0.6f * n, 0.6f);
        Assert.True(w[0].motorTorque < 0 && w[3].motorTorque < 0);
        // D steers the front wheels left of their 90° base in a mirror class.
        Assert.True(w[0].steerAngle < 90 && w[1].steerAngle < 90);
        Assert.Equal(90, w[2].steerAngle);
        Assert.Same(k.transform, cam.transform.parent);
        Assert.Equal(9, cam.transform.localPosition.x);
        Assert.True(cam.projectionMatrix.m00 < 0 && probe.inverted && !GL.invertCulling);

        Input.held.Add(KeyCode.Q);
        Drive(k, 0.6f * n, Game.Step);
        Assert.Equal(-9, cam.transform.localPosition.x);
        Input.held.Remove(KeyCode.Q);

        Input.held.Add(KeyCode.Space);
        Drive(k, 0.6f * n, Game.Step);
        Assert.Equal(4, k.GetComponent<Rigidbody>().velocity.y);   // the hop
        Drive(k, 0.6f * n, Game.Step);
        Assert.Equal(-1, m.driftInside);
        Assert.All(w, c => Assert.Equal(0.5f, c.sidewaysFriction.stiffness));
        Drive(k, 0.3f * n, 1.7f);
        Assert.Equal(2, m.driftBoostType);
        Input.held.ExceptWith(new[] { KeyCode.Space, KeyCode.D });
        Drive(k, 0.3f * n, Game.Step);
        Assert.Equal(1.7f, m.boostSeconds, 3);
        Assert.Equal(0, m.driftInside);
        Assert.All(w, c => Assert.True(c.sidewaysFriction.stiffness > 0.5f));

        // Past the nominal cap a boost still drives; without one the kart brakes.
        Drive(k, 1.2f * n, 0.2f);
        Assert.True(m.moveForward > 0);
        Assert.InRange(cam.fieldOfView, 62, 90);
        Drive(k, 0.3f * n, 1.6f);
        Drive(k, 1.2f * n, Game.Step);
        Assert.True(m.boostSeconds == 0 && m.moveForward < 0);

        k.transform.rotation *= Quaternion.Euler(0, 0, 180);
        Engine.Frame(Game.Step);
        Assert.Null(cam.transform.parent);
        Drive(k, 0.3f * n, Game.Step);
        Assert.Same(k.transform, cam.transform.parent);
    }

    [Fact]
    public void DriftChargeLevelsPayBoostOnlyOnRelease() {
        Game.Boot();
        KartController k = Start();
        KartMovement m = k.movement;
        Drive(k, 0.6f * m.nominalMaxSpeed, 0.6f);
        // Charged to level 1, then slowed under a fifth of nominal speed: no boost.
        Slide(k, 1);
        Assert.Equal(1, m.driftInside);   // D steers right outside the mirror classes
        Assert.Equal(1, m.driftBoostType);
        Drive(k, 0.1f * m.nominalMaxSpeed, 3 * Game.Step);
        Input.held.Remove(KeyCode.Space);
        Drive(k, 0.1f * m.nominalMaxSpeed, Game.Step);
        Assert.Equal(0, m.driftInside);
        Assert.Equal(0, m.boostSeconds);
        Assert.Equal((0, 0f), Drift(k, 0.75f));
        Assert.Equal((1, 0.85f), Drift(k, 0.9f));
        Assert.Equal((2, 1.7f), Drift(k, 1.7f));
    }

    [Fact]
    public void StartBoostTiersFollowThrottleHeldBeforeTheStart() {
        Game.Boot();
        Game.Race(humans: 4);
        KartMovement[] m = Enumerable.Range(0, 8).Select(p => Game.Kart(p).movement).ToArray();
        void Gas(int p) => Input.held.Add(LKInput.ControlSchemes[(byte)m[p].inputMethod].accelerate);
        // Held from before the countdown (3 s), or from 12.45, 13.45 and 13.85 s on.
        Gas(3);
        RunTo(12.45f);
        Gas(2);
        RunTo(13.45f);
        Gas(1);
        RunTo(13.85f);
        Gas(0);
        m[4].AIHandicap = 0.9f;
        m[5].AIHandicap = 0.95f;
        RunTo(15);
        Assert.InRange(m[0].boostSeconds, 1, 1.1f);
        Assert.InRange(m[1].boostSeconds, 1.4f, 1.5f);
        Assert.True(m[2].disabledType == 2 && m[2].boostSeconds == 0);
        Assert.Contains(Object.FindObjectsOfType<itemHolding>(), i => i.name == "item_bananaPrefab(Clone)" && i.owner == m[3].gameObject);
        // CPUs by handicap: low stalls, middling gets nothing, high boosts.
        Assert.Equal(2, m[4].disabledType);
        Assert.True(m[5].disabledType == 0 && m[5].boostSeconds == 0);
        Assert.InRange(m[6].boostSeconds, 1, 1.5f);
    }

    [Fact]
    public void CpuFollowsWaypointsForksAndDriftZonesAndUsesItems() {
        Game.Boot();
        Game.Race(difficulty: 2);
        KartController[] karts = Enumerable.Range(0, 8).Select(Game.Kart).ToArray();
        KartController Place(int p) => karts.First(k => k.place == p);
        RunTo(15);
        // Items go back from 1st place, ahead from 2nd and the last two, else neither way.
        Assert.Equal(new[] { -1f, 1f, 0f, 1f }, new[] { 1, 2, 4, 7 }.Select(p => Place(p).items.itemDirectionAxis));
        KartController cpu = Place(1), idle = Place(3);
        KartMovement m = cpu.movement;
        idle.items.myItem = 15;
        // A wall just ahead of the stopped CPU: it backs up.
        GameObject wall = new GameObject("wall");
        wall.transform.position = idle.transform.position - 4 * idle.transform.right;
        wall.AddComponent<BoxCollider>().size = new Vector3(1, 4, 2);

        m.AIHandicap = 2;
        along = -6;
        float v = 0.9f * m.nominalMaxSpeed;
        Drive(cpu, v, 14 / v);
        Assert.Equal(1.7f, m.AIHandicap);   // the cap of hard difficulty
        Drive(cpu, v, 104 / v);
        Assert.InRange(m.AIHandicap, 1.696f, 1.7f);   // two waypoints on, 0.002 each at most
        AIwaypointController next = m.nextWaypoint.GetComponent<AIwaypointController>();
        Assert.Equal(3, next.order);
        Assert.InRange(m.currentWaypointPath, 1, 2);
        Assert.Equal(m.currentWaypointPath, next.trackID);
        Drive(cpu, v, 41 / v);
        Assert.Equal(4, m.nextWaypoint.GetComponent<AIwaypointController>().order);
        Assert.Equal(0, m.currentWaypointPath);
        Assert.True(idle.movement.moveForward < 0);

        // The corner at 300 turns right: a tight zone drifts its own way, a wide one the turn's.
        driftZone zone = Object.FindObjectOfType<driftZone>();
        foreach (var (dir, sev, inside) in new[] {
                (driftZone.DriftDir.Left, driftZone.DriftSev.Tight, -1), (driftZone.DriftDir.Left, driftZone.DriftSev.Wide, 1) }) {
            zone.direction = dir;
            zone.severity = sev;
            along = 225;
            Drive(cpu, v, 100 / v, () => m.driftInside != 0);
            Assert.Equal(inside, m.driftInside);
            Drive(cpu, v, 40 / v);
        }
        Assert.Equal(0, idle.items.myItem);   // used at random on the way
    }

    [Fact]
    public void EffectsFollowCollisionsHitsEngineDriftChargeAndFinish() {
        Game.Boot();
        GameController.racer[0].kartID = 8;
        Game.Race();
        KartController k = Game.Kart(0), cpu = Game.Kart(1);
        KartController[] cpus = Enumerable.Range(1, 7).Select(Game.Kart).ToArray();
        float n = k.movement.nominalMaxSpeed;
        AudioSource engine = k.GetComponent<AudioSource>(), master = GameController.MasterGC.GetComponent<AudioSource>();
        ParticleSystem sparks = k.kartParts.driftSparkObjs[0].GetComponent<ParticleSystem>();
        (float, Color) Sparks() => (sparks.emission.rateOverTime, sparks.main.startColor);
        Animator Anim(KartController c) => c.kartParts.character.GetComponent<Animator>();
        Assert.False(engine.enabled);
        RunTo(12);
        Assert.True(engine.enabled);
        Assert.False(cpu.GetComponent<AudioSource>().enabled);

        // Player 1 hits player 2 at 10, then player 3 at 25, heard at its own camera.
        foreach (var (lane, speed, clips) in new[] { (6, 10f, "impact 0|impact 1"), (5, 25f, "impact 2|impact 3") }) {
            master.oneShots.Clear();
            along = -40;
            Drive(k, speed, 1, () => master.oneShots.Count > 0, lane);
            Assert.All(master.oneShots, s => {
                Assert.Contains(s.clip.name, clips.Split('|'));
                Assert.InRange(s.volume, 0.1f, 0.25f);
            });
        }
        Assert.NotNull(k.transform.Find("collision sparks(Clone)"));

        // Player 1's shell hits player 2: the one hit winces, the thrower celebrates.
        Object.Instantiate(k.items.itemPrefabs[5], cpu.transform.position, Quaternion.identity).GetComponent<itemHolding>().owner = k.gameObject;
        Engine.Frame(Game.Step);
        Assert.True(Anim(cpu).GetBool("OuchT") && !Anim(cpu).GetBool("CelebrateT") && Anim(k).GetBool("CelebrateT"));

        // Kart 8's own pitch: 2.6 while boosting (a start boost), near 1.17 just past top speed.
        RunTo(13.45f);
        Input.held.Add(KeyCode.W);
        RunTo(15);
        Game.Run(1.4f);
        Assert.Equal(2.6f, engine.pitch, 1);
        Assert.InRange(cpus.First(c => c.kartID != 8).GetComponent<AudioSource>().pitch, 0.75f, 0.85f);
        GameController.Pause();
        Engine.Frame(Game.Step);
        Assert.Equal(0.2f, engine.pitch);
        GameController.Unpause();
        Game.Run(0.7f);
        along = 165;
        Drive(k, 1.02f * n, 1.5f);
        Assert.InRange(engine.pitch, 1.17f, 1.25f);

        along = 165;
        Input.held.Add(KeyCode.D);
        Drive(k, 0.6f * n, 0.6f);
        Assert.Equal(0, Sparks().Item1);
        Slide(k, 2 * Game.Step);
        Assert.Equal((20f, new Color(.2f, .2f, .2f)), Sparks());
        Slide(k, 0.9f);
        Assert.Equal((50f, new Color(.1f, .9f, 1)), Sparks());
        Slide(k, 0.8f);
        Assert.Equal((90f, new Color(1, .6f, .1f)), Sparks());
        Drift(k, 0);
        Assert.Equal(0, Sparks().Item1);

        // Top-half finishers celebrate, the others are sad; a finished kart's engine stops. The
        // last one finishes a second after the rest.
        KartController last = cpus.First(c => c.place == 8);
        last.time += 1;
        foreach (KartController c in cpus.Append(k)) c.finished = true;
        Engine.Frame(Game.Step);
        Assert.True(Anim(k).GetBool("CelebratingB") && Anim(last).GetBool("SadB") && !engine.enabled);
    }
}
