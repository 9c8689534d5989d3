/*
 * Base collectible tile. While within 15 units of the camera it bobs and spins, and it is
 * collected once the player's collider center comes within 2 units. Collecting records its rounded
 * start position in Var.collectedObjects, then it flies into the player, shrinks and destroys
 * itself. On start it destroys itself if that position is already recorded, so collected items
 * stay gone across restarts until the list is cleared.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Item : TilePiece {
	[Header("Item")]
	public Transform graphics;
	public GameEffect collectEffect;
	public Light lightSource;

	internal bool collected;

	private float t, offset;
	private Vector3Int startPos;

	private void Awake() {
		// Random phases keep nearby items from bobbing and spinning in sync.
		t = Random.value * 360f;
		offset = Random.value * 360f;
	}

	private void Start() {
		if (Application.isPlaying) {
			if (Var.collectedObjects != null && Var.collectedObjects.Count > 0) {
				Vector3Int intPos = Vector3Int.RoundToInt(transform.position);
				bool isCollected = false;
				foreach (CollectedObject cObj in Var.collectedObjects) {
					if (intPos == cObj.GetPosition()) {
						isCollected = true;
						break;
					}
				}
				if (isCollected) Destroy(gameObject);
			}

			// Rounded so it matches the positions stored in collectedObjects when the level
			// reloads.
			startPos = Vector3Int.RoundToInt(transform.position);
		}
	}

	public override void LateUpdate() {
		base.LateUpdate();

		if (Application.isPlaying && !collected) {
			if (Mathf.Abs(transform.position.x - The.gameCamera.transform.position.x) < 15) {
				t += 300f * Time.deltaTime;
				// Wraps the angle back into 0..360.
				if (t > 360) t -= 360;
				graphics.localPosition = new Vector3(0, Mathf.Sin(t * Mathf.Deg2Rad) * 0.25f, 0);
				graphics.localEulerAngles = new Vector3(0, t + offset, 0);
				Vector3 pos = The.player.transform.position + The.player.boxCollider.center;

				if (Vector3.Distance(transform.position, pos) < 2) {
					Collect();
				}
			}
		}
	}

	public virtual void Collect()  {
		if (collected) return;
		collected = true;
		if(Var.collectedObjects == null) {
			Debug.LogError("Collectible not saved!");
		} else {
			Var.collectedObjects.Add(new CollectedObject(startPos));
		}

		if (collectEffect) {
			Instantiate(
				collectEffect,
				graphics.position,
				graphics.rotation
			);
		}

		StartCoroutine(CollectSequence());
	}

	private IEnumerator CollectSequence() {
		Vector3 origPos = graphics.position;
		float t = 0f;

		float origLightInt = 0f;
		if (lightSource) {
			origLightInt = lightSource.intensity;
		}


		while (t < 1f) {
			// At 6 per second the fly-in takes about a sixth of a second.
			t += Time.deltaTime * 6f;
			graphics.position = Vector3.Lerp(
				origPos,
				The.player.center.position,
				t
			);

			graphics.localScale = Vector3.one * Mathf.Lerp(1f, 0f, t);
			if (lightSource) {
				lightSource.intensity = Mathf.Lerp(
					origLightInt, 
					0f, 
					t
				);

			}
			yield return null;
		}
		Destroy(gameObject);
	}
}
