/*
 * Spawns flying enemies during the boss's first phase and removes the spawners when the second
 * phase begins. StartActing runs two coroutines. BlobEnemies makes a random FlyBlobber child blob
 * until more than three FlyEnemy children exist. TendChildren then polls once a second and
 * restarts spawning when fewer than three remain. WaitForSecondPhase polls the boss every frame;
 * when PhaseOne turns false, it destroys the blobbers 0.6 seconds apart and then this object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Boss1Checker : MonoBehaviour
{
    [SerializeField] GameObject Boss1;
    [SerializeField] FlyBlobber[] blobbers;
    public bool phase;
    private bool phaseOne;
    bool alive;

    private void Start()
    {
        phaseOne = true;
        phase = Boss1.GetComponent<Boss1>().PhaseOne;

        blobbers = GetComponentsInChildren<FlyBlobber>();
    }

    public void StartActing()
    {
        StartCoroutine(BlobEnemies());
        StartCoroutine(WaitForSecondPhase());
    }

    IEnumerator TendChildren()
    {
        //just to check that the number of childrens for next coroutine is right.
        while (alive)
        {
            yield return new WaitForSeconds(1f);
            if (GetComponentsInChildren<FlyEnemy>().Length < 3)
            {
              alive = false;
            }
        }
        StartCoroutine(BlobEnemies());
    }

    IEnumerator BlobEnemies()
    {
        FlyEnemy[] FlyEnemies = GetComponentsInChildren<FlyEnemy>();
        // Spawning continues while there are three or fewer enemies and stops once there are four.
        while (FlyEnemies.Length <= 3)
        {

            System.Random random = new System.Random();
            int blobberIndex = random.Next(blobbers.Length);
            // Next(2, 6) excludes the upper bound, so each wait is a whole 2 to 5 seconds. The
            // count is re-read only after that wait.
            float waitTime = random.Next(2, 6);
            StartCoroutine(blobbers[blobberIndex].Blob(waitTime));
            yield return new WaitForSeconds(waitTime);
            FlyEnemies = GetComponentsInChildren<FlyEnemy>();
        }

        alive = true;
        StartCoroutine(TendChildren());
    }

    IEnumerator WaitForSecondPhase()
    {
        while (phaseOne)
        {
            phase = Boss1.GetComponent<Boss1>().PhaseOne;
            if (!phase)
            {
                phaseOne = false;
                StartCoroutine(DestroyChildren());
            }
            yield return null;
        }
    }

    IEnumerator DestroyChildren()
    {

        foreach (FlyBlobber blober in blobbers)
        {
            blober.DestroyBlobber();
            yield return new WaitForSeconds(0.6f);
        }
        yield return new WaitForSeconds(3);
        // Destroying this object also stops its coroutines, including any TendChildren or
        // BlobEnemies loop still running.
        Destroy(gameObject);
    }
}
