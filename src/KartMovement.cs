/*
 * Drives one kart through its four wheel colliders, from player input, from waypoint-following AI,
 * or not at all for network remotes. Update turns input or AI goals into moveForward and
 * moveRight, then applies speed caps, start and drift boosts, hopping, drifting and steering
 * damping. FixedUpdate turns those values into motor torque and steer angles and plays the
 * disabled animations. Trigger callbacks pick the next waypoint and react to out-of-bounds and
 * drift zones, while Impact and ShellHit set disabledTime and disabledType, which Update counts
 * down. Start fetches KartParts, KartItems, KartEffects and KartController from the same object,
 * so all four must be present.
 */
using UnityEngine;
using System;

public class KartMovement : MonoBehaviour
{

	KartParts kartParts;
	KartItems items;
	KartEffects effects;
	KartController kc;

	public LKInput.ControlType inputMethod;

	/// <summary>
	/// Holds the raw throttle early in Update, is then rewritten as a drive value, and is read as
	/// motor torque in FixedUpdate.
	/// </summary>
	[NonSerialized] public float moveForward;
	float moveRight;
	
	[NonSerialized] public bool lookBehindButton = false;

	bool jumpButton;
	/// <summary>
	/// Derived from jumpButton each Update: Press is true for one frame on the rising edge, Release
	/// for one frame on the falling edge, and Hold tracks the held state between them.
	/// </summary>
	bool jumpButtonHold, jumpButtonPress, jumpButtonRelease;
	
	bool jumped;
	
	bool drifting = false;
	float driftScore = 0f;
	[NonSerialized] public byte driftBoostType = 0;
	float rotateOffsetGoal = 90f;
	[NonSerialized] public sbyte driftInside = 0; //1 for inside right, -1 for inside left
	
	public float nominalMaxSpeed = 30f;
	float realMaxSpeed = 30f;
	public float acceleration = 2f;
	public float handling = 1f;
	
	float initialBoost = 0f;
	
	[NonSerialized] public float boostSeconds = 0f;
	
	[NonSerialized] public bool onGround = true;

	[NonSerialized] public float horizVelocity;

	[NonSerialized] public float wheelRotation;
	float wheelRotationGoal;
	float wheelRotationDiff;

	//AI
	public bool AIControlled;
	public float AIHandicap;

	public bool manualOverride = false;

	public byte currentWaypointPath = 0;
	public GameObject nextWaypoint; //the game object with the AIWaypointController for the next waypoint
	GameObject lastWaypoint;
	/// <summary>
	/// Point the AI steers toward: the next waypoint's position plus a random horizontal offset.
	/// </summary>
	Vector3 headingTo = new Vector3();

	float dummyForward = 0f; //can be used for drifting tricks, AI, and networked cars
	float dummyRight = 0f;
	float throttleGoal = 1f;
	float steeringGoal = 0f;

	sbyte zoneDriftDir = 0;
	bool AIinzoneA = false;
	bool AIdriftTight = false;
	bool AIslow = false;

	/// <summary>
	/// Counted down in Update; disabledType drops back to 0 once this reaches zero.
	/// </summary>
	public float disabledTime = 0f;
	//0 = nothing, 1 = out of bounds, 2 = get shelled, 3 = get stunned, 4 = get zapped out
	[NonSerialized] public byte disabledType = 0;

	public bool networkRemote = false;

	void Start()
	{
		kartParts = GetComponent<KartParts>();
		items = GetComponent<KartItems>();
		effects = GetComponent<KartEffects>();
		kc = GetComponent<KartController>();

		realMaxSpeed = nominalMaxSpeed;

		nextWaypoint = AIwaypointController.finishLine;
		lastWaypoint = AIwaypointController.finishLine;

		if(!manualOverride)
		{
			kartParts.myCamera.enabled = false;
		
			headingTo = nextWaypoint.transform.position + new Vector3(UnityEngine.Random.Range(-2f, 2f), 0f, UnityEngine.Random.Range(-2f, 2f));
		}

	}

	void FixedUpdate()
	{
		if(networkRemote) return; //if a network remote, we don't process anythign here

		// Out-of-bounds recovery: while more than 0.1 s remains, the kart is kinematic with its
		// wheel colliders off, eases toward 4 units above the last waypoint and faces the next
		// one, with the same 90-degree offset used for wheel steer angles.
		if(disabledTime > 0.1f && disabledType == 1)
		{
			transform.LookAt(nextWaypoint.transform);
			transform.Rotate(0f, 90f, 0f);
			transform.position = Vector3.Lerp(transform.position, lastWaypoint.transform.position + new Vector3(0f, 4f, 0f), Time.fixedDeltaTime * 3f);
			GetComponent<Rigidbody>().velocity = transform.position - Vector3.Lerp(transform.position, lastWaypoint.transform.position + new Vector3(0f, 3f, 0f), Time.fixedDeltaTime * 1.5f);
			
			GetComponent<Rigidbody>().isKinematic = true;
			for(int i = 0; i < 4; i++)
			{
				kartParts.wheelColliders[i].enabled = false;
			}
		}

		// Physics and wheels come back once the timer falls to 0.05 s or the type is cleared.
		if(disabledTime <= 0.05f || disabledType == 0)
		{
			GetComponent<Rigidbody>().isKinematic = false;
			for(int i = 0; i < 4; i++)
			{
				kartParts.wheelColliders[i].enabled = true;
			}
		}

		// Each branch spins the kart in fixed steps over a window of the disable timer; with a
		// 0.02 s fixed step, 7.2 degrees over one second is 50 steps, a full 360 degrees, and 3.6
		// degrees over two seconds gives the same.
		if(disabledType == 2 && disabledTime >= 0.2f && disabledTime <= 1.2f)
		{
			GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
			transform.RotateAround(transform.position, transform.up, 7.2f);
			moveForward = 0.5f;
		}

		if(disabledType == 3 && disabledTime >= 0.9f && disabledTime <= 1.9f)
		{
			GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
			transform.RotateAround(transform.position, transform.forward, -7.2f);
			moveForward = 0f;
		}

		if(disabledType == 4 && disabledTime >= 0.9f && disabledTime <= 2.9f)
		{
			GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
			transform.RotateAround(transform.position, transform.forward, -3.6f);
			moveForward = 0f;
		}

		//wheel rotations and power

		horizVelocity = kartParts.wheelColliders[0].rpm * Mathf.PI * kartParts.wheelColliders[0].radius * kartParts.wheelColliders[0].transform.localScale.y / -30f;
		for(int i = 0; i < 4; i++)
		{
			if(kc.racing || kc.finished || manualOverride)
			{
				// Torque is negative for forward motion, so moveForward 1 gives -400.
				kartParts.wheelColliders[i].motorTorque = -400 * moveForward;
				// Wheel colliders sit at a 90-degree base angle; only the front pair (indices 0
				// and 1) adds up to 25 degrees of steering.
				kartParts.wheelColliders[i].steerAngle = 90 + ((i > 1) ? 0 : moveRight * 25/*degrees*/);
				if(!drifting && i <= 1)
				{
					wheelRotationGoal = kartParts.wheelColliders[i].steerAngle - 90;
				}
			}
		}
	}

	void Update()
	{
		if(networkRemote) return; //if a network remote, we don't process anythign here

		// Human input path, also used when manualOverride is set; mirrored cameras flip steering
		// and pause blocks the item and drift buttons.
		if((!AIControlled && kc.activated && !kc.finished) || manualOverride)
		{
			//input
			moveForward = LKInput.ControlSchemes[(byte)inputMethod].GetThrottleAxis();
			moveRight = LKInput.ControlSchemes[(byte)inputMethod].GetHorizontalAxis();
			jumpButton = LKInput.GetKey((byte)inputMethod, LKInput.LKKeys.Drift);
			items.itemButton = LKInput.GetKey((byte)inputMethod, LKInput.LKKeys.Item);
			items.itemDirectionAxis = LKInput.ControlSchemes[(byte)inputMethod].GetVerticalAxis();
			lookBehindButton = LKInput.GetKey((byte)inputMethod, LKInput.LKKeys.LookBehind);

			if(kartParts.myCamera.GetComponent<KartCamera>().mirrored)
				moveRight = -moveRight;

			if(GameController.paused)
			{
				items.itemButton = false;
				jumpButton = false;
			}


			dummyForward = Mathf.Lerp(dummyForward, moveForward, Time.deltaTime * 4f);
		}
		else if(AIControlled)
		{
			// During the countdown the AI revs at random: Range(-2, 1) is positive only a third of
			// the time, otherwise the goal is 0.
			if(kc.activated && !kc.racing && !kc.finished)
			{
				//if it's just started, speed floor is lower limit
				throttleGoal = Mathf.Max(0f, UnityEngine.Random.Range(-2f, 1f));
			}
			else
			{
				if(AIslow)
					throttleGoal = 0.5f;
				else
					throttleGoal = 1f;
			}
			

			Debug.DrawLine(transform.position, headingTo);

			// Compares distances from the clamped heading vector to ±forward. For a unit heading
			// equal to forward this is (2 − 0)·0.8 = 1.6; for a perpendicular one it is 0. The
			// next line clamps the goal to ±1.
			float steerTurn = ((Vector3.ClampMagnitude(headingTo - transform.position, 1f) + transform.forward).magnitude - (Vector3.ClampMagnitude(headingTo - transform.position, 1f) - transform.forward).magnitude) * 0.8f;


			steeringGoal = Mathf.Min(1f, Mathf.Max(-1f, steerTurn));
			jumpButton = false;

			//scan around for obstructions (CPU only!)
			Ray obstructionCheck = new Ray();
			bool wallHit = false;

			//rays on the side
			obstructionCheck = new Ray(transform.position - transform.right * 2, -transform.right + transform.forward * 0.5f);
			Debug.DrawRay(obstructionCheck.origin, obstructionCheck.direction, Color.red);
			RaycastHit reachHit;
			if(Physics.Raycast(obstructionCheck, out reachHit, 6f))
			{
				// Hits on the kart's own child colliders are ignored.
				if(reachHit.collider.gameObject.transform.parent != transform)
				{
					// Close hits cut throttle hard, e.g. distance 1 subtracts 3, while at distance
					// 3 or more the term floors at -0.8 and throttle rises by 0.8.
					throttleGoal -= Mathf.Max(5f - Vector3.Distance(obstructionCheck.origin, reachHit.point) * 2f, -0.8f); //slow down based on distance
					steeringGoal = -1f; //go right clearly

					if(driftInside == -1)
					{
						wallHit = true;
					}
				}
			}
			obstructionCheck = new Ray(transform.position - transform.right * 2, -transform.right - transform.forward * 0.5f);
			Debug.DrawRay(obstructionCheck.origin, obstructionCheck.direction, Color.red);
			if(Physics.Raycast(obstructionCheck, out reachHit, 6f))
			{
				if(reachHit.collider.gameObject.transform.parent != transform)
				{
					throttleGoal -= Mathf.Max(6 - Vector3.Distance(obstructionCheck.origin, reachHit.point) * 2f, -0.8f);
					steeringGoal = 1f;

					if(driftInside == 1)
					{
						wallHit = true;
					}
				}
			}

			//ray in forward
			obstructionCheck = new Ray(transform.position - transform.right * 2, -transform.right);
			if(Physics.Raycast(obstructionCheck, out reachHit, 12f))
			{
				if(reachHit.collider.gameObject.transform.parent != transform)
				{
					throttleGoal -= Mathf.Max(10 - Vector3.Distance(obstructionCheck.origin, reachHit.point) * 4f, -0.8f);
					wallHit = true;
					if(Mathf.Abs(moveForward) < 0.2f) //if this is almost zero and suddenly it's in front of a wall, back up!
					{
						throttleGoal = -1f;
					}
				}
			}

			// The AI holds the drift button either when turning sharply enough for its difficulty
			// (at most 1.25) at 80% or more of nominal speed inside a drift zone, or while already
			// drifting with driftScore under 1.2 in a zone or under 0.6 outside one, with no wall
			// hit.
			if(((Mathf.Abs(steerTurn) >= 0.1f && GameController.cpuDifficulty >= 2) ||
				(Mathf.Abs(steerTurn) >= 0.25f && GameController.cpuDifficulty >= 1)) &&
				(Mathf.Abs(steerTurn) <= 1.25f && horizVelocity / nominalMaxSpeed >= 0.8f && AIinzoneA) || //drift in the correct zone
				(drifting && ((driftScore <= 1.2f && AIinzoneA) || driftScore <= 0.6f && !AIinzoneA) && !wallHit))
			{
				//maxout
				if(driftScore <= 0.2f)
				{
					if(AIdriftTight) steeringGoal = zoneDriftDir;
					else steeringGoal = Mathf.Sign(steerTurn);
				}
				jumpButton = true;

			}

			if(AIinzoneA && AIdriftTight)
			{
				steeringGoal = Mathf.Clamp(steeringGoal + zoneDriftDir * 0.6f, -1f, 1f);
			}

			// Sharper turns cut throttle: steerTurn 0 keeps it, 1 halves it, and 1.6 leaves 0.2.
			throttleGoal *= 0.5f + ((1 - Mathf.Abs(steerTurn)) / 2f);
			throttleGoal = Mathf.Max(-3f, Mathf.Min(throttleGoal, 1.01f));

			dummyForward = Mathf.Lerp(dummyForward, throttleGoal, Time.deltaTime * 4f);
			dummyRight = Mathf.Lerp(dummyRight, steeringGoal, Time.deltaTime * 15f);


			// Steering is flipped when reversing so the kart still turns toward its target.
			moveRight = dummyRight * Mathf.Sign(horizVelocity);
			moveForward = dummyForward;

			items.itemDirectionAxis = 0f;
			// The leader aims items with -1 and second place or near-last racers with 1.
			if(kc.place == 1) items.itemDirectionAxis = -1f;
			if(kc.place == 2) items.itemDirectionAxis = 1f;
			if(kc.place >= GameController.totalPlayers-1) items.itemDirectionAxis = 1f;

			if(items.myItem != 0 && !items.choosingItem)
			{
				if(items.itemButton == false)
				{
					// An unpressed button presses with a 1 in 70 chance per frame; a pressed one
					// releases with a 3 in 4 chance.
					if(UnityEngine.Random.Range(0, 70) == 64)
					{
						items.itemButton = true;
					}
				}
				else
				{
					if(UnityEngine.Random.Range(0, 4) <= 2) 
					{
						items.itemButton = false;
					}
				}
			}
		}

		if(!kc.racing && !manualOverride)
		{
			items.itemButton = false;
		}

		if(items.choosingItem || disabledTime > 0f)
		{
			items.itemButton = false;
		}


		// While more than 0.05 s of disable time remains, drive, steer and drift inputs are
		// zeroed.
		disabledTime = Mathf.Max(0f, disabledTime-Time.deltaTime);
		if(disabledTime <= 0f)
		{
			disabledType = 0;
		}
		if(disabledTime > 0.05f) 
		{
			jumpButton = false;
			moveForward = 0;
			moveRight = 0;
		}

		// Throttle held during the countdown builds initialBoost in seconds; AI karts overwrite it
		// each frame from their handicap.
		if(kc.activated && !kc.racing && !kc.finished && moveForward >= 0.2f && !manualOverride) //for initial gas boost
		{
			initialBoost += Time.deltaTime;
		}
		if(AIControlled && AIHandicap >= 0.995f)
		{
			initialBoost = UnityEngine.Random.Range(1.1f,1.9f);
		}
		else if(AIControlled && AIHandicap <= 0.925f)
		{
			initialBoost = 2.5f;
		}
		else if(AIControlled && AIHandicap > 0.925f && AIHandicap < 0.995f)
		{
			initialBoost = UnityEngine.Random.Range(0f,1f);
		}


		// The start outcome is judged while the track camera's timePassed is between 15 and 15.5:
		// 1–2 s gives a 1.1 s boost, 2–2.9 s spins the kart via Impact(0), and 2.9 s or more
		// spawns an item.
		if(GameObject.FindGameObjectWithTag("TrackCamera").GetComponent<TrackCameraBehavior>().timePassed >= 15f && GameObject.FindGameObjectWithTag("TrackCamera").GetComponent<TrackCameraBehavior>().timePassed <= 15.5f)
		{
			if(initialBoost > 1f && initialBoost < 2f)
			{
				boostSeconds = 1.1f;
			}
			// This check runs after the 1–2 s one, so 1.35–1.65 s replaces that boost with 1.5 s.
			if(initialBoost > 1.35f && initialBoost < 1.65f)
			{
				boostSeconds = 1.5f;
			}
			if(initialBoost >= 2f && initialBoost <= 2.9f)
			{
				Impact(0);
			}
			if(initialBoost >= 2.9f && initialBoost <= 100f)
			{
				Instantiate(items.itemPrefabs[2], transform.position, transform.rotation).GetComponent<itemHolding>().owner = gameObject;
				// Setting 999 puts the value outside every range above, so the item spawns only
				// once.
				initialBoost = 999f;
			}
		}

		kartParts.exhaustParticleEffect[0].GetComponent<exhaustSmokeEffect>().activated = boostSeconds > 0.01f;
		kartParts.exhaustParticleEffect[1].GetComponent<exhaustSmokeEffect>().activated = boostSeconds > 0.01f;


		if(boostSeconds > 0f) 
		{
			// Boost raises the cap by log10(acceleration), e.g. 30·(0.301 + 1) ≈ 39.0 when
			// acceleration is 2.
			realMaxSpeed = nominalMaxSpeed * (Mathf.Log10(acceleration) + 1f);



			if(horizVelocity <= realMaxSpeed - 1f)
			{
				moveForward = Mathf.Min(moveForward + 1.2f, 2f);
			}

		}
		else
		{
			realMaxSpeed = nominalMaxSpeed;
		}


		if(AIControlled) realMaxSpeed *= AIHandicap; //can be slower than a player

		if(items.lightningLeft > 0f) realMaxSpeed /= 2f;

		// Drive shrinks as speed nears the cap: acceleration 2, throttle 1, speed 15 and cap 30
		// give 2·(1 − 0.5) = 1; at the cap it is 0.
		moveForward = acceleration * (moveForward - (horizVelocity / realMaxSpeed)) * ((!AIControlled) ? 1f : Mathf.Max(AIHandicap, 1f));
		

		//speed related

		boostSeconds = Mathf.Max(0f, boostSeconds-Time.deltaTime);

		if(items.starTimer > 0f)
		{
			realMaxSpeed *= 1.5f;

			if(horizVelocity <= realMaxSpeed - 1f)
			{
				// With the star active the cap is 1.5 times higher and drive is pushed toward 2.
				moveForward = Mathf.Min((moveForward + 0.8f) * 2, 2f);
			}
		}
		
		if(jumpButton && !jumpButtonPress && !jumpButtonHold)
		{
			jumpButtonHold = true;
			jumpButtonPress = true;
		}
		else
		{
			jumpButtonPress = false;
		}

		if(!jumpButton && !jumpButtonRelease && jumpButtonHold)
		{
			jumpButtonHold = false;
			jumpButtonRelease = true;
		}
		else
		{
			jumpButtonRelease = false;
		}

		//drifts
		
		if(jumpButton && !drifting && onGround && Mathf.Abs(moveRight) > 0.5f && jumped && Mathf.Abs(horizVelocity) > nominalMaxSpeed / 2f)
		{
			// A drift needs a prior hop (jumped), the button still held, steering beyond ±0.5 and
			// more than half nominal speed; the side follows the steering sign, and all four
			// wheels get 0.5 sideways stiffness.
			drifting = true;
			jumped = false;
			if(moveRight > 0.5f)
			{
				driftInside = 1;
			}
			else
			{
				driftInside = -1;
			}
			WheelFrictionCurve fric = kartParts.wheelColliders[0].sidewaysFriction;
			fric.stiffness = 0.5f;
			
			kartParts.wheelColliders[0].sidewaysFriction = fric;
			kartParts.wheelColliders[1].sidewaysFriction = fric;
			kartParts.wheelColliders[2].sidewaysFriction = fric;
			kartParts.wheelColliders[3].sidewaysFriction = fric;
		}
		
		if(!drifting)
		{
			// Steering weakens with speed outside drifts, e.g. speed 30 against cap 30 leaves 1 −
			// 30/39 ≈ 0.23.
			moveRight *= Mathf.Clamp(1f - (Mathf.Abs(horizVelocity) / (realMaxSpeed * 1.3f)), 0.05f, 1.1f);
		}
		
		// A hop lifts the kart by 4 units/s and resets driftScore; it sets jumped, which a drift
		// start requires.
		if(jumpButtonPress && onGround)
		{
			driftScore = 0f;
			GetComponent<Rigidbody>().AddForce(new Vector3(0f, 4f, 0f), ForceMode.VelocityChange);
			jumped = true;
		}
		
		if(drifting && jumpButton)
		{
			driftBoostType = 0;
			// Scales with squared steering, so full steering adds one point per second.
			driftScore += Time.deltaTime * Mathf.Abs(Mathf.Pow(moveRight, 2f));
			wheelRotationGoal = moveRight * 30f * Mathf.Min(-1f + driftScore * 5f, 1f);
			
			
			moveRight *= Mathf.Max(0.05f, 1f - (Mathf.Abs(horizVelocity) / (realMaxSpeed * 3f)));
			
			if(driftInside == 1)
			{
				moveRight += 0.35f;
				moveRight = Mathf.Clamp(moveRight, 0f, 1f);
			}
			if(driftInside == -1)
			{
				moveRight -= 0.35f;
				moveRight = Mathf.Clamp(moveRight, -1f, 0f);
			}
			
			// Early in a drift the factor is negative (-0.2 at score 0), briefly reversing
			// steering; it reaches its 0.3 cap at score 0.5.
			moveRight *= Mathf.Min(-0.2f + driftScore * 1f, 0.3f);
			
			
			// Above 0.8 the drift earns tier 1, above 1.6 tier 2.
			if(driftScore > 0.8f)
			{
				driftBoostType = 1;
			}
			if(driftScore > 1.6f)
			{
				driftBoostType = 2;
			}
		}
		
		rotateOffsetGoal = 90f;
		if(drifting)
		{
			rotateOffsetGoal += driftInside * 20f;
			
		}
		if(!drifting && jumped && jumpButton)
		{
			rotateOffsetGoal += Mathf.Sign(moveRight) * 20f;
		}
		// Yaws the kart model toward 90 degrees, ±20 toward the drift side or while hopping with
		// the button held.
		kartParts.kartModel.transform.localEulerAngles = new Vector3(kartParts.kartModel.transform.localRotation.eulerAngles.x, Mathf.Lerp(kartParts.kartModel.transform.localRotation.eulerAngles.y, rotateOffsetGoal, Time.deltaTime * 3f), kartParts.kartModel.transform.localRotation.eulerAngles.z);
		
		// Releasing the button or dropping below a fifth of nominal speed restores sideways
		// stiffness to handling·(classFactor + 3)/4, which is 1 when both are 1, and ends any
		// drift.
		if(jumpButtonRelease || Mathf.Abs(horizVelocity) < nominalMaxSpeed / 5f)
		{
			//Return things to normal
			WheelFrictionCurve fric = kartParts.wheelColliders[0].sidewaysFriction;
			fric.stiffness = handling * (GameController.GetClassSpeedFactor() + 3f)/4f;
			foreach(WheelCollider i in kartParts.wheelColliders)
			{
				i.sidewaysFriction = fric;
			}
			if(drifting)
			{
				moveRight = 0f;
				driftScore = 0f;
				driftInside = 0;
				if(AIinzoneA) AIinzoneA = false;
				
				if(jumpButtonRelease)
				{
					// Tiers 0, 1 and 2 give 0, 0.85 and 1.7 seconds of boost.
					boostSeconds = driftBoostType * 0.85f; //no boost for 1/2 drift
				}
				
				driftBoostType = 0;
			}
			
			drifting = false;
		}
		
		// The front wheel models close one eighth of the remaining gap to the goal angle each
		// frame.
		wheelRotationDiff = (wheelRotationGoal - wheelRotation) / 8f;
		wheelRotation += wheelRotationDiff;
		kartParts.wheels[0].transform.Rotate(transform.up, wheelRotationDiff, Space.World);
		kartParts.wheels[1].transform.Rotate(transform.up, wheelRotationDiff, Space.World);
		
		
	}
	
	void OnTriggerEnter(Collider col)
	{
		
		if (col.tag == "AI Waypoint")
		{
			AIwaypointController lastWaypointForm = col.GetComponent<AIwaypointController>();
			lastWaypoint = col.gameObject;
			// This local byte shadows the nextWaypoint field, so the field is written through
			// this.nextWaypoint.
			byte nextWaypoint = (byte)(lastWaypointForm.order + 1);

			// Orders past the last waypoint wrap to 0, the finish line.
			if(nextWaypoint > GameController.numberOfWaypoints)
			{
				nextWaypoint = 0; //0 for the finish line
			}

			GameObject[] findingWaypoints = GameObject.FindGameObjectsWithTag("AI Waypoint");

			GameObject[] candidateWaypoints = new GameObject[0];

			foreach(GameObject i in findingWaypoints)
			{
				if(i.GetComponent<AIwaypointController>().order == nextWaypoint)
				{
					Array.Resize(ref candidateWaypoints, candidateWaypoints.Length+1);
					candidateWaypoints[candidateWaypoints.Length-1] = i.gameObject;
				}
			}

			// At forks, a path number in 1..count is picked once and kept until a single-candidate
			// waypoint resets it to 0.
			if(candidateWaypoints.Length == 1)
			{
				this.nextWaypoint = candidateWaypoints[0];
				currentWaypointPath = 0;
			}
			else
			{
				if(currentWaypointPath == 0)
				{
					currentWaypointPath = (byte)(UnityEngine.Random.Range(1, candidateWaypoints.Length+1));
				}

				foreach(GameObject i in candidateWaypoints)
				{
					if(i.GetComponent<AIwaypointController>().trackID == currentWaypointPath)
					{
						this.nextWaypoint = i;
					}
				}
			}


			// The aim point jitters inside a square whose half-width is the waypoint radius
			// divided by the class speed factor.
			float randRadius = this.nextWaypoint.GetComponent<AIwaypointController>().radius / GameController.GetClassSpeedFactor();
			AIslow = this.nextWaypoint.GetComponent<AIwaypointController>().slow;
			headingTo = this.nextWaypoint.transform.position + new Vector3(UnityEngine.Random.Range(-randRadius, randRadius), 0f, UnityEngine.Random.Range(-randRadius, randRadius));

			//update the hadicaps if moving one waypoint

			if(GameController.cpuDifficulty == 0) AIHandicap = Mathf.Min(1.1f, AIHandicap + UnityEngine.Random.Range(-0.002f, 0.002f));
			else if(GameController.cpuDifficulty == 1) AIHandicap = Mathf.Min(1.4f, AIHandicap + UnityEngine.Random.Range(-0.002f, 0.002f));
			else if(GameController.cpuDifficulty == 2) AIHandicap = Mathf.Min(1.7f, AIHandicap + UnityEngine.Random.Range(-0.002f, 0.002f));
		}
		if(col.tag == "Out of Bounds")
		{
			// Starts the out-of-bounds recovery that FixedUpdate plays.
			disabledTime = 1.5f;
			disabledType = 1;
		}
		if(col.tag == "AI Drift Zone" && AIControlled)
		{
			AIinzoneA = true;
			// Tight zones make the AI steer toward zoneDriftDir during drifts.
			if(col.GetComponent<driftZone>().severity == driftZone.DriftSev.Tight)
			{
				AIdriftTight = true;
			}
			else
			{
				AIdriftTight = false;
			}
			zoneDriftDir = (sbyte)col.GetComponent<driftZone>().direction;
		}
	}
	void OnTriggerExit(Collider col)
	{
		if(col.tag == "AI Drift Zone" && AIControlled)
		{
			AIinzoneA = false;
		}
	}

	public void ShellHit(ref Collider col)
	{
		// Only shells past their track delay count, and a kart's own held shell is ignored; a blue
		// shell explodes, others hit unless the kart is invincible, and every counted shell is
		// destroyed.
		if(col.gameObject.GetComponent<shell>().trackDelay <= 0.01f)
		{
			if(col.gameObject.GetComponent<itemHolding>().owner != this.gameObject || !col.gameObject.GetComponent<itemHolding>().inPlace)
			{
				if(col.gameObject.GetComponent<shell>().type != shell.ShellTypes.Blue)
				{
					if(!items.invincible)
					{
						Impact(1);
					}
					if(col.gameObject.GetComponent<itemHolding>().owner != this.gameObject)
					{
						col.gameObject.GetComponent<itemHolding>().owner.GetComponent<KartEffects>().CelebrateOnce(true);
					}
				}
				else
				{
					col.gameObject.GetComponent<shell>().Explode();
				}
				
				col.gameObject.GetComponent<shell>().DestroyWithParticles();
			}
		}
	} 

	public void Impact(byte type) //0 = Normal, 1 = shell, 2 = bullet
	{
		// Boost and drift score are cleared even when the kart is already disabled.
		boostSeconds = 0;
		driftScore = 0;

		if(disabledTime > 0) return; //we don't want to make it any worse

		effects.HitOnce();

		switch(type)
		{
		case 0:
			disabledTime = 1.2f;
			disabledType = 2;
			GetComponent<Rigidbody>().velocity = Vector3.zero;
			break;
		case 1:
			disabledTime = 2f;
			disabledType = 3;
			GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
			// A shell hit pops the kart 10 units/s upward and limits horizontal speed to an eighth
			// of nominal speed per axis, keeping its sign.
			GetComponent<Rigidbody>().velocity = new Vector3(Mathf.Sign(GetComponent<Rigidbody>().velocity.x) * Mathf.Min(Mathf.Abs(GetComponent<Rigidbody>().velocity.x), nominalMaxSpeed/8), 10f, Mathf.Sign(GetComponent<Rigidbody>().velocity.z) * Mathf.Min(Mathf.Abs(GetComponent<Rigidbody>().velocity.z), nominalMaxSpeed/8));
			break;
		case 2:
			disabledTime = 3f;
			disabledType = 4;
			GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
			GetComponent<Rigidbody>().velocity = new Vector3(0, 20f, 0);
			break;
		}
	}
	
}
