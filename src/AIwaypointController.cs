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
	/// The waypoint after this one, wrapping past the highest order to the finish line as
	/// KartMovement does. At a fork the first one found is taken.
	/// </summary>
	public GameObject Next() {
		byte next = (byte)(order + 1);
		if(next > GameController.numberOfWaypoints)
			next = 0;
		foreach(GameObject w in GameObject.FindGameObjectsWithTag("AI Waypoint"))
			if(w.GetComponent<AIwaypointController>().order == next)
				return w;
		return finishLine;
	}
}
