/*
 * A ground enemy that walks along platforms, turning at walls and ledges, and fires bullets when
 * the player is in sight range, inside a narrow cone in front of it and not hidden by ground.
 * Facing is stored in the sign of localScale.x, and a positive value faces left. Each frame,
 * Update chooses between shooting and walking and sets a velocity. FixedUpdate applies that
 * velocity once through MovePosition and then clears it, so the enemy stands still on any frame
 * where Update does not call Walk.
 */
using UnityEngine;

public class SmallEnemy : Enemy
{
    [SerializeField]
    private GameObject bulletPrefab;
    [SerializeField]
    private float ShotsPerSecond;
    private float _timeToShoot;
    // Movement
    Vector3 movementVelocity;
    bool isGrounded;
    bool isWalking;

    // Walk parameters
    [SerializeField]
    private float fieldOfViewAngle = 20f;
    [SerializeField]
    private float WallDistanceDetection = 1f, GroundDistanceDetection = 1f, StepDistanceDetection = 1f;

    private new void Awake()
    {
        base.Awake();
        // MoveSpeed is negated once here. Walk then uses MoveSpeed for a positive scale and
        // -MoveSpeed otherwise, so the velocity's sign follows the facing. For example, MoveSpeed
        // 2 becomes -2, and scale.x 1 then gives velocity x -2, moving left.
        MoveSpeed = -MoveSpeed;
    }

    void Update()
    {
        CheckIfPlayerIsInSightRange();
        isWalking = false;
        if (PlayerIsInSightRange)
        {
            if (InDirectLineOfSight())
            {
                Shoot();
            }
            else
            {
                DetectWallsAndGround();
                Walk();
            }
        }
        else
        {
            DetectWallsAndGround();
            Walk();
        }
        UpdateAnimation();
    }

    void UpdateAnimation()
    {
        MyAnimator.SetBool("isWalking", isWalking);
    }

    bool InDirectLineOfSight()
    {
        // Get player direction (subtract enemy position from player position)
        Vector2 targetDir = player.transform.position - transform.position;

        // Enemy forward direction
        Vector2 forwardDir = Vector2.left * transform.localScale.x;
        // Angle between player direction and enemy forward vector
        float angleToPlayer = Vector2.Angle(targetDir, forwardDir);

        if (angleToPlayer > fieldOfViewAngle)
        {
            return false;
        }

        // Check solid obstacles (ground layer)
        int mask = LayerMask.GetMask("Player", "Ground");
        RaycastHit2D[] raycasts = Physics2D.RaycastAll(transform.position, player.transform.position
            - transform.position, PlayerDistance, mask);

        // Only a single hit counts as clear. The ray collides with both the Player and Ground
        // layers, so any extra hit, or a lone Ground hit, means blocked.
        if (raycasts.Length == 1)
        {
            if (raycasts[0].transform == player.transform)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }

    }

    void Shoot()
    {
        if (dying)
        {
            return;
        }
        if (Time.time > _timeToShoot)
        {
            // The next shot is one interval ahead; for example, ShotsPerSecond 2 gives a shot
            // every 0.5 s.
            _timeToShoot = Time.time + 1 / ShotsPerSecond;
            float addedAngle = 0f;
            // Bullets spawn at rotation 0 for a negative scale and at 180° for a positive scale,
            // matching the facing.
            if (transform.localScale.x > 0f)
            {
                addedAngle += 180f;
            }
            Instantiate(bulletPrefab, transform.position, Quaternion.Euler(new Vector3(0, 0, addedAngle)));
        }
    }

    // Move right or left
    void Walk()
    {
        if (dying)
        {
            return;
        }
        if (!isGrounded)
        {
            return;
        }
        if (transform.localScale.x > 0f)
        {
            movementVelocity = new Vector2(MoveSpeed, 0f);
        }
        else
        {
            movementVelocity = new Vector2(-MoveSpeed, 0f);
        }
        isWalking = true;
    }

    void FixedUpdate()
    {
        if (movementVelocity != Vector3.zero)
        {
            // Time.deltaTime returns the fixed timestep when read inside FixedUpdate.
            MyRigidBody.MovePosition(transform.position + movementVelocity * Time.deltaTime);
        }
        movementVelocity = Vector3.zero;
    }

    private void DetectWallsAndGround()
    {
        int mask = LayerMask.GetMask("Ground");
        RaycastHit2D hit = Physics2D.Raycast(transform.position, Vector2.left * transform.localScale.x,
            WallDistanceDetection, mask);
        Debug.DrawRay(transform.position, Vector2.left * WallDistanceDetection * transform.localScale.x, Color.red);
        if (hit.collider != null)
        {
            transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
        }

        // Ground condition
        hit = Physics2D.Raycast(transform.position, Vector2.down, GroundDistanceDetection, mask);
        Debug.DrawRay(transform.position, Vector2.down * GroundDistanceDetection, Color.red);
        if (hit.collider != null)
        {
            isGrounded = true;
        }
        else
        {
            isGrounded = false;
        }
        // Off the ground the step check is skipped, and Walk also returns early, so an airborne
        // enemy neither turns at ledges nor moves itself.
        if (!isGrounded)
        {
            return;
        }

        // Step condition
        hit = Physics2D.Raycast(transform.position + Vector3.left * transform.localScale.x,
            Vector2.down, StepDistanceDetection, mask);
        Debug.DrawRay(transform.position + Vector3.left * transform.localScale.x, Vector2.down * StepDistanceDetection, Color.red);
        // The step ray starts scale.x units ahead in the facing direction. No ground below it
        // means a ledge, so the enemy turns around.
        if (hit.collider == null)
        {
            transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
        }
    }

    void OnDrawGizmosSelected()
    {
        // Draw a semitransparent green wire sphere showing the sight range
        Gizmos.color = new Color(0, 255, 0, 0.3f);
        Gizmos.DrawWireSphere(transform.position, SightRange);
    }
}
