/*
 * A flying enemy that patrols between two waypoints until the player comes within sight range with
 * no "Ground"-tagged object in between, then flies toward the player. Within charge distance it
 * locks onto the player's position, marks it with a crosshair, waits, and dives there to explode.
 * A per-frame coroutine runs CheckCharge, which moves between patrol, chase, return-to-start and
 * dive using shared flags (looping, returning, charging, chargedUp). Losing all health makes it
 * drop straight down and blow up on contact with ground, player or enemy. Setting dropping ends
 * the per-frame loop, so every behaviour after death runs through Drop or DestroyFlyEnemy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FlyEnemy : MonoBehaviour , IDamageble
{
    [SerializeField] float health = 100;
    public float MoveSpeed = 3;
    public float SightRange = 5;
    [SerializeField] float chargeDistance = 2;
    [SerializeField] float chargeUpTime = 1;
    /// <summary>
    /// Radius for the player-only blast in Explode and for the area blast in Boom.
    /// </summary>
    [SerializeField] float blastRadius = 0.7f;
    [SerializeField] float blastDamage = 40f;
    
    /// <summary>
    /// Ping-pong direction through globalWaypoints: true walks the index up, false walks it down.
    /// </summary>
    bool PingPongDirForward = true;

    public AudioClip enemyDeadAudioClip;
    public AudioClip enemyHitAudioClip;
    
    

    
    public GameObject deathEffect;
 
    [SerializeField] public MultiChannelAudioSource multiChannelAudioSource;
    
    [SerializeField] GameObject crosshairPrefab;
    [SerializeField] GameObject explosionPrefab;
    [SerializeField] public AudioClip explosionAudioClip;
    [SerializeField] LayerMask affectedLayers;
    
    /// <summary>
    /// Damage Boom deals to every IDamageble it overlaps; Explode's player-only blast uses
    /// blastDamage instead.
    /// </summary>
    public float ExplosionDamage;
    bool dropping;
    /// <summary>
    /// Set by StartPatrol; when true, the dive ends in the area blast (Boom) rather than the
    /// player-only blast.
    /// </summary>
    bool damageEveryone;

    /// <summary>
    /// Guards both Explode and Boom, so a blast resolves at most once even though the dive check
    /// runs every frame.
    /// </summary>
    bool damaging;
    bool charging;
    bool chargedUp;
    bool returning;
    bool looping;
    bool firstLoop;
    int _nextTargetIndex;
    /// <summary>
    /// Patrol timing: CheckIdle works out the fraction of the current leg covered as (Time.time -
    /// startTime) * MoveSpeed / journeyLength.
    /// </summary>
    public float startTime = 0;
    public float journeyLength = 0;
    public Vector3[] Waypoints;
    /// <summary>
    /// World-space waypoints, fixed once in StartPatrol, so later movement does not shift the
    /// patrol route.
    /// </summary>
    Vector3[] globalWaypoints;
    Vector3 _nextTarget;
    Vector3 _thisTarget;
    /// <summary>
    /// Cached by CheckIfPlayerIsInSightRange each frame and read by the charge-range check and by
    /// Explode.
    /// </summary>
    float PlayerDistance;
    SpriteRenderer MySpriteRenderer;

    bool PlayerIsInSightRange;

    [HideInInspector]
    public Animator MyAnimator;
    PlayerBase player;
    Vector3 _startingPos;
    Vector3 _chargeTargetPos;

    void Awake()
    {   
        MySpriteRenderer = GetComponentInChildren<SpriteRenderer>();
        player = GameManager.PlayerInstance;
        MyAnimator = GetComponent<Animator>();
        // Point to fly back to when the player is lost; CheckCharge moves it to wherever the
        // patrol was interrupted.
        _startingPos = transform.position;
        if (Waypoints.Length != 0)
        {
            StartPatrol(Waypoints[0], Waypoints[1]);
        }
        
        // Drives all live behaviour; Die stops it with StopAllCoroutines and DestroyFlyEnemy ends
        // it through the dropping flag.
        StartCoroutine(TrackEnemy());
    }

    IEnumerator TrackEnemy()
    {
        while (!dropping)
        {
            // Step is recomputed every frame, so movement stays at MoveSpeed units per second
            // whatever the frame rate.
            var step = MoveSpeed * Time.deltaTime;
            CheckCharge(step);
            yield return null;
        }
        yield return null;
    }

    /// <summary>
    /// Flies back to _startingPos while returning. Once there, it switches to patrol and restarts
    /// the leg timing toward the current _nextTarget.
    /// </summary>
    void ReturnToOriginal(float step)
    {
        if (transform.position != _startingPos && returning)
        {
            transform.position = Vector3.MoveTowards(transform.position, _startingPos, step);
        }
        else
        {
            returning = false;
            looping = true;
            startTime = Time.time;
            journeyLength = Vector3.Distance(transform.position, _nextTarget);
        }
    }

    /// <summary>
    /// Translates along the current leg at MoveSpeed and picks the next waypoint by elapsed time
    /// rather than by position. Example: journeyLength 6 and MoveSpeed 3 switch legs after about 2
    /// seconds.
    /// </summary>
    void CheckIdle()
    {
        
        var distCovered = (Time.time - startTime) * MoveSpeed;
        var fracJourney = distCovered / journeyLength;
        var moveDirection = (_nextTarget - _thisTarget).normalized * MoveSpeed * Time.deltaTime;
        transform.Translate(moveDirection);
        if (fracJourney > 0.9999f)
        {
            FindNextTarget();
        }
    }

    /// <summary>
    /// Runs one frame of behaviour: refresh sight, then chase or return, then start a charge, then
    /// patrol, then dive once charged up.
    /// </summary>
    void CheckCharge(float step)
    {
        if (dropping)
        {
            return;
        }
        CheckIfPlayerIsInSightRange();
        var check = CheckBetween;
        if (looping && PlayerIsInSightRange)
        {
            // Re-anchors the return point to where the patrol was interrupted, so losing the
            // player returns it there rather than to the spawn point.
            _startingPos = transform.position;
        }
        
        if (PlayerIsInSightRange & check && !charging)
        {
            
            looping = returning = false;
            transform.position = Vector3.MoveTowards(transform.position, player.transform.position, step);
            // Charge sets charging before its first yield, so the !charging check below skips the
            // second start in the same frame.
            CheckIfPlayerInRangeOfCharge();
        }
        else if (!PlayerIsInSightRange && !looping)
        {
            returning = true;
            ReturnToOriginal(step);
        }

        if (!charging)
        {
            CheckIfPlayerInRangeOfCharge();
        }

        if (looping && Waypoints.Length != 0)
        {
            CheckIdle();
        }
        // After the charge-up, dives at five times normal speed to the locked position and
        // explodes within 0.1 units of it.
        if (!chargedUp) return;
            transform.position = Vector3.MoveTowards(transform.position, _chargeTargetPos, step * 5f);
            if(Vector3.Distance(_chargeTargetPos, transform.position) < 0.1f)
            {
                Explode();
            }
        
    }

    
    
    /// <summary>
    /// Ends the dive. In area mode it defers to Boom; otherwise it damages only the player, and
    /// only if the player's last measured distance is inside blastRadius. The object is destroyed
    /// after the explosion clip so the sound finishes.
    /// </summary>
    void Explode()
    {
        if (damageEveryone)
        {
            Boom();
            return;
        }

        if (!damaging)
        {
            if (PlayerDistance < blastRadius)
            {
                player.ApplyHealthChange(-blastDamage);
            }
            damaging = true;
            Instantiate(explosionPrefab, transform.position, Quaternion.identity);
            StartCoroutine(Colorless());
            multiChannelAudioSource.PlayOneShotAtSequence(explosionAudioClip);
            
            Destroy(crosshairInstance);
            Destroy(gameObject, explosionAudioClip.length);
        }
    }

    /// <summary>
    /// Makes the sprite fully transparent every frame for the death clip length plus 0.1 s,
    /// overriding any Flash that would restore white.
    /// </summary>
    IEnumerator Colorless()
    {
        var time = 0.0f;
        Color color = Color.white;
        color.a = 0;
        while (time <= enemyDeadAudioClip.length + 0.1f)
        { 
            MySpriteRenderer.color = color;
            yield return null;
            time += Time.deltaTime;
        }
    }

    void CheckIfPlayerInRangeOfCharge()
    {
        if (PlayerDistance < chargeDistance)
        {
            StartCoroutine("Charge");
        }
    }
    /// <summary>
    /// Plays targeting, then after 0.25 s locks the player's current position and turns so the
    /// local up axis faces it. The rotation is relative, adding angle - 90; a target straight to
    /// the right gives -90. After chargeUpTime the dive is enabled.
    /// </summary>
    IEnumerator Charge()
    {
        charging = true;
        MyAnimator.SetTrigger("targeting");
        yield return new WaitForSeconds(0.25f);
        _chargeTargetPos = player.transform.position;
        Vector3 direction = _chargeTargetPos - transform.position;
        var angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        transform.Rotate(0,0,angle-90);
        
        if (!dropping)
        {
            crosshairInstance = Instantiate(crosshairPrefab, _chargeTargetPos, Quaternion.identity);
        }
        yield return new WaitForSeconds(chargeUpTime);
        MyAnimator.SetTrigger("charging");
        chargedUp = true;
        
    }

    private GameObject crosshairInstance;
    /// <summary>
    /// Only the first call starts the fall: it disables the box collider, stops tracking and any
    /// charge, and runs Drop. Any crosshair is removed on every call.
    /// </summary>
    public virtual void Die()
    {
        if (!dropping)
        {
            dropping = true;
            if (GetComponent<BoxCollider2D>() != null)
                GetComponent<BoxCollider2D>().enabled = false;
            StopAllCoroutines();
            StartCoroutine(Drop());

        }
        Destroy(crosshairInstance);
    }

   /// <summary>
   /// Damages each IDamageble collider within blastRadius on affectedLayers. Instance IDs are
   /// remembered so an object with several colliders is hit only once.
   /// </summary>
   void Boom()
    {
        if (!damaging)
        {
            damaging = true;
            Destroy(crosshairInstance);
            var hitObjects = Physics2D.OverlapCircleAll(transform.position, blastRadius, affectedLayers);
            List<int> damaged = new List<int>();
            
            foreach (var hitObject in hitObjects)
            {
                bool alreadyDamaged = false;
                foreach (var id in damaged)
                {
                    if (hitObject.gameObject.GetInstanceID() == id)
                    {
                        alreadyDamaged = true;
                    }
                }
                if(hitObject.GetComponent<IDamageble>() != null && !alreadyDamaged)
                {
                    damaged.Add(hitObject.gameObject.GetInstanceID());
                    hitObject.GetComponent<IDamageble>().GetDamaged(transform, ExplosionDamage);
                }
            }

            Destroy(Instantiate(explosionPrefab, transform.position, Quaternion.identity), 2);
            StartCoroutine(Colorless());
            multiChannelAudioSource.PlayOneShotAtSequence(enemyDeadAudioClip);
            Destroy(gameObject, enemyDeadAudioClip.length);
        }
    }
    /// <summary>
    /// The fall speed is fixed from the frame time when the fall begins: four times MoveSpeed *
    /// deltaTime per frame. A 0.5-unit downward ray triggers Boom on a Ground, Player or Enemy tag.
    /// </summary>
    IEnumerator Drop()
    {
        var step = MoveSpeed * Time.deltaTime;
        dropping = true;
        while (dropping)
        {
            yield return null;

            transform.position = Vector3.MoveTowards(transform.position, transform.position+ Vector3.down, step*4);
            RaycastHit2D[] hits = Physics2D.RaycastAll(transform.position, Vector2.down, 0.5f);
            foreach (var hit in hits)
            {
                if (hit.transform.CompareTag("Ground") || hit.transform.CompareTag("Player") || hit.transform.CompareTag("Enemy"))
                {
                    Boom();
                    dropping = false;
                }
            }
        }
        
        yield return null;
    }

    /// <summary>
    /// The stun and knockback arguments are ignored; only the hit sound and health loss apply.
    /// </summary>
    public void GetDamaged(Transform damageSource, float damage, bool shouldStun = false, bool shouldKnockBack = false, Vector3 knockbackVector = new Vector3())
    {

        if (enemyHitAudioClip != null)
        {
            multiChannelAudioSource.PlayOneShotAtSequence(enemyHitAudioClip);
        }
        
        ApplyHealthChange(damage);
        
    }

    float IDamageble.GetHealth()
    {
        return health;
    }
    

    /// <summary>
    /// Positive damage lowers health; reaching zero or below calls Die.
    /// </summary>
    public void ApplyHealthChange(float damage)
    {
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
    /// A distance exactly equal to SightRange counts as in sight.
    /// </summary>
    void CheckIfPlayerIsInSightRange()
    {
        PlayerDistance = Vector3.Distance(transform.position, player.transform.position);
        if (PlayerDistance > SightRange)
        {
            PlayerIsInSightRange =  false;
        }
        else
        {
            PlayerIsInSightRange = true;
        }
    }

    /// <summary>
    /// Casts toward the player, 0.1 units short, and reports blocked only if a "Ground"-tagged
    /// object lies on the way. It returns true whenever the player is out of sight.
    /// </summary>
    bool CheckBetween
    {
        get
        {
            if (PlayerIsInSightRange)
            {
                var distance = Vector3.Distance(transform.position, player.transform.position) -.1f;
                Vector3 direction = player.transform.position - transform.position;
                RaycastHit2D[] hit = Physics2D.RaycastAll(transform.position, direction, distance);
                foreach (var objectInBetween in hit)
                {
                    if (objectInBetween.transform.CompareTag("Ground")) { return false;
                    }
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Replaces Waypoints with the two given offsets and fixes them relative to the current
    /// position. A speed within 0.1 of zero skips the distance setup.
    /// </summary>
    public void StartPatrol(Vector3 Waypoint1, Vector3 Waypoint2,bool damageErything = false)
    {
        Waypoints = new Vector3[2];
        Waypoints[0] = Waypoint1;
        Waypoints[1] = Waypoint2;
        globalWaypoints = new Vector3[Waypoints.Length];

        for (int i = 0; i < Waypoints.Length; i++)
        {
            globalWaypoints[i] = Waypoints[i] +transform.position;
        }
        _thisTarget = globalWaypoints[0];
        _nextTarget = globalWaypoints[1];
        _nextTargetIndex = 1;
        looping = true;
        firstLoop = true;
        
        
        damageEveryone = damageErything;

        if (Math.Abs(MoveSpeed) > 0.1f)
        {
            CalculateDistanceToNextPoint();
        }

    }
    /// <summary>
    /// The first leg is measured from the current position, since the flyer may not start on
    /// waypoint 0; later legs run between waypoints.
    /// </summary>
    void CalculateDistanceToNextPoint()
    {
        startTime = Time.time;
        if (firstLoop)
        {
            journeyLength = Vector3.Distance(transform.position, _nextTarget);
            return;
        }

        journeyLength = Vector3.Distance(_thisTarget, _nextTarget);
    }
    void FindNextTarget()
    {
        firstLoop = false;
        _thisTarget = _nextTarget;
        if (PingPongDirForward)
        {
            _nextTargetIndex++;
        }
        else
        {
            _nextTargetIndex--;
        }

        // At either end of the array the index is set back into range and the ping-pong direction
        // flips.
        if (_nextTargetIndex == globalWaypoints.Length)
        {
            _nextTargetIndex = globalWaypoints.Length - 1;
            PingPongDirForward = !PingPongDirForward;

        }
        else if (_nextTargetIndex == -1)
        {
            _nextTargetIndex = 1;
            PingPongDirForward = !PingPongDirForward;
        }

        _nextTarget = globalWaypoints[_nextTargetIndex];
        CalculateDistanceToNextPoint();
    }

    /// <summary>
    /// Kills the flyer in place without falling: setting dropping ends the tracking loop, and
    /// destruction waits for the death clip.
    /// </summary>
    public void DestroyFlyEnemy()
    {
        dropping = true;
        health = 0;
        StopCoroutine("Charge");
        multiChannelAudioSource.PlayOneShotAtSequence(enemyDeadAudioClip);
        StartCoroutine(Colorless());
        Destroy(crosshairInstance);
        Destroy(gameObject,enemyDeadAudioClip.length);
    }

    /// <summary>
    /// Fetches the audio component and yields each frame until it reports Initialized.
    /// </summary>
    IEnumerator MultiAudio()
    {
        multiChannelAudioSource = GetComponent<MultiChannelAudioSource>();
        while (!multiChannelAudioSource.Initialized)
        {
            yield return null;
        }

    }
    
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(transform.position, 0.4f);
        Gizmos.DrawLine(transform.position + new Vector3(0.1f, 0), transform.position + new Vector3(0.1f, 1) * 1.4f);
        Gizmos.color = new Color(0, 255, 0, 0.3f);
        Gizmos.DrawWireSphere(transform.position, SightRange);
        Gizmos.color = new Color(255, 0, 0, 0.3f);
        Gizmos.DrawWireSphere(transform.position, blastRadius);
    }
    
    void OnDrawGizmos()
    {
        if (Waypoints != null)
        {
            Gizmos.color = Color.red;
            var gizmosWaypointSize = 0.3f;

            for (int i = 0; i < Waypoints.Length; i++)
            {
                // During play the fixed world waypoints are drawn, because the transform has
                // moved; in the editor they follow the object.
                var globalWaypointPos = (Application.isPlaying) ? globalWaypoints[i] : Waypoints[i] + transform.position;
                Gizmos.DrawLine(globalWaypointPos - Vector3.up * gizmosWaypointSize, globalWaypointPos + Vector3.up * gizmosWaypointSize);
                Gizmos.DrawLine(globalWaypointPos - Vector3.right * gizmosWaypointSize, globalWaypointPos + Vector3.right * gizmosWaypointSize);
            }

        }
    }















}
