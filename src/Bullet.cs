/*
 * Flies a projectile along its own right axis until it touches something damageable or tagged
 * Ground, or outlives _timeToDestroy; hits apply Damage and spawn the impact effect, and every end
 * leaves the trail behind to fade.
 */
using UnityEngine;

public class Bullet : MonoBehaviour, IBlockable {
    [SerializeField] private float _speed;
    [SerializeField] private float _timeToDestroy;
    [SerializeField] private GameObject HitParticle;
    public float Damage = 20;

    private ParticleSystem trail;
    private float _timeStart;

    private void Awake() {
        _timeStart = Time.time;
        if (GetComponentInChildren<ParticleSystem>() != null)
            trail = GetComponentInChildren<ParticleSystem>();
    }

    private void Update() {
        if (_timeStart + _timeToDestroy < Time.time) {
            DestroySelfAndKeepTrail();
        }

        // Its own right axis in local space is x, so this moves _speed units per second along the
        // current facing.
        transform.Translate(_speed * transform.InverseTransformDirection(transform.right) * Time.deltaTime);
    }

    public void CreateImpact() {
        if (HitParticle != null) {
            Destroy(Instantiate(HitParticle, transform.position, Quaternion.identity), 1f);
        }
    }

    private void OnTriggerEnter2D(Collider2D other) {
        if (other.GetComponent<IDamageble>() != null) {
            other.GetComponent<IDamageble>().GetDamaged(transform, Damage, false, false, new Vector3());
            CreateImpact();
            DestroySelfAndKeepTrail();
        }
        else {
            if (other.CompareTag("Ground")) {
                CreateImpact();
                DestroySelfAndKeepTrail();
            }
        }
    }

    /// <summary>
    /// Unparenting lets the trail outlive the bullet by its main duration; deactivating stops
    /// movement and triggers before the delayed Destroy.
    /// </summary>
    private void DestroySelfAndKeepTrail() {
        if (trail != null) {
            Destroy(trail.gameObject, trail.main.duration);
            trail.transform.parent = null;
        }

        Destroy(gameObject, 0.1f);
        gameObject.SetActive(false);
    }
}
