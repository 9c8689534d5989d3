/*
 * Drives a blade trap that swings while the player is near and kills a player caught under it. In
 * play mode LateUpdate, while the trap is activated, checks range and runs a repeating timer that
 * fires the animator's Slice trigger. Slice, which this class never calls itself, plays the sound,
 * shows a copy of the effect and opens a 0.1 s kill window in SliceMoment. In the editor,
 * LateUpdate only runs the base update and fixes the collider size.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Slicer : Trap
{
    [Header("Slicer")]
    public Animator anim;

    public BoxCollider boxCollider;

    public GameEffect sliceEffect;
    internal bool slicing;

    float sliceTimer;

    public bool inactiveWhenBelow = true;
    public float sliceDelay = 0.75f;

    public override void Awake()
    {
        base.Awake();

        // The effect and collider start off; the effect template stays hidden and only copies of
        // it are shown.
        if (Application.isPlaying)
        {
            sliceEffect.gameObject.SetActive(false);
            boxCollider.enabled = false;
        }
    }

    public override void LateUpdate()
    {
        if (!Application.isPlaying)
        {
            base.LateUpdate();
            boxCollider.size = new Vector3(1.5f, 4, 4);
        }
        else
        {
            if (activated)
            {
                var playerPos = The.player.transform.position;
                // The player counts as above anywhere higher than 3 units below the blade.
                bool playerIsAbove = playerPos.y > transform.position.y - 3;
                if (!inactiveWhenBelow)
                {
                    playerIsAbove = true;
                }
                if (The.player.alive && playerIsAbove)
                {
                    // In range means player x below the blade's x + 1 and the player's collider
                    // center within 10 units of the blade.
                    if (playerPos.x < transform.position.x + 1 && Vector3.Distance(transform.position, playerPos + The.player.boxCollider.center) < 10)
                    {
                        StartSlicing();
                    }
                    else
                    {
                        PauseSlicing();
                    }
                }
                else
                {
                    PauseSlicing();
                }

                if (slicing)
                {
                    sliceTimer -= Time.deltaTime;
                    if (sliceTimer <= 0)
                    {
                        StartSlice();
                        // With sliceDelay 0.75, a player who stays in range sees slices at 0, 0.75
                        // and 1.5 s.
                        sliceTimer = sliceDelay;
                    }
                }
            }
        }
    }

    void StartSlicing()
    {
        if (!slicing)
        {
            slicing = true;
            // A zero timer makes the first slice fire on the same frame.
            sliceTimer = 0;
        }
    }

    void PauseSlicing()
    {
        if (slicing)
        {
            slicing = false;
        }
    }

    void StartSlice()
    {
        anim.SetTrigger("Slice");
    }

    public void Slice()
    {
        var newSound = Audio.PlayClipAt(The.sounds.slicer, transform.position, 1, 1, true);
        if (newSound  && newSound.source)
        {
            newSound.source.minDistance = 10;
            newSound.source.maxDistance = 20;
        }

        GameEffect newSliceEffect = Instantiate(sliceEffect, sliceEffect.transform.position, sliceEffect.transform.rotation);
        newSliceEffect.transform.SetParent(transform);
        newSliceEffect.gameObject.SetActive(true);

        StartCoroutine(SliceMoment());
    }

    IEnumerator SliceMoment()
    {
        float t = 0;
        while (t < 0.1f)
        {
            t += Time.deltaTime;

            var playerCenter = The.player.transform.position + The.player.boxCollider.center;
            if (The.player.alive)
            {
                // Kills only within 0.5 units horizontally and 2 units vertically of the blade,
                // then pins the body just below it.
                if (Mathf.Abs(transform.position.x - playerCenter.x) < 0.5f)
                {
                    if (Mathf.Abs(transform.position.y - playerCenter.y) < 2)
                    {
                        The.player.Death(Pawn.DeathType.Slicer, false);

                        The.player.transform.position = new Vector3(transform.position.x, transform.position.y - 1.8f, 0);
                    }
                }
            }
            yield return null;
        }
    }
}
