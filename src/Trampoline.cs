/*
 * A Platform that launches pawns. Use snaps the user to the pad's edge for its direction, sets
 * velocity and jumps, then blocks further use for 0.5 seconds. The cooldown counts down only in
 * play; in edit mode LateUpdate defers to Platform.
 */
using UnityEngine;

public class Trampoline : Platform
{
    [Header("Trampoline")]
    public BoxCollider trigger;
    public MeshFilter baseFilter;
    public MeshFilter platformFilter;
    float useCooldown;

    public override void Awake()
    {
        base.Awake();
    }

    public override void SetupGraphics()
    {
        baseFilter.sharedMesh = The.world.environment.trampolineBase;
    }

    public override void LateUpdate()
    {
        if (!Application.isPlaying)
            base.LateUpdate();
        else
        {
            if (useCooldown > 0)
                useCooldown -= Time.deltaTime;
        }
    }

    public void Use(Pawn user)
    {
        // A second bounce within 0.5 seconds is ignored.
        if (useCooldown > 0)
            return;

        float jumpForce = 20;
        useCooldown = 0.5f;

        anim.SetTrigger("Bounce");
        Audio.PlayClip(The.sounds.trampoline);

        Vector3 userPos = user.transform.position;
        Vector3 halfSize = trigger.size * 0.5f;
        Vector3 padPos = trigger.transform.position;

        switch (direction)
        {
            case Direction.Up:
                // Puts the pawn's position on the top face of the trigger.
                userPos.y = padPos.y + (halfSize.y);
                jumpForce = 20;
                break;
            case Direction.Down:
                // Places the pawn below the trigger with room for its collider height and pushes
                // it down instead of jumping.
                userPos.y = padPos.y - halfSize.y - user.boxCollider.size.y;
                jumpForce = 0; // dont allow the player to fly off, keeps things consistent
                user.velocity.y = -10;
                break;
            case Direction.Left:
                jumpForce = 20;
                // Sideways pads only set horizontal velocity and facing; the position stays
                // unchanged.
                user.velocity.x = -10;
                user.SwitchDirection(Pawn.Direction.Left);
                break;
            case Direction.Right:
                jumpForce = 20;
                user.velocity.x = 10;
                user.SwitchDirection(Pawn.Direction.Right);
                break;
        }
        // Directions not matched above keep the default force of 20.
        user.transform.position = userPos;

        // jump 
        if (jumpForce > 0)
            user.Jump(jumpForce, Pawn.JumpType.Trampoline);
    }
}
