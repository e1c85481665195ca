using UnityEngine;

/// <summary>
/// The bullet that a kart rides (item 22). It keeps its speed, aimed at headingTo, and turns to
/// the next waypoint as it passes each one.
/// </summary>
public class bulletBill : MonoBehaviour {
	public GameObject nextWaypoint;
	public Vector3 headingTo;

	void Update() {
		Rigidbody body = GetComponent<Rigidbody>();
		body.velocity = (headingTo - transform.position).normalized * body.velocity.magnitude;
	}

	void OnTriggerEnter(Collider col) {
		if(col.tag == "AI Waypoint") {
			nextWaypoint = col.GetComponent<AIwaypointController>().Next();
			headingTo = nextWaypoint.transform.position;
		}
	}
}
