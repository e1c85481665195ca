using UnityEngine;

/// <summary>
/// A thrown shell. A green one flies straight. A red or blue one with a target keeps its speed
/// along the AI waypoints, then goes straight at its target once the target is the nearer.
/// </summary>
public class shell : MonoBehaviour {
	public enum ShellTypes { Green = 0, Red = 1, Blue = 2 }

	public ShellTypes type = ShellTypes.Green;
	/// <summary>
	/// Counts down after a throw; KartMovement.ShellHit scores only once it is at most 0.01.
	/// </summary>
	[System.NonSerialized] public float trackDelay = 0;
	[System.NonSerialized] public GameObject nextWaypoint;
	public GameObject explosionPrefab;
	public GameObject particlePrefab;

	GameObject target;

	/// <summary>
	/// Aims at the car of the racer in that place, or at nothing when no racer holds it.
	/// </summary>
	public void SetTarget(int place) {
		target = null;
		for(int i = 0; i < 8; i++)
			if(GameController.racer[i].participating && GameController.racer[i].place == place)
				target = GameController.racer[i].car;
	}

	public void Explode() {
		GameObject blast = Instantiate(explosionPrefab, transform.position, Quaternion.identity);
		blast.GetComponent<explosionControl>().owner = GetComponent<itemHolding>().owner;
	}

	public void DestroyWithParticles() {
		Instantiate(particlePrefab, transform.position, Quaternion.identity);
		Destroy(gameObject);
	}

	void Update() {
		trackDelay = Mathf.Max(0, trackDelay - Time.deltaTime);

		if(type == ShellTypes.Green || target == null || transform.parent != null)
			return;
		Vector3 aim = nextWaypoint.transform.position;
		if(Vector3.Distance(transform.position, target.transform.position) < Vector3.Distance(transform.position, aim))
			aim = target.transform.position;
		Rigidbody body = GetComponent<Rigidbody>();
		body.velocity = (aim - transform.position).normalized * body.velocity.magnitude;
	}

	void OnTriggerEnter(Collider col) {
		if(col.tag == "AI Waypoint")
			nextWaypoint = col.GetComponent<AIwaypointController>().Next();
	}
}
