/*
 * Runs the player character: each physics step reads one action input and turns it into jumps,
 * variable jump height and trampoline flips. The same step records breadcrumb points along the
 * path, kills the player on dropping below the current pattern's floor, and drives the jump meter.
 * Collision callbacks from the base pawn (wall stop, wall bounce, ledge grab, landing, triggers)
 * are overridden to choose animations, particles and sounds. A ledge grab hands control to a
 * coroutine that pins the player to the grabbed object until the action is pressed, then climbs,
 * jumps up or jumps away. Flags such as keyReleased, locked, isKinematic, halfLedge and
 * grabbedObject are shared between FixedUpdate and these coroutines, while the level end, revive
 * and death paths run their own sequences.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Player : Pawn
{
    [Header("Graphics")]
    public SkinnedMeshRenderer headRenderer;
    public SkinnedMeshRenderer torsoRenderer;
    public SkinnedMeshRenderer legsRenderer;

    /// <summary>
    /// Set by trampoline jumps and cleared on every landing; while true, the in-air panic blend is
    /// held at full instead of following fall speed.
    /// </summary>
    internal bool panicFall;
    /// <summary>
    /// True when the grab happens with the player less than 1.5 units below the ledge point, on
    /// anything other than a Ledge; the climb coroutine then does a quick step-up instead of a
    /// hang.
    /// </summary>
    internal bool halfLedge;
    /// <summary>
    /// Limits trampoline flips to one per jump; Flip sets it and Jump clears it.
    /// </summary>
    internal bool flipped;
    /// <summary>
    /// Only reset here, to zero on revive.
    /// </summary>
    internal float fallDeathSpin;

    /// <summary>
    /// Edge detector for the action input. It is true only after the input has been let go, so a
    /// held press gives one jump, and the ledge coroutine waits on it so the press that led into a
    /// grab does not climb at once.
    /// </summary>
    bool keyReleased = true;

    /// <summary>
    /// Guards StartEndLevel so the exit sequence starts once per level.
    /// </summary>
    private bool endLevelCutscene;
    /// <summary>
    /// Handle of the running ledge coroutine, which AbortLedgeClimb needs in order to stop it.
    /// </summary>
    private Coroutine ledgeClimbCoroutine;
    /// <summary>
    /// Trail effect spawned on jumps from the ground; LateUpdate keeps it between the feet and
    /// StopJumpTrail detaches it and stops its particle systems.
    /// </summary>
    private GameEffect jumpTrail;
    private Vector2 lastPointPos;
    /// <summary>
    /// Seconds accumulated since the last breadcrumb; the PastPoint constructor reads it as the
    /// point's duration and resets it to zero.
    /// </summary>
    private float timeSinceLastPastPoint;

    /// <summary>
    /// Breadcrumbs of the path taken, appended whenever the player has moved more than 1.5 units
    /// since the last one.
    /// </summary>
    internal List<PastPoint> pastPoints = new List<PastPoint>();

    /// <summary>
    /// Read by the ledge coroutine: forwardPress ends the hang wait early, and backPress or
    /// pressedDown drops the player off the ledge.
    /// </summary>
    internal bool pressedLeft, pressedRight, pressedDown;
    internal bool forwardPress, backPress;
    internal float holdingJumpTime; // used for jumping
    /// <summary>
    /// Grows by 2.5 per second while the action is held, with a floor of 0.5, and drops to 0 on
    /// release.
    /// </summary>
    internal float holdTime; // used for jump meter

    public override void Awake()
    {
        // The player starts kinematic, and registering as The.player here is required before any
        // PastPoint is built, since its constructor reads The.player.
        base.Awake();
        isKinematic = true;
        The.player = this;
    }

    void Start()
    {
        // Seeds lastPointPos with the spawn point, so the first breadcrumb is saved only once the
        // player is more than 1.5 units from it.
        The.gameLogic.startPosition = transform.position.x;
        lastPointPos = transform.position;
    }

    public override void FixedUpdate()
    {
        // While reviving, the whole step is skipped, including the base pawn physics.
        if (The.gameLogic.reviving)
        {
            return;
        }

        base.FixedUpdate();

        if (The.gameLogic.mode == GameMode.Gameplay)
        {
            if (The.finishDoor)
            {
                // The door is used once the player is past a point 3 units left of it and above a
                // point 3 units below it; Use can be called on every step while both conditions
                // hold.
                if (transform.position.x > The.finishDoor.transform.position.x - 3)
                {
                    if (transform.position.y > The.finishDoor.transform.position.y - 3)
                    {
                        The.finishDoor.Use();
                    }
                }
            }

            // A grounded player facing left who is free to move is turned back to face right, and
            // the camera returns to its normal mode.
            if (grounded && direction == Direction.Left && !locked && !isKinematic)
            {
                SwitchDirection(Direction.Right);
                The.gameCamera.SwitchType(GameCamera.Type.Normal);
            }

            if (alive)
            {
                if (state == State.InAir)
                {
                    if (panicFall)
                    {
                        animator.SetFloat("PanicAmount", 1f);
                    }
                    else
                    {
                        // Below a fall speed of 10 the panic blend is 0 and it reaches 1 at 20;
                        // for example, velocity.y of -15 gives 0.5. While rising, the last value
                        // is left in place.
                        if (velocity.y < 0)
                        {
                            animator.SetFloat("PanicAmount", Mathf.InverseLerp(-10f, -20f, velocity.y));
                        }
                    }
                }

                if (actionLockTimer > 0f)
                {
                    // Controls treats the action as locked until this timer reaches zero or below;
                    // the timer is set by landings and ledge grabs.
                    actionLockTimer -= Time.fixedDeltaTime;
                }

                Controls();
                RecordPast();

                if (The.gameLogic.currentPattern)
                {
                    // The death check repeats on every step while the player is below the floor,
                    // but Death returns early for a repeat of the same type, so it takes effect
                    // once.
                    if (transform.position.y < The.gameLogic.currentPattern.transform.position.y + The.gameLogic.currentPattern.floor)
                    {
                        Death(DeathType.Falling);
                    }
                }
            }

            // The meter jumps straight up to the raw holdTime but eases down toward the clamped
            // value; at a 0.02 s fixed step the factor is 0.3, closing 30% of the gap each step.
            if (holdTime > The.gameUI.jumpBar.value)
            {
                The.gameUI.jumpBar.SetValue(holdTime);
            }
            else
            {
                The.gameUI.jumpBar.SetValue(Mathf.Lerp(The.gameUI.jumpBar.value,
                                                       Mathf.Clamp01(holdTime),
                                                       Time.fixedDeltaTime * 15f));
            }
        }
    }

    public override void LateUpdate()
    {
        base.LateUpdate();

        if (jumpTrail)
        {
            // Runs after animation so the trail sits at the midpoint of the two foot bones as they
            // are posed this frame.
            jumpTrail.transform.position = Vector3.Lerp(bones.footL.position,
                                                        bones.footR.position,
                                                        0.5f);
        }
    }

    void Controls()
    {
        action = ActionInput();
        // The action counts as locked while the pawn is locked or the lock timer is still above
        // zero.
        actionLocked = !(!locked && actionLockTimer <= 0);
        if (action)
        {
            holdTime += Time.fixedDeltaTime * 2.5f;
            // The first step of a press jumps holdTime to 0.5 and holding then adds 2.5 per
            // second, so the meter reads 1.0 after about 0.2 s of holding.
            holdTime = Mathf.Max(0.5f, holdTime);
            if (!actionLocked)
            {
                // A flip is allowed only near the top of a trampoline jump's rise (0 < velocity.y
                // < 5), while airborne and not yet flipped.
                if (velocity.y > 0f && velocity.y < 5f && !flipped)
                {
                    if (jumpType == JumpType.Trampoline)
                    {
                        if (!grounded)
                        {
                            Flip();                            
                        }
                    }
                }

                if (keyReleased)
                {
                    // A jump needs a fresh press: clearing keyReleased means a held button does
                    // not jump again on landing.
                    if (grounded)
                    {
                        PlayerJump();
                        keyReleased = false;
                    }
                }
            }
        }
        else
        {
            holdTime = 0f;            
            keyReleased = true;
            if (!grounded)
            {
                // Releasing the action while still rising from a manual jump cuts upward speed by
                // 8 × velocity.y per second; with a 0.02 s step that removes 16% per step, giving
                // a shorter jump.
                if (velocity.y > 0)
                {
                    if (manualJump)
                    {
                        velocity.y -= (velocity.y * 8f) * Time.fixedDeltaTime;
                    }               
                }
            }
        }
    }

    public bool ActionInput()
    {
        // Returns true for the left mouse button unless TouchControls reports the pointer as
        // blocked, the up arrow, or any of joystick 1 buttons 0 through 19.
        return (Input.GetMouseButton(0) && !TouchControls.IsPointerBlocked())
                || (Input.GetKey(KeyCode.UpArrow)
               || Input.GetKey(KeyCode.Joystick1Button0) || Input.GetKey(KeyCode.Joystick1Button1) || Input.GetKey(KeyCode.Joystick1Button2) ||
               Input.GetKey(KeyCode.Joystick1Button3) || Input.GetKey(KeyCode.Joystick1Button4) || Input.GetKey(KeyCode.Joystick1Button5) ||
               Input.GetKey(KeyCode.Joystick1Button6) || Input.GetKey(KeyCode.Joystick1Button7) || Input.GetKey(KeyCode.Joystick1Button8) ||
               Input.GetKey(KeyCode.Joystick1Button9) || Input.GetKey(KeyCode.Joystick1Button10) || Input.GetKey(KeyCode.Joystick1Button11) ||
               Input.GetKey(KeyCode.Joystick1Button12) || Input.GetKey(KeyCode.Joystick1Button13) || Input.GetKey(KeyCode.Joystick1Button14) || Input.GetKey(KeyCode.Joystick1Button15)
               || Input.GetKey(KeyCode.Joystick1Button16) || Input.GetKey(KeyCode.Joystick1Button17) || Input.GetKey(KeyCode.Joystick1Button18))
               || Input.GetKey(KeyCode.Joystick1Button19);
    }

    public override void WallStop()
    {
        base.WallStop();

        // The bump sound and animation play only if horizontal speed after base.WallStop is still
        // above 5; the camera switch to centered happens regardless.
        if (Mathf.Abs(velocity.x) > 5f)
        {
            PlayVoiceClip(The.sounds.bump);
            animator.SetTrigger("WallStop");
        }
        The.gameCamera.SwitchType(GameCamera.Type.NormalCentered);
    }

    public override void WallBounce()
    {
        base.WallBounce();

        if (alive)
        {
            PlayVoiceClip(The.sounds.bump);
        }
        float dirMult = GetDirMult();
        // Particles spawn half a unit past the collider centre in the facing direction, turned 90°
        // about Y per facing so they point along the wall.
        Instantiate(The.prefabs.wallHitParticles, transform.position + boxCollider.center + new Vector3(dirMult * 0.5f, 0f, 0f),
                    Quaternion.Euler(0f, 90f * dirMult, 0f));
        animator.SetTrigger("WallStop");
    }

    public override void LedgeGrab(Component targetComponent, Vector3 ledgePos)
    {
        // Repeat grabs while hanging, and grabs by a dead player, are ignored before
        // base.LedgeGrab runs.
        if (state == State.LedgeGrab)
        {
            return;
        }

        if (!alive)
        {
            return;
        }

        base.LedgeGrab(targetComponent, ledgePos);

        StopJumpTrail();

        // Matching is by exact runtime type, so a component whose type is not listed below starts
        // no climb coroutine.
        System.Type componentType = targetComponent.GetType();

        bool isWallJump = false;
        Ledge.Type jumpType = Ledge.Type.Platform;

        halfLedge = false;

        animator.SetBool("LedgeGrab", true);

        // For example, with the ledge at y = 10, a player at y = 9 makes a half ledge (on a
        // non-Ledge target) and a player at y = 8 makes a full hang.
        if (transform.position.y > ledgePos.y - 1.5f)
        {
            if (componentType != typeof(Ledge))
            {
                halfLedge = true;
            }
        }

        // Every platform-like target climbs as Ledge.Type.Platform; only a Ledge passes its own
        // type and counts as a wall jump.
        if (componentType == typeof(Platform))
        {
            Platform platform = (Platform)targetComponent;

            ledgeClimbCoroutine =
                StartCoroutine(LedgeClimbCoroutine(targetComponent.transform,
                                                   GetLedgePos(platform.boxCollider),
                                                   Ledge.Type.Platform));
        }
        else if (componentType == typeof(CrumblingPlatform))
        {
            CrumblingPlatform cPlatform = (CrumblingPlatform)targetComponent;

            ledgeClimbCoroutine =
                StartCoroutine(LedgeClimbCoroutine(targetComponent.transform,
                                                   GetLedgePos(cPlatform.boxCollider),
                                                   Ledge.Type.Platform));
        }
        else if (componentType == typeof(PressurePlate))
        {
            PressurePlate plate = (PressurePlate)targetComponent;

            ledgeClimbCoroutine =
                StartCoroutine(LedgeClimbCoroutine(targetComponent.transform,
                                                   GetLedgePos(plate.boxCollider),
                                                   Ledge.Type.Platform));
        }
        else if (componentType == typeof(SpikePlatform))
        {
            SpikePlatform spike = (SpikePlatform)targetComponent;

            ledgeClimbCoroutine =
                StartCoroutine(LedgeClimbCoroutine(targetComponent.transform,
                                                   GetLedgePos(spike.boxCollider),
                                                   Ledge.Type.Platform));
        }
        else if (componentType == typeof(Ledge))
        {
            Ledge ledge = (Ledge)targetComponent;

            ledgeClimbCoroutine =
                StartCoroutine(LedgeClimbCoroutine(targetComponent.transform,
                                                   GetLedgePos(ledge.boxCollider),
                                                   ledge.type));

            isWallJump = true;
            jumpType = ledge.type;
        }
        else if (componentType == typeof(Trampoline))
        {
            Trampoline tramp = (Trampoline)targetComponent;
            ledgeClimbCoroutine =
                StartCoroutine(LedgeClimbCoroutine(targetComponent.transform,
                                                   GetLedgePos(tramp.boxCollider),
                                                   Ledge.Type.Platform));
        }
        else if (componentType == typeof(Block))
        {
            Block block = (Block)targetComponent;
            ledgeClimbCoroutine =
                StartCoroutine(LedgeClimbCoroutine(block.transform,
                                                   GetLedgePos(block.boxCollider),
                                                   Ledge.Type.Platform));
        }

        if (!halfLedge)
        {
            // Ledge grabs play the matching wall-jump grab animation and lock the action for 0.12
            // s.
            if (isWallJump)
            {
                switch (jumpType)
                {
                    case Ledge.Type.Platform: break;
                    case Ledge.Type.JumpUp: animator.SetTrigger("WallJumpUpLedgeGrab"); break;
                    case Ledge.Type.JumpAway: animator.SetTrigger("WallJumpLedgeGrab"); break;
                }
                actionLockTimer = 0.12f;
            }
            else
            {
                float dirMult = GetDirMult();

                RaycastHit hit;

                // A 1-unit ray in the facing direction, cast from 1 unit below the ledge, checks
                // for a wall under the edge. If it hits, the grab uses the wall animation with a
                // 0.1 s lock; if not, the player hangs free with a longer 0.5 s lock.
                if (Physics.Raycast(new Vector3(transform.position.x, ledgePos.y - 1f, 0f),
                                   new Vector3(dirMult, 0f, 0f),
                                   out hit,
                                   1f,
                                   The.gameLogic.solidLayers))
                {
                    animator.SetTrigger("GrabLedge");
                    actionLockTimer = 0.1f;
                }
                else
                {
                    animator.SetTrigger("GrabLedgeEmpty");
                    actionLockTimer = 0.5f;
                }
            }
        }
        
        Vibration.Impact(0, false);

        Audio.PlayClip(The.sounds.ledgeGrab, volume);

        // Grounded is cleared in the animator so the hang does not blend into ground animations.
        animator.SetBool("Grounded", false);
    }

    /// <summary>
    /// Returns the top edge of the collider on the side the player approaches from, pushed a
    /// further 0.4 back toward the player. With GetDirMult of 1, a centre x of 10 and a width of 4,
    /// x is 10 − (2 + 0.4) = 7.6, and y is the centre plus half the height.
    /// </summary>
    Vector3 GetLedgePos(BoxCollider coll)
    {
        Vector3 collocation = coll.transform.position + coll.center;
        Vector3 size = coll.size * 0.5f;

        return new Vector3(collocation.x - (size.x + 0.4f) * GetDirMult(),
                           collocation.y + size.y,
                           collocation.z);
    }

    /// <summary>
    /// Runs in phases: an attach lerp, then for full hangs a wait for release and a new press, then
    /// the climb, jump up or jump away chosen by ledgeType. Positions are kept as offsets from
    /// grabbedTransform so a moving object carries the player.
    /// </summary>
    IEnumerator LedgeClimbCoroutine(Transform grabbedTransform, Vector3 ledgePos, Ledge.Type ledgeType)
    {
        float attachDur = 0.125f;

        Vector3 startPos = transform.position;
        // A full hang places the player 3 units below the ledge point, hanging under the edge.
        Vector3 endPos = new Vector3(ledgePos.x, ledgePos.y - 3f, ledgePos.z);
        float dirMult = GetDirMult();

        if (halfLedge)
        {
            SwitchState(State.Running);
            animator.SetTrigger("HalfLedgeClimb");
            // A half ledge instead targets a point half a unit past the edge on top, with a longer
            // 0.225 s attach.
            endPos = new Vector3(ledgePos.x + dirMult * 0.5f, ledgePos.y, ledgePos.z);
            attachDur = 0.225f;
        }
        else
        {
            animator.SetBool("LedgeGrab", true);
        }

        // The offset is captured once, relative to where the grabbed object is now.
        Vector3 endPosOffset = endPos - grabbedTransform.position;

        Instantiate(The.prefabs.ledgeGrabParticles,
                    ledgePos + new Vector3(dirMult * 0.5f, 0f, 0f),
                    Quaternion.identity);

        float t = 0f;

        while (t < 1f)
        {
            // t advances by deltaTime / attachDur; at 60 fps a 0.125 s attach takes about 8
            // frames. Vector3.Lerp clamps t, so the last overshooting step lands exactly on the
            // goal.
            t += Time.deltaTime / attachDur;

            Vector3 goalPos = grabbedTransform.position + endPosOffset;
            if (halfLedge)
            {
                // The grabbed position terms cancel, so the half-ledge goal is ledgePos plus one
                // unit forward and 0.1 down, and it does not follow the object.
                goalPos = grabbedTransform.position + (ledgePos - grabbedTransform.position + new Vector3(dirMult, -0.1f, 0f));
            }

            transform.position = Vector3.Lerp(startPos,
                                             goalPos, t);

            yield return null;
        }

        if (!halfLedge)
        {
            // The first loop waits for the action to be released, and the second waits for an
            // unlocked press. forwardPress skips both, back or down aborts, and the player is
            // pinned to the object every frame.
            while (!keyReleased && grabbedObject != null && !forwardPress)
            {
                transform.position = grabbedTransform.position + endPosOffset;

                if (backPress || pressedDown)
                {
                    AbortLedgeClimb(false);
                }

                yield return null;
            }

            while ((!action || actionLocked) && grabbedObject != null && !forwardPress)
            {
                transform.position = grabbedTransform.position + endPosOffset;

                if (backPress || pressedDown)
                {
                    AbortLedgeClimb(false);
                }

                yield return null;
            }
        }

        // AbortLedgeClimb stops this coroutine only at its next yield, so it ends here once the
        // grabbed object is gone.
        if (!grabbedObject)
        {
            AbortLedgeClimb(false);
            yield break;
        }

        // Clearing keyReleased stops the press that started the climb from also counting as a new
        // jump.
        keyReleased = false;

        switch (ledgeType)
        {
            case Ledge.Type.Platform:

                float dur = 0.525f;

                // The player stays kinematic during the climb so pawn physics do not fight the
                // scripted movement; a half ledge takes 0.08 s instead of 0.525 s.
                isKinematic = true;

                if (!halfLedge)
                {
                    animator.SetTrigger("LedgeClimb");
                    animator.SetBool("LedgeGrab", false);
                }
                else
                {
                    dur = 0.08f;
                }
                animator.SetBool("Grounded", true);

                The.gameCamera.SwitchType(GameCamera.Type.Normal);

                t = 0f;
                // Grounded is set at the start of the climb rather than at the end.
                grounded = true;
                while (t < 1f)
                {
                    if (!grabbedObject)
                    {
                        AbortLedgeClimb(false);
                        yield break;
                    }

                    t += Time.deltaTime / dur;

                    startPos = grabbedTransform.position + endPosOffset;
                    // startPos follows the moving object, while endPos works out to ledgePos plus
                    // (dirMult, −0.1, 0), as in the attach phase.
                    endPos = grabbedTransform.position + (ledgePos - grabbedTransform.position + new Vector3(dirMult, -0.1f, 0f));

                    if (!halfLedge)
                    {
                        // The full climb adds a sideways arc of −dirMult × sin(πt) × 0.25, which
                        // peaks 0.25 units back at t = 0.5. Holding graphics at startPos keeps the
                        // model at the hang point while the root moves up.
                        transform.position = Vector3.Lerp(startPos, endPos, t) + new Vector3(-dirMult * Mathf.Sin(Mathf.PI * t) * 0.25f, 0f, 0f);
                        graphics.position = startPos;
                    }
                    else
                    {
                        transform.position = endPos;
                        graphics.localPosition = Vector3.zero;
                    }

                    yield return null;
                }
                // After the climb the visual offset and vertical speed are zeroed and animator
                // layer 1 is reset; physics then takes over in the running state.
                graphics.localPosition = Vector3.zero;
                velocity.y = 0f;
                animator.Play("Null", 1);

                isKinematic = false;
                SwitchState(State.Running);
                if (halfLedge)
                {
                    // A half ledge carries on at half of maxSpeed with the run animation restarted
                    // from its start.
                    velocity.x = dirMult * maxSpeed * 0.5f;
                    animator.Play("Run", 0, 0f);
                }
                break;

            case Ledge.Type.JumpUp:
                isKinematic = false;
                // Ledge jumps use a height of 17.6 against 15.4 for normal jumps; Jump accepts
                // them without being forced only because the state is LedgeGrab.
                Jump(17.6f, JumpType.Ledge, true);

                // Horizontal speed becomes 1 unit per second in the facing direction, a slight
                // drift off the wall.
                velocity.x = GetDirMult();
                break;

            case Ledge.Type.JumpAway:

                isKinematic = false;
                Jump(17.6f, JumpType.Ledge, true);
                // The player turns away from the wall, is nudged 0.2 units in the new facing and
                // leaves at full maxSpeed.
                TurnAround();

                switch (direction)
                {
                    case Direction.Right:
                        transform.position = transform.position + new Vector3(0.2f, 0f, 0f);
                        velocity.x = maxSpeed;
                        break;

                    case Direction.Left:
                        transform.position = transform.position + new Vector3(-0.2f, 0f, 0f);
                        velocity.x = -maxSpeed;
                        break;
                }
                break;
        }

        graphics.localPosition = Vector3.zero;
        animator.SetBool("LedgeGrab", false);
    }

    public void AbortLedgeClimb(bool stopAirMove, bool stopAnimation = false)
    {
        // Nothing happens unless a ledge coroutine was started and the state is still LedgeGrab,
        // so calls after a finished climb do nothing.
        if (ledgeClimbCoroutine == null)
        {
            return;
        }

        if (state != State.LedgeGrab)
        {
            return;
        }

        StopCoroutine(ledgeClimbCoroutine);

        animator.SetBool("LedgeGrab", false);
        animator.SetBool("Grounded", false);

        graphics.localPosition = Vector3.zero;

        if (stopAnimation)
        {
            animator.Play("Null", 1);
        }

        isKinematic = false;
        // The player drops into the air from rest. When stopAirMove is true, air control is
        // disabled for the fall, and stopAnimation also resets animator layer 1.
        airMove = !stopAirMove;
        grounded = false;
        velocity = Vector2.zero;

        SwitchState(State.InAir);
    }


    public void StartEndLevel()
    {
        if (endLevelCutscene)
        {
            return;
        }
        // The first finish clears the tutorial flag and saves the current time, as a file-time
        // string, under "lastSessionTime".
        if (Var.needsTutorial)
        {
            Var.needsTutorial = false;
            PlayerPrefs.SetString("lastSessionTime", System.DateTime.Now.ToFileTime().ToString());
            PlayerPrefs.Save();
        }
        endLevelCutscene = true;
        StartCoroutine(ExitLevelSequence());
    }

    IEnumerator FadeOutJumpBar()
    {
        CanvasGroup jumpBarCanvas = The.gameUI.jumpBar.GetComponent<CanvasGroup>();

        // Alpha falls by 2 per second, so a fully visible bar fades out in about 0.5 s.
        while (jumpBarCanvas.alpha > 0f)
        {
            jumpBarCanvas.alpha -= Time.deltaTime * 2f;
            yield return null;
        }
    }

    IEnumerator ExitLevelSequence()
    {
        // While airborne, horizontal speed decays by 3 × vx per second and an extra 5 per second
        // of downward speed is added each second until the player lands.
        while (!grounded)
        {
            velocity.x -= velocity.x * 3f * Time.deltaTime;
            velocity.y -= 5f * Time.deltaTime;
            yield return null;
        }

        // The player faces the door and runs until crossing its x position from that side, then
        // snaps onto the door's position.
        if (transform.position.x < The.finishDoor.transform.position.x)
        {
            SwitchDirection(Direction.Right);
        }
        else
        {
            SwitchDirection(Direction.Left);
        }

        SwitchState(State.Running);

        bool reachedCenter = false;

        while (!reachedCenter)
        {
            switch (direction)
            {
                case Direction.Right:
                    if (transform.position.x > The.finishDoor.transform.position.x)
                    {
                        reachedCenter = true;
                    }
                    break;

                case Direction.Left:
                    if (transform.position.x < The.finishDoor.transform.position.x)
                    {
                        reachedCenter = true;
                    }
                    break;

            }
            yield return null;
        }

        transform.position = The.finishDoor.transform.position;
        velocity = Vector2.zero;
        

        SwitchDirection(Direction.In);
        SwitchState(State.Running);
        // Facing In and kinematic, the player moves to stairsStart over about 0.29 s (t rises 3.5
        // per second).
        isKinematic = true;

        float t = 0f;
        Vector3 origPos = transform.position;
        while (t < 1f)
        {
            t += 3.5f * Time.deltaTime;
            transform.position = Vector3.Lerp(origPos, The.finishDoor.stairsStart.position, t);
            yield return null;
        }

        t = 0f;
        Renderer[] rends = GetComponentsInChildren<Renderer>();
        Color col = Color.white;
        while (t < 1f)
        {
            // The stair climb takes 0.4 s; over it every material colour fades from white to the
            // palette's background colour and volume fades from 1 to 0.
            t += 2.5f * Time.deltaTime;
            transform.position = Vector3.Lerp(The.finishDoor.stairsStart.position, The.finishDoor.stairsEnd.position, t);
            col = Color.Lerp(Color.white, The.world.palette.backgroundColor, t);
            volume = Mathf.Lerp(1f, 0f, t);
            foreach (Renderer rend in rends)
            {
                if (!rend) { continue; }
                Material[] mats = rend.materials;
                for (int i = 0; i < mats.Length; i++)
                {
                    mats[i].SetColor("_Color", col);
                }
            }
            yield return null;
        }

        SwitchState(State.Standing);
        animator.SetBool("Running", false);
    }

    // Spawn/Death functions

    public void Revive(Vector3 newPos)
    {
        // Undoes every death effect: ragdoll, jump type, death type, visual offsets, spin and
        // animator state. The player is then snapped into place and kept locked for 0.5 s by
        // ReviveSequence before running resumes.
        DisableRagdoll();
        locked = true;
        alive = true;
        jumpType = JumpType.None;
        isKinematic = false;
        deathType = DeathType.None;
        graphics.localPosition = Vector3.zero;
        graphics.localRotation = Quaternion.identity;
        centerHolder.localRotation = Quaternion.identity;
        fallDeathSpin = 0f;
        animator.speed = 1f;
        animator.Rebind();
        SnapToPosition(newPos);
        // Resetting targetSwitchT and switching without the default blend stops the camera from
        // easing across the teleport.
        The.gameCamera.targetSwitchT = 0f;
        The.gameCamera.SwitchType(GameCamera.Type.Normal, false);
        SwitchDirection(Direction.Right);
        SwitchState(State.Standing);
        StartCoroutine(ReviveSequence());
    }

    IEnumerator ReviveSequence()
    {
        yield return new WaitForSeconds(0.5f);

        locked = false;

        SwitchState(State.Running);
    }

    public void SnapToPosition(Vector3 newPos)
    {
        transform.position = newPos;
        // Velocity is cleared and the camera is snapped so that nothing carries over or animates
        // across the jump in position.
        velocity = Vector2.zero;
        The.gameCamera.SnapToTarget();
    }

    public override void Death(DeathType type, bool onlyIfAlive = false)
    {
        // With onlyIfAlive set, an already dead player is left alone, and a second death of the
        // same type is always ignored, so per-step callers trigger it once.
        if (!alive && onlyIfAlive)
        {
            return;
        }

        if (deathType == type)
        {
            return;
        }

        base.Death(type, false);

        Vibration.Vibrate();

        switch (type)
        {
            case DeathType.Generic:
                break;

            case DeathType.Spikes:
                PlayVoiceClip(null);
                velocity = Vector2.zero;
                // The spike animation is chosen by the direction the trap faces: floor spikes,
                // ceiling spikes, or either wall.
                switch (trapDirection)
                {
                    case Platform.Direction.Up:
                        animator.SetTrigger("Spiked");
                        break;

                    case Platform.Direction.Down:
                        animator.SetTrigger("CeilingSpiked");
                        break;

                    case Platform.Direction.Left:
                    case Platform.Direction.Right:
                        animator.SetTrigger("WallSpiked");
                        break;
                }
                break;

            case DeathType.Slicer:
                EnableRagdoll(0f);
                break;

            case DeathType.Landing:
                break;

            case DeathType.Falling:
                PlayVoiceClip(The.sounds.falling);
                break;

            case DeathType.Fight:
                break;
        }

        // Every accepted death ends in game over.
        The.gameLogic.GameOver(GameOverType.Death);
    }

    public override void StartFalling()
    {
        base.StartFalling();
        animator.SetTrigger("StartFalling");
    }

    void PlayerJump()
    {        
        if (!alive)
        {
            return;
        }

        if (isKinematic)
        {
            return;
        }

        if (locked)
        {
            return;
        }

        if (!grounded && state != State.LedgeGrab)
        {
            return;
        }

        // A player standing nearly still (|vx| < 0.5) against something solid within 1 unit ahead
        // gets an up jump with a 0.25 s wind-up instead of a generic jump.
        if (Mathf.Abs(velocity.x) < 0.5f)
        {
            if (IsSolidInFront(1f))
            {
                StartCoroutine(UpJumpSequence());
                return;
            }
        }

        Jump(15.4f, JumpType.Generic, true);
    }

    IEnumerator UpJumpSequence()
    {
        // Locking during the wind-up blocks other jumps; the lock must be lifted before Jump is
        // called, because Jump rejects calls while locked.
        locked = true;

        animator.SetTrigger("PrepareJumpUp");

        yield return new WaitForSeconds(0.25f);

        locked = false;

        Jump(15.4f, JumpType.Up, true);
    }

    public override void Jump(float jumpHeight, JumpType type, bool isManual = false, bool forced = false)
    {
        if (!alive)
        {
            return;
        }

        if (isKinematic)
        {
            return;
        }

        if (locked)
        {
            return;
        }

        // These guards match PlayerJump, except that forced skips the grounded check.
        if (!grounded && state != State.LedgeGrab && !forced)
        {
            return;
        }

        // Grounded is captured before base.Jump runs, so the particles and trail below are tied to
        // jumps that started on the ground.
        bool wasGrounded = grounded;
        holdingJumpTime = 0f;
        flipped = false;

        Audio.PlayClip(The.sounds.jump, volume);

        base.Jump(jumpHeight, type, isManual: isManual, forced: forced);

        animator.SetFloat("PanicAmount", 0f);

        switch (type)
        {
            case JumpType.None: break;
            case JumpType.Generic: animator.SetTrigger("Jump"); break;
            case JumpType.Up: animator.SetTrigger("JumpUp"); break;
            // Ledge jumps reapply the current direction with force, after JumpAway has turned the
            // player.
            case JumpType.Ledge: SwitchDirection(direction, force: true); animator.SetTrigger("WallJump"); break;
            case JumpType.Panic: break;
            case JumpType.Trampoline: animator.SetTrigger("TrampolineJump"); panicFall = true; break;
        }

        animator.SetBool("Grounded", false);

        if (wasGrounded)
        {
            // Jump particles point along the launch velocity, tipped 90° about X.
            Instantiate(The.prefabs.jumpParticles, transform.position,
                        Quaternion.LookRotation(velocity.normalized) * Quaternion.Euler(90f, 0f, 0f));            

            // Any previous trail is detached before the new one is spawned and parented to the
            // player.
            StopJumpTrail();

            jumpTrail = Instantiate(The.prefabs.jumpTrail, transform.position, Quaternion.identity);
            jumpTrail.transform.SetParent(this.transform);
        }
    }

    void StopJumpTrail()
    {
        if (!jumpTrail)
        {
            return;
        }

        // Detaching leaves the trail in world space, and stopping its systems ends emission while
        // particles already emitted finish.
        jumpTrail.transform.SetParent(null);

        foreach (ParticleSystem trailSystem in jumpTrail.particleSystems)
        {
            trailSystem.Stop();
        }
    }

    public override void Land()
    {
        bool isTrampolineLanding = false;
        // The short 0.05 s action lock on landing stops the same press from jumping at the instant
        // of touchdown.
        actionLockTimer = 0.05f;
        panicFall = false;
        // Solid ground within 0.9 units ahead means landing against a wall; the crossfades to Run
        // below are skipped in that case.
        bool isLandingOnFront = IsSolidInFront(0.9f);

        if (currentPlatform is Trampoline)
        {
            isTrampolineLanding = true;
        }

        // Landing after a fall death plays the fall-death animation, hard-landing effects and
        // ragdoll after 0.25 s, and skips the normal landing logic.
        if (deathType == DeathType.Falling)
        {
            animator.SetBool("Grounded", false);
            PlayVoiceClip(null);
            animator.SetTrigger("FallDeath");

            Instantiate(The.prefabs.landHardParticles, transform.position, Quaternion.identity);
            Audio.PlayClip(The.sounds.landDeath, volume);
            EnableRagdoll(0.25f);
        }
        else
        {
            switch (jumpType)
            {
                case JumpType.None: break;
                case JumpType.Generic: break;
                case JumpType.Up: break;
                case JumpType.Ledge: break;
                // Panic and trampoline jumps end in a roll, unless the landing is on another
                // trampoline.
                case JumpType.Panic:
                    if (!isTrampolineLanding)
                    {
                        Roll();
                    }                    
                    break;
                case JumpType.Trampoline:
                    if (!isTrampolineLanding)
                    {
                        Roll();
                    }
                    break;
            }

            if (!roll)
            {
                bool landSound = false;

                // The thresholds read impact velocity before base.Land is called. For example, vy
                // −10 gives a soft landing, −17 a soft sound with the hard-landing run, −20 hard
                // effects with the hard-landing run, and −30 with |vx| > 5 a roll.
                if (velocity.y < -16f)
                {
                    if (velocity.y < -18f)
                    {
                        if (velocity.y < -28f && Mathf.Abs(velocity.x) > 5f)
                        {
                            // A fast landing on a trampoline neither rolls nor plays hard effects,
                            // but it still gets the HardLandingRun trigger.
                            if (!isTrampolineLanding)
                            {
                                Roll();
                            }                            
                        }
                        else
                        {
                            Instantiate(The.prefabs.landHardParticles, transform.position, Quaternion.identity);
                            Audio.PlayClip(The.sounds.landHard, volume);
                        }
                    }
                    else
                    {
                        landSound = true;
                    }

                    if (!roll)
                    {
                        animator.SetTrigger("HardLandingRun");
                        if (!isLandingOnFront)
                        {
                            animator.CrossFade("Run", 0.2f, 0, 0.55f);
                        }
                    }
                }
                else if (velocity.y < -2f) // some force
                {
                    landSound = true;
                    animator.SetBool("Grounded", true);
                    if (!isLandingOnFront)
                    {
                        animator.SetTrigger("Land");
                        animator.CrossFade("Run", 0.2f, 0, 0.55f);                        
                    }
                }

                if (landSound)
                {
                    Instantiate(The.prefabs.landSoftParticles, transform.position, Quaternion.identity);
                    Audio.PlayClip(The.sounds.landSoft, volume);
                }
            }

            The.gameCamera.SwitchType(GameCamera.Type.Normal);
        }
        base.Land();

        // A landing during game over leaves the player standing instead of running.
        if (The.gameLogic.mode == GameMode.GameOver)
        {
            SwitchState(State.Standing);
        }
    }

    public void Flip()
    {
        // Flips are skipped while rolling and allowed once per jump.
        if (roll || flipped)
        {
            return;
        }

        flipped = true;
        animator.SetTrigger("Flip");

        Audio.PlayClip(The.sounds.jump, volume);
    }

    public void Roll()
    {
        if (roll)
        {
            return;
        }

        roll = true;

        Instantiate(The.prefabs.landHardParticles, transform.position, Quaternion.identity);
        Audio.PlayClip(The.sounds.roll, volume);
        // The roll flag blocks overlapping rolls until RollSequence clears it.
        StartCoroutine(RollSequence());
    }

    IEnumerator RollSequence()
    {
        float t = 0f;
        float multDir = GetDirMult();
        animator.SetTrigger("Roll");
        animator.CrossFade("Run", 0.2f, 0, 0.25f);

        while (t < 1f)
        {
            // For about a third of a second (t rises 3 per second), horizontal speed is forced to
            // maxSpeed in the facing direction, overriding any slowdown.
            t += Time.deltaTime * 3f;
            velocity.x = maxSpeed * multDir;
            yield return null;
        }

        roll = false;
    }

    public override void TriggerCollision(Trigger trig)
    {
        base.TriggerCollision(trig);

        switch (trig.type)
        {
            case Trigger.Type.Generic: break;
            case Trigger.Type.Pitfall: break;
            case Trigger.Type.Finish: break;
            // Only camera x-lock triggers are acted on here; they pass the trigger to the camera.
            case Trigger.Type.CameraXLock: The.gameCamera.SetTargetTrigger(trig); break;
        }
    }

    private void RecordPast()
    {
        // Called from FixedUpdate, where Time.deltaTime returns the fixed step; the distance is
        // measured in 2D, leaving out z.
        timeSinceLastPastPoint += Time.deltaTime;
        if (Vector2.Distance(lastPointPos, transform.position) > 1.5f)
        {            
            SavePastPoint();
        }
    }

    public void SavePastPoint()
    {
        // The constructor reads The.player, so this relies on Awake having run; it also resets the
        // player's time counter.
        pastPoints.Add(new PastPoint());
        lastPointPos = transform.position;
    }

    public void SetHeadSkin(Skin targetSkin)
    {
        if (!headRenderer)
        {
            return;
        }
    }

    public void SetTorsoSkin(Skin targetSkin)
    {
        if (!torsoRenderer)
        {
            return;
        }
    }

    public void SetLegsSkin(Skin targetSkin)
    {
        if (!legsRenderer)
        {
            return;
        }
    }

    /// <summary>
    /// Snapshot of the player's state, facing, position, velocity and camera mode. duration is the
    /// time since the previous snapshot, and building one resets that counter on the player as a
    /// side effect.
    /// </summary>
    public class PastPoint
    {
        public Pawn.State state;
        public Pawn.Direction direction;
        public Vector2 position;
        public Vector2 velocity;
        public GameCamera.Type cameraType;
        public float duration;

        public PastPoint()
        {
            state = The.player.state;
            direction = The.player.direction;
            position = The.player.transform.position;
            velocity = The.player.velocity;
            cameraType = The.gameCamera.type;
            duration = The.player.timeSinceLastPastPoint;

            The.player.timeSinceLastPastPoint = 0;
        }
    }
}
