using UnityEngine;

/// <summary>
/// Holds a camera's image effects, which the image effects option turns on and off together.
/// </summary>
public class imageEffectsManager : MonoBehaviour {
	public static bool fx_image_enabled = true;

	public Behaviour[] imageEffects = new Behaviour[0];

	void Start() {
		UpdateAll();
	}

	public static void UpdateAll() {
		foreach(imageEffectsManager manager in FindObjectsOfType<imageEffectsManager>())
			foreach(Behaviour effect in manager.imageEffects)
				effect.enabled = fx_image_enabled;
	}
}
