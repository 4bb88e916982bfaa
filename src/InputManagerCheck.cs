/*
 * Keeps only the first instance alive; any later instance destroys its own GameObject in Awake.
 */
using UnityEngine;

public class InputManagerCheck : MonoBehaviour
{
    static InputManagerCheck _instance;

    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            return;
        }

        if (_instance != this)
        {
            Destroy(gameObject);
        }
    }
}
