/*
 * Spawns a ground wave here, rolling right when direction is true, and passes the prefab on so
 * waves can chain.
 */
using UnityEngine;

/// <summary>
/// Instantiates a ground wave
/// </summary>
public class Smash : MonoBehaviour {

    public GameObject smashingPrefab;

    public void StartSmashing(bool direction) {
        Instantiate(smashingPrefab, transform.position, transform.rotation).GetComponent<SmashEffect>().StartActing(direction, smashingPrefab);
    }
}
