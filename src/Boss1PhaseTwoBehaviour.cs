/*
 * Runs the boss's final phase as a per-frame loop. The boss faces the player and walks toward them
 * until it is within 7.7 units, then starts Smashing. Smashing triggers the Slam animation and
 * waits until StartCharge is raised (SmashEffect sets it when its wave is blocked by Ground), and
 * Charge then dashes horizontally until it hits a wall and returns to startY. The charging and
 * isSmashing flags keep the movement loop and the two attack coroutines from overlapping. When
 * health reaches zero, the attacks are stopped and boss.Die is called.
 */
using Cinemachine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Attached to Boss1. Its phase two logic.
/// </summary>
public class Boss1PhaseTwoBehaviour : MonoBehaviour {

    /// <summary>
    /// One-shot clips played through the boss's multi-channel audio source at each stage of the
    /// attacks.
    /// </summary>
    [SerializeField] AudioClip chargeUp, chargeSound, wallInpact, shockInpact;
    [SerializeField] float chargeDamage;
    YieldInstruction fadeInstruction = new YieldInstruction();

    Boss1 boss;
    PlayerBase player;
    Smash smash;
    Vector3 lastPosition;
    CinemachineBasicMultiChannelPerlin noise;
    bool charging;
    bool dashing;
    bool isSmashing;
    bool FacingRight;
    float speed;
    /// <summary>
    /// Resting height captured in Awake. The movement loop pins y to it, and the charge descends
    /// back to it.
    /// </summary>
    public float startY;

    /// <summary>
    /// Set when the ground wave can't roll any further; lets the charge attack start.
    /// </summary>
    public bool StartCharge;

    private void Awake() {
        // The Perlin noise of the first virtual camera found, used by ShakyShake for the smash
        // shake.
        noise = FindObjectOfType<CinemachineVirtualCamera>().GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
        boss = GetComponent<Boss1>();
        player = GameManager.PlayerInstance;
        smash = GetComponentInChildren<Smash>();
        StartCharge = false;
        startY = transform.position.y; 
    }

    /// <summary>
    /// Starts all the coroutines for the phase.
    /// </summary>
    public void StartPhase() {
        // Base speed for walking and for the charge multipliers. For example, MoveSpeed 3 gives 6.
        speed = 2f * boss.MoveSpeed;
        StartCoroutine(PhaseTwoMovement());
    }

    /// <summary>
    /// Collision for the charge attack.
    /// </summary>
    private void OnCollisionEnter2D(Collision2D collision) {
        // Only hurts while dashing is set, from the end of the charge-up until the wall hit.
        if (collision.transform.CompareTag("Player") && dashing) {
            // This local shadows the player field and refers to whatever Player-tagged object was
            // hit.
            GameObject player = collision.transform.gameObject;
            if (player.GetComponent<IDamageble>() != null) {
                // Knockback is a single MoveTowards step of up to speed*3 toward an offset of 4 in
                // x and 2 up.
                player.transform.position = Vector3.MoveTowards(player.transform.position, player.transform.position + new Vector3(transform.localScale.x * 4f, 2f), speed * 3f);
                player.GetComponent<IDamageble>().GetDamaged(transform, chargeDamage);
            }
        }
    }

    /// <summary>
    /// Two attacks, triggered when the player gets close to the boss.
    /// One is a ground wave that rolls along the floor in the boss's facing direction.
    /// The other is a charge that runs along the X axis until it hits a wall, then comes back down to its starting height. It hits players that are in the way.
    /// </summary>
    IEnumerator PhaseTwoMovement() {
        // A negative x scale means facing right, matching TurnAround, which flips both together.
        if (transform.localScale.x < 0) {
            FacingRight = true;
        }
        bool tooClose = false;
        lastPosition = transform.position;
        while (Alive) {
            if (!charging) {
                if (transform.position.x > player.transform.position.x && FacingRight || transform.position.x < player.transform.position.x && !FacingRight) {
                    TurnAround();
                }
            }
            // lastPosition is frozen when the player first comes within 7.7, so the boss holds
            // that spot while tooClose.
            if (tooClose == false && Vector3.Distance(transform.position, player.transform.position) <= 7.7f) {
                tooClose = true;
                lastPosition = transform.position;
            }
            if (Vector3.Distance(transform.position, player.transform.position) > 7.7f) {
                tooClose = false;
                if (!charging) {
                    // An offset of -2*scale.x points toward the player when facing right (negative
                    // scale), with a step of speed*deltaTime.
                    lastPosition = Vector3.MoveTowards(transform.position, transform.position + new Vector3(transform.localScale.x * -2f, 0f), speed * Time.deltaTime);
                }
            }
            // Keeps walking on the resting height whatever y the charge left.
            lastPosition.y = startY;
            if (!charging) {
                transform.position = lastPosition;
                boss.MyAnimator.SetBool("Walking", !tooClose);
            } else {
                boss.MyAnimator.SetBool("Walking", false);
            }
            // Started by name so that the string-based StopCoroutine after the loop can end it.
            // Clearing tooClose lets the next frame recapture lastPosition.
            if (tooClose == true && isSmashing == false && charging == false && Alive) {
                StartCoroutine("Smashing");
                tooClose = false;
            }
            yield return null;
        }
        // Health reached zero, so stop both attacks, drop to the resting height and hand over to
        // boss.Die.
        StopCoroutine("Smashing");
        StopCoroutine("Charge");
        transform.position = new Vector3(transform.position.x, startY);
        boss.Die();
    }

    IEnumerator Charge() {
        SpriteRenderer image = GetComponent<SpriteRenderer>();
        Color c = image.color;
        boss.MyAnimator.SetTrigger("ChargeUp");
        boss.multiChannelAudioSource.PlayOneShotAtSequence(chargeUp);
        float elapsedTime = 0f;
        // Fades green and blue from 1 to 0 over one second, keeping red and alpha, so the sprite
        // reddens. At 0.5 s both are 0.5.
        while (elapsedTime < 1f) {
            yield return fadeInstruction;
            elapsedTime += Time.deltaTime;
            c.b = 1f - Mathf.Clamp01(elapsedTime);
            c.g = 1f - Mathf.Clamp01(elapsedTime);
            image.color = c;
        }
        yield return null;
        boss.multiChannelAudioSource.PlayOneShotAtSequence(chargeSound);
        // From here OnCollisionEnter2D damages the player on contact.
        bool act = dashing = true;
        yield return null;
        while (act) {
            RaycastHit2D[] hits;
            if (FacingRight) {
                // A 2-unit ray from half a unit below centre in the dash direction. Any Ground hit
                // ends the dash.
                hits = Physics2D.RaycastAll(transform.position + new Vector3(0f, -0.5f), new Vector3(1f, 0f), 2f);
                // Dash speed is speed*6 per second, so 36 units/s when speed is 6.
                transform.position = Vector3.MoveTowards(transform.position, transform.position + Vector3.right, speed * 6f * Time.deltaTime);
            } else {
                transform.position = Vector3.MoveTowards(transform.position, transform.position + Vector3.left, speed * 6f * Time.deltaTime);
                hits = Physics2D.RaycastAll(transform.position + new Vector3(0f, -0.5f), new Vector3(-1f, 0f), 2f);
            }
            foreach (var hit in hits) {
                if (hit.transform.CompareTag("Ground")) {
                    act = dashing = false;
                    boss.multiChannelAudioSource.PlayOneShotAtSequence(wallInpact);
                }
            }
            yield return null;
        }
        // One jump-back step of up to speed*2 toward (2*scale.x, 2). Facing right, scale.x is
        // negative, so this moves left and up, away from the wall.
        transform.position = Vector3.MoveTowards(transform.position, transform.position + new Vector3(transform.localScale.x * 2f, 2f), speed * 2f);
        yield return null;
        elapsedTime = 0f;
        // Turns to face back after the wall hit.
        TurnAround();
        lastPosition = new Vector3(transform.position.x, startY);
        // MoveTowards lands exactly on the target once it is within one step, so this exact
        // comparison ends.
        while (transform.position.y != startY) {
            transform.position = Vector3.MoveTowards(transform.position, lastPosition, speed * 2f * Time.deltaTime);
            yield return null;
        }
        boss.MyAnimator.SetTrigger("ChargeDown");
        // Restores green and blue over 0.5 s, reaching 0.5 at 0.25 s.
        while (elapsedTime < 0.5f) {
            yield return fadeInstruction;
            elapsedTime += Time.deltaTime;
            c.g = Mathf.Clamp01(elapsedTime / 0.5f);
            c.b = Mathf.Clamp01(elapsedTime / 0.5f);
            image.color = c;
        }
        transform.position = lastPosition;
        // Clearing charging hands movement and facing back to the main loop.
        charging = false;
        yield return null;
    }

    IEnumerator Smashing() {
        // Speed goes ×0.25 for the slam, then ×2 and ×2 again, ending where it began: 6 → 1.5 → 3
        // → 6.
        speed = 0.25f * speed;
        isSmashing = true;
        boss.MyAnimator.SetTrigger("Slam");
        yield return new WaitForSeconds(0.7f);
        boss.multiChannelAudioSource.PlayOneShotAtSequence(shockInpact);
        yield return new WaitForSeconds(1f);
        speed = 2f * speed;
        // Waits for the rolling wave to be blocked, checking for a bash each frame meanwhile.
        while (!StartCharge) {
            CheckIfInBashRadius();
            yield return null;
        }
        charging = true;
        isSmashing = false;
        // Reset so the next smash waits for its own wave.
        StartCharge = false;
        speed = 2f * speed;
        if (Alive) {
            // Started by name so the string-based StopCoroutine at death can end it.
            StartCoroutine("Charge");
        }
    }

    IEnumerator ShakyShake() {
        // Sets the camera noise frequency to 100 for 1.5 s, then 0.
        noise.m_FrequencyGain = 100;
        yield return new WaitForSeconds(1.5f);
        noise.m_FrequencyGain = 0;
        yield return null;
    }

    bool Alive {
        get {
            // Phase two lasts until the boss's health is zero.
            if (boss.GetHealth <= 0) {
                return false;
            }
            return true;
        }
    }

    private bool playerInBashRadius;
    private float bashTimer;

    void CheckIfInBashRadius() {
        // Shorter box than phase one: 0.35 to 2.7 in front of the boss whichever way it faces,
        // within ±1.25 in y. More than 0.9 s inside triggers Bash2.
        if ((player.transform.position.x - transform.position.x) * transform.localScale.x < -1.2f + 0.85f
            && (player.transform.position.x - transform.position.x) * transform.localScale.x > -1.2f - 1.5f
            && player.transform.position.y < transform.position.y + 1.25f && player.transform.position.y > transform.position.y - 1.25f) {
            // The timer grows only while the player stays inside the box. Leaving resets it, and
            // each Bash2 trigger starts it over.
            bashTimer += Time.deltaTime;
            playerInBashRadius = true;
        } else {
            bashTimer = 0f;
            playerInBashRadius = false;
        }
        if (bashTimer > 0.9f) {
            boss.MyAnimator.SetTrigger("Bash2");
            bashTimer = 0f;
        }
    }

    void CreateSmashWave() {
        StartCoroutine(ShakyShake());
        // Asks the child Smash to spawn the first wave in the facing direction.
        smash.StartSmashing(FacingRight);
    }

    void TurnAround() {
        FacingRight = !FacingRight;
        transform.localScale = new Vector3(-(transform.localScale.x), transform.localScale.y, transform.localScale.z);
    }
}
