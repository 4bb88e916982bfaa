using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Boss1 smash atack logic. Is a recursive "prefab" that will be created after the first one, to simulate rolling
/// </summary>
 public class SmashEffect : MonoBehaviour {

    public bool right;
    public GameObject smashingPrefab;
    public Transform nextPosition;
    public Boss1PhaseTwoBehaviour parentPosition;
    bool tryDamage;
    [SerializeField] Animator _animator;
    [SerializeField] float _damage;

    [SerializeField] AudioClip wave;
    [SerializeField] AudioSource source;

    private void Awake() {
        _animator = GetComponent<Animator>();
        source = GetComponent<AudioSource>();
    }

    /// <summary>
    /// While the wave is active, the player inside of it is damaged.
    /// </summary>
    private void OnTriggerStay2D(Collider2D hit) {
        // tryDamage limits each wave to one hit, landed only inside its open window.
        if (hit.CompareTag("Player") && hit.GetComponent<IDamageble>() != null && tryDamage == false) {
            hit.GetComponent<IDamageble>().GetDamaged(transform, _damage);
            tryDamage = true;
        }
    }

    /// <summary>
    /// Picks the spawn point of the next ground wave according to the rolling direction.
    /// </summary>
    void NextPosition() {
        // Child order matters: WeaponHolder 0 is the right-hand spawn point and 1 the left.
        WeaponHolder[] weapons = GetComponentsInChildren<WeaponHolder>();
        for (int i = 0; i < weapons.Length; i++) {
            if (right && i == 0){
                nextPosition = weapons[i].transform;
            }
            if (right == false && i == 1){
                nextPosition = weapons[i].transform;
            }
        }
    }

    /// <summary>
    /// Generates the next ground wave.
    /// </summary>
    public void CreateNext() {
        Instantiate(smashingPrefab, nextPosition.position, nextPosition.rotation).GetComponent<SmashEffect>().StartActing(right, smashingPrefab);
    }

    /// <summary>
    /// It does not hit the player immediately, to give more chances for dodging. When an obstacle blocks the way, the boss is told to start charging.
    /// </summary>
    IEnumerator Act() {
        tryDamage = true;
        source.PlayOneShot(wave);
        _animator.Play("ShockWave");
        // Steps are 0.04 s apart. Damage opens at step 2 (0.08 s) and closes at step 4 (0.16 s),
        // when the next wave spawns or the boss is told to charge. The object is destroyed at 0.24
        // s.
        for (int i = 0; i <= 5; i++) {
            if (i == 2) {
                tryDamage = false;
            }
            if (i == 4) {
                tryDamage = true;
                if (ShouldCreate) {
                    CreateNext();
                } else {
                    // A blocked wave ends the chain and signals the phase-two boss found in the
                    // scene.
                    var boss = FindObjectOfType<Boss1PhaseTwoBehaviour>();
                    if (boss != null) {
                        boss.StartCharge = true;
                    }
                }
            }
            yield return new WaitForSeconds(0.04f);
            if (i == 5) {
                Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// Checks if there is an obstacle.
    /// </summary>
    bool ShouldCreate {
        // Any Ground collider within 2 units in the rolling direction blocks further waves.
        get {
            bool can = true;
            RaycastHit2D[] hits;
            if (right) {
                hits = Physics2D.RaycastAll(transform.position + new Vector3(0.15f, 0), Vector2.right, 2f);
            } else {
                hits = Physics2D.RaycastAll(transform.position + new Vector3(-0.15f, 0), Vector2.left, 2f);
            }
            foreach (var hit in hits) {
                if (hit.transform.CompareTag("Ground")) {
                    can = false;
                }
            }
            return can;
        }
    }

    public void StartActing(bool direction, GameObject prefab) {
        smashingPrefab = prefab;
        right = direction;
        // The next spawn point is only resolved when unblocked. Act calls CreateNext under the
        // same check.
        if (ShouldCreate) {
            NextPosition();
        }
        StartCoroutine(Act());
    }
}
