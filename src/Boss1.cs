/*
 * Runs the first boss: its health, its two-phase fight, damage handling and death. StartActing
 * starts the CheckPhase coroutine. CheckPhase starts phase one, waits until health falls to 70% of
 * the starting value, then plays a transformation and starts phase two, checking all the while
 * whether the player is standing on top of the boss. GetDamaged blocks hits from blockable sources
 * that land on the shield during phase one. ApplyHealthChange flashes the sprite and calls Die at
 * zero health, which opens the doors, toggles a player ability, fades the sprite and destroys the
 * boss after the death clip.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Boss1PhaseOneBehaviour))]
[RequireComponent(typeof(Boss1PhaseTwoBehaviour))]
public class Boss1 : MonoBehaviour, IDamageble
{
    [SerializeField] private float health = 1000;
    public float MoveSpeed = 3;

    [SerializeField] private AudioClip shieldHit;
    [SerializeField] private AudioClip enterSeconPhase;
    [SerializeField] private Door[] doors;

    public AudioClip enemyDeadAudioClip;
    public AudioClip enemyHitAudioClip;
    public GameObject deathEffect;
    public bool dying = false;
    public MultiChannelAudioSource multiChannelAudioSource;

    /// <summary>
    /// True during the 1.2 second transformation, when GetDamaged ignores every hit that does not
    /// strike the shield.
    /// </summary>
    private bool TransForming;
    private bool playerInBashRadius;
    private float phaseTwoHealth;
    /// <summary>
    /// Seconds the player has spent in a row in the zone above the boss. CheckIfInJumpRadius fills
    /// and resets it.
    /// </summary>
    private float defendTimer;

    private AbilityController _abilityController;
    [HideInInspector] public SpriteRenderer SpriteRenderer;
    [HideInInspector] public Animator MyAnimator;
    [HideInInspector] public Boss1PhaseOneBehaviour phaseOne;
    [HideInInspector] public Boss1PhaseTwoBehaviour phaseTwo;
    [HideInInspector] public PlayerBase player;

    private BoxCollider2D box;
    public GameObject ShockPlayer;


    private Vector3 movementVelocity;

    public bool FacingRight { get; private set; }

    /// <summary>
    /// True while health is above phaseTwoHealth. With the default 1000 health the threshold is
    /// 700, so health of exactly 700 already counts as phase two.
    /// </summary>
    public bool PhaseOne
    {
        get
        {
            if (GetHealth <= phaseTwoHealth)
                return false;
            else
                return true;
        }
    }

    void Start()
    {
        player = GameManager.PlayerInstance;
        // GetComponentInChildren is called on the player right away, so GameManager.PlayerInstance
        // must already be set when Start runs. Die later toggles an ability on this controller.
        _abilityController = player.GetComponentInChildren<AbilityController>();

        SpriteRenderer = GetComponent<SpriteRenderer>();
        MyAnimator = GetComponent<Animator>();
        phaseOne = GetComponent<Boss1PhaseOneBehaviour>();
        phaseTwo = GetComponent<Boss1PhaseTwoBehaviour>();
        box = GetComponent<BoxCollider2D>();
        // Fetches the MultiChannelAudioSource and then waits frame by frame until it reports
        // Initialized.
        StartCoroutine(MultiAudio());

        TransForming = false;
        FacingRight = false;

        // The threshold is fixed from the health at Start, for example 1000 * 0.7 = 700. Damage
        // taken later does not move it.
        phaseTwoHealth = GetHealth * 0.7f;
    }

    /// <summary>
    /// Explicit interface implementation. Code inside this class reads the GetHealth property
    /// instead.
    /// </summary>
    float IDamageble.GetHealth()
    {
        return health;
    }

    IEnumerator CheckPhase()
    {

        MyAnimator.SetBool("Walking", false);
        //Actual start of the fight
        bool phaseChecker = PhaseOne;
        phaseOne.StartPhase();

        while (phaseChecker)
        {
            // The flag is read before the yield, so CheckIfInJumpRadius still runs once on the
            // frame after the threshold is crossed.
            phaseChecker = PhaseOne;
            yield return null;
            CheckIfInJumpRadius();
        }
        //Phase transition

        StopCoroutine("Jump");
        TransForming = true;
        MyAnimator.SetTrigger("Transform");
        multiChannelAudioSource.PlayOneShotAtSequence(enterSeconPhase);
        // With the default of 3, ExplodeTrick spawns four effects around the boss, 0.5 seconds
        // apart, during the transformation.
        StartCoroutine(ExplodeTrick());
        yield return new WaitForSeconds(1.2f);
        MyAnimator.SetBool("Walking", false);
        TransForming = false;
        //Start phase Two Here
        phaseTwo.StartPhase();

        // Alive turns false only once health goes below zero. Until then, phase two keeps checking
        // the zone above the boss each frame.
        while (Alive)
        {
            CheckIfInJumpRadius();
            yield return null;
        }
    }

    public void StartActing()
    {
        StartCoroutine(CheckPhase());
    }

    public void GetDamaged(Transform damageSource, float damage, bool shouldStun = false, bool shouldKnockBack = false, Vector3 knockbackVector = new Vector3())
    {
        // The shield box is centred -0.8 times localScale.x from the boss. It spans ±0.55 in x and
        // runs from 1.4 below to 1.55 above in y. For example, with the boss at x 0 and scale x 1,
        // it covers x from -1.35 to -0.25.
        if (damageSource.GetComponent<IBlockable>() != null && PhaseOne &&
            damageSource.transform.position.x < transform.position.x + (-0.8f * transform.localScale.x) + 0.55f &&
            damageSource.transform.position.x > transform.position.x + (-0.8f * transform.localScale.x) - 0.55f &&
            damageSource.transform.position.y < transform.position.y + (1.55f) &&
            damageSource.transform.position.y > transform.position.y - (1.4f)
            )
        {
            multiChannelAudioSource.PlayOneShotAtSequence(shieldHit);
        }
        else
        {
            if (!TransForming)
            {
                multiChannelAudioSource.PlayOneShotAtSequence(enemyHitAudioClip);
                ApplyHealthChange(damage);
            }
        }
    }

    public void ApplyHealthChange(float damage)
    {
        // Once the boss is dying, further damage is ignored, so Die's effects run only once.
        if (dying)
        {
            return;
        }
        StartCoroutine(Flash());
        health -= damage;

        if (health <= 0)
            Die();
    }

    public IEnumerator Flash()
    {
        SpriteRenderer.color = Color.red;
        yield return new WaitForSeconds(0.1f);
        SpriteRenderer.color = Color.white;
    }
    private IEnumerator MultiAudio()
    {
        multiChannelAudioSource = GetComponent<MultiChannelAudioSource>();
        while (multiChannelAudioSource.Initialized == false)
        {
            yield return null;
        }
    }

    private void TurnAround()
    {
        FacingRight = !FacingRight;
        // Flipping localScale.x also mirrors the shield box and the knockback direction, since
        // both read localScale.x.
        transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
    }

    public void Die()
    {
        if (!dying)
        {
            _abilityController.ToggleAbility(1);
            dying = true;
            // Turning off the collider stops any further hits during the death sequence.
            box.enabled = false;
            StartCoroutine(ExplodeTrick(8));
            foreach (Door door in doors)
            {
                door.DoorOpen();
            }
            StartCoroutine(Colorless());
            multiChannelAudioSource.PlayOneShotAtSequence(enemyDeadAudioClip);
            // The delay is the death clip's length plus 0.1 seconds, the same span that Colorless
            // runs for.
            Destroy(gameObject, enemyDeadAudioClip.length + 0.1f);
        }
    }

    private IEnumerator ExplodeTrick(int sequences = 3)
    {
        List<float> ys = new List<float>();
        List<float> xs = new List<float>();
        // The loop bound is inclusive, so 3 spawns four effects and 8 spawns nine.
        for (int i = 0; i <= sequences; i++)
        {
            // An offset that equals an earlier one is drawn again, so every effect gets a distinct
            // x and y, each within ±0.915 and ±1.42 of the boss.
            float x = Random.Range(-0.915f, 0.915f);
            while (xs.Contains(x))
            {
                x = Random.Range(-0.915f, 0.915f);
            }
            float y = Random.Range(-1.42f, 1.42f);
            while (ys.Contains(y))
            {
                y = Random.Range(-1.42f, 1.42f);
            }
            Vector3 loc = new Vector3(this.transform.position.x + x, this.transform.position.y + y);
            // Each effect instance is destroyed after 3 seconds.
            Destroy(Instantiate(deathEffect, loc, Quaternion.identity), 3);
            yield return new WaitForSeconds(0.5f);
        }

    }
    private IEnumerator Colorless()
    {
        // Sets the sprite to fully transparent every frame for the whole death span. A Flash that
        // ends during this span is overwritten on the next frame.
        for (float t = 0f; t <= enemyDeadAudioClip.length + 0.1f; t += Time.deltaTime)
        {
            Color color = Color.white;
            color.a = 0;
            SpriteRenderer.color = color;

            yield return null;
        }
    }
    private void CheckIfInJumpRadius()
    {
        // The zone reaches 0.9 units to either side of the boss and covers anything more than 0.7
        // units above it.
        if (player.transform.position.x > transform.position.x - 0.9f &&
            player.transform.position.x < transform.position.x + 0.9f &&
            player.transform.position.y > transform.position.y + 0.7f)
        {
            defendTimer += Time.deltaTime;
        }
        else
        {
            defendTimer = 0;
        }
        // After more than one second in a row in the zone, the player is shocked. The player is
        // pushed toward (localScale.x * 4, 2), given 20 damage, and the timer resets. In ball form
        // the push is a direct move capped at 6 units; with scale 1 the offset is about 4.47
        // units, so the player lands right on it.
        if (defendTimer > 1f)
        {
            Destroy(Instantiate(ShockPlayer, transform.position + new Vector3(0, 1.18f), ShockPlayer.transform.rotation), 1f);
            if (!PlayerBase.IsBall)
            {
                player.GetComponent<PlayerBase>().ApplyKnockback(new Vector3(transform.localScale.x * 4, 2) * 10);
            }
            else
            {
                player.transform.position = Vector3.MoveTowards(player.transform.position, player.transform.position + new Vector3(transform.localScale.x * 4, 2), 6);
            }
            player.GetComponent<IDamageble>().GetDamaged(transform, 20);
            defendTimer = 0;
        }
    }
    private bool Alive
    {
        get
        {
            if (GetHealth < 0)
                return false;
            else
                return true;
        }
    }

    /// <summary>
    /// Read-only access to health, used by PhaseOne, Alive and ActivateFight.BossHealth.
    /// </summary>
    public float GetHealth
    {
        get
        {
            return health;
        }
    }

    private void OnDrawGizmos()
    {
        float attackRange = 1.5f;
        Gizmos.color = Color.red;
        Gizmos.DrawLine(transform.position + new Vector3(0, -0.5f), transform.position + new Vector3(0, -0.5f) + Vector3.right * attackRange);
        Gizmos.DrawLine(transform.position + new Vector3(0, -0.5f), transform.position + new Vector3(0, -0.5f) + Vector3.left * attackRange);
        Gizmos.color = Color.cyan;
        Gizmos.DrawLine(transform.position + new Vector3(0, 0), transform.position + new Vector3(0, 0) + Vector3.left * 6);
        Gizmos.color = Color.green;
        Gizmos.DrawLine(transform.position + new Vector3(0.7f, -0.1f), transform.position + new Vector3(0, 0.8f) + Vector3.right);
        Gizmos.DrawLine(transform.position + new Vector3(0.7f, -0.1f), transform.position + new Vector3(0, 0.8f) + Vector3.left);
        Gizmos.color = Color.blue;
        Gizmos.DrawLine(transform.position + new Vector3(0, -0.2f), transform.position + new Vector3(0, -0.2f) + Vector3.right * (attackRange - 0.3f));
        Gizmos.DrawLine(transform.position + new Vector3(0, -0.2f), transform.position + new Vector3(0, -0.2f) + Vector3.left * (attackRange - 0.3f));
        Gizmos.color = new Color(1, 0, 0, .5f);
        // The translucent cube is drawn in the editor at the shield offset of -0.8 times
        // localScale.x.
        Gizmos.DrawCube(transform.position + new Vector3(-0.8f, 0, 0) * transform.localScale.x, new Vector3(1.7f, 3.2f, 0));
       }
}
