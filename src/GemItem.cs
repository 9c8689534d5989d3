/*
 * Collectible that adds its amount to the score, plays the gem sound and vibrates.
 */
using UnityEngine;

public class GemItem : Item {
	[Header("Gem")]
	public double amount = 1;
	
	public override void Collect() {
		if (collected) return;
		base.Collect();
		The.gameLogic.AddScore(amount);
		Audio.PlayClip(The.sounds.collectGem);
		Vibration.Impact(1);
	}

}
