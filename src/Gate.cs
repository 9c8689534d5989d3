/*
 * A Block that acts as a barred door: its open state drives the animator and turns the collider
 * off while open so pawns pass through. Awake applies the authored state instantly and keeps it
 * for Restart. The effect objects are hidden templates that SpawnEffect clones under the gate.
 */
using UnityEngine;

public class Gate : Block
{
    [Header("Gate")]
    public bool open;
    public GameEffect openEffect;
    public GameEffect closeEffect;

    [Header("Graphics")]
    public MeshFilter gateMeshFilter;

    bool origOpenState;

    private void Awake()
    {
        if (!generated)
        {
            origOpenState = open;

            if (open)
                Open(true);
            else Close(true);

            openEffect.gameObject.SetActive(false);
            closeEffect.gameObject.SetActive(false);
            generated = true;
        }
    }

    /// <summary>
    /// Replaces Block.Generate fully, so gates get no brick faces and no start-move offset.
    /// </summary>
    public override void Generate()
    {
        gateMeshFilter.sharedMesh = The.world.environment.gateBarsMesh;
    }

    public void Open(bool instant = false)
    {
        // The instant flag skips the early return, so Awake and Restart can reapply a state that
        // is already set.
        if (open && !instant)
            return;

        open = true;
        if (instant)
        {
            anim.Play("Opened", 0);
        }
        else
        {
            anim.SetTrigger("Open");
        }
        boxCollider.enabled = false;
    }

    public void Close(bool instant = false)
    {
        if (!open && !instant)
            return;

        open = false;

        if (instant)
        {
            anim.Play("Closed", 0);
        }
        else
        {
            anim.SetTrigger("Close");
        }

        boxCollider.enabled = true;
    }

    public void OpeningTickEffect()
    {
        Audio.PlayClip(The.sounds.gateOpenClick);
        SpawnEffect(openEffect);
    }

    public void ShutEffect()
    {
        Audio.PlayClip(The.sounds.gateCloseFast);
        SpawnEffect(closeEffect);
    }

    /// <summary>
    /// Does not call Block.Restart, so the start-move reset never runs for gates.
    /// </summary>
    public override void Restart()
    {
        if (The.world && The.world.environment)
        {
            if (origOpenState)
                Open(true);
            else Close(true);
        }
    }

    void SpawnEffect(GameEffect effect)
    {
        // Clones the hidden template at its own pose and activates the copy; the template stays
        // inactive.
        GameEffect fx = Instantiate(effect, effect.transform.position, effect.transform.rotation);
        fx.transform.SetParent(transform);
        fx.gameObject.SetActive(true);
    }
}
