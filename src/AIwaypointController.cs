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

	/// <summary>
	/// The waypoint after this one; past the highest order comes the finish line, as in
	/// KartMovement. At a fork the first one found is taken.
	/// </summary>
	public GameObject Next() {
		foreach(GameObject w in GameObject.FindGameObjectsWithTag("AI Waypoint"))
			if(w.GetComponent<AIwaypointController>().order == order + 1)
				return w;
		return finishLine;
	}
}
