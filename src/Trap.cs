/*
 * Base trap holding an activated flag. Activate, Deactivate, Awake and Reset push the flag to a
 * SpikePlatform on the same object, and Restart restores the value from Awake.
 */
using UnityEngine;

public class Trap : TilePiece
{
    SpikePlatform spikePlatform;

    public bool activated = true;
    bool origActivated;

    public virtual void Awake()
    {
        if (Application.isPlaying && The.world)
        {
            origActivated = activated;

            Refresh();
        }
    }

    public virtual void Activate()
    {
        activated = true;
        Refresh();
    }

    public virtual void Deactivate()
    {
        activated = false;
        Refresh();
    }

    void Refresh()
    {
        if (!spikePlatform)
        {
            // The lookup repeats on every call for as long as no SpikePlatform is found.
            spikePlatform = GetComponent<SpikePlatform>();
        }
        if (spikePlatform)
        {
            spikePlatform.activated = activated;
            if (!activated)
            {
                // Turning the trap off also lowers raised spikes.
                spikePlatform.Deactivate();
            }
        }
    }

    public override void Restart()
    {
        activated = origActivated;
    }

    public override void Reset()
    {
        base.Reset();
        Refresh();
    }
}
