/*
 * A stationary, damageable turret. Once StartAttacking is called, a Charge coroutine aims at the
 * player and fires while no Ground-tagged collider lies between them, pausing after every six
 * shots to recheck the player's distance against sightRange. Damage flashes the sprite red and
 * plays a hit sound. At zero health the turret stops firing, plays the death sound, makes its
 * child sprites transparent and has the parent TurretTrigger destroy the whole setup after the
 * death clip length.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Turret : MonoBehaviour, IDamageble
{
    [SerializeField] private float heath = 100;
    [SerializeField] private GameObject crosshairPrefab;
    [SerializeField] private GameObject bulletPrefab;
    [SerializeField] private Transform head;
    [SerializeField] private float testAngle;
    [SerializeField] private float sightRange = 7f;
    [SerializeField] private BoxCollider2D trigger;

    private float flashTime = 0.1f;
    [HideInInspector]
    public SpriteRenderer SpriteRenderer;
    [HideInInspector]
    public PlayerBase player;
    [HideInInspector]
    public bool WasAttacked;

    public bool charging;
    public AudioClip enemyDeadAudioClip;
    public AudioClip enemyHitAudioClip;
    bool dying;
    Quaternion _startingRotation;
    Vector3 _chargeTargetPos;
    [SerializeField] MultiChannelAudioSource multiChannelAudioSource;
    [SerializeField] private GameObject deathEffect;

    void Awake()
    {
        SpriteRenderer = GetComponentInChildren<SpriteRenderer>();
        // Reads the player found by GameManager instead of searching the scene itself.
        player = GameManager.PlayerInstance;
        _startingRotation = transform.rotation;
        StartCoroutine(MultiAudio());
    }

    IEnumerator MultiAudio()
    {
        multiChannelAudioSource = GetComponent<MultiChannelAudioSource>();
        while (!multiChannelAudioSource.Initialized)
        {
            yield return null;
        }
    }

    IEnumerator Charge()
    {
        int sequence = 0;
        // PlayerDistance starts at sightRange, so the first burst always runs. It is measured
        // again only after each six-shot sequence.
        float PlayerDistance = sightRange;
        while (charging)
        {
            // Clearing charging only ends the loop at its next check. This pass still waits and
            // may aim, but the !dying test blocks the shot.
            if (dying)
            {
                charging = false;
            }
            if (CheckBetween)
            {
                var playerTransform = player.transform;
                playerTransform.rotation = Quaternion.Euler(0, 0, 0);
                _chargeTargetPos = playerTransform.position;

                Vector3 dir = _chargeTargetPos - transform.position;
                // Atan2 gives the world angle to the player in degrees; for example, a player
                // straight above gives 90. The body is rotated by angle - 90 so its up axis points
                // at the player, while the bullet takes the full angle.
                float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
                transform.rotation = Quaternion.Euler(0, 0, 0);
                transform.Rotate(0, 0, angle - 90);

                yield return new WaitForSeconds(0.2f);
                if (!dying)
                {
                    Instantiate(bulletPrefab, head.position, Quaternion.Euler(new Vector3(0, 0, angle)));
                }
                sequence++;
            }

            yield return new WaitForSeconds(0.1f);
            // After six shots the turret waits an extra second. While the view stays clear, one
            // burst takes about six times 0.3 s plus 1 s.
            if (sequence >= 6)
            {
                yield return new WaitForSeconds(1f);
                PlayerDistance = Vector3.Distance(transform.position, player.transform.position);
                sequence = 0;
            }
            if (PlayerDistance > sightRange)
            {
                charging = false;
            }
        }
        transform.rotation = _startingRotation;
        yield return null;
    }

    bool CheckBetween
    {
        get
        {
            // The ray stops 0.1 short of the player's position. Any Ground-tagged hit on the way
            // blocks the shot, and hits on other colliders are ignored.
            float dist = Vector3.Distance(transform.position, player.transform.position) - 0.1f;
            var dir = player.transform.position - transform.position;
            var rayCasts = Physics2D.RaycastAll(transform.position, dir, dist);
            Debug.DrawLine(transform.position, transform.position - player.transform.position, Color.cyan);
            foreach (var item in rayCasts)
            {
                if (item.transform.CompareTag("Ground"))
                {
                    Debug.Log("Think");
                    return false;
                }
            }
            return true;
        }
    }

    public void StartAttacking()
    {
        charging = true;
        StartCoroutine(Charge());
    }

    public void Die()
    {
        StopCoroutine("Charge");
        // Charge checks this flag on every pass, and GetDamaged ignores further hits once it is
        // set.
        dying = true;
        if (deathEffect != null)
        {
            Destroy(Instantiate(deathEffect, transform.position, Quaternion.identity), 3f);
        }
        StartCoroutine(Colorless());
        multiChannelAudioSource.PlayOneShotAtSequence(enemyDeadAudioClip);
        GetComponent<CapsuleCollider2D>().enabled = false;
        // Expects the turret to be a child of an object with TurretTrigger. That object hides its
        // sprites and destroys itself, and this turret with it, after the death clip.
        transform.parent.GetComponent<TurretTrigger>().Die(enemyDeadAudioClip.length);
    }

    IEnumerator Colorless()
    {
        SpriteRenderer[] childSprites = GetComponentsInChildren<SpriteRenderer>();
        for (float time = 0f; time <= enemyDeadAudioClip.length; time += Time.deltaTime)
        {
            for (int i = 0; i < childSprites.Length; i++)
            {
                Color c = Color.white;
                c.a = 0f;
                childSprites[i].color = c;
            }
            yield return null;
        }
    }

    private IEnumerator Flash()
    {
        SpriteRenderer.color = Color.red;
        yield return new WaitForSeconds(flashTime);
        SpriteRenderer.color = Color.white;
    }

    public void GetDamaged(Transform damageSource, float damage, bool shouldStun = false, bool shouldKnockBack = false, Vector3 knockbackVector = default)
    {
        // Zero damage, or damage while dying, has no effect, not even the flash or the sound.
        if (Mathf.Approximately(damage, 0) || dying)
        {
            return;
        }
        WasAttacked = true;
        StartCoroutine(Flash());
        heath -= damage;
        multiChannelAudioSource.PlayOneShotAtSequence(enemyHitAudioClip);
        if (heath <= 0f && !dying)
        {
            Die();
        }
    }

    public float GetHealth()
    {
        return heath;
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.magenta;
        Gizmos.DrawLine(transform.position, transform.position + (Vector3.up * 2));
    }
}
