/*
 * Runs one kart's race state each frame. It tracks the timer, animates the wheels, detects boost
 * pads, sets the checkpoint-based rawPosition used for ranking, and handles finishing and stuck or
 * fallen karts. Checkpoint triggers update checkpointsPassed, the lap and checkpointNext, which
 * Update then reads to place the kart between two checkpoints. Sibling components are cached in
 * Awake, so other scripts can reach them through these fields from Start onward.
 */
using UnityEngine;

public class KartController : MonoBehaviour
{
    public KartMovement movement;
    public KartInit init;
    public KartItems items;
    public KartParts kartParts;
    public KartEffects effects;

    // the player of this kart - 0 is player one, 1 is player two, etc.
    public byte playerID = 0;
    public byte characterID = 0;
    public byte kartID = 0;

    // the kart activates when the race has started
    public bool activated = false;

    public bool racing = false;

    //you have finished the race...
    public bool finished = false;

    byte currentLap = 0;
    public byte highestLap = 0;
    public byte place = 1;
    public float rawPosition = 0;
    public float[] lapTime = new float[10];
    public float time = 0;

    public sbyte checkpointNext = 0;
    sbyte checkpointPassedLast = -1;
    sbyte checkpointPassedHighest = -1;
    public int checkpointsPassed = -1;

    private float stuckTime = 0;
    private float stationaryTime = 0;

    void Awake()
    {
        movement = GetComponent<KartMovement>();
        init = GetComponent<KartInit>();
        items = GetComponent<KartItems>();
        kartParts = GetComponent<KartParts>();
        effects = GetComponent<KartEffects>();
    }

    void Start()
    {
        // Both counts are static fields of other classes; the difference seeds the last-passed
        // checkpoint before any trigger is hit.
        checkpointPassedLast = (sbyte)(GameController.numberOfCheckpoints - checkPointController.numberOfCheckpoints);
    }

    void Update()
    {
        if (init.enabled)
        {
            // Init runs on the first Update only, because the component is disabled right after.
            init.Init();
            init.enabled = false;
        }

        //****** This block is just for the in-race timer
        if (racing && !finished || movement.manualOverride)
        {
            time += Time.deltaTime;
            lapTime[highestLap] += Time.deltaTime;
        }

        place = GameController.racer[playerID].place;

        // Animate wheels
        movement.onGround = false;
        // Only rear wheels 2 and 3 mark the kart as grounded further down.
        for (int i = 0; i <= 3; i++)
        {
            if (kartParts.wheelColliders[i].isGrounded)
            { //animate wheel based on surface
                Quaternion quat = new Quaternion();
                Vector3 pos;
                kartParts.wheelColliders[i].GetWorldPose(out pos, out quat);
                kartParts.wheels[i].transform.position = new Vector3(kartParts.wheels[i].transform.position.x, pos.y, kartParts.wheels[i].transform.position.z);

                if (kartParts.wheelColliders[i].isGrounded)
                { //detect surfaces under wheels
                    Ray ray = new Ray(pos, -kartParts.wheelColliders[i].transform.up);
                    RaycastHit hit = new RaycastHit();

                    // The one-unit ray straight below the grounded wheel finds the surface it
                    // rests on, and a boost pad material refills one second of boost.
                    if (Physics.Raycast(ray, out hit, 1) && hit.collider != null)
                    {
                        if (hit.collider.material.name == "boostPad" || hit.collider.material.name == "boostPad (Instance)")
                        {
                            movement.boostSeconds = 1;
                        }
                    }

                    if (i == 2 || i == 3)
                    {
                        movement.onGround = true;
                    }
                }
            }
            else
            {
                // An airborne wheel hangs at its collider's local position, dropped by the
                // suspension distance scaled by the collider's y scale.
                kartParts.wheels[i].transform.localPosition = new Vector3(-kartParts.wheelColliders[i].transform.localPosition.z,
                                                            -kartParts.wheelColliders[i].transform.localPosition.x,
                                                            kartParts.wheelColliders[i].transform.localPosition.y - kartParts.wheelColliders[i].suspensionDistance * kartParts.wheelColliders[i].gameObject.transform.localScale.y);
            }

            // rpm / 60 gives revolutions per second, times 360 degrees per frame time: rpm 120
            // spins the mesh 720 degrees per second.
            kartParts.wheels[i].transform.Rotate(new Vector3(1, 0, 0), (kartParts.wheelColliders[i].rpm / 60) * Time.deltaTime * 360, Space.Self);
        }

        //catch any checkpoint error traps
        sbyte diff = checkpointPassedLast;
        // With no checkpoint passed yet, the segment starts from the last checkpoint instead.
        if (diff == -1)
            diff = (sbyte)(checkPointController.numberOfCheckpoints - 1);

        // The whole count plus the fraction of the current segment covered: 4 passed, 10 units
        // left of a 40-unit segment gives 4 + 1 - 0.25 = 4.75.
        rawPosition = checkpointsPassed + 1 - (Vector3.Distance(transform.position, checkPointController.checkpointObjects[checkpointNext].transform.position) / Vector3.Distance(checkPointController.checkpointObjects[diff].transform.position, checkPointController.checkpointObjects[checkpointNext].transform.position));

        if (finished)
        {
            // Finished karts rank above all racers, and a smaller total time gives a larger value,
            // so earlier finishers stay ahead.
            rawPosition = 99999 - time;
        }

        //enable camera during countdown, disable it at race finish...
        if (GameController.GUIMode == GameController.GUIModes.Countdown && !movement.AIControlled && !movement.networkRemote)
        {
            kartParts.myCamera.enabled = true;
        }
        if (GameController.GUIMode == GameController.GUIModes.RaceFinish)
        {
            kartParts.myCamera.enabled = false;
        }

        //non-finish kart wait for remaining players to finish...
        if (GameController.totalPlayersFinished >= GameController.totalPlayers - 1 && GameController.GameMode != GameController.GameModes.TimeTrials)
        {
            if (!finished && effects.audioActive)
            {
                GameObject.FindGameObjectWithTag("TrackCamera").GetComponent<AudioSource>().PlayOneShot(effects.defeatSound, .5f);
            }

            finished = true;
            if (!movement.AIControlled)
            {
                movement.AIHandicap = 1f;
            }
            movement.AIControlled = true;
        }

        //check to see if flipped
        Quaternion rotCheck = transform.rotation;
        // Roll within 25 degrees of 180 means upside down; two seconds of that counts as stuck.
        if (Mathf.Abs(rotCheck.eulerAngles.z - 180) <= 25)
        {
            stuckTime += Time.deltaTime;
        }
        else
        {
            stuckTime = 0;
        }

        //check to see if stationary
        Vector3 velocityC = GetComponent<Rigidbody>().velocity;
        // sqrMagnitude 2 is a speed of about 1.41; only AI karts that are racing and not disabled
        // build up stationary time.
        if (velocityC.sqrMagnitude <= 2 && movement.AIControlled && racing && movement.disabledType == 0)
        {
            stationaryTime += Time.deltaTime;
        }
        else
        {
            stationaryTime = 0;
        }


        if (stuckTime >= 2.0f || stationaryTime >= 8)
        {
            // An already disabled kart is not reset again, so the respawn timer is not restarted
            // each frame.
            if (movement.disabledType == 0)
            {
                movement.disabledTime = 1.5f;
                movement.disabledType = 1;
            }
        }

        //player has fallen off the track
        if (transform.position.y < -50)
        {
            // Falling below y = -50 disables the kart even if it is already disabled.
            movement.disabledTime = 1.5f;
            movement.disabledType = 1;
        }
    }


    //for checkpoint tracking
    void OnTriggerEnter(Collider col)
    {
        if (col.tag == "Checkpoint")
        {
            checkPointController chk = col.GetComponent<checkPointController>();

            //This block of of ifs is for checkpoint Tracking

            if (chk.finishLine)
            {

                // Reaching the finish line from the last checkpoint, or on the very first
                // crossing, counts one step forward; arriving from checkpoint 1 counts one back.
                if (checkpointPassedLast == (checkPointController.numberOfCheckpoints - 1) || checkpointsPassed == -1)
                {
                    checkpointsPassed += 1;
                }
                else if (checkpointPassedLast == 1)
                {
                    checkpointsPassed -= 1;
                }
                checkpointPassedHighest = (sbyte)chk.order;

            }
            else
            {
                // Going from checkpoint 0 to the last one is treated as driving backwards, so one
                // step is removed.
                if (chk.order == checkPointController.numberOfCheckpoints - 1 && checkpointPassedLast == 0) //correct backwards crash
                {
                    checkpointsPassed -= 1;
                }
                else if (!(chk.order == checkPointController.numberOfCheckpoints - 1 && checkpointPassedLast == -1))
                {
                    // Otherwise the order difference is added, so passing 2 then 5 adds 3. A jump
                    // to the last checkpoint with nothing passed yet adds nothing.
                    checkpointsPassed += (sbyte)chk.order - (sbyte)checkpointPassedLast;
                    checkpointPassedHighest = (sbyte)chk.order <= checkpointPassedHighest ? checkpointPassedHighest : (sbyte)chk.order;
                }
            }

            checkpointPassedLast = (sbyte)chk.order;

            // end block

            // check for new lap...
            currentLap = (byte)Mathf.Max(0, Mathf.CeilToInt((checkpointsPassed + 1f) / checkPointController.numberOfCheckpoints));

            if (currentLap > highestLap)
            {
                highestLap = currentLap;

                // Lap sounds play only the first time a lap is reached, and not on the lap that
                // means finishing.
                if (effects.audioActive && currentLap != GameController.numberOfLaps + 1)
                {
                    if (currentLap == GameController.numberOfLaps)
                    {
                        // The shared flag makes only the first kart to reach the final lap stop
                        // the track camera's audio.
                        if (!GameObject.FindGameObjectWithTag("TrackCamera").GetComponent<TrackCameraBehavior>().someoneOnFinalLap)
                        {
                            GameObject.FindGameObjectWithTag("TrackCamera").GetComponent<AudioSource>().Stop();
                        }
                        GameObject.FindGameObjectWithTag("TrackCamera").GetComponent<TrackCameraBehavior>().someoneOnFinalLap = true;
                        GameObject.FindGameObjectWithTag("TrackCamera").GetComponent<AudioSource>().PlayOneShot(effects.finalLapSound, .5f);
                    }
                    else if (currentLap < GameController.numberOfLaps)
                    {
                        GameObject.FindGameObjectWithTag("TrackCamera").GetComponent<AudioSource>().PlayOneShot(effects.lapCompleteSound, .4f);
                    }
                }


            }

            // end block

            //*******
            // next checkpoint for distance to next marker calculation for rawPosition (this is the starting checkpoint)
            checkpointNext = (sbyte)((checkpointPassedHighest + 1) % checkPointController.numberOfCheckpoints);
            if (highestLap > GameController.numberOfLaps)
            {
                //this is a finish line...
                if (!finished && effects.audioActive)
                {
                    // The top half wins: with 8 players, places 1 to 4 hear the victory fanfare.
                    // Time trials always win.
                    if (place <= GameController.totalPlayers / 2 || GameController.GameMode == GameController.GameModes.TimeTrials)
                    { //play victory fanfare
                        GameObject.FindGameObjectWithTag("TrackCamera").GetComponent<AudioSource>().PlayOneShot(effects.victorySound, .6f);
                    }
                    else
                    { // play lose fanfare
                        GameObject.FindGameObjectWithTag("TrackCamera").GetComponent<AudioSource>().PlayOneShot(effects.defeatSound, .6f);
                    }
                }

                finished = true;
                if (!movement.AIControlled)
                {
                    movement.AIHandicap = 1f;
                }
                movement.AIControlled = true;

            }

        }

        //collision against explosion
        if (col.tag == "Explosion")
        {
            // Within 0.4 seconds of the explosion the kart takes the full blast and loses its
            // items, and the owner celebrates unless it hit itself. Until 1.3 seconds only a
            // lighter impact applies.
            if (col.GetComponent<explosionControl>().timeElapsed <= 0.4f)
            { //blast
                movement.Impact(2);
                if (col.gameObject.GetComponent<explosionControl>().owner != gameObject)
                {
                    col.gameObject.GetComponent<explosionControl>().owner.GetComponent<KartEffects>().CelebrateOnce(true);
                }
                items.LoseAllItems();
            }
            else if (col.GetComponent<explosionControl>().timeElapsed <= 1.3f)
            { //debris after blast
                movement.Impact(0);
            }
        }

    }


    // check for kart invinsibility collisions...
    void OnCollisionEnter(Collision col)
    {
        // An invincible kart knocks the other kart down, strips its items and pushes it away along
        // the flat offset between them, ten times its length.
        if (col.gameObject.tag == "Kart" && items.invincible)
        {
            col.gameObject.GetComponent<KartMovement>().Impact(0);
            col.gameObject.GetComponent<KartItems>().LoseAllItems();

            Vector3 moveDiff = col.transform.position - transform.position;
            col.rigidbody.velocity += new Vector3(moveDiff.x, 0, moveDiff.z) * 10;
        }
    }


    void OnGUI()
    {

    }
}
