/*
 * Invokes onTriggerEnter when a collider tagged Player enters this trigger; with worksOnlyOnce
 * set, only the first such entry fires it.
 */
using UnityEngine;
using UnityEngine.Events;

public class TriggerEnterEvent : MonoBehaviour
{
    public bool worksOnlyOnce;

    public UnityEvent onTriggerEnter;

    /// <summary>
    /// Cleared after the first invoke, so later entries are ignored while worksOnlyOnce is true.
    /// </summary>
    private bool firstTime = true;

    private Transform player;
    private Bounds bounds;

    private void Awake()
    {
        player = FindObjectOfType<PlayerBase>().transform;

        bounds = GetComponent<Collider2D>().bounds;
    }

    private void Update()
    {

    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!other.CompareTag("Player")) return;

        if (worksOnlyOnce)
        {
            if (firstTime)
            {
                onTriggerEnter.Invoke();
                firstTime = false;
            }
        }
        else
        {
            onTriggerEnter.Invoke();
        }
    }


}
