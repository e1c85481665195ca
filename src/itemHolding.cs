using UnityEngine;

/// <summary>
/// An item in play: who owns it and whether it is held in place. Items of a triple circle their
/// kart, the three slots a third of a turn apart.
/// </summary>
public class itemHolding : MonoBehaviour {
	public GameObject owner;
	public bool inPlace = false;
	/// <summary>
	/// -1 is not orbiting; 0 to 2 is the slot of a triple.
	/// </summary>
	public int rotateID = -1;
	public float rotateRadius = 0;
	public float rotateHeight = 0;
	public float rotateSpeed = 6f; // radians per second

	void Update() {
		if(transform.parent == null || rotateID < 0)
			return;
		float angle = Time.time * rotateSpeed + rotateID * 2f * Mathf.PI / 3f;
		transform.localPosition = new Vector3(Mathf.Cos(angle) * rotateRadius, rotateHeight, Mathf.Sin(angle) * rotateRadius);
	}
}
