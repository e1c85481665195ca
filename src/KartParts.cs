/*
 * Looks up this kart's camera, wheel models, wheel colliders and kart model by child name in
 * Awake, which Unity runs before Start, so other components can use these references from their
 * own Start.
 */
using UnityEngine;
using System;

//Keeps references of this kart's parts.

public class KartParts : MonoBehaviour {

	[NonSerialized] public Camera myCamera;
	[NonSerialized] public GameObject character;
	[NonSerialized] public GameObject kartModel;

	/// <summary>
	/// Both wheel arrays are ordered front-left, front-right, back-left, back-right; movement code
	/// treats indices 0 and 1 as the steering pair.
	/// </summary>
	[NonSerialized] public GameObject[] wheels = new GameObject[4];
	[NonSerialized] public WheelCollider[] wheelColliders = new WheelCollider[4];
	[NonSerialized] public GameObject[] driftSparkObjs = new GameObject[2];
	[NonSerialized] public GameObject[] exhaustParticleEffect = new GameObject[2];

	
	void Awake()
	{
		myCamera = GetComponentInChildren<Camera>();

		wheels[0] = transform.FindChild("wheelFL").gameObject;
		wheels[1] = transform.FindChild("wheelFR").gameObject;
		wheels[2] = transform.FindChild("wheelBL").gameObject;
		wheels[3] = transform.FindChild("wheelBR").gameObject;

		wheelColliders[0] = transform.FindChild("wheelColliderFL").GetComponent<WheelCollider>();
		wheelColliders[1] = transform.FindChild("wheelColliderFR").GetComponent<WheelCollider>();
		wheelColliders[2] = transform.FindChild("wheelColliderBL").GetComponent<WheelCollider>();
		wheelColliders[3] = transform.FindChild("wheelColliderBR").GetComponent<WheelCollider>();

		kartModel = transform.Find("kartModel").gameObject;
	}

}
