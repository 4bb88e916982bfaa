/*
 * Drives a melee enemy that, while the player is within SightRange, walks in its facing direction
 * and turns at walls and ledges. Within four units of an unobstructed player it launches a
 * 1.2-second dash at triple speed, jumping when closer than three units. Motion is integrated by
 * hand into velocity and applied through WalkingController's Move, using Collisions for floor and
 * ceiling contact. During a dash the BoxCollider2D becomes a trigger so OnTriggerEnter2D can hurt
 * the player, and the attacking flag ties Attack, CheckBetween, Update and the trigger together.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
[RequireComponent(typeof(MultiChannelAudioSource))]
public class ElectricEnemy : WalkingController, IDamageble {
    [SerializeField] private float health = 20f;
    private bool PlayerIsInSightRange;
    private float PlayerDistance;

    public float MoveSpeed = 5f;
    public float SightRange = 8f;
    public float damage = 5f;
    /// <summary>
    /// jumpHeight and timeToJumpApex feed gravity and jumpVelocity only in Awake, so changing them
    /// later has no effect.
    /// </summary>
    public float jumpHeight = 2;
    public float timeToJumpApex = .4f;
    public float AccelerationTimeAirborne = 0.2f;
    public float AccelerationTimeGrounded = 0.1f;

    private Vector3 movementVelocity;
    private Vector2 velocity;

    internal float gravity;
    private float jumpVelocity;

    [HideInInspector] public SpriteRenderer SpriteRenderer;
    [HideInInspector] public Animator MyAnimator;
    [HideInInspector] public PlayerBase player;
    
    public AudioClip enemyDeadAudioClip;
    public AudioClip enemyHitAudioClip;
    public GameObject deathEffect;
    public MultiChannelAudioSource multiChannelAudioSource;
    /// <summary>
    /// True while the Turning coroutine runs; it blocks walking speed, new turns and attack facing
    /// changes.
    /// </summary>
    [SerializeField] bool turningAround;

    public LayerMask CollisionMask; //Assign in inspector
    public bool dying;
    private bool walking;
    [SerializeField] bool attacking;
    private bool grounded;
    private BoxCollider2D box;
    private bool jumping;
    private bool lastWalk;
    private float velocityXSmoothing = 0;
    private bool groundedLastFrame;
    private float velocityDownLastFrame;
    /// <summary>
    /// Time accumulated in the current dash; it only advances on frames where Attack runs.
    /// </summary>
    [SerializeField] private float timePassed;

    protected new void Awake() {
        base.Awake();

        SpriteRenderer = GetComponent<SpriteRenderer>();
        player = GameManager.PlayerInstance;
        MyAnimator = GetComponent<Animator>();
        multiChannelAudioSource = GetComponent<MultiChannelAudioSource>();
        StartCoroutine(MultiAudio());
        box = GetComponent<BoxCollider2D>();

        // Constant-acceleration kinematics: with the defaults, gravity = -(2*2)/0.4^2 = -25 and
        // jumpVelocity = 25*0.4 = 10, so a jump peaks at 2 units after 0.4 seconds.
        gravity = -(2 * jumpHeight) / Mathf.Pow(timeToJumpApex, 2);
        jumpVelocity = Mathf.Abs(gravity) * timeToJumpApex;

        movementVelocity = transform.position;

        turningAround = false;

    }

    private void Update() {

        // While grounded is false the enemy falls under full gravity each frame, regardless of
        // sight range; grounded is only ever assigned here, from Collisions.below.
        if (!grounded) {
            grounded = Collisions.below;
            velocity.y += gravity * Time.deltaTime;
            Move(velocity * Time.deltaTime);
        }

        lastWalk = walking;

        CheckIfPlayerIsInSightRange();

        if (PlayerIsInSightRange) {

            // Touching a ceiling or floor cancels vertical speed so gravity does not build up
            // while resting.
            if (Collisions.above || Collisions.below) {
                velocity.y = 0;
            }

            // Gravity is added in two halves, here and after the horizontal logic, which together
            // make one full step per frame.
            velocity.y += gravity * Time.deltaTime * .5f;

            // Attack runs before DetectWall, so the walking value set by DetectWall overwrites the
            // one Attack sets.
            CheckIfPlayerIsInAttackRange();
            DetectWall();

            //If walking but not attacking or turning, run
            if (walking && !attacking && !turningAround) {
                // Facing left (positive scale) gives negative x; e.g. scale 1 and speed 5 give -5.
                float targetVelocity = -transform.localScale.x * MoveSpeed;
                velocity.x = targetVelocity;
            }
            //if not walking, come to stop
            if (!walking)
                velocity.x = 0;

            //For animation
            MyAnimator.SetBool("Walking", walking);

            velocity.y += gravity * Time.deltaTime * .5f;
            // A landing needs the last frame airborne, this frame touching below, and the last
            // frame's vertical speed under -2. A fall at -5 fires Land; a small drop at -1 does
            // not.
            if (!groundedLastFrame && (Collisions.below && velocityDownLastFrame < -2f)) {
                jumping = false;
                MyAnimator.SetTrigger("Land");
            }
            groundedLastFrame = Collisions.below;
            velocityDownLastFrame = velocity.y;
            Move(velocity * Time.deltaTime);
        }
        // Runs even out of sight range: once a dash ends while jumping, the jump state is cleared
        // and Land plays.
        if (jumping && !attacking) {
            jumping = false;
            MyAnimator.SetTrigger("Land");
        }
    }

    private void OnTriggerEnter2D(Collider2D collision) {
        // Attack makes the box a trigger only during a dash, and the attacking check limits damage
        // to that window.
        if (collision.CompareTag("Player") && attacking && collision.GetComponent<IDamageble>() != null)
            collision.GetComponent<IDamageble>().GetDamaged(transform, damage);
    }

    public void GetDamaged(Transform damageSource, float damage, bool shouldStun = false, bool shouldKnockBack = false, Vector3 knockbackVector = new Vector3()) {
        if (enemyHitAudioClip != null) multiChannelAudioSource.PlayOneShotAtSequence(enemyHitAudioClip);
        ApplyHealthChange(damage);
    }

    public float GetHealth() {
        return health;
    }

    public void ApplyHealthChange(float damage) {
        // dying blocks repeated damage so Die runs only once.
        if (dying) return;

        StartCoroutine(Flash());

        health -= damage;

        if (health <= 0f) {
            Die();
        }
    }

    public System.Collections.IEnumerator Flash() {
        SpriteRenderer.color = Color.red;

        yield return new WaitForSeconds(0.1f);

        SpriteRenderer.color = Color.white;
    }

    public virtual void Die() {
        dying = true;
        box.enabled = false;

        if (deathEffect != null) {
            var temp = Instantiate(deathEffect, transform.position, Quaternion.identity);
            Destroy(temp, 3.5f);
        }

        if (enemyDeadAudioClip != null) {
            // Colorless reads the clip's length without a null check, so it may only be started
            // inside this branch.
            StartCoroutine(Colorless());
            multiChannelAudioSource.PlayOneShotAtSequence(enemyDeadAudioClip);
            Destroy(gameObject, enemyDeadAudioClip.length);
        } else
            Destroy(gameObject);
    }

    private void CheckIfPlayerIsInAttackRange() {
        if (CheckBetween) {
            Attack();
        }
    }

    private float SmoothTime() {
        return AccelerationTimeGrounded; 
    }

    public void CheckIfPlayerIsInSightRange() {
        PlayerDistance = Vector3.Distance(transform.position, player.transform.position);

        if (PlayerDistance > SightRange) {
            PlayerIsInSightRange = false;
        } else {
            PlayerIsInSightRange = true;
        }
    }

    /// <summary>
    /// Within 4 units, an attack that has not started needs a clear line: a ray toward the player,
    /// 0.1 short of it, must hit nothing tagged Ground. Once attacking, this returns true at any
    /// distance, so a dash always runs until Attack's 1.2-second timer ends it.
    /// </summary>
    private bool CheckBetween {
        get {
            if (PlayerDistance <= 4f) {
                if (!attacking) {
                    var distance = Vector3.Distance(transform.position, player.transform.position) - 0.1f;
                    var direction = player.transform.position - transform.position;
                    var raycasts = Physics2D.RaycastAll(transform.position, direction, distance);

                    foreach (var hit in raycasts) {
                        if (hit.transform.CompareTag("Ground")) {
                            return false;
                        }
                    }
                }

                return true;
            } else if (attacking) {
                return true;
            } else {
                return false;
            }
        }
    }

    private System.Collections.IEnumerator Colorless() {
        for (float time = 0; time <= enemyDeadAudioClip.length; time += Time.deltaTime) {
            var color = Color.white;
            color.a = 0;
            SpriteRenderer.color = color;
            yield return null;
        }
    }

    /// <summary>
    /// Flips at once, then for 0.6 seconds re-sets walking false and turningAround true every
    /// frame, overriding DetectWall and Attack, before resuming the walk.
    /// </summary>
    private System.Collections.IEnumerator Turning() {
        float timeWaited = 0;
        TurnAround();
        while (timeWaited < 0.6f) {
            turningAround = true;
            walking = false;
            timeWaited += Time.deltaTime;
            yield return null;
        }
        walking = true;
        turningAround = false;
    }

    /// <summary>
    /// Polls each frame until the audio source reports Initialized, then ends.
    /// </summary>
    private System.Collections.IEnumerator MultiAudio() {
        multiChannelAudioSource = this.GetComponent<MultiChannelAudioSource>();

        while (!multiChannelAudioSource.Initialized) {
            yield return null;
        }
    }

    private void Attack() {
        if (!attacking) {
            var playerPositionX = player.transform.position.x;

            // Positive scale faces left, so a player to the right at positive scale, or to the
            // left at negative scale, is behind the enemy, which turns to face them first.
            if (playerPositionX > transform.position.x && transform.localScale.x > 0f && !turningAround)
                TurnAround();
            else if (playerPositionX < transform.position.x && transform.localScale.x < 0f && !turningAround)
                TurnAround();

            // Making the box a trigger is what lets OnTriggerEnter2D fire on contact with the
            // player during the dash.
            box.isTrigger = attacking = true;
        }
        if (timePassed < 1.2f) {
            walking = true;
            CheckIfShouldJump();
            // Dash speed is three times MoveSpeed, e.g. 15 with the default 5, toward the facing
            // side.
            float targetVelocity = -transform.localScale.x * 3 * MoveSpeed;
            SmoothTime();
            velocity.x = targetVelocity;
            timePassed += Time.deltaTime;
        } else {
            // Resetting the timer and flags ends the dash; the next in-range frame can start a new
            // one.
            timePassed = 0;
            box.isTrigger = attacking = false;
        }
    }

    private void CheckIfShouldJump() {
        // velocity.y set to jumpVelocity starts the jump; jumping stays true until Update clears
        // it on landing or after the dash, so one dash starts at most one jump.
        if (PlayerDistance <= 3f && !jumping && Collisions.below) {
            jumping = true;
            velocity.y = jumpVelocity;
            MyAnimator.SetTrigger("Jump");
        }
    }

    private void DetectWall() {
        // A 0.5-unit forward ray from half a unit up catches walls, and a 3-unit ray down from 0.6
        // units ahead, limited to CollisionMask, looks for floor in front.
        RaycastHit2D[] hits = Physics2D.RaycastAll(transform.position + new Vector3(0f, 0.5f), (Vector3.left * transform.localScale.x), 0.5f);

        var LongRaycast = Physics2D.Raycast(transform.position + ((new Vector3(-0.6f, 0))* transform.localScale.x), Vector3.down, 3f, CollisionMask);

        foreach (var hit in hits) {
            if (hit.distance <= 0.4 && hit.transform.CompareTag("Ground") && !turningAround && !jumping) {
                StartCoroutine(Turning());
            }
        }

        // No floor ahead means a ledge, so the enemy turns.
        if (LongRaycast.collider == null && !turningAround) {
            StartCoroutine(Turning());
        }

        if (PlayerIsInSightRange && !turningAround)
            walking = true;
        else {
            walking = false;
        }
    }

    /// <summary>
    /// Draws editor-only guide lines at fixed offsets around the enemy while it is selected.
    /// </summary>
    private void OnDrawGizmosSelected() {
        Gizmos.color = Color.green;
        Gizmos.DrawLine(transform.position + new Vector3(0f, -0.4f), transform.position + (new Vector3(0f, -0.4f) + (Vector3.left * transform.localScale.x) * 0.5f));

        Gizmos.DrawLine(transform.position, transform.position + (new Vector3(-0.9f, -1)) * 1f);

        Gizmos.DrawLine(transform.position, transform.position + (new Vector3(0.7f, -1) * 0.5f));

        Gizmos.DrawLine(transform.position + (Vector3.left * transform.localScale.x), transform.position + (Vector3.down * 3f));
        
    }

    private void TurnAround() {
        transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z); //Turns back
    }
}
