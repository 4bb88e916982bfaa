/*
 * Moves a smasher back and forth along one axis between two target transforms, in an endless
 * cycle. Start measures the distance between targets[0] and targets[1] and starts Smash. Smash
 * steps toward the target a tenth of the distance at a time, then plays the sound and particles.
 * ReturnToOriginal steps back the same way and waits waitTime before calling Smash again. While
 * smashing is true, anything damageable that collides with the smasher loses its whole current
 * health.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SmallSmasherBehaviour : MonoBehaviour
{
    [SerializeField] private float waitDelay;
    [SerializeField] private float waitTime = 3;
    [SerializeField] private float returnTime = 1;
    /// <summary>
    /// These values set speed rather than duration: each step waits 0.1 / value seconds. So
    /// timeToHit 10 waits 0.01 seconds per step, and returnTime 1 waits 0.1 seconds, about a second
    /// for the whole return.
    /// </summary>
    [SerializeField] private float timeToHit = 10;


    [SerializeField] private float distance;
    [SerializeField] private Transform[] targets;
    private Transform startTrans;
    private Transform targetTrans;

    [SerializeField] private AudioClip smashClip;
    private AudioSource source;
    bool smashing;
    bool startDelayed;

    public GameObject smashEffect;
    public ParticleSystem smashParticle, smashParticle2;

    void Start()
    {
        source = GetComponent<AudioSource>();
        // The targets array needs at least two entries. Only the first two are used, and their
        // positions set the axis and direction.
        startTrans = targets[0];
        targetTrans = targets[1];

        smashing = false;
        startDelayed = false;

        FindDistace();
        StartCoroutine(Smash());
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.GetComponent<IDamageble>() != null)
        {
            if (smashing)
            {
                // The damage equals the target's current health, so a single hit during the smash
                // takes all of it.
                float damage = collision.gameObject.GetComponent<IDamageble>().GetHealth();
                collision.gameObject.GetComponent<IDamageble>().GetDamaged(transform, damage);
            }
        }
    }

    IEnumerator Smash()
    {
        float step = 0.1f * distance;
        float delay = 0.1f / timeToHit;
        float travelled = 0;
        smashing = true;

        // waitDelay applies here only before the first smash. Later cycles get their pause from
        // the waitDelay at the start of ReturnToOriginal.
        if(!startDelayed)
        {
            yield return new WaitForSeconds(waitDelay);
            startDelayed = true;
        }

        while(travelled < distance)
        {
            transform.position = UpdateDirection(step, smashing);

            travelled += step;
            yield return new WaitForSeconds(delay);
        }

        if(smashClip != null && source != null)
        {
            source.PlayOneShot(smashClip);
        }

        // smashing is cleared before the return, so contacts on the way back do no damage and
        // UpdateDirection moves in the opposite direction.
        smashing = false;
        //particle play
        smashParticle.Play();
        smashParticle2.Play();
        yield return new WaitForSeconds(0.4f);
        StartCoroutine(ReturnToOriginal());
    }

    IEnumerator ReturnToOriginal()
    {
        float step = 0.1f * distance;
        float delay = 0.1f / returnTime;
        float travelled = 0;
        yield return new WaitForSeconds(waitDelay);
        while(travelled < distance)
        {
            transform.position = UpdateDirection(step, smashing);

            travelled += step;
            yield return new WaitForSeconds(delay);
        }

        yield return new WaitForSeconds(waitTime);
        StartCoroutine(Smash());
    }

    /// <summary>
    /// Moves along x when the targets differ in x, otherwise along y. The smash branch moves toward
    /// targetTrans. The other branch subtracts the same signed step to move back toward startTrans.
    /// For example, with the target left of the start, smashing adds -step to x and returning
    /// subtracts -step.
    /// </summary>
    Vector2 UpdateDirection(float step, bool smash)
    {
        if(smash)
        {
            if(targetTrans.position.x < startTrans.position.x)// towards left
            {
                return new Vector2(transform.position.x + -step, transform.position.y);
            }
            else if(targetTrans.position.x > startTrans.position.x)// towards right
            {
                return new Vector2(transform.position.x + step, transform.position.y);
            }
            else if(targetTrans.position.y > startTrans.position.y)// towards up
            {
                return new Vector2(transform.position.x, transform.position.y + step);
            }
            else// towards down
            {
                return new Vector2(transform.position.x, transform.position.y + -step);
            }
        }

        if(targetTrans.position.x < startTrans.position.x)// towards left
        {
            return new Vector2(transform.position.x -  -step, transform.position.y);
        }
        else if(targetTrans.position.x > startTrans.position.x)// towards right
        {
            return new Vector2(transform.position.x - step, transform.position.y);
        }
        else if(targetTrans.position.y > startTrans.position.y)// towards up
        {
            return new Vector2(transform.position.x, transform.position.y - step);
        }
        else// towards down
        {
            return new Vector2(transform.position.x, transform.position.y -  -step);
        }
    }

    void FindDistace()
    {
        // Computed only in Start, so moving the targets later does not change the travel length.
        distance = Vector3.Distance(startTrans.position, targetTrans.position);
    }
}
