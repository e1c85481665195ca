/*
 * Plays the menu feedback clips as one-shots through the object's single AudioSource, which is
 * fetched in Start; each clip uses its own fixed volume between 0.7 and 1.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class MenuSounds : MonoBehaviour {

	public AudioClip changeSound;
	public AudioClip confirmSound;
	public AudioClip invalidSound;
	public AudioClip cancelSound;
	public AudioClip menuMusic;
	public AudioClip elevatorMusic;

	private AudioSource audios;

	void Start ()  {
		audios = GetComponent<AudioSource>();
	}

	public void Change() {
		// PlayOneShot plays at the source's current pitch, so resetting it keeps these clips at
		// normal pitch even if the pitch was changed elsewhere.
		audios.pitch = 1f;
		audios.PlayOneShot(changeSound, 0.7f);
	}

	public void Confirm() {
		audios.pitch = 1f;
		audios.PlayOneShot(confirmSound, 0.75f);
	}

	public void Invalid() {
		audios.pitch = 1f;
		audios.PlayOneShot(invalidSound, 0.8f);
	}

	public void Cancel() {
		audios.pitch = 1f;
		audios.PlayOneShot(cancelSound, 1f);
	}
}
