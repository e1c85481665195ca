using UnityEngine;

/// <summary>
/// A kart's exhaust. KartMovement activates it while boosting, and it smokes only then.
/// </summary>
public class exhaustSmokeEffect : MonoBehaviour {
	[System.NonSerialized] public bool activated = false;

	void Update() {
		ParticleSystem.EmissionModule emission = GetComponent<ParticleSystem>().emission;
		emission.enabled = activated;
	}
}
