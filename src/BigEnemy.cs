/*
 * Drives a ranged enemy that patrols a strip of ground and turns at walls and ledges. It fires
 * bullets at the player once the player is within SightRange and inside its forward view cone with
 * no Ground in between. Each Update chooses between shooting and walking, and motion goes through
 * Move and the collider inherited from WalkingController. Facing is held only in the sign of
 * localScale.x: positive faces left. GetDamaged flags WasAttacked so the next Update can turn
 * toward a hit from behind, and health reaching zero runs the fade, effect and delayed destroy
 * sequence.
 */
using UnityEngine;

public class BigEnemy : WalkingController, IDamageble {
    private bool isGrounded;
    private bool isWalking;
    /// <summary>
    /// Set by Die; it blocks further damage, shooting and walking.
    /// </summary>
    [HideInInspector] public bool IsDead;
    /// <summary>
    /// Set by GetDamaged and cleared at the end of each Update, so one hit causes at most one
    /// turn-around check.
    /// </summary>
    [HideInInspector] public bool WasAttacked;
    [HideInInspector] public bool PlayerIsInSightRange;
    /// <summary>
    /// Written by CheckIfPlayerIsInSightRange and also used as the ray length in
    /// InDirectLineOfSight, so that method reads whatever distance was last computed.
    /// </summary>
    [HideInInspector] public float PlayerDistance;

    [SerializeField] private float health = 100f;
    [SerializeField] private float SightRange = 5f; //the radius of view of the enemy
    [SerializeField] private float MoveSpeed = 3f;
    [SerializeField] private float fieldOfViewAngle = 20f; //the cone of view, flipped both sides, in advance = fieldOfViewAngle * 2

    private float WallDistanceDetection = 1f;
    private float GroundDistanceDetection = 1f;
    private float StepDistanceDetection = 1f;
    private Vector3 movementVelocity;

    [SerializeField] GameObject bulletPrefab;
    [SerializeField] float ShotsPerSecond;
    private float _timeToShoot;
    private WeaponHolder _weaponHolder;
    private PlayerBase _player;

    [SerializeField] AudioClip enemyDeadAudioClip;
    [SerializeField] AudioClip enemyHitAudioClip;
    [SerializeField] public MultiChannelAudioSource multiChannelAudioSource;
    [SerializeField] GameObject deathEffect;

    private Animator MyAnimator;
    private SpriteRenderer MySpriteRenderer;

    protected new void Awake() {
        base.Awake();

        _player = GameManager.PlayerInstance;
        MyAnimator = GetComponent<Animator>();
        MySpriteRenderer = GetComponent<SpriteRenderer>();

        // Negating here makes Walk move left while localScale.x is positive, matching the forward
        // direction in InDirectLineOfSight; e.g. 3 becomes -3, so at scale +1 the enemy moves 3
        // units per second to the left.
        MoveSpeed = -MoveSpeed; //Big enemy faces the other way
        _weaponHolder = GetComponentInChildren<WeaponHolder>();
    }

    private void Update() {
        // Cleared every frame and set again only by Walk, so the walk animation stops on frames
        // where the enemy shoots or is not grounded.
        isWalking = false;

        // This check runs before CheckIfPlayerIsInSightRange, so its raycast uses the previous
        // frame's PlayerDistance.
        if (!InDirectLineOfSight() && WasAttacked) { // If attacked from off screen, turn around
            TurnAround();
        }

        CheckIfPlayerIsInSightRange();

        if (PlayerIsInSightRange) // If the player is close, check if it is in direct line of sight, if so, shoot
        {
            if (InDirectLineOfSight())
                Shoot();
            else {
                DetectWallsAndGround();
                Walk();
            }
        } else // If the player is not in direct line of sight, walk back and forth
        {
            DetectWallsAndGround();
            Walk();
        }

        WasAttacked = false;
        UpdateAnimations();
    }

    public void CheckIfPlayerIsInSightRange() {
        PlayerDistance = Vector3.Distance(transform.position, _player.transform.position);

        if (PlayerDistance > SightRange) {
            PlayerIsInSightRange = false;
        } else {
            PlayerIsInSightRange = true;
        }
    }

    /// <summary>
    /// Returning once dead keeps Die from running twice; e.g. at 100 health, four hits of 30 leave
    /// -20, and the fourth hit triggers Die.
    /// </summary>
    public void ApplyHealthChange(float damage) {
        if (IsDead) return;

        StartCoroutine(Flash());

        health -= damage;

        if (health <= 0f) {
            Die();
        }
    }

    /// <summary>
    /// Disabling the collider stops further hits. With a death clip the object lives on for the
    /// clip's length so the clip can finish; without one it is destroyed at once.
    /// </summary>
    public virtual void Die() {
        IsDead = true;
        MyBoxCollider.enabled = false;
        // Colorless forces the sprite transparent every frame, overriding the white that a
        // still-running Flash restores after 0.1 seconds.
        StartCoroutine(Colorless());

        if (deathEffect != null) {
            var temp = Instantiate(deathEffect, transform.position, Quaternion.identity);
            Destroy(temp, 3f);
        }

        if (enemyDeadAudioClip != null) {
            multiChannelAudioSource.PlayOneShotAtSequence(enemyDeadAudioClip);
            Destroy(gameObject, enemyDeadAudioClip.length);
        } else
            Destroy(gameObject);
    }

    /// <summary>
    /// Only runs while a death clip exists; without one, Die destroys the object immediately.
    /// </summary>
    private System.Collections.IEnumerator Colorless() {
        if (enemyDeadAudioClip == null) yield break;

        for (float time = 0; time <= enemyDeadAudioClip.length; time += Time.deltaTime) {
            var color = Color.white;
            color.a = 0;
            MySpriteRenderer.color = color;
            yield return null;
        }
    }

    public System.Collections.IEnumerator Flash() {
        MySpriteRenderer.color = Color.red;

        yield return new WaitForSeconds(0.1f);

        MySpriteRenderer.color = Color.white;
    }

    private void UpdateAnimations() {
        MyAnimator.SetBool("isWalking", isWalking);
    }

    private bool InDirectLineOfSight() {
        var playerVector2 = _player.transform.position - transform.position;
        // Positive localScale.x looks along -x, and negative looks along +x.
        var forwardView = Vector2.left * transform.localScale.x;
        
        // The conversion to Vector2 drops the z offset; any angle beyond fieldOfViewAngle, e.g. 25
        // against the default 20, rejects the player before any raycast.
        if (Vector2.Angle(playerVector2, forwardView) > fieldOfViewAngle) {
            return false; // Player is not in the fovView cone
        }

        LayerMask raycastMask = LayerMask.GetMask("Player", "Ground");
        // Only Player and Ground layers are hit, so sight holds only when exactly one hit comes
        // back and it is the player; any Ground in the way adds or replaces a result.
        var hits = Physics2D.RaycastAll(transform.position, _player.transform.position - transform.position, PlayerDistance, raycastMask);

        if (hits.Length == 1) {
            if (hits[0].transform == _player.transform) {
                return true;
            }

            return false;
        }
        
        return false; // Cannot see player
    }

    private void Shoot() {
        if (IsDead) return;

        if (Time.time > _timeToShoot) // Reload
        {
            // 1 / ShotsPerSecond is the cooldown: at 2 shots per second the next shot is allowed
            // 0.5 seconds later. At 0 the sum is infinite, so no later shot fires.
            _timeToShoot = Time.time + 1 / ShotsPerSecond;

            // The z rotation comes from Utility.CalculateAngle between this transform and the
            // player's, and the bullet spawns at the WeaponHolder child found in Awake.
            var zRotation = Utility.CalculateAngle(transform, _player.transform);

            Instantiate(bulletPrefab, _weaponHolder.transform.position, Quaternion.Euler(new Vector3(0, 0, zRotation)));
        }
    }

    private void Walk() {
        if (IsDead) return;
        // Walking is skipped while airborne; isGrounded comes from DetectWallsAndGround, which
        // Update runs just before.
        if (!isGrounded) return;

        if (transform.localScale.x > 0f) {
            movementVelocity = new Vector2(MoveSpeed, 0);
            Move(movementVelocity * Time.deltaTime, false);
        }
        else {
            movementVelocity = new Vector2(-MoveSpeed, 0);
            Move(movementVelocity * Time.deltaTime, false);
        }

        isWalking = true;
    }

    /// <summary>
    /// Casts three rays in order. The first goes forward and flips at Ground-tagged walls within
    /// one unit. The second goes down and sets isGrounded. The third runs only when grounded, going
    /// down from one unit ahead and flipping when it finds no collider there, i.e. at a ledge.
    /// </summary>
    private void DetectWallsAndGround() {
        RaycastHit2D hit = Physics2D.Raycast(transform.position, (Vector2.left * transform.localScale.x), WallDistanceDetection);

        Debug.DrawRay(transform.position, (Vector2.left * WallDistanceDetection * transform.localScale.x), Color.red);

        if (hit.collider != null && hit.transform.CompareTag("Ground")) {
            TurnAround();
        }

        hit = Physics2D.Raycast(transform.position, Vector2.down, GroundDistanceDetection);

        Debug.DrawRay(transform.position, (Vector2.down * GroundDistanceDetection), Color.red);

        if (hit.collider != null) {
            if (hit.transform.CompareTag("Ground")) {
                isGrounded = true;
            }
            else {
                isGrounded = false;
            }
        }
        else {
            isGrounded = false;
        }

        if (!isGrounded) return;

        hit = Physics2D.Raycast(transform.position + (Vector3.left * transform.localScale.x), Vector2.down, StepDistanceDetection);

        Debug.DrawRay(transform.position + (Vector3.left * transform.localScale.x), (Vector2.down * StepDistanceDetection), Color.red);

        if (hit.collider == null) {
            transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z); //Turns back
        }
    }

    private void TurnAround() {
        transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z); //Turns back
    }

    private void OnDrawGizmosSelected() {
        Gizmos.color = new Color(0, 255, 0, 0.3f);
        Gizmos.DrawWireSphere(transform.position, SightRange);
    }

    /// <summary>
    /// Flags WasAttacked before applying damage so the next Update can turn toward an unseen
    /// attacker; the hit sound plays even after death, since only ApplyHealthChange checks IsDead.
    /// </summary>
    public void GetDamaged(Transform damageSource, float damage, bool shouldStun = false, bool shouldKnockBack = false, Vector3 knockbackVector = new Vector3()) {
        WasAttacked = true;
        if (enemyHitAudioClip != null) multiChannelAudioSource.PlayOneShotAtSequence(enemyHitAudioClip);
        ApplyHealthChange(damage);
    }

    public float GetHealth() {
        return health;
    }
}
