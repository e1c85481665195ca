using UnityEngine;

/// <summary>
/// An explosion's blast. KartController reads its age: up to 0.4 s it is the blast, up to 1.3 s
/// the debris, and after that it is gone.
/// </summary>
public class explosionControl : MonoBehaviour {
	[System.NonSerialized] public float timeElapsed = 0;
	[System.NonSerialized] public GameObject owner;

	void Update() {
		timeElapsed += Time.deltaTime;
		if(timeElapsed > 1.3f)
			Destroy(gameObject);
	}
}
