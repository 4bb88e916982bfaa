/*
 * The central player component. Awake gathers references to the sibling controllers and to the
 * game and level managers. Each Update recharges the shield, runs ability casting and form
 * switching, and then hands movement to the standing controller or keeps the ball arrow in place.
 * FixedUpdate refreshes ground contact and drives ball rolling and launching. The static flags are
 * shared with other classes and reset in Awake; once IsAlive is false or Win is set, both loops
 * only freeze the body. Damage is taken from the energy shield before health, and the HitRecently
 * coroutine pauses shield recharge for 3 seconds.
 */
using Rewired;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(PlayerBallController))]
[RequireComponent(typeof(PlayerStandingController))]
[RequireComponent(typeof(PlayerAudioController))]
[RequireComponent(typeof(PlayerPartileController))]
[RequireComponent(typeof(GravityController))]
[RequireComponent(typeof(BoxCollider2D))]
[RequireComponent(typeof(CircleCollider2D))]
[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(Rigidbody2D))]
public class PlayerBase : MonoBehaviour, IDamageble
{
    /// <summary>
    /// Static, so these flags are shared by every instance and keep their values across scene loads
    /// until Awake resets them.
    /// </summary>
    public static bool IsAlive = true;
    public static bool FacingRight = true;
    public static bool IsBall;
    public static bool Win;
    /// <summary>
    /// Each of these is a FloatVariable whose Value is read and written directly here.
    /// </summary>
    [SerializeField] private FloatVariable health;
    [SerializeField] private FloatVariable maxHealth;
    [SerializeField] private FloatVariable energyShield;
    [SerializeField] private FloatVariable maxEnergyShield;
    [SerializeField] private FloatVariable energyShieldRechargeRate;
    public LayerMask CollisionMask;
    [HideInInspector] public bool Grounded;
    [HideInInspector] public bool TouchingEnemy;
    [HideInInspector] public Rigidbody2D MyRigidBody;
    [HideInInspector] public Animator MyAnimator;
    [HideInInspector] public BoxCollider2D MyBoxCollider;
    [HideInInspector] public CircleCollider2D MyBallCollider;
    [HideInInspector] public Aiming MyWeapons;
    [HideInInspector] public SpriteRenderer[] MySpriteRenderers;
    [HideInInspector] public GameManager GameManager;
    [HideInInspector] public LevelManager LevelManager;
    [HideInInspector] public PlayerAudioController PlayerAudioController;
    [HideInInspector] public PlayerStandingController PlayerStandingController;
    [HideInInspector] public PlayerBallController PlayerBallController;
    [HideInInspector] public PlayerPartileController PlayerParticleController;
    [HideInInspector] public PlayerTransformationController PlayerTransformationController;
    [HideInInspector] public AbilityController AbilityController;

    /// <summary>
    /// True while the HitRecently coroutine is waiting; it blocks shield recharge.
    /// </summary>
    private bool hitRecently;
    private bool energyShieldOn;
    /// <summary>
    /// Holds the shield amount while the shield is toggled off, so that it can be restored later.
    /// </summary>
    private float storedEnergy;
    private Player control;

    private bool init;
    [SerializeField] private bool debugCheckpoints;

    private void Awake()
    {

        IsAlive = true;
        FacingRight = true;
        IsBall = false;
        Win = false;
        hitRecently = false;
        energyShieldOn = true;

        this.GameManager = FindObjectOfType<GameManager>();
        this.LevelManager = FindObjectOfType<LevelManager>();
        MyRigidBody = GetComponent<Rigidbody2D>();
        MyAnimator = GetComponent<Animator>();
        MyBoxCollider = GetComponent<BoxCollider2D>();
        MyWeapons = GetComponent<Aiming>();
        MySpriteRenderers = GetComponentsInChildren<SpriteRenderer>();
        MyBallCollider = GetComponent<CircleCollider2D>();
        this.PlayerBallController = GetComponent<PlayerBallController>();
        this.PlayerStandingController = GetComponent<PlayerStandingController>();
        this.PlayerAudioController = GetComponent<PlayerAudioController>();
        PlayerParticleController = GetComponent<PlayerPartileController>();
        this.PlayerTransformationController = GetComponent<PlayerTransformationController>();
        this.AbilityController = GetComponentInChildren<AbilityController>();
    }

    private void Start()
    {
        // Runs after every Awake, so both stats start full each time the player spawns.
        energyShield.Value = maxEnergyShield.Value;
        health.SetValue(maxHealth);
        if (debugCheckpoints)
        {
            this.transform.position = FindObjectOfType<LevelManager>().CurCheckPoint.transform.position;
        }
    }

    private void Update()
    {
        // Runs before the death and win checks, so the shield keeps recharging in those states.
        RechargeEnergyShield();
        if (!init)
        {
            control = ReInput.players.GetPlayer(0);
            init = true;
        }
        if (!IsAlive)
        {
            ProcessPlayerDeath();
            return;
        }
        else if (Win)
        {
            ProcessPlayerWin();
            return;
        }
        // Form changes run before the IsBall check, so a switch made this frame takes effect in
        // the same Update.
        this.AbilityController.CastAbility();
        this.PlayerTransformationController.ChangeForm();
        if (IsBall)
        {
            MyAnimator.SetBool("Running", false);
            MyAnimator.SetBool("RunningBackwards", false);
            this.PlayerBallController.UpdateArrow();
        }
        else
        {
            this.PlayerStandingController.UpdateMovement();
        }
    }

    private void FixedUpdate()
    {
        if (!IsAlive)
        {
            ProcessPlayerDeath();
            return;
        }
        else if (Win)
        {
            ProcessPlayerWin();
            return;
        }
        // Refreshes Grounded before the ball methods run, so MouseDrag's launch check sees this
        // step's contact.
        PlayerCheckIfGrounded();
        if (IsBall)
        {
            this.PlayerBallController.MoveAsBall();
            this.PlayerBallController.LaunchAsBall();
        }
    }

    /// <summary>
    /// In ball form, any Ground or Enemy collider within the collider radius plus 0.1 counts as
    /// ground, and a separate check for Enemy alone sets TouchingEnemy. Each loop only tests
    /// whether the array is non-empty. In standing form, the standing controller's below flag is
    /// used instead.
    /// </summary>
    private void PlayerCheckIfGrounded()
    {
        if (IsBall)
        {
            TouchingEnemy = false;
            Grounded = false;
            Collider2D[] hitColliders = Physics2D.OverlapCircleAll(transform.position, MyBallCollider.radius + 0.1f, this.PlayerBallController.maskBouncable);
            for (int i = 0; i < hitColliders.Length; i++)
            {
                Grounded = true;
                break;
            }
            hitColliders = Physics2D.OverlapCircleAll(transform.position, MyBallCollider.radius + 0.1f, this.PlayerBallController.maskEnemy);
            for (int i = 0; i < hitColliders.Length; i++)
            {
                TouchingEnemy = true;
                break;
            }
        }
        else
        {
            Grounded = this.PlayerStandingController.Collisions.below;

        }

        MyAnimator.SetBool("Grounded", Grounded);

    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.CompareTag("EnemyBullet"))
        {
            // The bullet is deactivated as soon as it hits, but Destroy takes effect later. This
            // check stops a second trigger from the same bullet dealing damage twice.
            if (!other.gameObject.activeSelf)
            {
                return;
            }
            ApplyHealthChange(-other.gameObject.GetComponent<Bullet>().Damage);
            other.gameObject.SetActive(false);
            Destroy(other.gameObject);
        }
    }

    /// <summary>
    /// Restarting HitRecently by name resets the 3-second recharge pause on every hit. The
    /// knockback vector is applied only when shouldKnockBack is true.
    /// </summary>
    public void GetDamaged(Transform damageSource, float damage, bool shouldStun = false, bool shouldKnockBack = false, Vector3 knockbackVector = default(Vector3))
    {
        if (hitRecently)
        {
            StopCoroutine("HitRecently");
        }
        StartCoroutine("HitRecently");

        if (shouldKnockBack)
        {
            ApplyKnockback(knockbackVector);
        }

        ApplyHealthChange(-damage);
    }
    /// <summary>
    /// Returns health plus shield, so 40 health with 15 shield reports 55.
    /// </summary>
    public float GetHealth()
    {
        return health.Value + energyShield.Value;
    }

    /// <summary>
    /// In ball form, half the vector becomes the body's velocity directly. In standing form, the
    /// full vector is handed to the standing controller.
    /// </summary>
    public void ApplyKnockback(Vector3 knockbackVector)
    {
        if (IsBall)
        {
            MyRigidBody.velocity = knockbackVector / 2;
        }
        else
        {
            this.PlayerStandingController.KnockBackVelocity = knockbackVector;
        }

    }

    /// <summary>
    /// Damage comes off the shield first. If the shield has 5 and 8 damage arrives, the shield
    /// drops to 0 and health loses 3. Health is capped at maxHealth after the change is applied.
    /// </summary>
    public void ApplyHealthChange(float change)
    {
        // Once the player is dead, both damage and healing are ignored.
        if (!IsAlive)
        {
            return;
        }

        if (Mathf.Approximately(change, 0f))
        {
            return;
        }

        if (change < 0f)
        {
            // With no shield left, the full hit goes to health. The "Hit" animation trigger fires
            // only in standing form.
            if (energyShield.Value <= 0f)
            {
                this.PlayerAudioController.PlayHurtSound();
                if (IsBall)
                {
                    StartCoroutine(Flash(Color.red));
                }
                else
                {
                    StartCoroutine(Flash(Color.red));
                    MyAnimator.SetTrigger("Hit");
                }
                health.ApplyChange(change);
            }
            else
            {
                // A shield at least as large as the hit absorbs all of it. A shield of 10 taking
                // 10 damage drops to 0, plays the shield sound and flashes blue, and health is
                // untouched.
                if (energyShield.Value >= -change)
                {
                    this.PlayerAudioController.PlayShieldSound();
                    StartCoroutine(Flash(new Color(0.419f, 0.756f, 1.0f)));
                    energyShield.ApplyChange(change);
                }
                else
                {
                    if (-change > energyShield.Value && energyShield.Value > 0)
                    {
                        this.PlayerAudioController.PlayHurtSound();
                        if (IsBall)
                        {
                            StartCoroutine(Flash(Color.red));
                        }
                        else
                        {
                            StartCoroutine(Flash(Color.red));
                            MyAnimator.SetTrigger("Hit");
                        }
                        change += energyShield.Value;
                        energyShield.SetValue(0.0f);
                        health.ApplyChange(change);
                    }
                }
            }
        }
        else
        {
            // Healing flashes green and is then capped by the check below.
            StartCoroutine(Flash(Color.green));
            health.ApplyChange(change);
        }

        if (health.Value > maxHealth.Value)
        {
            health.SetValue(maxHealth);
        }

        // Die sets IsAlive to false, so later calls return early and Die runs only once.
        if (health.Value <= 0f)
        {
            Die();
        }
    }

    /// <summary>
    /// Tints every sprite renderer cached in Awake for 0.1 seconds, then sets them to white rather
    /// than to their earlier colors.
    /// </summary>
    public IEnumerator Flash(Color color)
    {
        foreach (SpriteRenderer item in MySpriteRenderers)
        {
            item.color = color;
        }

        yield return new WaitForSeconds(0.1f);

        foreach (SpriteRenderer item in MySpriteRenderers)
        {
            item.color = Color.white;
        }
    }
    /// <summary>
    /// Setting IsAlive to false makes the next Update and FixedUpdate switch to ProcessPlayerDeath.
    /// The rotation is reset and frozen so the dying animation plays upright.
    /// </summary>
    private void Die()
    {
        this.PlayerBallController._arrow.SetActive(false);
        IsAlive = false;
        MyAnimator.Play("Dying");
        MyAnimator.SetBool("Dead", true);

        FindObjectOfType<GameManager>().PlayerDied();
        this.transform.rotation = Quaternion.Euler(Vector3.zero);
        this.PlayerAudioController.PlayDeathSound();

        this.MyRigidBody.constraints = RigidbodyConstraints2D.FreezeRotation;
    }

    private IEnumerator HitRecently()
    {
        hitRecently = true;
        yield return new WaitForSeconds(3f);
        hitRecently = false;
    }

    /// <summary>
    /// Turning the shield off stores its value and zeroes it, which stops recharge and sends all
    /// damage to health. Turning it back on restores the stored value and starts the 3-second
    /// recharge pause.
    /// </summary>
    public void EnergyShieldToggle()
    {
        if (energyShieldOn)
        {
            energyShieldOn = false;
            storedEnergy = energyShield.Value;
            energyShield.Value = 0;
        }
        else
        {
            energyShieldOn = true;
            energyShield.Value = storedEnergy;
            if (hitRecently)
            {
                StopCoroutine("HitRecently");
            }
            StartCoroutine("HitRecently");
        }
    }

    /// <summary>
    /// Recharges at the given rate per second; for example, a rate of 2 over 0.5 seconds adds 1.
    /// Any overshoot past the maximum is clamped by the else branch on the next frame.
    /// </summary>
    private void RechargeEnergyShield()
    {
        if (energyShieldOn)
        {
            if (energyShield.Value < maxEnergyShield.Value)
            {
                if (!hitRecently)
                {
                    energyShield.Value += energyShieldRechargeRate * Time.deltaTime;
                }
            }
            else
            {
                energyShield.Value = maxEnergyShield.Value;
            }
        }
    }

    /// <summary>
    /// Runs every frame while Win is set. The body becomes kinematic and both colliders are
    /// disabled, so physics no longer moves the player.
    /// </summary>
    private void ProcessPlayerWin()
    {
        MyAnimator.ResetTrigger("Hit");
        MyAnimator.SetBool("Running", false);
        MyAnimator.SetBool("RunningBackwards", false);
        MyRigidBody.velocity = Vector2.zero;
        MyRigidBody.angularVelocity = 0;
        MyRigidBody.bodyType = RigidbodyType2D.Kinematic;
        MyBoxCollider.enabled = false;
        MyBallCollider.enabled = false;
    }

    /// <summary>
    /// Runs every frame after death. It freezes the body in the same way as a win and clears any
    /// queued "Hit" trigger.
    /// </summary>
    private void ProcessPlayerDeath()
    {
        MyRigidBody.velocity = Vector2.zero;
        MyRigidBody.angularVelocity = 0;
        MyRigidBody.bodyType = RigidbodyType2D.Kinematic;
        MyBoxCollider.enabled = false;
        MyBallCollider.enabled = false;
        MyAnimator.ResetTrigger("Hit");
    }
}
