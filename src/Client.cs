using UnityEngine;

public class Client : MonoBehaviour {
	/// <summary>
	/// Local player slots map one to one onto player IDs 0 to 3.
	/// </summary>
	public static byte[] localPlayerIDs = new byte[] { 0, 1, 2, 3 };

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
}
