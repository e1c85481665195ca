using UnityEngine;

/// <summary>
/// An item box on the track. KartItems starts the roulette; the box bursts.
/// </summary>
public class itemBox : MonoBehaviour {
	public GameObject particlePrefab;

	public void DestroyWithParticles() {
		Instantiate(particlePrefab, transform.position, Quaternion.identity);
		Destroy(gameObject);
	}
}
