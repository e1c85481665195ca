using UnityEngine;

/// <summary>
/// The rainbow look of the Roundabout, switched on by holding R while the track loads.
/// </summary>
public class rainbowRoundabout : MonoBehaviour {
	static bool rainbow = false;

	public Material rainbowMaterial;

	public static void Enable() {
		rainbow = true;
	}

	public static void Disable() {
		rainbow = false;
	}

	void Start() {
		if(rainbow)
			GetComponent<Renderer>().material = rainbowMaterial;
	}
}
