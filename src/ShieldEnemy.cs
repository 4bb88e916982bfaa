/*
 * A ground enemy carrying a shield that walks forward, turns at walls and ledges, and faces the
 * player when it has a clear line of sight. Update runs AI and then syncs the walking animation.
 * AI refreshes sight and line-of-sight flags, then either starts a delayed turn or runs the ledge
 * check, the bash check and the walk step, in that order. Blockable hits striking the shield side
 * are absorbed; other hits cost health. A player standing in front long enough triggers a bash
 * animation, and ShieldBash applies the damage and knockback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MultiChannelAudioSource))]
public class ShieldEnemy : WalkingController , IDamageble
{
    [Header("Enemy Settings")]

    [SerializeField] float health = 100;
    [SerializeField] float MoveSpeed;
    /// <summary>
    /// Seconds the player must stay inside the bash box before the bash animation triggers.
    /// </summary>
    [SerializeField] float timeToBash = 1;
    [SerializeField] float bashDamage = 10;
    
    /// <summary>
    /// Pause in seconds before the enemy flips to face the player.
    /// </summary>
    [SerializeField] float TurnAroundTime = 2;
    [SerializeField] float SightRange = 5;
    [SerializeField] float KnockBackForce = 20;


    SpriteRenderer MySpriteRenderer;
    Animator MyAnimator;
    PlayerBase player;
    MultiChannelAudioSource multiChannelAudioSource;
    /// <summary>
    /// Recomputed on every read, so each call sees the player's current position.
    /// </summary>
    public float PlayerDistance { get { return Vector3.Distance(transform.position, player.transform.position); } }




    [Space]
    [Header("Effects")]

    [SerializeField]  GameObject deathEffect;

    [SerializeField] AudioClip enemyDeadAudioClip;
    [SerializeField] AudioClip enemyHitAudioClip;
    [SerializeField] AudioClip enemyDinkAudioClip;

    bool isGrounded;
    Vector3 dirTowardPlayer;
    bool playerNotObstructed;
    bool alreadyTurning;
    bool isWalking;
    Vector3 movementVelocity;
    bool isDead;

    /// <summary>
    /// Ray lengths for the forward wall check, the under-body ground check and the ledge check one
    /// unit ahead.
    /// </summary>
    float WallDistanceDetection = 1.3f;
    float GroundDistanceDetection = 1f;
    float StepDistanceDetection = 1.5f;

    float bashTimer;
    bool playerInBashRadius;

    private void Start()
    {
        MySpriteRenderer = GetComponent<SpriteRenderer>();
        multiChannelAudioSource = GetComponent<MultiChannelAudioSource>();
        MyAnimator = GetComponent<Animator>();
        player = GameManager.PlayerInstance;
        // Negated so that positive localScale.x, whose rays point left, walks toward -x in Walk.
        MoveSpeed = -MoveSpeed;
    }

    private void Update()
    {
        // Cleared each frame; only a successful Walk sets it again, so the animator sees walking
        // only on frames that moved.
        isWalking = false;
        AI();
        UpdateAnimation();
    }

    void UpdateAnimation()
    {
        MyAnimator.SetBool("isWalking", isWalking);
    }


    bool PlayerIsInSightRange;
    void AI()
    {
        // Vector from the player to a point one unit above this enemy: positive x means the player
        // is to the left.
        dirTowardPlayer = (transform.position - Vector3.down - player.transform.position).normalized;
        CheckIfPlayerIsInSightRange();
        if (PlayerIsInSightRange)
        {
            IfPlayerNotObstructed();
            if (playerNotObstructed)
            {
                if (dirTowardPlayer.x > 0)
                {
                    // Positive scale faces left, so a player to the left with negative scale needs
                    // a turn; alreadyTurning stops the turn from restarting every frame.
                    if (transform.localScale.x < 0 && !alreadyTurning)
                    {
                        alreadyTurning = true;                        
                        StartCoroutine(TurnTowardPlayer());
                    }
                    else if (transform.localScale.x > 0)
                    {
                        DetectWallsAndGround();
                        CheckIfInBashRadius();
                        Walk();
                    }

                }
                else
                {
                    if (transform.localScale.x > 0 && !alreadyTurning)
                    {
                        alreadyTurning = true;
                        StartCoroutine(TurnTowardPlayer());
                    }
                    else if (transform.localScale.x < 0)
                    {
                        DetectWallsAndGround();
                        CheckIfInBashRadius();
                        Walk();
                    }
                }
            }
            else
            {
                DetectWallsAndGround();
                CheckIfInBashRadius();
                Walk();
            }
            
        }
        else
        {
            playerNotObstructed = false;
            DetectWallsAndGround();
            CheckIfInBashRadius();
            Walk();
        }
    }


    /// <summary>
    /// Waits TurnAroundTime, then faces whichever side the player is on at that moment, not when
    /// the turn began.
    /// </summary>
    IEnumerator TurnTowardPlayer()
    {
        MyAnimator.SetBool("isWalking", false);
        yield return new WaitForSeconds(TurnAroundTime);

        int scalar = 1;
        if(dirTowardPlayer.x < 0)
        {
            scalar = -1;
        }

        transform.localScale = new Vector3(scalar, 1);
        alreadyTurning = false;
    }
    


    void IfPlayerNotObstructed()
    {
        // With y above 0.5 the player is well below this enemy and is treated as not visible.
        if (dirTowardPlayer.y > 0.5f)
        {
            playerNotObstructed = false;
            return;
        }

        LayerMask mask = LayerMask.GetMask(new string[] { "Player", "Ground" });
        RaycastHit2D[] hit = Physics2D.RaycastAll(transform.position, player.transform.position - transform.position, PlayerDistance, mask);
        
        
        // Visible only when the ray, masked to Player and Ground, hits exactly one collider and
        // that collider is the player.
        if (hit.Length == 1 && hit[0].transform == player.transform)
        {
            playerNotObstructed = true;
        }
        else
        {
            playerNotObstructed = false;
        }
    }


    void Walk()
    {
        if (isDead)
        {
            return;
        }
        // Stands still when airborne or while the player is in bash range, leaving isWalking
        // false.
        if (!isGrounded || playerInBashRadius)
        {
            return;
        }

        if (transform.localScale.x > 0)
        {
            movementVelocity = new Vector2(MoveSpeed, 0);
        }
        else
        {
            movementVelocity = new Vector2(-MoveSpeed, 0);
        }
        
        Move(movementVelocity * Time.deltaTime,false);
        isWalking = true;
    }

    public void ApplyHealthChange(float damage)
    {
        if (isDead)
        {
            return;
        }
        StartCoroutine(Flash());
        health -= damage;
        if (health <= 0)
        {
            Die();
        }
    }

    public IEnumerator Flash()
    {
        MySpriteRenderer.color = Color.red;
        yield return new WaitForSeconds(0.1f);
        MySpriteRenderer.color = Color.white;
    }

    /// <summary>
    /// Disables the collider at once and fades the sprite, then destroys the object after the death
    /// clip so the sound finishes, or at once if no clip is set.
    /// </summary>
    public virtual void Die()
    {
        isDead = true;
        MyBoxCollider.enabled = false;
        StartCoroutine(Colorless());
        if (deathEffect != null)
        {
            Destroy(Instantiate(deathEffect, transform.position, Quaternion.identity), 3f);
        }

        if(enemyDeadAudioClip != null)
        {
            multiChannelAudioSource.PlayOneShotAtSequence(enemyDeadAudioClip);
            Destroy(gameObject, enemyDeadAudioClip.length);
        }
        else
        {
            Destroy(gameObject);
        }

    }


    
    public void CheckIfPlayerIsInSightRange()
    {
        if (PlayerDistance > SightRange)
        {
            PlayerIsInSightRange =  false;
        }
        else
        {
            PlayerIsInSightRange = true;
        }
    }

    IEnumerator Colorless()
    {
        if (enemyDeadAudioClip == null)
        {
            yield break;
        }
        for (float time = 0; time <= enemyDeadAudioClip.length; time += Time.deltaTime)
        {
            Color color = Color.white;
            color.a = 0;
            MySpriteRenderer.color = color;
            yield return null;
        }
    }

    /// <summary>
    /// Casts a forward wall ray, a ground ray and a ledge ray one unit ahead. A hit wall or a
    /// missing floor ahead flips the facing. When not grounded it returns before the ledge ray, and
    /// with the player in view it keeps its facing to stay on the player.
    /// </summary>
    void DetectWallsAndGround()
    {
        LayerMask mask = LayerMask.GetMask(new string[] { "Ground" });
        bool turnAround = false;
        RaycastHit2D hit = Physics2D.Raycast(transform.position, Vector2.left * transform.localScale.x, WallDistanceDetection, mask);
        Debug.DrawRay(transform.position, Vector2.left * WallDistanceDetection * transform.localScale.x, Color.red);
        if (hit.collider != null)
        {
            turnAround = true;
        }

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

        if (!isGrounded)
        {
            return;
        }
        
        hit = Physics2D.Raycast(transform.position + Vector3.left * transform.localScale.x, Vector2.down, StepDistanceDetection, mask);
        Debug.DrawRay(transform.position + Vector3.left*transform.localScale.x, Vector2.down * StepDistanceDetection, Color.red);
        if (hit.collider == null)
        {
            turnAround = true;
        }

        if (playerNotObstructed)
        {
            return;
        }


        if (turnAround)
        {
            transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
        }



    }
    
    public void GetDamaged(Transform damageSource, float damage, bool shouldStun = false, bool shouldKnockBack = false, Vector3 knockbackVector = default)
    {
        // A blockable source inside the shield box in front of the body is absorbed: only a sound
        // plays and no health is lost. The box spans 0.15 to 1.05 units ahead whichever way the
        // body faces, and ±1.25 vertically.
        if (damageSource.GetComponent<IBlockable>() != null  &&

        (damageSource.transform.position.x - transform.position.x) * transform.localScale.x > -0.7f - 0.35f &&
        (damageSource.transform.position.x - transform.position.x) * transform.localScale.x < -0.7f + 0.55f &&
        damageSource.transform.position.y < transform.position.y + 1.25f &&
        damageSource.transform.position.y > transform.position.y - 1.25f)
        {
            if (enemyDinkAudioClip != null)
            {
                multiChannelAudioSource.PlayOneShotAtSequence(enemyDinkAudioClip);
            }
            return;
        }
        else
        {
            if (enemyHitAudioClip != null)
            {
                multiChannelAudioSource.PlayOneShotAtSequence(enemyHitAudioClip);
            }
            ApplyHealthChange(damage);
        }

    }

    public float GetHealth()
    {
        return health;
    }

    /// <summary>
    /// Bash box: centred 0.8 units ahead with a 0.85 half-width, so it covers -0.05 to 1.65 units
    /// in front, and ±1.25 vertically. The timer grows while the player stays inside and resets on
    /// leaving. Example: timeToBash 1 at 60 fps triggers after about 61 frames.
    /// </summary>
    void CheckIfInBashRadius()
    {
        if (isDead)
        {
            return;
        }
        if(player.transform.position.x > transform.position.x + transform.localScale.x * -0.8f - 0.85f &&
        player.transform.position.x < transform.position.x + transform.localScale.x * -0.8f + 0.85f &&
        player.transform.position.y < transform.position.y + 1.25f &&
        player.transform.position.y > transform.position.y - 1.25f)
        {
            bashTimer += Time.deltaTime;
            playerInBashRadius = true;
            isWalking = false;
        }
        else
        {
            bashTimer = 0;
            playerInBashRadius = false;
        }

        if(bashTimer> timeToBash)
        {
            MyAnimator.SetTrigger("bash");
            bashTimer = 0;
        }
    }

    /// <summary>
    /// Rechecks the bash box, then knocks the player back along the facing direction and upward:
    /// scale 1 with force 20 gives (-20, 10, 0).
    /// </summary>
    void ShieldBash()
    {
        if (player.transform.position.x > transform.position.x + transform.localScale.x * -0.8f - 0.85f &&
        player.transform.position.x < transform.position.x + transform.localScale.x * -0.8f + 0.85f &&
        player.transform.position.y < transform.position.y + 1.25f &&
        player.transform.position.y > transform.position.y - 1.25f)
        {
            player.GetComponent<PlayerBase>().ApplyKnockback(new Vector3(-transform.localScale.x, 0.5f, 0) * KnockBackForce);      
            player.GetDamaged(transform, bashDamage);
        }
                
    }
    


    private void OnDrawGizmosSelected()
    {
        if (bashTimer > 0)
        {
            Gizmos.color = new Color(0, 1, 0, 0.5f);
        }
        else
        {
            Gizmos.color = new Color(1, 0, 0, 0.5f);
        }
        // Draws the bash box, green while the bash timer is running; the next cube draws the
        // shield box.
        Gizmos.DrawCube(transform.position + new Vector3(-0.8f,0,0) * transform.localScale.x, new Vector3(1.7f, 2.5f));

        Gizmos.color = new Color(200, 50, 50, 0.5f);
        Gizmos.DrawCube(transform.position + new Vector3(-0.7f, 0, 0) * transform.localScale.x, new Vector3(0.9f, 2));

        Gizmos.color = new Color(0, 255, 0, 0.3f);
        Gizmos.DrawWireSphere(transform.position, SightRange);
    }



}
