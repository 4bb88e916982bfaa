/*
 * Creates the Rewired input manager from a prefab, but only if the scene lacks one.
 */
using UnityEngine;

public class EventSystemChecker : MonoBehaviour
{
    [SerializeField]
    private GameObject _inputManager;

    private void Awake()
    {
        if (!FindObjectOfType<Rewired.InputManager>())
        {
            Instantiate(_inputManager);
        }
    }
}
