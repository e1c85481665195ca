using UnityEngine;

[System.Serializable]
public class Racer
{
	public byte characterID;
	public byte kartID;
	public bool isAI;
	public bool isRemote;
	public bool participating = true;
	
	public short points;
	public byte lastRacePosition;
	
	public byte controlScheme;
	public byte cpuDifficulty;

	public float cpuBias = 1f; //0.9 to 1.3

	public GameObject car; //not held on to past race

	//!!! values for each race only!
	public byte place;
	public byte localPlayerID; //which axies to use
	//!!!

	//racer names
	public static string[] charNames = {"Logan", "Nagol", "Waluigi", "Wario", "Jimmy", "Bike Obber", "Bob", "Speedy"};
	public static string[] kartNames = {"Standard Kart", "Excavator", "Scogan Bus", "Cement Mixer", "Steamroller", "Shopping Cart", "Tractor", "Bulldozer", "Maserghini"};


	public Racer()
	{
		characterID = 0;
		kartID = 0;
		isAI = false;
		isRemote = false;
		participating = true;
		
		points = 0;
		lastRacePosition = 0;

		controlScheme = 0;
		cpuDifficulty = 0;
		cpuBias = 1f;

		place = 0;
		localPlayerID = 0;
	}

	public string getRacerName(Racer[] RacerList, int myPositionInList)
	{
		string name = "Player " + (myPositionInList+1).ToString();
		// The Clamp comparison is an in-range test. IDs out of range keep the "Player N" fallback.
		if(Mathf.Clamp(characterID, 0, charNames.Length-1) == characterID)
		{
			name = charNames[characterID];
		}

		for(int i = 0; i < RacerList.Length; i++)
		{
			// A suffix is added only when a human racer in another slot has the same character.
			if(RacerList[i].characterID == this.characterID && i != myPositionInList && RacerList[i].isAI == false)
			{
				name += " (P" + (myPositionInList+1).ToString() + ")";
				break;
			}
		}
		return name;
	}

	public string getKartName()
	{
		string name = "Invisible Car";
		if(Mathf.Clamp(kartID, 0, kartNames.Length-1) == kartID)
		{
			name = kartNames[kartID];
		}
		return name;
	}

	//first value: top speed
	//second value: acceleration
	//third value: weight - provides boost to fiborgic force from angular velocity AND makes it more tight
	//fourth value: size increase (needed for bulldozer)

	//DISCLAIMER: weight not much of an actual statistic. Apparently "rigidbody weight" is based on center of mass too, so these sections SHOULD
	//be well balanced.

	public float[] getKartStats()
	{
		float characterModifier = 70f;
		float[] characterModifiers = {70f, 75f, 100f, 150f, 55f, 80f, 120f, 35f, 65f};

		float weight = 200f;
		float[] weights = {275f, 425f, 325f, 550f, 475f, 150f, 375f, 500f, 450f};

		float fibSize = 1f;
		float[] fibSizes = {1f, 0.95f, 1.2f, 0.9f, 0.8f, 1.1f, 1.05f, 0.95f, 1.15f};

		float accelMod = 2f;
		float[] accelMods = {2.1f, 1.9f, 2.5f, 1.5f, 1.7f, 3.4f, 1.6f, 2.7f, 1.3f};

		float speed = 30f;
		float[] speeds = {31f, 33f, 29f, 38f, 36f, 27f, 37f, 28f, 41f};

		if(Mathf.Clamp(kartID, 0, weights.Length-1) == kartID)
		{
			speed = speeds[kartID];
			accelMod = accelMods[kartID];
			weight = weights[kartID];
			fibSize = fibSizes[kartID];
		}

		if(Mathf.Clamp(characterID, 0, characterModifiers.Length-1) == characterID)
		{
			characterModifier = characterModifiers[characterID];
		}

		weight += characterModifier;

		return new float[] {speed, accelMod, weight, fibSize};
	}

	public static string getRacerNameUnbiased(int charID)
	{
		// Clamping means a bad ID returns an edge name instead of throwing.
		charID = Mathf.Clamp(charID, 0, charNames.Length-1);
		return charNames[charID];
	}

	public static string getKartNameUnbiased(int carID)
	{
		carID = Mathf.Clamp(carID, 0, kartNames.Length-1);
		return kartNames[carID];
	}

	//unlockably
	public static void unlocLuc()
	{
		// This grows the shared static array, so it affects every Racer. Calling it again only
		// rewrites slot 8.
		System.Array.Resize(ref charNames, 9);
		charNames[8] = "Lucario";
	}
}
