/*
 * Removes its own GameObject whenever DestroySelf is called.
 */
using UnityEngine;

public class Explosion : MonoBehaviour
{
    public void DestroySelf()
    {
        Destroy(gameObject);
    }
}
