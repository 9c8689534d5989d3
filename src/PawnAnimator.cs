/*
 * Plays a footstep sound with its 3D range set to 20 and 60 units and spawns footstep particles,
 * but only while the owner pawn is grounded, alive and unlocked; Reset fills the owner from the
 * parent objects.
 */
using UnityEngine;

public class PawnAnimator : MonoBehaviour
{
    public Pawn owner;

    public void Footstep()
    {
        if (!owner || !owner.grounded || !owner.alive || owner.locked)
        {
            return;
        }
        var gameSound = Audio.PlayClipAt(The.sounds.footsteps, owner.transform.position, owner.volume);
        if (gameSound && gameSound.source)
        {
            gameSound.source.minDistance = 20f;
            gameSound.source.maxDistance = 60f;
        }
        Instantiate(The.prefabs.footstepParticles, transform.position, Quaternion.identity);
    }

    private void Reset()
    {
        owner = transform.GetComponentInParent<Pawn>();
    }
}
