/*
 * Shows one randomly chosen entry from splashes and makes the text pulse in size.
 */
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(Text))]
public class SplashText : MonoBehaviour {
	
	private Text text;
	private float _textScale;
	public string[] splashes = new string[35];

	// Use this for initialization
	void Start () {
		text = GetComponent<Text>();
		// The int overload of Random.Range excludes the maximum, so every valid index can be
		// picked.
		text.text = splashes[Random.Range(0, splashes.Length)];
	}
	
	// Update is called once per frame
	void Update () {
		// The scale swings 3.5% either side of 1.
		_textScale = 1 + Mathf.Sin(Time.fixedTime * 6) * 0.035f;
		text.rectTransform.localScale = new Vector3(_textScale, _textScale, _textScale);
	}
}
