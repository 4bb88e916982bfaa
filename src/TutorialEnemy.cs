/*
 * Dying only sets the animator's "Die" trigger, and removal is left to the public Destroy method.
 * SetRandomSpeed gives the animator a Speed between 0.5 and 3.
 */
using UnityEngine;

public class TutorialEnemy : FlyEnemy
{
    public override void Die()
    {
        MyAnimator.SetTrigger("Die");
    }

    public void Destroy()
    {
        Destroy(gameObject);
    }

    public void SetRandomSpeed()
    {
        MyAnimator.SetFloat("Speed", Random.Range(.5f, 3f));
    }
}
