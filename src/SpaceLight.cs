/*
 * Fades a light by its distance to the camera each physics step: full original intensity within 4
 * units, off beyond 15, e.g. half intensity at 9.5 units.
 */
using UnityEngine;

public class SpaceLight : MonoBehaviour {
	public Light _light;
	internal float origIntensity;

	private void Awake() {
		if (_light) {
			origIntensity = _light.intensity;
		}
	}

	private void FixedUpdate() {
		if (_light) {
			Vector2 lightPosition = transform.position;
			Vector2 cameraPosition = The.gameCamera.transform.position;
			float t = Mathf.InverseLerp(15f, 4f, Vector2.Distance(lightPosition, cameraPosition));
			if (t > 0f) {
				_light.enabled = true;
				_light.intensity = Mathf.Lerp(0f, origIntensity, t);
				
			} else if (_light.enabled) {
				_light.enabled = false;
			}
		}
	}
}
