/*
 * Invokes onTriggerExit when a collider tagged Player leaves this trigger; with worksOnlyOnce set,
 * only the first such exit fires it.
 */
using UnityEngine;
using UnityEngine.Events;

public class TriggerExitEvent : MonoBehaviour
{
    public bool worksOnlyOnce;

    public UnityEvent onTriggerExit;

    /// <summary>
    /// Set false by the first invoke and only checked while worksOnlyOnce is true.
    /// </summary>
    private bool firstTime = true;

    private Transform player;
    private Bounds bounds;

    private void Awake()
    {
        player = GameManager.PlayerInstance.transform;

        bounds = GetComponent<Collider2D>().bounds;
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (!other.CompareTag("Player")) return;

        if (worksOnlyOnce)
        {
            if (firstTime)
            {
                onTriggerExit.Invoke();
                firstTime = false;
            }
        }
        else
        {
            onTriggerExit.Invoke();
        }
    }


}
