/*
 * Eases this RectTransform each frame toward whichever UI element the EventSystem has selected,
 * grows it 10 units past that element's size, and pulses its colour.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(RectTransform))]
public class SelectorIndicator : MonoBehaviour {
	private RectTransform _goalTransform;
	private RectTransform _rectTransform;
	private CanvasRenderer _renderer;

	public float animationSpeed = 0.5f;

	// Use this for initialization
	void Start () {
		_rectTransform = GetComponent<RectTransform>();
		_renderer = GetComponent<CanvasRenderer>();
	}
	
	// Update is called once per frame
	void Update () {
		if(EventSystem.current.currentSelectedGameObject)
			_goalTransform = EventSystem.current.currentSelectedGameObject.GetComponent<RectTransform>();
		else _goalTransform = null;
		
		if(_goalTransform) {
			// animationSpeed is a fixed fraction per frame, so the glide runs faster at higher
			// frame rates.
			_rectTransform.anchoredPosition3D = Vector3.Lerp(_rectTransform.anchoredPosition3D, _goalTransform.anchoredPosition3D, animationSpeed);
			_rectTransform.sizeDelta = Vector2.Lerp(_rectTransform.sizeDelta, _goalTransform.sizeDelta + new Vector2(10, 10), animationSpeed);
		}

		// Green swings between 0 and 2/3 as (sin + 1) / 3. Alpha drops to 0 when nothing is
		// selected, which hides the indicator wherever it last stopped.
		if(_renderer) _renderer.SetColor(new Color(1, (Mathf.Sin(Time.unscaledTime * 2) + 1) / 3, 0, _goalTransform ? 1 : 0));
	}
}
