/*
 * Turns kart state into feedback: character animation, drift spark particles, engine pitch, and
 * sparks and sounds on collisions. Each frame it reads KartMovement, KartItems and KartController,
 * cached in Start. The animator is picked up lazily, on the first frame the character has one.
 */
using UnityEngine;

public class KartEffects : MonoBehaviour
{
	KartParts kartParts;
	KartItems item;
	KartMovement movement;
	KartController kc;
	public AudioClip[] impactSounds = new AudioClip[4];
	[System.NonSerialized]
	public bool audioActive = true;
	public AudioClip lapCompleteSound;
	public AudioClip finalLapSound;
	public AudioClip victorySound;
	public AudioClip defeatSound;
	public GameObject collisionSparkPrefab;
	
	Animator charAnim;
	
	private float sparkRate = 50f;
	private Color sparkColor = new Color(.2f, .2f, .2f);
	
	void Start ()
	{
		kartParts = GetComponent<KartParts>();
		movement = GetComponent<KartMovement>();
		item = GetComponent<KartItems>();
		kc = GetComponent<KartController>();
	}
	
	void Update ()
	{
		
		if(charAnim != null){
			charAnim.SetBool("CelebratingB", item.invincible);
			charAnim.SetFloat("Turn Right", Mathf.Lerp(charAnim.GetFloat("Turn Right"), movement.wheelRotation/30.0f, Time.deltaTime*4));
			
			if(kc.finished){
				// Finishing in the top half, or any time trial, holds the celebrate pose; other
				// places hold the sad pose.
				if(kc.place <= GameController.totalPlayers/2 || GameController.GameMode == GameController.GameModes.TimeTrials)
					charAnim.SetBool("CelebratingB", true);
				else
					charAnim.SetBool("SadB", true);
			}
		}
		else
			if(kartParts.character.GetComponent<Animator>())
				charAnim = kartParts.character.GetComponent<Animator>();
		
		
		//---------------- Drift Sparks
		
		if(movement.driftInside != 0 && movement.onGround){
			// Drift boost levels 0, 1 and 2 raise the spark rate to 20, 50 and 90 and change the
			// colour. Sparks stop when not drifting or airborne.
			if(movement.driftBoostType == 0){
				sparkRate = 20;
				sparkColor = new Color(.2f, .2f, .2f);
			}
			if(movement.driftBoostType == 1){
				sparkColor = new Color(.1f, .9f, 1);
				sparkRate = 50;
			}
			if(movement.driftBoostType == 2){
				sparkColor = new Color(1, .6f, .1f);
				sparkRate = 90;
			}
			
		}else{
			sparkRate = 0;
		}
		
		foreach(GameObject go in kartParts.driftSparkObjs){
			var emission = go.GetComponent<ParticleSystem>().emission;
			var main = go.GetComponent<ParticleSystem>().main;
			emission.rateOverTime = sparkRate;
			main.startColor = sparkColor;
		}
		
			
		//------------------ Engine Sound + Pitch
		
		if(kc.racing || kc.finished || movement.manualOverride)
		{
			// Speed as a fraction of nominal top speed; it can pass 1 when boosting.
			float moveRatioEngine = Mathf.Abs(movement.horizVelocity)/movement.nominalMaxSpeed;
			// Kart 8 going forward uses its own smoothed curve: a fixed 2.6 while boosting, and
			// 2.3333 * r - 1.1667 above top speed, so r = 1.5 gives 2.33.
			if(kc.kartID == 8 && movement.horizVelocity >= 0)
				GetComponent<AudioSource>().pitch = Mathf.Clamp(Mathf.Lerp(GetComponent<AudioSource>().pitch, (GetComponent<KartMovement>().boostSeconds > 0.05f) ? 2.6f : ((moveRatioEngine > 1) ? 2.3333333f * moveRatioEngine - 1.1666666f : Mathf.Clamp(moveRatioEngine / 0.24f % (1.0f / (Mathf.Sqrt(moveRatioEngine + 0.01f))) * 0.8f + 0.8f + moveRatioEngine, 0.75f, 3)) , Time.deltaTime*4), 0.75f, 3);
			else
				GetComponent<AudioSource>().pitch = Mathf.Clamp(moveRatioEngine * 1.9f + 0.8f, 0.75f, 3);
		}
		else
		{
			// Before the race the pitch follows throttle input, so full throttle revs to 2.7 on
			// the grid.
			GetComponent<AudioSource>().pitch = Mathf.Clamp(((movement.moveForward / 1) * 1.9f) + 0.8f, 0.75f, 3);
		}
		
		if(audioActive && kc.activated && !kc.finished || movement.manualOverride)
			GetComponent<AudioSource>().enabled = true;
		else
			GetComponent<AudioSource>().enabled = false;
		
		// Pause comes last so it overrides every pitch set above.
		if(GameController.paused)
			GetComponent<AudioSource>().pitch = 0.2f;
	}
	
	public void CelebrateOnce(bool animate){
		// The trigger fires only when asked to animate and once an animator exists.
		if(charAnim != null)
			if(animate)
				charAnim.SetTrigger("CelebrateT");
	}
	public void HitOnce(){
		if(charAnim != null)
			charAnim.SetTrigger("OuchT");
	}
	
	void OnCollisionEnter(Collision col){
		if(col.gameObject.tag != "Items")
		{
			// The kart's own child objects are skipped, and contacts must exist because the first
			// one places the effects.
			if(col.gameObject.transform.parent != transform && col.contacts.Length > 0) {
				
				if(GetComponent<Rigidbody>().velocity.magnitude > 5){
					GameObject spk = (GameObject) Instantiate(collisionSparkPrefab, col.contacts[0].point, Quaternion.identity);
					spk.transform.parent = gameObject.transform;
				}
				
				// Random.Range on ints excludes its maximum, so moderate hits of 4 to 20 pick
				// sounds 0 or 1, and hits of 20 and up pick 2 or 3 at a lower pitch.
				if(col.relativeVelocity.magnitude >= 4f && col.relativeVelocity.magnitude < 20){
					GameController.MasterGC.Play3DSoundKartCameras(impactSounds[Random.Range(0, 2)], col.contacts[0].point, 50, 0.25f, Random.Range(0.8f, 1.1f));
				}
				if(col.relativeVelocity.magnitude >= 20){
					GameController.MasterGC.Play3DSoundKartCameras(impactSounds[Random.Range(2, 4)], col.contacts[0].point, 50, 0.25f, Random.Range(0.5f, 0.9f));
				}
			}
		}
	}
}
