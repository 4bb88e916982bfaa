/*
 * Throws a grenade with an impulse when it starts. When its trigger touches a collider tagged
 * Ground or Player, it damages each damageable object within ExplosionRadius once, plays the
 * explosion clip and spawns a short-lived effect. It then keeps its sprite transparent until it
 * destroys itself after the clip's length, and the exploding flag stops a second detonation in
 * that time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Attached to Boss1's Grenade. Its logic.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
public class Boss1Grenade : MonoBehaviour {

    /// <summary>
    /// Applied once in Start as an impulse in the grenade's local frame, so the rotation it spawns
    /// with sets the throw direction.
    /// </summary>
    public Vector2 ForceToAdd;
    public GameObject explosionPrefab;
    public float ExplosionDamage;
    public float ExplosionRadius;
    public float ProjectileRadius;
    /// <summary>
    /// Only colliders on these layers are gathered by the blast overlap.
    /// </summary>
    [SerializeField] LayerMask affectedLayers;
    [SerializeField] AudioClip explosion;

    AudioSource source;
    SpriteRenderer sprite;
    /// <summary>
    /// Set by Detonate and checked on each trigger contact, so contacts during the lingering clip
    /// don't explode again.
    /// </summary>
    bool exploding;

    void Start() {
        exploding = false;
        sprite = GetComponent<SpriteRenderer>();
        source = GetComponent<AudioSource>();
        GetComponent<Rigidbody2D>().AddRelativeForce(ForceToAdd, ForceMode2D.Impulse);
    }

    /// <summary>
    /// When the projectile touches the ground or the player, it explodes.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D collision) {
        if (collision.transform.CompareTag("Ground") || collision.transform.CompareTag("Player")) {
            if (!exploding) {
                Detonate();
            }
        }
    }

    /// <summary>
    /// Damages everything damageable in a circle around the point where the projectile explodes.
    /// </summary>
    void Detonate() {
        exploding = true;
        Collider2D[] col = Physics2D.OverlapCircleAll(transform.position, ExplosionRadius, affectedLayers);
        // Instance IDs of objects already hit. An object with several colliders inside the circle
        // is damaged only once.
        List<int> damaged = new List<int>();
        foreach (Collider2D c in col) {
            bool alreadyDamaged = false;
            foreach (int i in damaged) {
                if (c.gameObject.GetInstanceID() == i) {
                    alreadyDamaged = true;
                }
            }
            if (c.GetComponent<IDamageble>() != null && !alreadyDamaged) {
                damaged.Add(c.gameObject.GetInstanceID());
                c.GetComponent<IDamageble>().GetDamaged(transform, ExplosionDamage);
            }
        }
        source.PlayOneShot(explosion);
        StartCoroutine(Colorless());
        // The visual effect is removed after 1 second, whatever the clip's length.
        Destroy(Instantiate(explosionPrefab, transform.position, Quaternion.identity), 1f);
        // The grenade stays alive for the clip's length so the one-shot on its own AudioSource
        // keeps playing. Meanwhile Colorless keeps it invisible.
        Destroy(gameObject, explosion.length);
    }

    IEnumerator Colorless() {
        // Sets transparent white every frame until explosion.length seconds of frame time have
        // passed.
        for (float time = 0f; time <= explosion.length; time +=Time.deltaTime) {
            Color c = Color.white;
            c.a = 0f;
            sprite.color = c;
            yield return null;
        }
    }

    private void OnDrawGizmosSelected() {
        // Editor-only preview of the blast circle, drawn when the object is selected.
        Gizmos.color = new Color(1, 0.2f, 0.2f, 0.5f);
        Gizmos.DrawSphere(transform.position, ExplosionRadius);
    }
}
