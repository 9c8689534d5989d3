/*
 * Drives a UI Image from a 0–1 value, either through its fillAmount or by moving the right edge of
 * its rect inside a holder, and runs in edit mode so the bar can be previewed.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

[ExecuteInEditMode]
public class FillBar : MonoBehaviour
{
	[Range(0, 1)]
	public float value = 0;
	public enum Type
	{
		Fill,
		RectOffset
	}
	public Type fillType = Type.Fill;

	public float leftOffset = 0, rightOffset = 0;
	[Header("Transforms")]
	public RectTransform holderRect;

	public Image fillImage;

	public void Update () {
	}

	public void SetValue (float newValue)
    {
		if (value == newValue) return;
     
		value = newValue;
		Refresh ();
	}

	public void Refresh ()
    {
		if (!holderRect)
		{
			holderRect = (RectTransform) transform;
		}

		if (!holderRect || !fillImage)
			return;
		
		switch (fillType)
		{
			case Type.Fill:
				// With leftOffset 0.1, rightOffset 0.2 and value 0.5, Lerp(0.1, 0.8, 0.5) gives a
				// fillAmount of 0.45.
				fillImage.fillAmount = Mathf.Lerp (leftOffset, 1 - rightOffset, value);
				break;
			case Type.RectOffset:
				// offsetMax.x runs from -width + leftOffset at value 0 to -rightOffset at value 1,
				// pulling the image's right edge in from the holder's right side.
				fillImage.rectTransform.offsetMax = new Vector2 (Mathf.Lerp (-holderRect.rect.width + leftOffset, -rightOffset, value), 0f);
				break;
		}
	}

	void Reset ()
	{
		holderRect = (RectTransform)transform;
	}
}
