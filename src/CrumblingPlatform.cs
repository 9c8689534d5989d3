/*
 * Makes a platform that shakes once the player steps on it or grabs it, then drops under doubled
 * gravity. It falls until it lands on something solid or drops far below the camera. StepOn and
 * GrabOnto start a timed coroutine that plays the crumble animation and then calls Fall. From then
 * on FixedUpdate moves the body and calls Crash when it lands. Restart undoes every step and puts
 * the platform back at the position recorded in Awake.
 */
using UnityEngine;
using System.Collections;

public class CrumblingPlatform : Platform
{
    [Header("Crumbling Platform")]
    public float crumbleDuration = 1.2f;
    public ParticleSystem crumbleParticles;
    internal bool crumbling = false;
    private bool falling = false;

    /// <summary>
    /// Fall speed gathered while falling. It starts at zero and Restart sets it back to zero.
    /// </summary>
    private Vector3 velocity = new Vector3();
    public bool hasVariance;
    /// <summary>
    /// Per-axis bounds for the random offset applied in Awake. Each component is truncated to int
    /// before use.
    /// </summary>
    public Vector3 maxVariance;
    public Vector3 minVariance;
    private GameEffect spawnedDebrisEffect;
    
    private Coroutine crumbleCoroutine;

    /// <summary>
    /// Position after the variance offset, so Restart returns the platform to its offset spot, not
    /// its authored one.
    /// </summary>
    private Vector3 origPosition;

    public override void Awake()
    {
        // The generated flag keeps the offset from being added a second time if Awake runs again.
        if (!Application.isPlaying || generated)
            return;

        base.Awake();

        crumbleParticles.gameObject.SetActive(false);
        if (hasVariance)
        {
            // The seed depends only on the level and the truncated x position, so a given platform
            // gets the same offset on every load of that level.
            System.Random seedRandom = new System.Random(Var.currentLevel + (int)transform.position.x);
            // Example: with minVariance.x -2 and maxVariance.x 3, Next returns -2..2 and the
            // fraction adds [-0.5, 0.5), so x moves within [-2.5, 2.5). The Min call keeps the
            // lower bound from exceeding the upper one, which would make Next throw.
            transform.position += new Vector3(seedRandom.Next((int)System.Math.Min(minVariance.x, maxVariance.x), (int)maxVariance.x) + (float)seedRandom.NextDouble() - 0.5f,
                                               seedRandom.Next((int)System.Math.Min(minVariance.y, maxVariance.y), (int)maxVariance.y) + (float)seedRandom.NextDouble() - 0.5f,
                                               seedRandom.Next((int)System.Math.Min(minVariance.z, maxVariance.z), (int)maxVariance.z) + (float)seedRandom.NextDouble() - 0.5f);
        }

        origPosition = transform.position;

        generated = true;
    }

    void FixedUpdate()
    {
        if (!Application.isPlaying || !falling)
            return;

        // Semi-implicit integration: velocity is updated first, then position uses the new
        // velocity.
        velocity += Physics.gravity * 2 * Time.fixedDeltaTime;
        transform.position += velocity * Time.fixedDeltaTime;


        RaycastHit hit;
        // The ray runs from 1 unit above the pivot to 3 units below it. Fall disabled this
        // object's own collider, so the ray cannot hit it.
        if (Physics.Raycast(transform.position + Vector3.up,
                                      Vector3.down,
                                      out hit,
                                      4f,
                                      The.gameLogic.solidLayers))
        {
            Platform ps = hit.collider.GetComponent<Platform>();
            // The pivot has passed below the surface, so the platform counts as landed. It presses
            // a plate or starts a 0.5 s crumble on another crumbling platform, then breaks.
            if (transform.position.y < hit.point.y)
            {
                if (ps is PressurePlate)
                {
                    PressurePlate plate = (PressurePlate)ps;
                    plate.StepOn();
                }
                else if (ps is CrumblingPlatform)
                {
                    CrumblingPlatform platform = (CrumblingPlatform)ps;
                    platform.StartCrumble(0.5f);
                }

                Crash();
            }
            else if (transform.position.y < hit.point.y + 1.5f && ps is SpikePlatform)
            {
                // Within 1.5 units above a spike platform's hit point, this breaks only while the
                // spikes are out. Otherwise it keeps falling.
                SpikePlatform spikePls = (SpikePlatform)ps;

                if (spikePls.spiked)
                    Crash();
            }
        }

        // Deactivating the object also stops further FixedUpdate calls until Restart reactivates
        // it.
        if (transform.position.y < The.gameCamera.transform.position.y - 50f)
        {
            gameObject.SetActive(false);
        }
    }

    public override void GrabOnto()
    {
        base.GrabOnto();

        StartCrumble(crumbleDuration);
    }

    public override void StepOn()
    {
        base.StepOn();
        
        StartCrumble(crumbleDuration);
    }

    /// <summary>
    /// Runs at most once per life. The crumbling flag stays set until Restart, so repeat steps or
    /// grabs don't reset the timer, and disabled platforms never crumble.
    /// </summary>
    private void StartCrumble(float duration)
    {
        if (crumbling || isDisabled) //pokud je uz zachvevena nebo pokud nespada
            return;

        crumbling = true;

        crumbleParticles.gameObject.SetActive(true);

        if (crumbleCoroutine != null)
            StopCoroutine(crumbleCoroutine);

        crumbleCoroutine = StartCoroutine(CrumbleSequence(duration));
    }

    /// <summary>
    /// Disable falling for this platforms
    /// </summary>
    public override void Disable()
    {
        base.Disable();
    }

    private void Fall()
    {
        if (falling)
            return;
        falling = true;
        // With the collider off, the player can no longer stand on it and the landing raycast
        // ignores it.
        boxCollider.enabled = false;
        crumbleParticles.Stop();

        // A player still hanging from the ledge would otherwise be left holding an object that is
        // falling away.
        if (The.player.grabbedObject == this)
        {
            The.player.AbortLedgeClimb(true, true);
        }
    }


    private void Crash()
    {
        // The sound plays only when x is greater than the camera's x minus 20. The clamped min/max
        // distance keeps it local.
        if (transform.position.x > The.gameCamera.transform.position.x - 20f)
        {
            GameSound sound = Audio.PlayClipAt(The.sounds.platformCrash,
                                    transform.position,
                                  1,
                                  1,
                                  true);
            if (sound && sound.source)
            {
                sound.source.minDistance = 7f;
                sound.source.maxDistance = 15f;
            }
        }

        GameEffect effect = The.world.environment.platformDebris;
        if (effect)
        {
            spawnedDebrisEffect = Instantiate(effect,
                           transform.position,
                           transform.rotation);
            // The debris is parented beside this object, so it survives the SetActive(false)
            // below. Its reference is kept so Restart can destroy it.
            spawnedDebrisEffect.transform.SetParent(transform.parent);
        }

        gameObject.SetActive(false);
    }

    private IEnumerator CrumbleSequence(float duration)
    {
        anim.SetTrigger("StartCrumbling");

        yield return new WaitForSeconds(duration);

        Fall();
    }

    public override void Restart()
    {
        if (The.world && The.world.environment)
        {
            boxCollider.enabled = true;
            crumbling = false;
            falling = false;
            velocity = Vector3.zero;
            crumbleParticles.gameObject.SetActive(false);
            anim.Play("Idle", 0);
            // Stops a pending crumble so Fall cannot fire after the reset.
            if (crumbleCoroutine != null)
                StopCoroutine(crumbleCoroutine);
            if (spawnedDebrisEffect)
                Destroy(spawnedDebrisEffect.gameObject);

            transform.position = origPosition;

            gameObject.SetActive(true);
        }
    }

    void OnDrawGizmos()
    {
        if (hasVariance)
        {
            Gizmos.color = Color.yellow;
            // Draws thin slabs at the min and max offsets on top of the collider to show how far
            // Awake may shift the platform.
            Gizmos.DrawCube(transform.position + minVariance + new Vector3(0, boxCollider.size.y / 2, 0), new Vector3(boxCollider.size.x, 0.25f, boxCollider.size.z));
            Gizmos.DrawCube(transform.position + maxVariance + new Vector3(0, boxCollider.size.y / 2, 0), new Vector3(boxCollider.size.x, 0.25f, boxCollider.size.z));
        }
    }
}
