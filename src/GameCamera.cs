/*
 * Moves the camera each physics step to follow the player, easing between a follow point and a
 * fixed locked point. FixedUpdate builds targetPosition from the player, taking x at once and
 * easing y, then adds an offset that eases toward a value chosen by game mode. It blends that
 * point with lockedTargetPosition by targetSwitchT, which also blends the camera distance.
 * SwitchType and SetTargetTrigger pick the camera type and start a coroutine that animates
 * targetSwitchT between 0 and 1, so the follow and locked points cross-fade instead of jumping.
 * SnapToTarget places the camera at once with a fixed downward pitch.
 */
using System.Collections;
using Rennotra.Math;
using UnityEngine;

public class GameCamera : MonoBehaviour
{
    public enum Type
    {
        Normal,
        XLock,
        NormalCentered,
        LevelCompleteCutscene
    }

    public Type type;

    Vector3 offset;

    /// <summary>
    /// Point the camera looks at; it keeps its last value when there is no player, since only the
    /// final placement runs then.
    /// </summary>
    internal Vector3 finalTarget;
    internal Vector3 targetPosition;
    internal Vector3 playerPosition;
    internal Vector3 lockedTargetPosition;
    /// <summary>
    /// Blend weight from 0, meaning the follow point at defaultDistance, to 1, meaning the locked
    /// point at lockedDistance; only SwitchType and its coroutine write it.
    /// </summary>
    internal float targetSwitchT;

    public Vector3 mainMenuOffset = new Vector3(3.5f, 3.8f, 0);
    public Vector3 normalOffset = new Vector3(6, 4, 0);
    public Vector3 gameWinOffset = new Vector3(0, 3, 0);
    public Vector3 classicOffset = new Vector3(0, 4, 0);

    public AnimationCurve targetSwitchCurve = Curves.CreateSmoothCurve();
    public AnimationCurve smoothSwitchCurve = Curves.CreateSmoothCurve();

    float offsetSpeed = 3;

    public float defaultDistance = 30;
    float distance = 30;
    float lockedDistance = 30;

    internal Camera cam;
    float fov;

    Trigger targetTrigger;

    Coroutine targetSwitchCoroutine;

    private void Awake()
    {
        // Registered in Awake so that Start methods of objects loaded with it can already reach
        // the camera.
        The.gameCamera = this;
        cam = GetComponent<Camera>();
        fov = cam.fieldOfView;
    }

    private void Start()
    {
        if (The.player)
        {
            SnapToTarget();
        }
    }

    private void FixedUpdate()
    {
        if (The.player)
        {
            float lerpSpeed = 5;
            if (The.player.alive)
            {
                // When the player dies, playerPosition keeps the last living position and
                // lerpSpeed stays 5, so the camera settles there.
                playerPosition = The.player.transform.position;

                // Faster vertical motion tightens the follow: a velocity.y of -12 gives 2 + 10 *
                // 0.1 = 3, while -2 gives the minimum of 2.
                lerpSpeed = 2 + Mathf.Abs(The.player.velocity.y + 2) * 0.1f;
            }

            if (The.gameLogic.mode == GameMode.MainMenu)
            {
                targetPosition = playerPosition;
            }
            else
            {
                if (type != Type.LevelCompleteCutscene)
                {
                    targetPosition.x = playerPosition.x;
                    // Only y is eased, so horizontal motion is tracked exactly; at a 0.02 s step
                    // and lerpSpeed 3 the gap shrinks by 6 percent per step.
                    targetPosition.y = Mathf.Lerp(targetPosition.y, playerPosition.y, lerpSpeed * Time.fixedDeltaTime);
                }

                switch (type)
                {
                    case Type.Normal:
                        
                        break;
                    case Type.XLock:
                        if (targetTrigger)
                        {
                            // This local offset hides the offset field. A player 5 units right of
                            // the trigger moves the locked x by only 0.5, so the view barely
                            // drifts while locked.
                            float offset = (playerPosition.x - targetTrigger.transform.position.x);
                            lockedTargetPosition = new Vector3(targetTrigger.transform.position.x + offset * 0.1f, targetPosition.y + 7, 0) + targetTrigger.cameraOffset;                            
                            lockedDistance = 27;
                        }
                        break;
                    case Type.NormalCentered:
                        break;
                    case Type.LevelCompleteCutscene:
                        if (The.finishDoor)
                        {
                            // The cutscene looks at the finish door's camera target from the
                            // shorter distance of 15.
                            lockedTargetPosition = The.finishDoor.cameraTarget.position;
                            lockedDistance = 15;
                        }
                        break;
                }
            }   

            Vector3 targetOffset = normalOffset;
            switch (The.gameLogic.mode)
            {
                case GameMode.None:
                    break;
                case GameMode.MainMenu:
                    targetOffset = mainMenuOffset;
                    offsetSpeed = 3;
                    break;
                case GameMode.Gameplay:
                    targetOffset = normalOffset;
                    offsetSpeed = 3;
                    break;
                case GameMode.GameOver:
                    switch (The.gameLogic.gameOverType)
                    {
                        case GameOverType.None:
                            targetOffset = normalOffset;
                            offsetSpeed = 3;
                            break;
                        case GameOverType.Death:
                            targetOffset = normalOffset;
                            offsetSpeed = 3;
                            break;
                        case GameOverType.Win:
                            targetOffset = gameWinOffset;
                            offsetSpeed = 0.5f;
                            break;
                    }
                    break;
            }

            // A win drifts toward gameWinOffset at speed 0.5 instead of 3, so that move is much
            // slower.
            offset = Vector3.Lerp(offset, targetOffset, offsetSpeed * Time.fixedDeltaTime);
            // With targetSwitchT at 0.5 the camera looks halfway between the follow point and the
            // locked point; with defaultDistance 30 and lockedDistance 27 the distance is 28.5.
            finalTarget = Vector3.Lerp(targetPosition + offset, lockedTargetPosition, targetSwitchT);
            distance = Mathf.Lerp(defaultDistance, lockedDistance, targetSwitchT);
        }

        // Backs the camera off along its own forward axis, so finalTarget stays at the center of
        // view at the blended distance.
        transform.position = finalTarget + transform.rotation * new Vector3(0, 0, -distance);
    }

    public void SetTargetTrigger(Trigger newTrig)
    {
        // The trigger is stored even when SwitchType ignores the request; if the type is already
        // XLock, only the trigger changes and no new blend starts.
        targetTrigger = newTrig;
        SwitchType(Type.XLock);
    }

    public void SnapToTarget()
    {
        switch (The.gameLogic.mode)
        {
            case GameMode.None:
                break;
            case GameMode.MainMenu:
                offset = mainMenuOffset;
                break;
            case GameMode.Gameplay:
                offset = normalOffset;
                break;
            case GameMode.GameOver:
                offset = normalOffset;
                break;
        }

        playerPosition = The.player.transform.position;
        targetPosition = playerPosition;
        // Sets a 10 degree downward pitch; FixedUpdate reads the rotation but never sets it.
        transform.rotation = Quaternion.Euler(10, 0, 0);

        // The look point is set at once; the position follows at the next FixedUpdate.
        finalTarget = targetPosition + offset;
    }

    public void SwitchType(Type targetType, bool interpolate = true)
    {
        // Requests are ignored outside Gameplay or when the type is unchanged, so a cutscene can
        // only begin during Gameplay.
        if (targetType != type && The.gameLogic.mode == GameMode.Gameplay)
        {
            type = targetType;

            // Without interpolation a running blend stops and the new target is taken at once.
            if (!interpolate && targetSwitchCoroutine != null)
            {
                StopCoroutine(targetSwitchCoroutine);
            }

            switch (type)
            {
                case Type.Normal:
                    if (interpolate)
                    {
                        SwitchTarget(0, 1.2f, targetSwitchCurve);
                    }
                    else
                    {
                        targetSwitchT = 0;
                    }
                    // Leaving the lock drops the trigger, so a later lock on a trigger needs
                    // SetTargetTrigger again.
                    targetTrigger = null;
                    break;
                case Type.XLock:
                    if (interpolate)
                    {
                        SwitchTarget(1, 1.4f, targetSwitchCurve);
                        
                    }
                    else
                    {
                        targetSwitchT = 1;
                    }
                    break;
                case Type.NormalCentered:
                    if (interpolate)
                    {
                        SwitchTarget(0, 1.2f, targetSwitchCurve);
                    }
                    else
                    {
                        targetSwitchT = 0;
                    }
                    targetTrigger = null;
                    break;
                case Type.LevelCompleteCutscene:
                    // The cutscene always blends, even when interpolate is false.
                    SwitchTarget(1, 1.2f, smoothSwitchCurve);
                    break;
            }
        }
    }

    void SwitchTarget(float target, float duration, AnimationCurve curve)
    {
        if (targetSwitchCoroutine != null)
        {
            StopCoroutine(targetSwitchCoroutine);
        }
        targetSwitchCoroutine = StartCoroutine(SwitchTargetCoroutine(target, duration, curve));
    }

    IEnumerator SwitchTargetCoroutine(float target, float duration, AnimationCurve curve)
    {
        float t = 0;
        // Starts from the current weight, so a blend that replaces a half-finished one goes on
        // from where it stopped rather than jumping.
        float origT = targetSwitchT;
        while (t < 1)
        {
            // Each physics step adds fixedDeltaTime / duration; with a 1.2 s duration and a 0.02 s
            // step, the blend takes 60 steps.
            t += Time.fixedDeltaTime / duration;
            targetSwitchT = Mathf.Lerp(origT, target, curve.Evaluate(t));
            // Waits for the physics step so that the weight changes in step with FixedUpdate.
            yield return new WaitForFixedUpdate();
        }
    }
}
