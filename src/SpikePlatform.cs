/*
 * Raises spikes on a platform when the player comes near from above, and lowers them once the
 * player is below and not to the right. LateUpdate runs these checks only after stateTimer has run
 * out; Activate and Deactivate set a 0.6 s cooldown and start animation coroutines guarded by
 * animating. Raised, settled spikes are shown by a statically batched copy of the model, and
 * during animation the live model is shown instead. alwaysActive spikes are raised in Awake and
 * never change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpikePlatform : Platform
{
    [Header("Spikes")]
    public BoxCollider spikeCollider;
	public GameObject modelObject;
	public Transform spikeCenter;
	public MeshRenderer[] rends;
    public bool alwaysActive;

    public bool renderBase = true;

    GameObject batchedModelObject;
    internal bool spiked, animating;
    float stateTimer;

    [Header("Spike activation")]
    public bool inactiveWhenBelow = true;
    bool playerIsAbove;

    public bool activated = true;
    public float activationRadius = 4;
    /// <summary>
    /// Value of activated at Awake, restored by Restart.
    /// </summary>
    bool origActivated;

    public override void Awake()
    {
        base.Awake();
        if (Application.isPlaying && The.world && The.world.environment)
        {
            origActivated = activated;

            foreach (var rend in rends)
            {
                rend.material = Environment.GetPaletteMaterial();
            }
            if (alwaysActive)
            {
                // Raised at once, with no animation or sound.
                if (!spiked)
                {
                    spiked = true;
                    animating = false;
                    SwitchToStaticModel();
                }
            }
        }
    }

    public override void LateUpdate()
    {
        base.LateUpdate();
        if (Application.isPlaying)
        {
            if (!alwaysActive)
            {
                if (activated && The.gameLogic.mode != GameMode.MainMenu)
                {
                    if (stateTimer <= 0)
                    {
                        // The player's collider center and the platform position are both turned
                        // by the inverse of the platform's z rotation, so above means along the
                        // platform's own up; on a platform turned 90 degrees this is the side of
                        // lower world x.
                        Vector3 playerFixedPosition = The.player.transform.position + The.player.boxCollider.center;
                        var playerRotation = Quaternion.Euler(0, 0, -transform.eulerAngles.z);
                        playerIsAbove = (playerRotation * playerFixedPosition).y > (playerRotation * transform.position).y;

                        if (!inactiveWhenBelow)
                        {
                            playerIsAbove = true;
                        }
                        // The radius test is on x alone, so once the player is above, height does
                        // not matter.
                        if (Mathf.Abs(transform.position.x - The.player.transform.position.x) < activationRadius && playerIsAbove)
                        {
                            if (!spiked)
                            {
                                Activate();
                            }
                        }
                        else if (!playerIsAbove)
                        {
                            // Lowers only when the player is below and at or left of the
                            // platform's x.
                            if (transform.position.x >= The.player.transform.position.x)
                            {
                                if (spiked)
                                {
                                    Deactivate();
                                }
                            }
                        }
                    }
                    // The timer runs down only in this branch, so it pauses while deactivated or
                    // on the main menu.
                    if (stateTimer > 0)
                    {
                        stateTimer -= Time.deltaTime;
                    }
                }
            }
        }
    }

    

    public void Activate()
    {
        if (!spiked && !animating && !isDisabled && !alwaysActive)
        {
            spiked = true;
            // Blocks state checks for 0.6 s, longer than the 0.25 s rise.
            stateTimer = 0.6f;
            StartCoroutine(ActivateSequence());
        }
    }

    public void Deactivate()
    {
        if (spiked && !animating && !isDisabled && !alwaysActive)
        {
            spiked = false;
            stateTimer = 0.6f;
            StartCoroutine(DeactivateSequence());
        }
    }

    IEnumerator ActivateSequence()
    {
        float waitTime = 0.25f;

        animating = true;
        SwitchToDynamicModel();

        var newSound = Audio.PlayClipAt(The.sounds.spikes, transform.position, 1, 1, true);
        if (newSound && newSound.source)
        {
            newSound.source.minDistance = 10;
        }

        anim.speed = 1;

        waitTime = 0.25f;

        anim.SetTrigger("Activate");
            // The static copy replaces the live model 0.25 s after the trigger fires.
            yield return new WaitForSeconds(waitTime);

            SwitchToStaticModel();

        

        animating = false;
    }

    IEnumerator DeactivateSequence()
    {
            animating = true;
            anim.SetTrigger("Deactivate");

            SwitchToDynamicModel();

            // Lowered spikes keep the live model; no static copy is made.
            yield return new WaitForSeconds(0.5f);

        animating = false;
    }

    void SwitchToStaticModel()
    {
        // The copy keeps the model's world position and rotation; SetParent keeps world scale, so
        // the model's local scale is copied back afterwards.
        batchedModelObject = Instantiate(modelObject, modelObject.transform.position, modelObject.transform.rotation);
        batchedModelObject.transform.SetParent(transform);
        batchedModelObject.transform.localScale = modelObject.transform.localScale;
        // Only direct children are activated.
        foreach (Transform child in batchedModelObject.transform)
        {
            child.gameObject.SetActive(true);
        }

        modelObject.gameObject.SetActive(false);
        // Statically batched meshes cannot move, so animation uses the original model instead.
        StaticBatchingUtility.Combine(batchedModelObject);
    }

    void SwitchToDynamicModel()
    {
        if (batchedModelObject)
        {
            // Destroy is deferred to the end of the frame, so the copy and the original both exist
            // until then.
            Destroy(batchedModelObject);
        }

        modelObject.gameObject.SetActive(true);
    }

    /// <summary>
    /// This puts raised spikes back to idle at once, with no animation or sound, and restores the
    /// activated flag from Awake. A rise still under way is stopped.
    /// </summary>
    public override void Restart()
    {
        if (The.world && The.world.environment)
        {
            if (spiked && !alwaysActive)
            {
                StopAllCoroutines();
                SwitchToDynamicModel();
                anim.Play("Idle", 0);
                animating = false;
                spiked = false;
                stateTimer = 0f;
            }

            activated = origActivated;
        }
    }

    private void OnDrawGizmos()
    {

        Gizmos.color = new Color(1f, 0f, 0f, 0.2f);
        // A faint outline is always drawn; OnDrawGizmosSelected redraws it in solid red when
        // selected.
        Gizmos.DrawWireSphere(transform.position, activationRadius);
    }

    private void OnDrawGizmosSelected()
    {

        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, activationRadius);
    }
}
