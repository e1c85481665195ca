/*
 * Spawns one kart per participating racer, placing racers by their last race result or, without
 * one, in reverse entry order. InitCars first fills an eight-slot grid mapping start position to
 * racer index. It then instantiates kartObj at each filled slot, copies that racer's settings and
 * kart stats onto the KartController, runs its init once, and stores the kart back on the racer.
 * Finally the minimap's kart list is refreshed.
 */
using UnityEngine;

public class startingPositionsController : MonoBehaviour 
{
	public UnityEngine.GameObject kartObj;
	public UnityEngine.GameObject[] StartingPositions = new UnityEngine.GameObject[8];

	public void InitCars()
	{
		// A value of -1 marks an empty slot; if two racers map to one slot, only the later index
		// stays.
		int[] startSpots = { -1, -1, -1, -1, -1, -1, -1, -1 };
		int entrant = 0;
		for(int i = 0; i < 8; ++i)
		{
			if(GameController.racer[i].participating == true)
			{
				if(GameController.racer[i].lastRacePosition != 0)
				{
					// Last position 1 maps to slot 0, so positions must lie from 1 to 8.
					startSpots[Mathf.RoundToInt(GameController.racer[i].lastRacePosition - 1)] = i;
				}
				else
				{
					// With no previous result, the entrant-th participating racer starts at slot
					// totalPlayers - 1 - entrant, so the first starts furthest back. Example: 4
					// players gives the first slot 3.
					startSpots[Mathf.RoundToInt(GameController.totalPlayers - 1 - entrant)] = i;
				}
				entrant++;
			}
		}

		for(int i = 0; i < 8; ++i)
		{
			if(startSpots[i] != -1)
			{
				GameObject tempGO = Instantiate(kartObj, StartingPositions[i].transform.position, transform.rotation) as GameObject;
				KartController tempKartCont = tempGO.GetComponent<KartController>();
				tempKartCont.playerID = (byte)startSpots[i];
				tempKartCont.kartID = GameController.racer[startSpots[i]].kartID;
				tempKartCont.characterID = GameController.racer[startSpots[i]].characterID;
				// Adds up to 0.01 either way to the racer's bias, so AI karts with equal bias
				// differ slightly.
				tempKartCont.movement.AIHandicap = GameController.racer[startSpots[i]].cpuBias + Random.Range(-0.01f, 0.01f);
				tempKartCont.movement.AIControlled = GameController.racer[startSpots[i]].isAI;
				tempKartCont.movement.networkRemote = GameController.racer[startSpots[i]].isRemote;
				
				float classSpeedFactor = GameController.GetClassSpeedFactor();

				// Stats 0-4
				// Speed
				tempKartCont.characterID = GameController.racer[startSpots[i]].characterID;
				tempKartCont.kartID = GameController.racer[startSpots[i]].kartID;
				// Top speed is the speed stat scaled by the class factor.
				tempKartCont.movement.nominalMaxSpeed = GameController.racer[startSpots[i]].getKartStats()[0] * classSpeedFactor;
				// Acceleration
				tempKartCont.movement.acceleration = GameController.racer[startSpots[i]].getKartStats()[1] + 1; // + 1 because of low acceleration breaking the camera
				// Weight
				tempGO.GetComponent<Rigidbody>().mass = GameController.racer[startSpots[i]].getKartStats()[2] * 0.25f;
				
				// Init runs once here by hand and its component is then disabled.
				tempKartCont.init.Init();
				tempKartCont.init.enabled = false;

				// Traction
				tempKartCont.movement.handling = (GameController.racer[startSpots[i]].getKartStats()[3] + 1.0f) / 2.0f;
				
				// For example, a local human racer at index 0 is named "Player 1 - name (kart) /
				// Human".
				tempGO.name = "Player " + (startSpots[i] + 1).ToString() 
					 	   + " - "	+ Racer.getRacerNameUnbiased(GameController.racer[startSpots[i]].characterID) + " (" + Racer.getKartNameUnbiased(GameController.racer[startSpots[i]].kartID) + ") /"
						   + ((tempKartCont.movement.networkRemote == true) ? " Network" : "") 
						   + ((tempKartCont.movement.AIControlled == false) ? " Human" : " AI")
						   ;

				GameController.racer[startSpots[i]].car = tempGO;
			}
		}
		MinimapDrawer.UpdateKartControllers();
	}
}
