/*
 * Supplies shared enemy behaviour as an abstract MonoBehaviour. Awake caches the sprite,
 * rigidbody, animator, audio source and collider. Damage flashes the sprite red, and death plays
 * an optional effect and a transparent fade. It has no Update, so PlayerDistance and
 * PlayerIsInSightRange only refresh when other code calls CheckIfPlayerIsInSightRange.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
[RequireComponent(typeof(MultiChannelAudioSource))]
public abstract class Enemy : MonoBehaviour, IDamageble {
    [SerializeField] private float health = 100f;
    [HideInInspector] public bool PlayerIsInSightRange;
    [HideInInspector] public float PlayerDistance;
    public float MoveSpeed = 3f;
    public float SightRange = 5f;

    [HideInInspector] public SpriteRenderer MySpriteRenderer;
    [HideInInspector] public Rigidbody2D MyRigidBody;
    [HideInInspector] public Animator MyAnimator;
    [HideInInspector] public PlayerBase player;

    public AudioClip enemyDeadAudioClip;
    public AudioClip enemyHitAudioClip;
    public GameObject deathEffect;
    [SerializeField] public MultiChannelAudioSource multiChannelAudioSource;
    [HideInInspector] public bool dying;

    private Collider2D box;

    /// <summary>
    /// Not virtual, so a type that adds its own Awake must call this one, or these cached
    /// references are not assigned.
    /// </summary>
    protected void Awake() {
        MySpriteRenderer = GetComponent<SpriteRenderer>();
        player = GameManager.PlayerInstance;
        MyRigidBody = GetComponent<Rigidbody2D>();
        MyAnimator = GetComponent<Animator>();
        multiChannelAudioSource = GetComponent<MultiChannelAudioSource>();
        StartCoroutine(MultiAudio());
        box = GetComponent<Collider2D>();
    }

    

    public void GetDamaged(Transform damageSource, float damage, bool shouldStun = false, bool shouldKnockBack = false, Vector3 knockbackVector = new Vector3()) {
        if (enemyHitAudioClip != null) multiChannelAudioSource.PlayOneShotAtSequence(enemyHitAudioClip);
        ApplyHealthChange(damage);
    }

    /// <summary>
    /// Explicit interface implementation: health is readable only through an IDamageble reference.
    /// </summary>
    float IDamageble.GetHealth() {
        return health;
    }

    /// <summary>
    /// At health 100 with hits of 40, health goes to 60, 20, then -20, which triggers Die; once
    /// dying is set, further hits are ignored.
    /// </summary>
    public void ApplyHealthChange(float damage) {
        if (dying) return;

        StartCoroutine(Flash());

        health -= damage;

        if (health <= 0f) {
            Die();
        }
    }

    public System.Collections.IEnumerator Flash() {
        MySpriteRenderer.color = Color.red;

        yield return new WaitForSeconds(0.1f);

        MySpriteRenderer.color = Color.white;
    }

    public virtual void Die() {
        dying = true;
        // Disabling the collider stops further hits while the object waits to be destroyed after
        // the clip.
        box.enabled = false;
        // Colorless sets alpha 0 each frame for the clip's length, overriding a running Flash.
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

    public void CheckIfPlayerIsInSightRange() {
        PlayerDistance = Vector3.Distance(transform.position, player.transform.position);

        if (PlayerDistance > SightRange) {
            PlayerIsInSightRange = false;
        } else {
            PlayerIsInSightRange = true;
        }
    }

    private System.Collections.IEnumerator Colorless() {
        if (enemyDeadAudioClip == null) yield break;

        for (float time = 0; time <= enemyDeadAudioClip.length; time += Time.deltaTime) {
            var color = Color.white;
            color.a = 0;
            MySpriteRenderer.color = color;
            yield return null;
        }
    }

    private System.Collections.IEnumerator MultiAudio() {
        multiChannelAudioSource = GetComponent<MultiChannelAudioSource>();

        while (!multiChannelAudioSource.Initialized) {
            yield return null;
        }
    } 
    
}
