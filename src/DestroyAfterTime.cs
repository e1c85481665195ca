using UnityEngine;

/// <summary>
/// Destroys its object once timeBeforeDestrucion seconds have passed.
/// </summary>
public class DestroyAfterTime : MonoBehaviour {
	public float timeBeforeDestrucion = 1f;

	void Update() {
		timeBeforeDestrucion -= Time.deltaTime;
		if(timeBeforeDestrucion <= 0)
			Destroy(gameObject);
	}
}
