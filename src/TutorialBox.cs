/*
 * Opens or closes the box by setting the Animator's "open" bool, which its controller turns into
 * the matching animation.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class TutorialBox : MonoBehaviour
{
    private Animator animator;

    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    public void SetToOpen()
    {
        animator.SetBool("open", true);
    }

    public void SetToClosed()
    {
        animator.SetBool("open", false);
    }
}
