/*
 * Moves a game character with its own physics instead of the engine's. Each fixed step it damps
 * and steers a 2D velocity, then tests the pawn's box against the game logic's lists of platforms,
 * blocks, ledges and triggers. Those tests snap the pawn onto surfaces and set its grounded flag,
 * and they can also fire spikes and trampolines or start ledge grabs. It then applies gravity,
 * moves the transform and places a drop shadow. The State value picks damping and collision
 * behaviour, and SwitchState mirrors it into the animator. Death, the ragdoll and facing are
 * handled by separate methods, and most of these are virtual hooks for subclasses.
 */
using System;
using System.Collections;
using UnityEngine;

public class Pawn : MonoBehaviour
{
    /// <summary>
    /// Skeleton transforms handed as one group to the spawned ragdoll's Bind in CreateRagdoll.
    /// </summary>
    [Serializable]
    public class Bones
    {
        [Header("Body")]
        public Transform pelvis;
        public Transform belly;
        public Transform chest;
        public Transform head;

        [Header("Arms")]
        public Transform armR;
        public Transform foreArmR;
        public Transform handR;
        public Transform armL;
        public Transform foreArmL;
        public Transform handL;

        [Header("legs")]
        public Transform thighL;
        public Transform legL;
        public Transform footL;
        public Transform thighR;
        public Transform legR;
        public Transform footR;
    }

    /// <summary>
    /// How the pawn died; Death ignores a call whose type equals the current one, and only Spikes
    /// and Slicer change physics or play a sound.
    /// </summary>
    public enum DeathType
    {
        None,
        Generic,
        Spikes,
        Slicer,
        Landing,
        Falling,
        Fight
    }

    /// <summary>
    /// Facing: Right and Left drive steering and GetDirMult, while In and Out only turn the
    /// graphics, to yaw -90 and 90.
    /// </summary>
    public enum Direction
    {
        Right,
        Left,
        In,
        Out
    }

    /// <summary>
    /// Set by Jump and reset to None by Land and LedgeGrab; nothing in this class reads it back.
    /// </summary>
    public enum JumpType
    {
        None,
        Generic,
        Up,
        Ledge,
        Panic,
        Trampoline
    }

    /// <summary>
    /// Movement state: FixedUpdate chooses damping, steering and collision handling from it, and
    /// SwitchState mirrors it into the animator's Grounded and Running flags.
    /// </summary>
    public enum State
    {
        None,
        Standing,
        Running,
        InAir,
        Sliding,
        LedgeGrab,
        RopeGrab
    }

    [Header("Physics")]
    public bool isKinematic;

    /// <summary>
    /// Cleared only by Death; while false the pawn gets no steering, no spike checks and no ledge
    /// grabs.
    /// </summary>
    public bool alive = true;

    public int hp = 5;

    /// <summary>
    /// Limit for steering only: acceleration is added while speed is below it, so a single step can
    /// pass it slightly.
    /// </summary>
    public float maxSpeed = 10f;

    public Pawn.DeathType deathType;

    /// <summary>
    /// Direction of the spike platform that killed the pawn, stored just before Death is called.
    /// </summary>
    internal Platform.Direction trapDirection;

    internal bool roll = true;

    /// <summary>
    /// Must be true for steering to apply; Jump and Land set it back to true.
    /// </summary>
    internal bool airMove = true;

    public Pawn.Direction direction;

    public Pawn.JumpType jumpType;

    public Pawn.State state;

    /// <summary>
    /// Whether the current jump came from Jump's isManual argument; Land clears it.
    /// </summary>
    internal bool manualJump;

    internal bool action;

    internal bool actionLocked;

    /// <summary>
    /// Set by WallBounce; while true, steering is off, no second bounce happens and side contacts
    /// with blocks keep velocity.x. A platform landing or Land clears it.
    /// </summary>
    internal bool wallBounce;

    /// <summary>
    /// Blocks steering, Jump, WallStop and footstep effects while set.
    /// </summary>
    internal bool locked;

    /// <summary>
    /// Spike checks run only while this is zero or less.
    /// </summary>
    internal float actionLockTimer;

    /// <summary>
    /// Time without ground: past 0.01 s a grounded state becomes InAir, and every grounded step
    /// resets it to zero.
    /// </summary>
    internal float inAirTime;

    /// <summary>
    /// Point hit by the downward ray in each fixed step; the shadow is placed there.
    /// </summary>
    internal Vector3 floorPoint;

    internal RaycastHit groundHit;

    /// <summary>
    /// Platform last landed on from above; SwitchState clears it when entering InAir.
    /// </summary>
    internal Platform currentPlatform;

    [Header("Graphics")]
    public Transform center;

    public Transform centerHolder;

    /// <summary>
    /// Child rotated each frame by LateUpdate to show the facing.
    /// </summary>
    public Transform graphics;

    public Animator animator;

    public Pawn.Bones bones = new Pawn.Bones();

    /// <summary>
    /// Drop shadow on the floor below; it fades with height and hides from 4 units up, or when no
    /// floor is found.
    /// </summary>
    public MeshRenderer shadow;

    public Ragdoll ragdollPrefab;

    internal Ragdoll ragdoll;

    /// <summary>
    /// Pending delayed ragdoll spawn; EnableRagdoll and DisableRagdoll stop it, so only the latest
    /// request can fire.
    /// </summary>
    private Coroutine RagdollDelayCoroutine;

    [Header("Audio")]
    public AudioSource voiceSource;

    /// <summary>
    /// Volume scale for death sounds, the voice clip and footsteps.
    /// </summary>
    internal float volume = 1f;

    /// <summary>
    /// Rebuilt in each non-kinematic fixed step: set false, then set true by any platform top or
    /// landable block the pawn rests on.
    /// </summary>
    internal bool grounded = true;

    /// <summary>
    /// Displayed yaw in degrees, eased toward yawTarget every frame.
    /// </summary>
    private float yaw;

    private float yawTarget;

    /// <summary>
    /// Platform or Ledge held since the last LedgeGrab.
    /// </summary>
    internal Component grabbedObject;

    /// <summary>
    /// The pawn's velocity in units per second; FixedUpdate adds it to transform.position at the
    /// end of each step.
    /// </summary>
    internal Vector2 velocity;

    /// <summary>
    /// Only its size and center are read here, to build the pawn's box for the hand-written overlap
    /// tests.
    /// </summary>
    internal BoxCollider boxCollider;

    /// <summary>
    /// Caches the collider and enters Standing, which succeeds because state starts as None; an
    /// override must call this or FixedUpdate has no collider to read.
    /// </summary>
    public virtual void Awake()
    {
        boxCollider = GetComponent<BoxCollider>();
        SwitchState(State.Standing);
    }

    /// <summary>
    /// One fixed step: damping, steering, platform, block, ledge and trigger passes, the switch to
    /// falling, gravity, movement, then the shadow. The order matters because the contact passes
    /// rebuild grounded before the fall check and gravity read it.
    /// </summary>
    public virtual void FixedUpdate()
    {
        if (!isKinematic)
        {
            // Horizontal friction by state: strong when Standing, light for a dead pawn in the
            // air, none otherwise; ledge and rope grabs zero the velocity instead.
            float damping = 0f;
            switch (state)
            {
                case State.Standing:
                    damping = 35f;
                    break;
                default:
                    if (state != State.InAir)
                    {
                        if (state == State.LedgeGrab)
                        {
                            velocity = Vector2.zero;
                        }
                        else if (state == State.RopeGrab)
                        {
                            velocity = Vector2.zero;
                        }
                    }
                    else if (!alive)
                    {
                        damping = 2f;
                    }               
                    break;
            }
            // Decay in proportion to speed: with damping 35 and a 0.02 s step, velocity.x loses
            // 70% per step, so a standing pawn halts within a few steps.
            velocity.x -= velocity.x * damping * Time.fixedDeltaTime;

            // Steering needs a living pawn outside the main menu, air moves allowed, no wall
            // bounce, not locked, and the Running or InAir state.
            if (alive && The.gameLogic.mode != GameMode.MainMenu && airMove && !wallBounce && !locked && (state == State.Running || state == State.InAir))
            {
                // Air acceleration is half the ground value. With a 0.02 s step a runner gains 0.6
                // per step, since Running has no damping. The check comes before the add, so 9.6
                // becomes 10.2 against a maxSpeed of 10.
                float acceleration = 30f;
                if (!grounded)
                {
                    acceleration = 15f;
                }
                switch (direction)
                {
                    case Direction.Right:
                        if (velocity.x < maxSpeed)
                        {
                            velocity.x += acceleration * Time.fixedDeltaTime;
                        }
                        break;
                    case Direction.Left:
                        if (velocity.x > -maxSpeed)
                        {
                            velocity.x -= acceleration * Time.fixedDeltaTime;
                        }
                        break;
                }
            }
            // Half the pawn's width, used for horizontal overlap with platforms and blocks.
            float halfWidth = boxCollider.size.x * 0.5f;
            // Only the contact passes below set grounded back to true, so one step without contact
            // is enough to start a fall.
            grounded = false;
            bool touchedSolid = false;
            if (!touchedSolid)
            {
                // Platform pass: missing, disabled or inactive platforms are skipped; the rest are
                // checked for spikes, for trampolines and then for their top surface.
                foreach (Platform platform in The.gameLogic.platforms)
                {
                    if (platform != null && platform.gameObject && platform.boxCollider)
                    {
                        if (platform.boxCollider && !platform.boxCollider.enabled)
                        {
                            continue;
                        }
                        if (!platform.gameObject.activeInHierarchy)
                        {
                            continue;
                        }
                        // Platform box in world space from the collider's center and size; the
                        // transform scale is not applied, unlike blocks.
                        Vector3 platformCenter = platform.transform.position + platform.boxCollider.center;
                        Vector3 halfSize = platform.boxCollider.size * 0.5f;
                        // The pawn's collider center in world space. transform.position is the
                        // feet, since a landing sets it to the top edge.
                        Vector3 pawnCenter = this.transform.position + boxCollider.center;
                        float topEdgeY = platformCenter.y + halfSize.y;
                        // Spikes harm only a living pawn whose action-lock timer has run out, and
                        // only when the platform is enabled and its spikes are out.
                        if (alive && actionLockTimer <= 0f && platform is SpikePlatform)
                        {
                            SpikePlatform spikePlatform = (SpikePlatform)platform;
                            if (!spikePlatform.isDisabled && spikePlatform.spiked)
                            {
                                bool impaled = false;
                                switch (platform.direction)
                                {
                                    // Upward spikes: the feet must be inside the spike collider
                                    // and the pawn must not be rising at 1 or more. A pawn already
                                    // grounded this step must also be within 0.5 horizontally of
                                    // the platform.
                                    case Platform.Direction.Up:
                                        if (velocity.y < 1f && spikePlatform.spikeCollider.bounds.Contains(transform.position) && (!grounded || grounded && Mathf.Abs(transform.position.x - spikePlatform.transform.position.x) < .5f))
                                        {
                                            impaled = true;
                                            // MoveToLocation sets isKinematic at once and pulls
                                            // the pawn onto the spike over 0.1 s, so later steps
                                            // skip the movement code.
                                            StartCoroutine(MoveToLocation(spikePlatform.spikeCollider.transform.position, 0.1f));
                                        }                                  
                                        break;
                                    case Platform.Direction.Down:
                                        // Downward spikes hit the head: the point one collider
                                        // height above the feet must be within 1 unit of the spike
                                        // center while not grounded; the pawn is then pulled 3.5
                                        // below the platform.
                                        if (Vector3.Distance(this.transform.position + new Vector3(0f, boxCollider.size.y, 0f), spikePlatform.spikeCenter.position) < 1f && !grounded)
                                        {
                                            impaled = true;
                                            StartCoroutine(MoveToLocation(spikePlatform.transform.position+ new Vector3(0,-3.5f,0), 0.1f));
                                        }
                                        break;
                                    case Platform.Direction.Left:
                                    case Platform.Direction.Right:
                                        // Side spikes use the body center: it must be within 1
                                        // unit of the spike center or 1.5 of the platform's
                                        // origin.
                                        if (Vector3.Distance(pawnCenter, spikePlatform.spikeCenter.position) < 1f || Vector3.Distance(pawnCenter, spikePlatform.transform.position) < 1.5f)
                                        {
                                            impaled = true;
                                            StartCoroutine(MoveToLocation(spikePlatform.spikeCenter.position + new Vector3(0f, -1.8f, 0f), 0.1f));
                                        }                                   
                                        break;
                                }
                                if (impaled)
                                {
                                    // Stored before Death so it is already set when Death and any
                                    // override run.
                                    trapDirection = spikePlatform.direction;
                                    Death(Pawn.DeathType.Spikes, false);
                                }
                            }
                        }
                        // Trampolines: the probe is the pawn point facing the surface, which is
                        // the feet for Up and the head for Down. For Left it is the right side at
                        // mid-height and for Right the left side. Use fires on every step the
                        // probe is inside the trigger.
                        if (platform is Trampoline)
                        {
                            Trampoline trampoline = (Trampoline)platform;
                            Vector3 point = this.transform.position;
                            switch (platform.direction)
                            {
                                case Platform.Direction.Up:
                                    point = this.transform.position;
                                    break;
                                case Platform.Direction.Down:
                                    point = this.transform.position + new Vector3(0f, boxCollider.size.y, 0f);
                                    break;
                                case Platform.Direction.Left:
                                    point = transform.position + new Vector3(boxCollider.size.x * .5f, boxCollider.size.y * .5f, 0f);
                                    break;
                                case Platform.Direction.Right:
                                    point = transform.position + new Vector3(-boxCollider.size.x * .5f, boxCollider.size.y *.5f, 0f);
                                    break;
                            }                       
                            if (trampoline.trigger.bounds.Contains(point))
                            {
                                trampoline.Use(this);
                            }
                        }
                        // Surface handling needs the pawn and platform boxes to overlap
                        // horizontally, and only platforms facing Up act as surfaces.
                        if (this.transform.position.x + halfWidth >= platformCenter.x - halfSize.x)
                        {
                            if (this.transform.position.x - halfWidth <= platformCenter.x + halfSize.x)
                            {
                                if (platform.direction == Platform.Direction.Up)
                                {
                                    touchedSolid = true;
                                    // Feet up to 0.5 below the top snap onto it, and Land runs
                                    // only when falling. For example, with the top at 4 and the
                                    // feet at 3.7 while falling, Land runs, the feet go to 4 and
                                    // grounded is set.
                                    if (this.transform.position.y >= topEdgeY - 0.5f)
                                    {
                                        if (this.transform.position.y <= topEdgeY)
                                        {
                                            if (velocity.y < 0f)
                                            {
                                                currentPlatform = platform;
                                                Land();
                                            }
                                            Vector3 position = this.transform.position;
                                            position.y = topEdgeY;
                                            this.transform.position = position;
                                            wallBounce = false;
                                            grounded = true;
                                            // StepOn is called on every step spent standing here,
                                            // not once; continue skips the lower bands for this
                                            // platform.
                                            platform.StepOn();
                                            continue;
                                        }
                                    }
                                    // Feet 0.5 to 2.5 below the top while InAir: a possible grab.
                                    // The pawn must face toward the platform center, and a
                                    // downward ray from 1.5 units off center on the pawn's side
                                    // must find no solid within 2 units. A falling pawn grabs; a
                                    // rising one only has its vertical speed zeroed.
                                    if (this.transform.position.y > topEdgeY - 2.5f)
                                    {
                                        if (this.transform.position.y < topEdgeY - 0.5f)
                                        {
                                            if (!grounded && state == State.InAir)
                                            {
                                                if (alive)
                                                {
                                                    if (platform.canLedgeGrab)
                                                    {
                                                        if (transform.position.x < platformCenter.x && direction == Direction.Right || transform.position.x > platformCenter.x && direction == Direction.Left)
                                                        {
                                                            if (this.transform.position.y > topEdgeY - 3f && !Physics.Raycast(platformCenter + new Vector3(-this.GetDirMult() * 1.5f, 0f, 0f), Vector3.down, 2f, The.gameLogic.solidLayers))
                                                            {
                                                                if (velocity.y < 0f)
                                                                {
                                                                    platform.GrabOnto();
                                                                    this.LedgeGrab(platform, platformCenter);
                                                                    // Leaves the platform loop entirely, so later
                                                                    // platforms are not tested in this step.
                                                                    break;
                                                                }
                                                                velocity.y = 0f;
                                                            }
                                                        }
                                                    }                                              
                                                }
                                            }
                                            // This band never falls through to the head-bump
                                            // check, whether a grab happened or not.
                                            continue;
                                        }
                                    }
                                    // Feet 2.5 to 3 below the top while rising means the head
                                    // meets the underside. If a 1 unit downward ray from 1 above
                                    // the platform center finds a Block, the pawn keeps rising.
                                    // Otherwise upward speed is zeroed, and a crumbling platform
                                    // is also stepped on.
                                    if (this.transform.position.y > topEdgeY - 3f)
                                    {
                                        if (this.transform.position.y < topEdgeY - 2.5f && velocity.y > 0f)
                                        {
                                            bool blockAbove = false;
                                            RaycastHit[] hits = Physics.RaycastAll(platformCenter + new Vector3(0f, 1f, 0f), Vector3.down, 1f, The.gameLogic.solidLayers);
                                            if (hits.Length > 0)
                                            {
                                                for (int i = 0; i < hits.Length; i++)
                                                {
                                                    RaycastHit hit = hits[i];
                                                    if (hit.collider.GetComponent<Block>())
                                                    {
                                                        blockAbove = true;
                                                        break;
                                                    }
                                                }
                                            }
                                            if (!blockAbove)
                                            {
                                                if (platform is CrumblingPlatform)
                                                {
                                                    CrumblingPlatform crumblingPlatform = (CrumblingPlatform)platform;
                                                    crumblingPlatform.StepOn();
                                                }
                                                velocity.y = 0f;
                                            }
                                        }  
                                    }
                                }
                            }
                        }                   
                    }
                }
                // Block pass: full solids. Their box is the collider size scaled by the
                // transform's local scale, centered on the transform position, and the pawn must
                // also overlap them in z.
                foreach (Block block in The.gameLogic.blocks)
                {
                    if (block != null && block.gameObject && block.boxCollider)
                    {
                        if (block.boxCollider && !block.boxCollider.enabled)
                        {
                            continue;
                        }
                        if (!block.gameObject.activeInHierarchy)
                        {
                            continue;
                        }
                        Vector3 blockPosition = block.transform.position;
                        Vector3 halfSize = block.boxCollider.size * 0.5f;
                        halfSize.x *= block.transform.localScale.x;
                        halfSize.y *= block.transform.localScale.y;
                        halfSize.z *= block.transform.localScale.z;
                        float topEdgeY = blockPosition.y + halfSize.y;
                        // Pushed 2.5 under the block, so feet up to that far below the underside
                        // still count as overlapping and can be stopped there.
                        float bottomEdgeY = blockPosition.y - halfSize.y - 2.5f;
                        float leftEdgeX = blockPosition.x - halfSize.x;
                        float rightEdgeX = blockPosition.x + halfSize.x;
                        float farEdgeZ = blockPosition.z + halfSize.z;
                        float nearEdgeZ = blockPosition.z - halfSize.z;
                        if (this.transform.position.z > nearEdgeZ)
                        {
                            if (this.transform.position.z < farEdgeZ)
                            {
                                float pawnLeftX = this.transform.position.x - halfWidth;
                                float pawnRightX = this.transform.position.x + halfWidth;
                                if (pawnRightX >= leftEdgeX)
                                {
                                    if (pawnLeftX <= rightEdgeX)
                                    {
                                        if (this.transform.position.y <= topEdgeY)
                                        {
                                            if (this.transform.position.y >= bottomEdgeY)
                                            {
                                                touchedSolid = true;
                                                Vector3 pawnPosition = this.transform.position;
                                                if (state != State.LedgeGrab)
                                                {
                                                    // Moving toward the block faster than 2 while facing
                                                    // it: a grounded, unlocked runner gets WallStop. An
                                                    // airborne pawn falling faster than 5 bounces once,
                                                    // reversing at half speed, so velocity.x 8 becomes
                                                    // -4.
                                                    if ((velocity.x > 2f && direction == Direction.Right && pawnPosition.x < blockPosition.x) || (velocity.x < -2f && direction == Direction.Left && pawnPosition.x > blockPosition.x))
                                                    {
                                                        if (grounded && state == State.Running && !locked)
                                                        {
                                                            this.WallStop();
                                                        }
                                                        if (!grounded && state == State.InAir && !wallBounce && velocity.y < -5f)
                                                        {
                                                            this.WallBounce();
                                                            velocity.x *= -0.5f;
                                                        }
                                                    }                                              
                                                }
                                                // A pawn resting on the top, not rising, is held
                                                // there and stays grounded, as on a platform.
                                                if (this.transform.position.y < topEdgeY || velocity.y <= 0f)
                                                {
                                                    // Feet within 1 unit below the top of a landable
                                                    // block land on it; the snap goes through
                                                    // pawnPosition, which is written back at the end.
                                                    if (this.transform.position.y > topEdgeY - 1f && block.canLand)
                                                    {
                                                        if (velocity.y < 0f)
                                                        {
                                                            this.Land();
                                                        }                                               
                                                        pawnPosition.y = topEdgeY;
                                                        velocity.y = 0f;
                                                        grounded = true;
                                                    }
                                                }
                                                // Feet within 0.5 above bottomEdgeY, and overlapping
                                                // more than 0.1 inside both side edges, count as
                                                // being under the block: the pawn is pushed down and
                                                // vertical speed stops. The 0.1 inset keeps a pawn
                                                // at a side edge from being treated as under it.
                                                if (this.transform.position.y < bottomEdgeY + 0.5f && pawnRightX > leftEdgeX + 0.1f && pawnLeftX < rightEdgeX - 0.1f)
                                                {
                                                    pawnPosition.y = bottomEdgeY;
                                                    velocity.y = 0f;
                                                }
                                                else if (pawnPosition.x < blockPosition.x && velocity.x > 0f)
                                                {
                                                    // Flush against the left face: with the block at x
                                                    // 10, a block half width of 1 and a pawn half width
                                                    // of 0.5, the pawn goes to 8.5. A grounded pawn
                                                    // slower than 0.5 also switches to Standing.
                                                    pawnPosition.x = blockPosition.x - halfSize.x - halfWidth;
                                                    if (grounded && Mathf.Abs(velocity.x) < 0.5f)
                                                    {
                                                        SwitchState(State.Standing);
                                                    }
                                                    // During a wall bounce velocity.x is kept, so the
                                                    // reversed speed carries the pawn away from the
                                                    // face.
                                                    if (!wallBounce)
                                                    {
                                                        velocity.x = 0f;
                                                    }
                                                }
                                                else if (pawnPosition.x > blockPosition.x && velocity.x < 0f)
                                                {
                                                    // Flush against the right face, with the same
                                                    // keep-speed rule during a wall bounce.
                                                    pawnPosition.x = blockPosition.x + halfSize.x + halfWidth;
                                                    if (!wallBounce)
                                                    {
                                                        velocity.x = 0f;
                                                    }
                                                }
                                                // Written back every time, which applies the landing
                                                // and underside snaps made above.
                                                this.transform.position = pawnPosition;
                                            }
                                        }
                                    }
                                }
                            }
                        }                    
                    }
                }
            }
            // Ledge markers: one is grabbed when a point 3 above the feet is within 1 unit of it,
            // the pawn is falling, and the pawn faces opposite to the ledge's direction; only the
            // first match is taken.
            foreach (Ledge ledge in The.gameLogic.ledges)
            {
                if (ledge != null && ledge.gameObject && ledge.gameObject.activeInHierarchy)
                {
                    if (Vector3.Distance(this.transform.position + new Vector3(0f, 3f, 0f), ledge.transform.position) < 1f)
                    {
                        if (velocity.y < 0f)
                        {
                            if ((direction == Direction.Right && ledge.direction == Direction.Left) || (direction == Direction.Left && ledge.direction == Direction.Right))
                            {
                                this.LedgeGrab(ledge, ledge.transform.position);
                                break;
                            }
                        }
                    }
                }
            }
            // Each trigger's box is its world scale around its position, tested against the pawn's
            // collider center. Only the first overlap is reported, and it is reported again on
            // every step the pawn stays inside.
            foreach (Trigger trigger in The.gameLogic.triggers)
            {
                if (trigger != null && trigger.gameObject && trigger.gameObject.activeInHierarchy)
                {
                    Vector3 pawnCenter = this.transform.position + boxCollider.center;
                    Vector3 halfScale = trigger.transform.lossyScale * 0.5f;
                    Vector3 triggerPosition = trigger.transform.position;
                    if (pawnCenter.x >= triggerPosition.x - halfScale.x)
                    {
                        if (pawnCenter.x <= triggerPosition.x + halfScale.x)
                        {
                            if (pawnCenter.y >= triggerPosition.y - halfScale.y)
                            {
                                if (pawnCenter.y <= triggerPosition.y + halfScale.y)
                                {
                                    TriggerCollision(trigger);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // Standing, Running or Sliding turn into InAir after more than 0.01 s without ground,
            // so with a 0.02 s step one ungrounded step is enough. StartFalling runs first if the
            // pawn is already descending.
            if (!grounded)
            {
                this.inAirTime += Time.deltaTime;
                if (this.inAirTime > 0.01f)
                {
                    if (this.state == State.Standing || this.state == State.Running || this.state == State.Sliding)
                    {
                        if (velocity.y < 0f)
                        {
                            this.StartFalling();
                        }
                        this.SwitchState(State.InAir);
                    }
                }
            }
            else
            {
                this.inAirTime = 0f;
            }
            // Gravity acts only in InAir, so an ungrounded pawn in a grab state does not fall;
            // Physics2D.gravity, (0, -9.81) by default, is added once per step.
            if (!grounded && state == State.InAir)
            {
                Vector2 rbForce = Physics2D.gravity * Time.fixedDeltaTime;
                velocity += rbForce;
            }
            // z is never changed here, so the pawn keeps its depth.
            this.transform.position += new Vector3(velocity.x, velocity.y, 0f) * Time.fixedDeltaTime;
        }
        // Runs even while kinematic: the ray starts 0.5 above the feet so it still hits a floor
        // the feet rest on, and it has no length limit.
        if (Physics.Raycast(this.transform.position + new Vector3(0f, 0.5f, 0f), Vector3.down, out this.groundHit, float.PositiveInfinity, The.gameLogic.solidLayers))
        {
            this.floorPoint = this.groundHit.point;
            if (shadow)
            {
                float height = (this.transform.position.y - floorPoint.y);
                // At height 0 the shadow has alpha 0.3 and at 2 units 0.15, and from 4 up it is
                // hidden. It uses the palette's background color and sits 0.08 above the floor to
                // stay visible on it.
                float fade = Mathf.InverseLerp(0f, 4f, height);
                if (fade < 1f)
                {
                    shadow.gameObject.SetActive(true);
                    shadow.transform.position = floorPoint + new Vector3(0f, 0.08f, 0f);
                    Color backgroundColor = The.world.palette.backgroundColor;
                    float alpha = Mathf.Lerp(0.3f, 0f, fade);
                    shadow.material.SetColor("_Color", new Color(backgroundColor.r, backgroundColor.g, backgroundColor.b, alpha));
                }
                else
                {
                    shadow.gameObject.SetActive(false);
                }
            }
        }
        else if (shadow)
        {
            shadow.gameObject.SetActive(false);
        }
    }

    public virtual void LateUpdate()
    {
        // Eases toward the facing angle at a rate of 10 per second. LerpAngle takes the short way
        // round, so turning from Left (180) to In (-90) swings 90 degrees, not 270.
        yawTarget = GetDirectionRotation();
        yaw = Mathf.LerpAngle(yaw, yawTarget, 10f * Time.deltaTime);
        graphics.localRotation = Quaternion.Euler(0f, yaw, 0f);
    }

    /// <summary>
    /// Maps the facing to a yaw in degrees; any other value gives 0.
    /// </summary>
    private float GetDirectionRotation()
    {
        switch (direction)
        {
            case Direction.Right:
                return 0f;
            case Direction.Left:
                return 180f;
            case Direction.In:
                return -90f;
            case Direction.Out:
                return 90f;
        }
        return 0f;
    }

    /// <summary>
    /// Turns off the pawn's own physics and moves it from its current spot to targetPos over
    /// duration seconds of frame time. Lerp clamps t at 1, so the last frame lands exactly on the
    /// target; isKinematic stays set afterwards.
    /// </summary>
    internal IEnumerator MoveToLocation(Vector3 targetPos, float duration = 1f)
    {
        isKinematic = true;
        var origPos = transform.position;
        float t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime / duration;
            transform.position = Vector3.Lerp(origPos, targetPos, t);
            yield return null;
        }
    }

    /// <summary>
    /// Called when a grounded runner meets a block face; empty here so subclasses can react.
    /// </summary>
    public virtual void WallStop()
    {
    }

    /// <summary>
    /// Allows one bounce per airtime: FixedUpdate skips steering and further bounces until a
    /// landing clears the flag.
    /// </summary>
    public virtual void WallBounce()
    {
        wallBounce = true;
    }

    /// <summary>
    /// Holds either a Platform or a Ledge; a second grab or a dead pawn is ignored, and setting
    /// isKinematic stops FixedUpdate's physics while hanging.
    /// </summary>
    public virtual void LedgeGrab(Component targetComponent, Vector3 ledgePos)
    {
        if (state == Pawn.State.LedgeGrab || !alive)
        {
            return;
        }
        grabbedObject = targetComponent;
        jumpType = Pawn.JumpType.None;
        isKinematic = true;
        SwitchState(Pawn.State.LedgeGrab);
    }

    /// <summary>
    /// Marks the pawn dead with the given type. With onlyIfAlive set, a dead pawn is left alone,
    /// and a call repeating the current type is always ignored. Spikes and Slicer stop the pawn's
    /// physics and play their sound. The ragdoll is separate and comes only through EnableRagdoll.
    /// </summary>
    public virtual void Death(Pawn.DeathType type, bool onlyIfAlive = false)
    {
        if (!alive && onlyIfAlive)
        {
            return;
        }
        if (deathType == type)
        {
            return;
        }
        alive = false;
        deathType = type;
        switch (type)
        {
            case Pawn.DeathType.None:
            case Pawn.DeathType.Generic:
            case Pawn.DeathType.Landing:
            case Pawn.DeathType.Falling:
            case Pawn.DeathType.Fight:
                break;
            case Pawn.DeathType.Spikes:
                isKinematic = true;
                velocity = Vector2.zero;
                Audio.PlayClip(The.sounds.pawnSpiked, volume);
                break;
            case Pawn.DeathType.Slicer:
                isKinematic = true;
                Audio.PlayClip(The.sounds.pawnSliced, volume);
                break;
            default:
                return;
        }
    }

    /// <summary>
    /// Cancels any pending spawn first; a zero or negative delay spawns at once, otherwise after
    /// delay seconds.
    /// </summary>
    internal void EnableRagdoll(float delay = 0f)
    {
        if (RagdollDelayCoroutine != null)
        {
            StopCoroutine(RagdollDelayCoroutine);
        }
        if (delay <= 0f)
        {
            CreateRagdoll();
            return;
        }
        RagdollDelayCoroutine = StartCoroutine(RagdollSequence(delay));
    }

    /// <summary>
    /// Removes the ragdoll and shows the pawn again; without a ragdoll it does nothing.
    /// </summary>
    internal void DisableRagdoll()
    {
        if (ragdoll == null)
        {
            return;
        }
        if (RagdollDelayCoroutine != null)
        {
            StopCoroutine(RagdollDelayCoroutine);
        }
        Destroy(ragdoll.gameObject);
        base.gameObject.SetActive(true);
    }

    private IEnumerator RagdollSequence(float delay)
    {
        yield return new WaitForSeconds(delay);
        CreateRagdoll();
        yield break;
    }

    /// <summary>
    /// Spawns at most one ragdoll at the animator's pose and binds it to the bones. It passes on
    /// the current velocity and a random push of integer strength 10 to 14, then hides the pawn
    /// object.
    /// </summary>
    private void CreateRagdoll()
    {
        if (ragdoll)
        {
            return;
        }
        ragdoll = Instantiate<Ragdoll>(ragdollPrefab, animator.transform.position, animator.transform.rotation);
        ragdoll.Bind(bones);
        ragdoll.SetForce(velocity,(UnityEngine.Random.insideUnitSphere.normalized* UnityEngine.Random.Range(10, 15)));
        base.gameObject.SetActive(false);
    }

    /// <summary>
    /// Plays one clip picked by the group on the voice source; a null group stops playback, and
    /// without a source or with audio off nothing happens.
    /// </summary>
    internal void PlayVoiceClip(AudioGroup group)
    {
        if (voiceSource == null || !Audio.enabled)
            return;

        if (group == null)
        {
            voiceSource.Stop();
            return;
        }
        voiceSource.clip = group.GetClip();
        voiceSource.Play();
        voiceSource.volume = volume;
    }

    /// <summary>
    /// A forced change also snaps the shown yaw, so the turn appears at once instead of easing in
    /// LateUpdate, and it reapplies even the same direction.
    /// </summary>
    public virtual void SwitchDirection(Direction targetDirection, bool force = false)
    {
        if (this.direction == targetDirection && !force)
        {
            return;
        }
        this.direction = targetDirection;
        if (force)
        {
            this.yaw = this.GetDirectionRotation();
        }
    }

    /// <summary>
    /// Swaps Right and Left; In and Out are left as they are.
    /// </summary>
    public void TurnAround()
    {
        switch (this.direction)
        {
            case Pawn.Direction.Right:
                this.SwitchDirection(Pawn.Direction.Left, false);
                break;
            case Pawn.Direction.Left:
                this.SwitchDirection(Pawn.Direction.Right, false);
                break;
        }
    }

    /// <summary>
    /// Acts only on a real change, so the animator flags and the currentPlatform reset run once per
    /// transition. Grounded is true for Standing, Running and Sliding; Running is true only in
    /// Running.
    /// </summary>
    public virtual void SwitchState(Pawn.State targetState)
    {
        if (this.state == targetState)
        {
            return;
        }
        this.state = targetState;
        switch (this.state)
        {
            case Pawn.State.None:
                break;
            case Pawn.State.Standing:
                this.animator.SetBool("Grounded", true);
                this.animator.SetBool("Running", false);
                break;
            case Pawn.State.Running:
                this.animator.SetBool("Grounded", true);
                this.animator.SetBool("Running", true);
                break;
            case Pawn.State.InAir:
                this.currentPlatform = null;
                this.animator.SetBool("Grounded", false);
                this.animator.SetBool("Running", false);
                break;
            case Pawn.State.Sliding:
                this.animator.SetBool("Grounded", true);
                this.animator.SetBool("Running", false);
                break;
            case Pawn.State.LedgeGrab:
                this.animator.SetBool("Grounded", false);
                this.animator.SetBool("Running", false);
                break;
            case Pawn.State.RopeGrab:
                this.animator.SetBool("Grounded", false);
                this.animator.SetBool("Running", false);
                break;
        }
    }

    /// <summary>
    /// Drops the animator's Grounded flag while the state is still a ground state, just before
    /// FixedUpdate switches to InAir.
    /// </summary>
    public virtual void StartFalling()
    {
        this.animator.SetBool("Grounded", false);
    }

    /// <summary>
    /// Refused while locked or kinematic, and in the air unless in LedgeGrab or forced. It sets
    /// upward speed to jumpHeight and enters InAir, so gravity acts from the next step on.
    /// </summary>
    public virtual void Jump(float jumpHeight, Pawn.JumpType type, bool isManual = false, bool forced = false)
    {
        if (locked || isKinematic || (!grounded && state != Pawn.State.LedgeGrab && !forced))
        {
            return;
        }
        manualJump = isManual;
        jumpType = type;
        grounded = false;
        roll = false;
        animator.SetBool("Grounded", false);
        airMove = true;
        velocity.y = jumpHeight;
        SwitchState(Pawn.State.InAir);
    }

    /// <summary>
    /// In gameplay it chooses Running unless a block stands within 1 unit ahead at collider height,
    /// then Standing. The flag reset below runs only while grounded is still false; FixedUpdate
    /// calls this before setting grounded.
    /// </summary>
    public virtual void Land()
    {
        if (The.gameLogic.mode == GameMode.Gameplay)
        {
            if (!IsSolidInFront(1f))
            {
                SwitchState(Pawn.State.Running);
            }
            else
            {
                SwitchState(Pawn.State.Standing);
            }
        }
        if (this.grounded)
        {
            return;
        }
        jumpType = Pawn.JumpType.None;
        manualJump = false;
        grounded = true;
        airMove = true;
        velocity.y = 0f;
        if (wallBounce)
        {
            wallBounce = false;
            velocity.x = 0f;
        }
        animator.SetBool("Grounded", true);
    }

    /// <summary>
    /// Casts 1 unit in the facing direction from height times the collider height above the feet;
    /// only a Block counts, and other solids on those layers are ignored.
    /// </summary>
    internal bool IsSolidInFront(float height = 1f)
    {
        RaycastHit[] hits = Physics.RaycastAll(this.transform.position + new Vector3(0f, this.boxCollider.size.y * height, 0f), new Vector3(this.GetDirMult(), 0f, 0f), 1f, The.gameLogic.solidLayers);
        for (int i = 0; i < hits.Length; i++)
        {
            RaycastHit hit = hits[i];
            Block block = hit.collider.GetComponent<Block>();
            if (block)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// -1 for Left and 1 for Right, In or Out.
    /// </summary>
    internal int GetDirMult()
    {
        if (direction == Pawn.Direction.Right)
            return 1;

        if (direction == Pawn.Direction.Left)
            return -1;
        return 1;
    }

    /// <summary>
    /// Only Pitfall has an effect here, killing the pawn with the Falling type; overrides can
    /// handle the rest.
    /// </summary>
    public virtual void TriggerCollision(Trigger trig)
    {
        switch (trig.type)
        {
            case Trigger.Type.Generic:
            case Trigger.Type.Finish:
            case Trigger.Type.CameraXLock:
                break;
            case Trigger.Type.Pitfall:
                this.Death(Pawn.DeathType.Falling, false);
                break;
        }
    }
}
