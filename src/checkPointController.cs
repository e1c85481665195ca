/*
 * Every checkpoint's Awake refills the shared static count and array of Checkpoint-tagged objects,
 * sorts them by order, and flags an order of 0 as the finish line.
 */
using UnityEngine;

public class checkPointController : MonoBehaviour 
{
    public static int numberOfCheckpoints = 0;
	public static GameObject[] checkpointObjects;
	public byte order = 0;
	[System.NonSerialized]
	public bool finishLine = false;

	void Awake()
	{
        numberOfCheckpoints = GameObject.FindGameObjectsWithTag("Checkpoint").Length;
		checkpointObjects = GameObject.FindGameObjectsWithTag("Checkpoint");
		// Ascending sort puts the order-0 finish line first.
		System.Array.Sort(checkpointObjects, SortByOrder);

		if(order == 0)
		{
			finishLine = true;
		}
		else
		{
			finishLine = false;
		}
	}

	private int SortByOrder(GameObject x, GameObject y)
	{
		return x.GetComponent<checkPointController>().order.CompareTo(y.GetComponent<checkPointController>().order);
	}
}
