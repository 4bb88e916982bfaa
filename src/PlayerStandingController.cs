/*
 * Moves the standing character with raycast collision instead of physics: UpdateMovement, called
 * from outside, turns input, gravity, jumps and one-shot knockback into a velocity in units per
 * second, and Move applies one frame of it. Move resolves slope descent, horizontal rays and
 * vertical rays in that order, then translates. Its results in Collisions are read by the next
 * UpdateMovement to stop vertical speed, allow jumps and detect landing; other components read and
 * reset them too.
 */
using System;
using Rewired;
using UnityEngine;

[RequireComponent(typeof(PlayerBase))]
public class PlayerStandingController : RaycastController {
    [Header("Movement")] public float moveSpeed = 5;
    public float jumpHeight = 2f;
    public float timeToJumpApex = 0.4f;
    public float AccelerationTimeAirborne = .2f;
    public float AccelerationTimeGrounded = .1f;

    [Header("Double jump")] public float doubleJumpHeight = 2f;
    public float doubleJumpTimeToJumpApex = .8f;
    public float jumpCooldown = 0.1f;

    private Player control;
    private bool init;

    const float maxClimbAngle = 46;
    const float maxDescendAngle = 75;

    internal float gravity;
    private float jumpVelocity;
    internal float doubleJumpGravity;
    private float doubleJumpVelocity;

    internal Vector2 velocity;
    float velocityXSmoothing;
    bool canDoubleJump = false;

    private float input;
    private bool groundedLastFrame;
    private float velocityDownLastFrame;

    public CollisionInfo Collisions;
    PlayerBase playerBase;

    public Vector2 KnockBackVelocity;

    private float lastTimeJumped;

    public void Awake() {
        base.Awake();

        playerBase = GetComponent<PlayerBase>();
        // g = -2h/t² and v = |g|·t: height 2 over 0.4 s gives g -25 and v 10; the double jump's 2
        // over 0.8 s gives v 5.
        gravity = -(2 * jumpHeight) / Mathf.Pow(timeToJumpApex, 2);
        jumpVelocity = Mathf.Abs(gravity) * timeToJumpApex;
        doubleJumpGravity = -(2 * doubleJumpHeight) / Mathf.Pow(doubleJumpTimeToJumpApex, 2);
        doubleJumpVelocity = Mathf.Abs(doubleJumpGravity) * doubleJumpTimeToJumpApex;
    }

    private void Update() {
        if (PlayerBase.Win == true || PlayerBase.IsAlive == false) return;

        if (PlayerBase.IsBall == false)
            CalculateRaySpacing();
    }

    public void UpdateMovement() {
        float wasInput = input;

        if (init == false) {
            control = ReInput.players.GetPlayer(0);
            init = true;
        }

        input = control.GetAxisRaw("Horizontal");

        // Collisions still holds the previous Move, so landing or a ceiling stops vertical speed
        // before gravity is added.
        if (Collisions.above || Collisions.below) {
            velocity.y = 0;
        }

        // Gravity is split into two halves around the horizontal step, a full gravity·dt per
        // frame; a jump overwrites the first half, so at 60 fps the jump frame ends at 10 - 0.21 =
        // 9.79.
        velocity.y += gravity * Time.deltaTime * 0.5f;
     
// player jump 
        if (control.GetButtonDown("Jump")) {
            if (Collisions.below) {
                playerBase.MyAnimator.SetTrigger("Jumping");
                velocity.y = jumpVelocity;
            }

            if (!Collisions.below && canDoubleJump) {
                canDoubleJump = false;
                playerBase.MyAnimator.SetTrigger("DoubleJumping");
                velocity.y = doubleJumpVelocity;
            }
        }

        // player acceleration horizontal

        playerBase.MyAnimator.SetBool("Running", Math.Abs(input) > 0.01f);

        float targetVelocityX = input * moveSpeed;
        float acceleration;
        // These are SmoothDamp times in seconds: with no input speed settles over about 0.1 s
        // grounded or 0.4 s airborne.
        if (input == 0) {
            acceleration = Collisions.below ? 0.1f : 0.4f;
        }
        else {
            acceleration = (Collisions.below) ? AccelerationTimeGrounded : AccelerationTimeAirborne;
        }

        // Letting go on the ground uses zero smoothing time, stopping the run almost at once.
        if (wasInput != 0 && input == 0 && Collisions.below) acceleration = 0;

        velocity.x = Mathf.SmoothDamp(velocity.x, targetVelocityX, ref velocityXSmoothing, acceleration);
        if (Mathf.Abs((velocity * Time.deltaTime).x) < 0.000001f) velocity.x = 0;

        velocity.y += gravity * Time.deltaTime * 0.5f;

        if (Collisions.below && canDoubleJump == false) {
            canDoubleJump = true;
        }

        // The landing sound needs airborne last frame, grounded now, and last frame's final
        // vertical speed below -6; knockback is added after that speed is stored.
        if (!groundedLastFrame && Collisions.below && velocityDownLastFrame < -6f) {
            playerBase.PlayerAudioController.PlayLandingSound();
        }

        groundedLastFrame = Collisions.below;
        velocityDownLastFrame = velocity.y;
        // Knockback enters the persistent velocity once, then decays through SmoothDamp in x and
        // gravity in y.
        velocity += KnockBackVelocity;

        KnockBackVelocity = Vector2.zero;

        Move(velocity * Time.deltaTime);
    }


    /// <summary>
    /// The argument is one frame's displacement and shadows the field. Descent runs before the
    /// horizontal rays so a downhill move is already bent along the slope when walls are tested.
    /// </summary>
    public void Move(Vector2 velocity, bool standingOnPlatform = false) {
        UpdateRaycastOrigins();
        Collisions.Reset();

        Collisions.velocityOld = velocity;
        if (velocity.y < 0) {
            DescendSlope(ref velocity);
        }

        if (Math.Abs(velocity.x) > 0.00000001f) {
            HorizontalCollisions(ref velocity);
        }

        if (velocity.y != 0) {
            VerticalCollisions(ref velocity);
        }

        transform.Translate(velocity);

        if (standingOnPlatform) {
            Collisions.below = true;
        }
    }

    void HorizontalCollisions(ref Vector2 velocity) {
        float directionX = Mathf.Sign(velocity.x);
        // Under one skin width the ray is kept at two skins so a wall is still seen when barely
        // moving.
        float rayLength = Mathf.Abs(velocity.x) + skinWidth;

        if (Mathf.Abs(velocity.x) < skinWidth) {
            rayLength = 2 * skinWidth;
        }

        for (int i = 0; i < HorizontalRayCount; i++) {
            Vector2 rayOrigin = (directionX == -1) ? raycastOrigins.BottomLeft : raycastOrigins.BottomRight;
            rayOrigin += Vector2.up * (HorizontalRaySpacing * i);
            RaycastHit2D hit = Physics2D.Raycast(rayOrigin, Vector2.right * directionX, rayLength, playerBase.CollisionMask);

            Debug.DrawRay(rayOrigin, Vector2.right * directionX * rayLength, Color.red);

            if (hit) {
                if (hit.distance == 0) {
                    continue;
                }

                float slopeAngle = Vector2.Angle(hit.normal, Vector2.up);

                // Only the lowest ray starts a climb; on a new slope the gap to it is removed
                // before climbing and added back after, so the climb starts at the contact point.
                if (i == 0 && slopeAngle <= maxClimbAngle) {
                    if (Collisions.descendingSlope) {
                        Collisions.descendingSlope = false;
                        velocity = Collisions.velocityOld;
                    }

                    float distanceToSlopeStart = 0;
                    if (slopeAngle != Collisions.slopeAngleOld) {
                        distanceToSlopeStart = hit.distance - skinWidth;
                        velocity.x -= distanceToSlopeStart * directionX;
                    }

                    ClimbSlope(ref velocity, slopeAngle);
                    velocity.x += distanceToSlopeStart * directionX;
                }

                // Any hit the climb didn't take over clamps x a skin short and shortens the ray so
                // later rays accept only closer hits; while climbing y follows the slope, 30° with
                // x 0.1 giving y ≈ 0.058.
                if (!Collisions.climbingSlope || slopeAngle > maxClimbAngle) {
                    velocity.x = (hit.distance - skinWidth) * directionX;
                    rayLength = hit.distance;

                    if (Collisions.climbingSlope) {
                        velocity.y = Mathf.Tan(Collisions.slopeAngle * Mathf.Deg2Rad) * Mathf.Abs(velocity.x);
                    }

                    Collisions.left = directionX == -1;
                    Collisions.right = directionX == 1;
                }
            }
        }
    }

    /// <summary>
    /// Keeps the travel distance but lays it along the slope: 0.1 on 45° gives about 0.0707 in each
    /// axis. Leaves a higher y, as in a jump, alone, and marks grounded so jumps work on slopes.
    /// </summary>
    void ClimbSlope(ref Vector2 velocity, float slopeAngle) {
        float moveDistance = Mathf.Abs(velocity.x);
        float climbVelocityY = Mathf.Sin(slopeAngle * Mathf.Deg2Rad) * moveDistance;

        if (velocity.y <= climbVelocityY) {
            velocity.y = climbVelocityY;
            velocity.x = Mathf.Cos(slopeAngle * Mathf.Deg2Rad) * moveDistance * Mathf.Sign(velocity.x);
            Collisions.below = true;
            Collisions.climbingSlope = true;
            Collisions.slopeAngle = slopeAngle;
        }
    }

    /// <summary>
    /// Casts down from the trailing bottom corner without length limit, and bends the move along a
    /// slope only when it falls away in the travel direction and lies within tan(angle)·|x|, the
    /// drop over this step. Mathf.Sign(0) is 1, so with no x this only marks the body grounded, and
    /// only within a skin.
    /// </summary>
    void DescendSlope(ref Vector2 velocity) {
        float directionX = Mathf.Sign(velocity.x);
        Vector2 rayOrigin = (directionX == -1) ? raycastOrigins.BottomRight : raycastOrigins.BottomLeft;
        RaycastHit2D hit = Physics2D.Raycast(rayOrigin, -Vector2.up, Mathf.Infinity, playerBase.CollisionMask);

        if (hit) {
            float slopeAngle = Vector2.Angle(hit.normal, Vector2.up);
            if (slopeAngle != 0 && slopeAngle <= maxDescendAngle) {
                if (Mathf.Sign(hit.normal.x) == directionX) {
                    if (hit.distance - skinWidth <=
                        Mathf.Tan(slopeAngle * Mathf.Deg2Rad) * Mathf.Abs(velocity.x)) {
                        float moveDistance = Mathf.Abs(velocity.x);
                        float descendVelocityY = Mathf.Sin(slopeAngle * Mathf.Deg2Rad) * moveDistance;
                        velocity.x = Mathf.Cos(slopeAngle * Mathf.Deg2Rad) * moveDistance *
                                     Mathf.Sign(velocity.x);
                        velocity.y -= descendVelocityY;

                        Collisions.slopeAngle = slopeAngle;
                        Collisions.descendingSlope = true;
                        Collisions.below = true;
                    }
                }
            }
        }
    }

    void VerticalCollisions(ref Vector2 velocity) {
        float directionY = Mathf.Sign(velocity.y);
        float rayLength = Mathf.Abs(velocity.y) + skinWidth;

        for (int i = 0; i < VerticalRayCount; i++) {
            Vector2 rayOrigin = (directionY == -1) ? raycastOrigins.BottomLeft : raycastOrigins.TopLeft;
            rayOrigin += Vector2.right * (VerticalRaySpacing * i + velocity.x);

            RaycastHit2D hit = Physics2D.Raycast(rayOrigin, Vector2.up * directionY, rayLength, playerBase.CollisionMask);
            Debug.DrawRay(rayOrigin, Vector2.up * directionY * rayLength, Color.red);

            if (hit) {
                velocity.y = (hit.distance - skinWidth) * directionY;
                rayLength = hit.distance;

                // A ceiling while climbing pulls x back to the reduced height; tan of the signed
                // angle carries direction, so y 0.05 on 30° moving left gives x ≈ -0.087.
                if (Collisions.climbingSlope) {
                    velocity.x =
                        velocity.y / Mathf.Tan(Collisions.slopeAngle * Mathf.Deg2Rad * Mathf.Sign(velocity.x));
                }

                Collisions.above = directionY == 1;
                Collisions.below = directionY == -1;
            }
        }

        // A second ray from the new height catches a slope change within this step, clamping x to
        // reach it and recording its angle.
        if (Collisions.climbingSlope) {
            float directionX = Mathf.Sign(velocity.x);
            rayLength = Mathf.Abs(velocity.x) + skinWidth;
            Vector2 rayOrigin =
                ((directionX == -1) ? raycastOrigins.BottomLeft : raycastOrigins.BottomRight) +
                Vector2.up * velocity.y;
            RaycastHit2D hit = Physics2D.Raycast(rayOrigin, Vector2.right * directionX, rayLength, playerBase.CollisionMask);

            if (hit) {
                float slopeAngle = Vector2.Angle(hit.normal, Vector2.up);
                if (slopeAngle != Collisions.slopeAngle) {
                    velocity.x = (hit.distance - skinWidth) * directionX;
                    Collisions.slopeAngle = slopeAngle;
                }
            }
        }
    }

    /// <summary>
    /// Needs grounded, a Jump press and jumpCooldown elapsed since the last recorded jump: at 0.1,
    /// a press 0.05 s later is ignored.
    /// </summary>
    public void Jump(ref Vector3 velocity) {
        if (Collisions.below == false) return;
        if (Time.time - jumpCooldown < lastTimeJumped) return;

        if (control.GetButtonDown("Jump")) {
            lastTimeJumped = Time.time;
            playerBase.MyAnimator.SetTrigger("Jumping");
        }
    }

    public struct CollisionInfo {
        public bool above, below;
        public bool left, right;
        public bool climbingSlope;
        public bool descendingSlope;
        public float slopeAngle, slopeAngleOld;
        public Vector3 velocityOld;

        /// <summary>
        /// Keeps slopeAngle as slopeAngleOld so HorizontalCollisions can tell a new slope from the
        /// one being climbed; velocityOld is left for Move to overwrite.
        /// </summary>
        public void Reset() {
            above = below = false;
            left = right = false;
            climbingSlope = false;
            descendingSlope = false;

            slopeAngleOld = slopeAngle;
            slopeAngle = 0;
        }
    }
}
