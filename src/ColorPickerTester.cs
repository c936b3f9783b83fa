/*
 * Mirrors a ColorPicker onto a Renderer's material and the public Color field, subscribing first
 * and then pushing Color into the picker.
 */
using UnityEngine;

public class ColorPickerTester : MonoBehaviour
{
	public Renderer renderer;
	public ColorPicker picker;

	public Color Color = Color.red;
	void Start ()
	{
		picker.onValueChanged.AddListener(color =>
		{
			renderer.material.color = color;
			Color = color;
		});

		renderer.material.color = picker.CurrentColor;
		picker.CurrentColor = Color;
	}
	
	
	void Update () {
	
	}
}
