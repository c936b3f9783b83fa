/*
 * Keeps this object's Image color in step with a ColorPicker: Awake subscribes to the picker's
 * change event, OnDestroy unsubscribes.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ColorImage : MonoBehaviour
{
	public ColorPicker picker;
	private Image image;

	void Awake ()
	{
		image = GetComponent<Image>();
		picker.onValueChanged.AddListener(ColorChanged);
	}

	void OnDestroy ()
	{
		picker.onValueChanged.RemoveListener(ColorChanged);
	}

	void ColorChanged (Color newColor)
	{
		image.color = newColor;
	}
}
