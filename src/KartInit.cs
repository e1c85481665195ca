/*
 * Builds a kart's layout at runtime from its kart, character and player IDs. Init reads the kart's
 * sibling KartParts, KartController and KartMovement and picks a mesh and size and offset values
 * for the chosen kart. It uses them to place and scale the wheels, wheel colliders, box collider,
 * drift sparks, exhaust and driver, then moves the visual pieces under the kart model. It also
 * sets engine audio, camera draw distance and split-screen viewport, input method and suspension
 * springs. KartParts must already hold four wheels, four wheel colliders, two-slot spark and
 * exhaust arrays, the model and a camera.
 */
using UnityEngine;

public class KartInit : MonoBehaviour {
	
	private KartParts kartParts;
	private KartController kc;
	private KartMovement movement;
	
	/// <summary>
	/// Meant to run once per kart: each call multiplies the wheel collider radii again and creates
	/// new spark, exhaust and character objects.
	/// </summary>
	public void Init(){
		this.kartParts = GetComponent<KartParts>();
		this.kc = GetComponent<KartController>();
		this.movement = GetComponent<KartMovement>();
		// The spark rotation adds the prefab's Euler angles to the kart's, axis by axis; for
		// example prefab (270,0,0) on a kart yawed 90 gives (270,90,0).
		Quaternion rot = driftSparkPrefab.transform.rotation;
		rot.eulerAngles = new Vector3(driftSparkPrefab.transform.rotation.eulerAngles.x + transform.rotation.eulerAngles.x,
		                              driftSparkPrefab.transform.rotation.eulerAngles.y + transform.rotation.eulerAngles.y,
		                              driftSparkPrefab.transform.rotation.eulerAngles.z + transform.rotation.eulerAngles.z);
		// These defaults are the layout for any kartID that has no case below, such as 0 or 9 and
		// above.
		Vector3 wheelLoc = new Vector3(1.3f, -0.4f, 0.95f);
		Vector3 characterLoc = new Vector3(0.2f*2f, -0.3f, 0f*2f);
		Vector3 forwardWheelScale = Vector3.one;
		Vector3 wheelScale = new Vector3(2f, 1.2f, 1.2f);
		Vector3 rearWheelLoc = new Vector3(-1.1f, -0.5f, 0.9f);
		Vector3 exhaustPos = new Vector3(2f, -0.3f, 0.475f);
		Vector3 colSize = new Vector3(4f, 1f, 2f);
		float suspensionDist = 0.25f;
		int engineSoundIndex = 0;
//Set up all the kart variables
		kartParts.kartModel.GetComponent<MeshFilter>().mesh = kartModels[kc.kartID % 9];

		// The mesh on the line above uses kartID % 9, so IDs 0 to 8 each get their own mesh, while
		// this switch replaces the default layout values only for IDs 1 to 8.
		switch(kc.kartID){
			case 1:
				// In every case rearWheelLoc and forwardWheelScale both go to wheels 0 and 1,
				// while wheelLoc and wheelScale go to wheels 2 and 3.
				rearWheelLoc = new Vector3(-0.7f, -0.74f, 0.65f);
				forwardWheelScale = new Vector3(0.81f, 0.9f, 0.9f);
				wheelLoc = new Vector3(1.4f, -0.72f, 0.75f);
				wheelScale = new Vector3(1f, 0.9f, 0.9f);
				exhaustPos = new Vector3(1.95f, -0.1f, 0.63f);
				characterLoc = new Vector3(0.3f, -0.2f, -0.4f);
				colSize = new Vector3(3.35f,1.2f,2.2f);
				GetComponent<BoxCollider>().center = new Vector3(0.2f, 0f, 0f);
				// Only the renderers are hidden; wheels 2 and 3 and their colliders are still
				// placed and scaled below.
				kartParts.wheels[2].GetComponent<Renderer>().enabled = false;
				kartParts.wheels[3].GetComponent<Renderer>().enabled = false;
				break;
			case 2:
				rearWheelLoc = new Vector3(-1.1f, -0.5f, 1f);
				forwardWheelScale = new Vector3(1f, 1.2f, 1.2f);
				wheelLoc = new Vector3(1.3f, -0.5f, 1f);
				wheelScale = new Vector3(1.4f, 1.2f, 1.2f);
				exhaustPos = new Vector3(2.05f, -0.685f, 0.75f);
				characterLoc = new Vector3(-0.5f, -0.2f, 0f);
				colSize = new Vector3(4f,1.2f,2f);
				GetComponent<BoxCollider>().center = new Vector3(0f, 0f, 0f);
				break;
			case 3:
				rearWheelLoc = new Vector3(-1.1f, -0.5f, 0.85f);
				forwardWheelScale = new Vector3(1.0f, 1.2f, 1.2f);
				wheelLoc = new Vector3(1.3f, -0.5f, 0.85f);
				wheelScale = new Vector3(1f, 1.2f, 1.2f);
				exhaustPos = new Vector3(2.05f, -0.685f, 0.55f);
				characterLoc = new Vector3(-0.5f, -0.2f, 0f);
				colSize = new Vector3(4f,1.2f,2.1f);
				GetComponent<BoxCollider>().center = new Vector3(0f, 0f, 0f);
				suspensionDist = 0.2f;
				// engineSoundIndex picks from engineNoises, so it must stay within 0 to 2 for the
				// three-slot array.
				engineSoundIndex = 1;
				break;
			case 4:
				rearWheelLoc = new Vector3(-1.4f, -0.25f, 1.2f);
				forwardWheelScale = new Vector3(1.6f, 1.9f, 1.9f);
				wheelLoc = new Vector3(1.3f, -0.5f, 0.9f);
				wheelScale = new Vector3(1.6f, 1.6f, 1.6f);
				exhaustPos = new Vector3(0.38f, 0.9f, 0.95f);
				characterLoc = new Vector3(0.5f, -0.15f, 0f);
				colSize = new Vector3(4.3f,1.4f,2.5f);
				GetComponent<BoxCollider>().center = new Vector3(0f, 0.1f, 0f);
				engineSoundIndex = 1;
				// This kart hides the wheel 0 and 1 renderers instead of 2 and 3.
				kartParts.wheels[0].GetComponent<Renderer>().enabled = false;
				kartParts.wheels[1].GetComponent<Renderer>().enabled = false;
				break;
			case 5:
				rearWheelLoc = new Vector3(-0.46f, -0.75f, 0.5f);
				forwardWheelScale = new Vector3(0.55f, 0.75f, 0.75f);
				wheelLoc = new Vector3(0.69f,-0.75f,0.5f);
				wheelScale = new Vector3(0.55f, 0.75f, 0.75f);
				exhaustPos = new Vector3(1f, -0.15f, 0.35f);
				characterLoc = new Vector3(0.7f, 0f, 0f);
				colSize = new Vector3(2.1f,1.1f,1.2f);
				GetComponent<BoxCollider>().center = new Vector3(0.15f, -0.1f, 0f);
				suspensionDist = 0.15f;
				break;
			case 6:
				rearWheelLoc = new Vector3(-0.7f, -0.5f, 0.85f);
				forwardWheelScale = new Vector3(1.2f, 1.3f, 1.3f);
				wheelLoc = new Vector3(1.4f, -0.4f, 1f);
				wheelScale = new Vector3(1.8f, 1.6f, 1.6f);
				exhaustPos = new Vector3(0.5f, 1.4f, 0.8f);
				characterLoc = new Vector3(1.2f, -0.2f, 0f);
				colSize = new Vector3(3.4f,1.0f,2f);
				GetComponent<BoxCollider>().center = new Vector3(0.3f, 0f, 0f);
				suspensionDist = 0.15f;
				engineSoundIndex = 1;
				break;
			case 7:
				rearWheelLoc = new Vector3(-0.8f, -0.75f, 0.95f);
				forwardWheelScale = new Vector3(1.2f, 0.8f, 0.8f);
				wheelLoc = new Vector3(0.8f,-0.7f,0.95f);
				wheelScale = new Vector3(1.2f, 1f, 1f);
				exhaustPos = new Vector3(-0.1f, 1.2f, 0.7f);
				characterLoc = new Vector3(0.9f, -0.3f, 0f);
				colSize = new Vector3(3.2f,1.1f,2.2f);
				GetComponent<BoxCollider>().center = new Vector3(0f, -0.4f, 0f);
				suspensionDist = 0.2f;
				engineSoundIndex = 1;
				kartParts.wheels[2].GetComponent<Renderer>().enabled = false;
				kartParts.wheels[3].GetComponent<Renderer>().enabled = false;
				break;
			case 8:
				rearWheelLoc = new Vector3(-1.5f, -0.3f, 1f);
				forwardWheelScale = new Vector3(1.0f, 1.2f, 1.2f);
				wheelLoc = new Vector3(1.7f, -0.3f, 1f);
				wheelScale = new Vector3(1f, 1.2f, 1.2f);
				exhaustPos = new Vector3(2.3f, -0.4f, 0.8f);
				characterLoc = new Vector3(0.4f, -0.3f, 0f);
				colSize = new Vector3(4.4f,1.0f,2.3f);
				GetComponent<BoxCollider>().center = new Vector3(0f, 0f, 0f);
				engineSoundIndex = 2;
				break;

		}
//Initilize the wheel positions now
		kartParts.wheels[0].transform.localPosition = rearWheelLoc;
		// Each odd wheel mirrors its pair across local Z; for example (-1.1,-0.5,0.9) becomes
		// (-1.1,-0.5,-0.9).
		kartParts.wheels[1].transform.localPosition = Vector3.Scale(rearWheelLoc, new Vector3(1,1,-1));
		kartParts.wheels[2].transform.localPosition = wheelLoc;
		kartParts.wheels[3].transform.localPosition = Vector3.Scale(wheelLoc, new Vector3(1,1,-1));
		kartParts.wheels[0].transform.localScale = forwardWheelScale;
		kartParts.wheels[1].transform.localScale = forwardWheelScale;
		kartParts.wheels[2].transform.localScale = wheelScale;
		kartParts.wheels[3].transform.localScale = wheelScale;

		// The colliders take the same local positions as the visible wheels, so contact points
		// line up with the drawn wheels.
		kartParts.wheelColliders[0].transform.localPosition = rearWheelLoc;
		kartParts.wheelColliders[1].transform.localPosition = Vector3.Scale(rearWheelLoc, new Vector3(1,1,-1));
		kartParts.wheelColliders[2].transform.localPosition = wheelLoc;
		kartParts.wheelColliders[3].transform.localPosition = Vector3.Scale(wheelLoc, new Vector3(1,1,-1));
		// The radius is scaled from whatever value the collider already has; 0.5 with a Y scale of
		// 1.2 becomes 0.6.
		kartParts.wheelColliders[0].radius *= forwardWheelScale.y;
		kartParts.wheelColliders[1].radius *= forwardWheelScale.y;
		kartParts.wheelColliders[2].radius *= wheelScale.y;
		kartParts.wheelColliders[3].radius *= wheelScale.y;
		kartParts.wheelColliders[0].suspensionDistance = suspensionDist;
		kartParts.wheelColliders[1].suspensionDistance = suspensionDist;
		kartParts.wheelColliders[2].suspensionDistance = suspensionDist;
		kartParts.wheelColliders[3].suspensionDistance = suspensionDist;

//Add a drift spark and exhaust effect to the wheels
		GetComponent<BoxCollider>().size = colSize;
		// The centre of mass sits about one box height below the pivot; with colSize.y 1.2 it is
		// at local y -1.188.
		GetComponent<Rigidbody>().centerOfMass = new Vector3(0f, -colSize.y*0.99f, 0f);
		// Sparks spawn under wheels 2 and 3 at their world position minus the collider radius, so
		// this must come after the radii are scaled above.
		kartParts.driftSparkObjs[0] = (GameObject)Instantiate(driftSparkPrefab, kartParts.wheels[2].gameObject.transform.position - new Vector3(0, kartParts.wheelColliders[2].radius, 0), rot);
		kartParts.driftSparkObjs[1] = (GameObject)Instantiate(driftSparkPrefab, kartParts.wheels[3].gameObject.transform.position - new Vector3(0, kartParts.wheelColliders[3].radius, 0), rot);
		// This first parent is replaced further down by the kart model; setting transform.parent
		// keeps the world position either way.
		kartParts.driftSparkObjs[0].transform.parent = kartParts.wheelColliders[2].transform;
		kartParts.driftSparkObjs[1].transform.parent = kartParts.wheelColliders[3].transform;
// Set up the exhaust emiiters.
		rot.eulerAngles = new Vector3(transform.rotation.eulerAngles.x, transform.rotation.eulerAngles.y+90, rot.eulerAngles.z+180);
		// Both emitters spawn at the kart origin and get their places through localPosition once
		// parented, the second mirrored in Z.
		kartParts.exhaustParticleEffect[0] = (GameObject)Instantiate(exhaustEffeckPrefab, transform.position, rot);
		kartParts.exhaustParticleEffect[1] = (GameObject)Instantiate(exhaustEffeckPrefab, transform.position, rot);
		kartParts.exhaustParticleEffect[0].transform.parent = transform;
		kartParts.exhaustParticleEffect[0].transform.localPosition = exhaustPos;
		kartParts.exhaustParticleEffect[1].transform.parent = transform;
		kartParts.exhaustParticleEffect[1].transform.localPosition = new Vector3(exhaustPos.x, exhaustPos.y, -exhaustPos.z);

//Add Character
		kartParts.character = (GameObject)Instantiate(characterPrefabs[kc.characterID%9], transform.position, transform.rotation);
		kartParts.character.transform.parent = transform;
		kartParts.character.transform.localPosition = characterLoc;
		// This quaternion is a -90 degree (270 degree) turn about local Y.
		kartParts.character.transform.localRotation = new Quaternion(0, 0.7071f,0, -0.7071f);

//Add everyting to kart model to tilt together (sides of the map)
		kartParts.wheels[0].transform.parent = kartParts.kartModel.transform;
		kartParts.wheels[1].transform.parent = kartParts.kartModel.transform;
		kartParts.wheels[2].transform.parent = kartParts.kartModel.transform;
		kartParts.wheels[3].transform.parent = kartParts.kartModel.transform;

		kartParts.driftSparkObjs[0].transform.parent = kartParts.kartModel.transform;
		kartParts.driftSparkObjs[1].transform.parent = kartParts.kartModel.transform;
		
		kartParts.exhaustParticleEffect[0].transform.parent = kartParts.kartModel.transform;
		kartParts.exhaustParticleEffect[1].transform.parent = kartParts.kartModel.transform;
		
		kartParts.character.transform.parent = kartParts.kartModel.transform;

//setup engine noises
		GetComponent<AudioSource>().volume = Mathf.Sqrt(1f / Mathf.Max((int)GameController.humanPlayers, 1))*0.5f;
		GetComponent<AudioSource>().clip = engineNoises[engineSoundIndex];
		// The clip plays only if the AudioSource is enabled; a disabled source keeps the clip but
		// stays silent.
		if(GetComponent<AudioSource>().enabled){
			GetComponent<AudioSource>().Play();
		}
		
		// Draw distance shrinks with more screens: 1 player gives 2000, 2 give 1250 and 4 give
		// 875.
		kartParts.myCamera.farClipPlane = ((1500f/GameController.humanPlayers)+500);
		if(Application.isMobilePlatform){
			// Mobile replaces that value with 500 before the quality check, so a low-quality
			// mobile device ends at 325.
			kartParts.myCamera.GetComponent<Camera>().farClipPlane = 500;
		}
		if(QualitySettings.GetQualityLevel() < 2){
			kartParts.myCamera.farClipPlane *= 0.65f;
		}
		// Viewports only go to karts driven by a local human; AI and network-remote karts get no
		// viewport and have their effect audio turned off instead.
		if(!movement.AIControlled && !movement.networkRemote){
			if(GameController.humanPlayers == 1){
				kartParts.myCamera.rect = new Rect(0,0,1,1);
			}
			// Rects are (x, y, width, height) in screen fractions with y from the bottom. With 2
			// players every local kart first gets the top half, and the check below moves the
			// second player to the bottom half.
			if(GameController.humanPlayers == 2 || (GameController.humanPlayers == 3 && kc.playerID == Client.localPlayerIDs[0])){
				kartParts.myCamera.rect = new Rect(0f, 0.5f, 1f, 0.5f);
			}
			// With 4 players the local slots go top-left, top-right, bottom-left and bottom-right.
			// With 3 players the first gets the full top strip and the others split the bottom. A
			// kart matching none of these keeps its existing rect.
			if(GameController.humanPlayers == 4 && kc.playerID == Client.localPlayerIDs[0]){
				kartParts.myCamera.rect = new Rect(0f, 0.5f, 0.5f, 0.5f);
			}
			if(GameController.humanPlayers == 2 && kc.playerID == Client.localPlayerIDs[1]){
				kartParts.myCamera.rect = new Rect(0f, 0f, 1f, 0.5f);
			}
			if(GameController.humanPlayers == 3 && kc.playerID == Client.localPlayerIDs[1]){
				kartParts.myCamera.rect = new Rect(0f, 0f, 0.5f, 0.5f);
			}
			if(GameController.humanPlayers == 4 && kc.playerID == Client.localPlayerIDs[1]){
				kartParts.myCamera.rect = new Rect(0.5f, 0.5f, 0.5f, 0.5f);
			}
			if(GameController.humanPlayers == 3 && kc.playerID == Client.localPlayerIDs[2]){
				kartParts.myCamera.rect = new Rect(0.5f, 0f, 0.5f, 0.5f);
			}
			if(GameController.humanPlayers == 4 && kc.playerID == Client.localPlayerIDs[2]){
				kartParts.myCamera.rect = new Rect(0f, 0f, 0.5f, 0.5f);
			}
			if(GameController.humanPlayers == 4 && kc.playerID == Client.localPlayerIDs[3]){
				kartParts.myCamera.rect = new Rect(0.5f, 0f, 0.5f, 0.5f);
			}
		}else{
			this.GetComponent<KartEffects>().audioActive = false;
		}
		// Schemes 0 and 1 map to the two keyboards and 2 to 5 map to joysticks 1 to 4; any other
		// value leaves inputMethod as it was.
		switch(GameController.racer[kc.playerID].controlScheme){
			case 0:
				this.movement.inputMethod = LKInput.ControlType.Keyboard1;
				break;
			case 1:
				this.movement.inputMethod = LKInput.ControlType.Keyboard2;
				break;
			case 2:
				this.movement.inputMethod = LKInput.ControlType.Joystick1;
				break;
			case 3:
				this.movement.inputMethod = LKInput.ControlType.Joystick2;
				break;
			case 4:
				this.movement.inputMethod = LKInput.ControlType.Joystick3;
				break;
			case 5:
				this.movement.inputMethod = LKInput.ControlType.Joystick4;
				break;
		}

		if(GameController.GameMode == GameController.GameModes.TimeTrials){
			GetComponent<KartItems>().myItem = 17;
		}
		// JointSpring is a struct, so it is edited as a copy of collider 0's spring and assigned
		// back to all four colliders. Its other fields are carried over from collider 0.
		JointSpring spring = kartParts.wheelColliders[0].suspensionSpring;
		// Stiffness grows with body mass and damping is a tenth of it; a mass of 100 gives spring
		// 5000, damper 500 and a wheel mass of 25.
		spring.spring  = this.GetComponent<Rigidbody>().mass * 50;
		spring.damper = spring.spring/10;
		for(int j = 0; j < 4; j++){
			this.kartParts.wheelColliders[j].suspensionSpring = spring;
			this.kartParts.wheelColliders[j].mass = Mathf.Max(25, GetComponent<Rigidbody>().mass/4);
		}
	}
	
	/// <summary>
	/// The array sizes match the lookups above: nine meshes and characters for the % 9 indices and
	/// three clips for engineSoundIndex 0 to 2.
	/// </summary>
	public GameObject driftSparkPrefab;
	public GameObject exhaustEffeckPrefab;
	public GameObject[] characterPrefabs = new GameObject[9];
	public Mesh[] kartModels = new Mesh[9];
	public AudioClip[] engineNoises = new AudioClip[3];
}
