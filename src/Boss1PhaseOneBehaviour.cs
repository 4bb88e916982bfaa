using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Attached to Boss1. Its phase one logic.
/// </summary>
public class Boss1PhaseOneBehaviour : MonoBehaviour {

    [SerializeField] AudioClip _shieldHit;
    [SerializeField] float shootTime = 2f;
    [SerializeField] float bashTime = 2f;
    public AudioClip _shoot;
    public GameObject shieldParticle;
    [SerializeField] Transform grenadePrefab;
    [SerializeField] float chargeDamage;
    [SerializeField] float y;
    [SerializeField] float x;
    YieldInstruction fadeInstruction = new YieldInstruction();

    Boss1 boss;
    PlayerBase player;
    Smash smash;
    Vector3 targetPosition;
    bool charging;
    bool isSmashing;
    bool isWalking;
    bool playerInBashRadius;
    bool FacingRight;
    bool shooting;
    [SerializeField] bool jumping;
    float speed;
    float startY;
    float phaseTwoHealth;
    float shootTimer;
    float bashTimer;
    float defendTimer;

    void Awake() {
        boss = GetComponent<Boss1>();
        player = GameManager.PlayerInstance;
        smash = GetComponentInChildren<Smash>();
        // Phase one ends once health falls to 70% of its value at Awake, e.g. 100 at Awake
        // switches at 70.
        phaseTwoHealth = boss.GetHealth * 0.7f;
        speed = boss.MoveSpeed * 0.7f;
        startY = transform.position.y;
    }

    /// <summary>
    /// Starts all the coroutines for the phase.
    /// </summary>
    public void StartPhase() {
        StartCoroutine(PhaseOneMovement());
    }

    IEnumerator WaitToShoot() {
        shooting = true;
        yield return new WaitForSeconds(0.4f);
        shooting = false;
    }

    /// <summary>
    /// Searches for ground to walk until is close to the player, then kites the player until is close enough to shoot them.
    /// Only one hit with the shield bash, that knocks the player back a considerable distance.
    /// </summary>
    IEnumerator PhaseOneMovement() {
        while (Alive) {
            bool noGroundAhead = true;
            // Keeps facing the player. Forward is localScale.x * Vector3.left, so positive scale
            // faces left and every offset below is mirrored by the flip.
            if (transform.position.x > player.transform.position.x && FacingRight || transform.position.x < player.transform.position.x && !FacingRight) {
                TurnAround();
            }
            // Ray starts half a unit below centre and reaches 6 units forward. On a Ground hit a
            // walking boss stops, otherwise it steps backward, and the approach below is blocked.
            RaycastHit2D[] hits = Physics2D.RaycastAll(transform.position + new Vector3(0f, -0.5f), transform.localScale.x * Vector2.left, 6f);
            foreach (var hit in hits) {
                if (hit.transform.CompareTag("Ground") && !jumping) {
                    if (hit.distance <= 7.7f && isWalking) {
                        isWalking = false;
                        targetPosition = transform.position;
                    } else if (hit.distance < 7.5f) {
                        isWalking = true;
                        targetPosition = Vector3.MoveTowards(transform.position, transform.position + transform.localScale.x * Vector3.right, speed * Time.deltaTime);
                    }
                    noGroundAhead = false;
                }
            }
            // Within 6 units of the player the boss halts. Beyond that it walks forward only if no
            // Ground was ahead.
            if (Vector3.Distance(transform.position, player.transform.position) <= 6f && isWalking && !jumping) {
                isWalking = false;
                targetPosition = transform.position;
            }
            if (Vector3.Distance(transform.position, player.transform.position) >= 6f & noGroundAhead) {
                isWalking = true;
                targetPosition = Vector3.MoveTowards(transform.position, transform.position + transform.localScale.x * Vector3.left, speed * Time.deltaTime);
            }
            CheckIfInShootingRange();
            CheckIfInBashRadius();
            // During the 0.4 s shooting window the boss holds still, overriding every step chosen
            // above.
            if (shooting) {
                targetPosition = transform.position;
            }
            boss.MyAnimator.SetBool("Walking", isWalking);
            // The target position reaches the transform only here.
            transform.position = targetPosition;
            yield return null;
        }
    }

    bool Alive {
        get {
            if (boss.GetHealth <= phaseTwoHealth) {
                return false;
            } return true;
        }
    }

    /// <summary>
    /// Called by Animator.
    /// Fires one grenade that explodes when touches the floor or the player. Explosion damages enemies in the blast radius.
    /// </summary>
    void FireGrenade() {
        // Aim comes from the serialized x and y, with x mirrored by facing. For x = 1, y = 1 and
        // scale 1: atan2(1, -1) = 135°.
        float rotZ = Mathf.Atan2(y, -transform.localScale.x * x) * Mathf.Rad2Deg;
        boss.multiChannelAudioSource.PlayOneShotAtSequence(_shoot);
        Instantiate(grenadePrefab, transform.position + new Vector3(-transform.localScale.x * 0.7f, -0.1f), Quaternion.Euler(0f, 0f, rotZ));
        shootTimer = 0f;
    }

    /// <summary>
    /// If user is close enough, it will start shooting and casting the attack.
    /// It will stop walking.
    /// </summary>
    void CheckIfInShootingRange() {
        // Timer only runs while the player is 2 to 6.2 units away, and leaving that band resets
        // it. Once it reaches shootTime, Shoot is triggered every frame until FireGrenade zeroes
        // it.
        if (Vector3.Distance(transform.position, player.transform.position) <= 6.2f && Vector3.Distance(transform.position, player.transform.position) >= 2f) {
            shootTimer += Time.deltaTime;
        } else {
            shootTimer = 0f;
        }
        if (shootTimer >= shootTime) {
            StartCoroutine(WaitToShoot());
            boss.MyAnimator.SetTrigger("Shoot");
        }
    }

    /// <summary>
    /// If bash time is met, the bash attack will happen.
    /// </summary>
    void CheckIfInBashRadius() {
        // Bash box spans 0.35 to 3.7 in front of the boss whichever way it faces, within ±1.25 in y.
        if ((player.transform.position.x - transform.position.x) * transform.localScale.x < -1.2f + 0.85f
            && (player.transform.position.x - transform.position.x) * transform.localScale.x > -1.2f - 2.5f
            && player.transform.position.y < transform.position.y + 1.25f && player.transform.position.y > transform.position.y - 1.25f) {
            bashTimer += Time.deltaTime;
            playerInBashRadius = true;
        } else {
            bashTimer = 0f;
            playerInBashRadius = false;
        }
        // The player must stay inside for more than bashTime without a break. Resetting here gives
        // one bash per bashTime of contact.
        if (bashTimer > bashTime) {
            boss.MyAnimator.SetTrigger("Bash");
            bashTimer = 0f;
        }
    }

    /// <summary>
    /// Called by Animator.
    /// If the player is in front, inside the hitbox, it will be damaged and knocked back.
    /// </summary>
    void ShieldBash() {
        Destroy(Instantiate(shieldParticle, new Vector3(smash.transform.position.x, smash.transform.position.y - 0.5f), smash.transform.rotation), 2f);
        // Same box rechecked on the animation frame, so a player who left after the trigger is not
        // hit.
        if ((player.transform.position.x - transform.position.x) * transform.localScale.x < -1.2f + 0.85f
            && (player.transform.position.x - transform.position.x) * transform.localScale.x > -1.2f - 2.5f
            && player.transform.position.y < transform.position.y + 1.25f && player.transform.position.y > transform.position.y - 1.25f) {
            boss.multiChannelAudioSource.PlayOneShotAtSequence(_shieldHit);
            // Knockback moves the player at most speed * 3 units toward a point 4 ahead and 2 up
            // (offset length ≈ 4.47).
            player.transform.position = Vector3.MoveTowards(player.transform.position, player.transform.position + new Vector3(-transform.localScale.x * 4f, 2f), speed * 3f);
            player.GetComponent<IDamageble>().GetDamaged(transform, chargeDamage);
        }
    }

    void TurnAround() {
        FacingRight = !FacingRight;
        transform.localScale = new Vector3(-(transform.localScale.x), transform.localScale.y, transform.localScale.z);
    }
}
