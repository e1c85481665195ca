/*
 * Keeps a chase camera on its parent kart. While the kart is upright and not disabled, the camera
 * rides at a local offset. Otherwise it detaches and coasts with the kart's velocity. The render
 * callbacks flip the image horizontally for mirrored race classes.
 */
using UnityEngine;

public class KartCamera : MonoBehaviour
{
	Transform lookAt;
	[System.NonSerialized]
	public KartController kc;
	KartMovement km;
	
	[System.NonSerialized]
	public bool mirrored = false;
	private Camera thisCamera;
	float desiredZOffset;
	float realZ;
	
	void Start()
	{	
		lookAt = transform.parent;
		kc = lookAt.GetComponent<KartController>();
		km = lookAt.GetComponent<KartMovement>();
		thisCamera = GetComponent<Camera>();
		
		if(GameController.GetClassIsMirror())
			mirrored = true;
	}

	void OnPreCull ()
	{
		if (mirrored) {
			// Resetting first stops the flip from compounding, since flipping the already flipped
			// matrix again would undo it.
			thisCamera.ResetWorldToCameraMatrix ();
			thisCamera.ResetProjectionMatrix ();
			
			thisCamera.projectionMatrix = thisCamera.projectionMatrix * Matrix4x4.Scale (new Vector3(-1, 1, 1));
		}
	}
	
	void OnPreRender ()
	{
		if (mirrored) {
			// The x flip reverses triangle winding, so culling is inverted for this camera only
			// and restored after it renders.
			GL.invertCulling = true; 
		}
	}
	
	void OnPostRender ()
	{
		if (mirrored) {
			GL.invertCulling = false; 
		}
	}

	void Update()
	{
		
		if (km.disabledTime == 0) {
			// eulerAngles.z lies in 0..360, so this holds while roll is under 90 degrees either
			// way: z = 350 gives 170 > 90.
			if(Mathf.Abs(lookAt.rotation.eulerAngles.z - 180) > 90){
				
				transform.parent = lookAt;
				
				if(!kc.finished){
					// Steering shifts the camera sideways: wheelRotation 32 gives 2, and drifting
					// with driftInside 1 turns that into 2 * 0.2 + 1 = 1.4.
					desiredZOffset = km.wheelRotation / 16;
					if(km.driftInside != 0){
						desiredZOffset *= 0.2f;
						desiredZOffset += km.driftInside;
					}
					realZ = Mathf.Lerp(realZ, desiredZOffset, Time.deltaTime * 5f);
					gameObject.transform.localPosition = new Vector3(9, 4, realZ);
					if(km.lookBehindButton)
						gameObject.transform.localPosition = new Vector3(-9, 4, -realZ);
				}
				else{
					if(Time.frameCount % 250 == 5)
						gameObject.transform.localPosition = new Vector3(Random.Range(-10f, 10f), Random.Range(1f, 15f), Random.Range(-10f, 10f));
				}
			}
			else
			{
				transform.parent = null;
				transform.position += lookAt.GetComponent<Rigidbody>().velocity * Time.deltaTime;
			}
		}
		else
		{
			transform.parent = null;
			transform.position += lookAt.GetComponent<Rigidbody>().velocity * Time.deltaTime;
		}
		
		if(transform.position.y <= lookAt.position.y + 0.2f)
			transform.position = new Vector3(transform.position.x, lookAt.position.y + 0.2f, transform.position.z);
		
		gameObject.transform.LookAt(lookAt.position);
		
		// Negative values also fall below 0.1, so the sign ends up 0 or 1 and the view eases
		// toward 90 while boosting, 60 otherwise.
		float boostSign = Mathf.Sign(km.boostSeconds);
		if(km.boostSeconds < 0.1f)
			boostSign = 0;
		
		thisCamera.fieldOfView = Mathf.Lerp(thisCamera.fieldOfView, 60 + 30 * boostSign, Time.deltaTime);
	}
}
