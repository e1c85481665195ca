using UnityEngine;

public class AIwaypointController : MonoBehaviour {
	public static GameObject finishLine;

	public byte order;
	public byte trackID;
	public float radius = 4f;
	public bool slow = false;

	void Awake() {
		// The waypoint with order 0 is used as the finish line. If more than one exists, the last
		// one to wake wins.
		if(order == 0) finishLine = gameObject;
	}
}
