/*
 * Collectible that plays the potion sound after the base collection.
 */
using UnityEngine;
public class PotionItem : Item
{
    public override void Collect()
    {
        if (collected) return;
        base.Collect();
        Audio.PlayClip(The.sounds.collectPotion);

    }

}
