/*
 * After a delay, Blob spawns a fly as a child that patrols between the first two waypoints,
 * provided the blobber is still alive. DestroyBlobber clears alive, destroys one child fly, then
 * after 0.5 s leaves a death effect and destroys itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FlyBlobber : MonoBehaviour {
    private int children;
    [SerializeField] GameObject fly;
    public GameObject deathEffect;
    private bool alive;

    public Vector3[] Waypoints;

    private Vector3[] globalWaypoints;

    void Awake() {
        alive = true;
        children = 0;
    }

    public IEnumerator Blob(float wait = 2f) {
        yield return new WaitForSeconds(wait);
        if (alive == true) {
            GameObject child = Instantiate(fly, transform.position, transform.rotation, transform);
            // Waypoints must hold at least two entries.
            child.GetComponent<FlyEnemy>().StartPatrol(Waypoints[0], Waypoints[1], true);
        }
    }

    IEnumerator Die() {
        // Only the first FlyEnemy found on this object or its children is destroyed.
        FlyEnemy f = GetComponentInChildren<FlyEnemy>();
        if (f != null) {
            f.DestroyFlyEnemy();
        }
        yield return new WaitForSeconds(0.5f);
        Destroy(Instantiate(deathEffect, transform.position, Quaternion.identity), 3f);
        Destroy(gameObject);
    }

    public void DestroyBlobber() {
        // Clearing alive also stops a spawn whose delay is already running.
        alive = false;
        StopCoroutine("Blob");
        StartCoroutine(Die());
    }

    private void OnDrawGizmos() {
        if (Waypoints != null) {
            Gizmos.color = Color.red;
            float size = 0.3f;

            for (int i = 0; i < Waypoints.Length; i++) {
                // Waypoints are offsets from the blobber's position.
                Vector3 globalWaypointPos = Waypoints[i] + transform.position;
                Gizmos.DrawLine(globalWaypointPos - Vector3.up * size, globalWaypointPos + Vector3.up * size);
                Gizmos.DrawLine(globalWaypointPos - Vector3.right * size, globalWaypointPos + Vector3.right * size);
            }
        }
    }
}
