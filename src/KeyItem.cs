/*
 * Collectible that plays the key sound after the base collection.
 */
using UnityEngine;

public class KeyItem : Item
{
    public override void Collect()
    {
        if (collected) return;
        base.Collect();
        Audio.PlayClip(The.sounds.collectKey);


    }

}
