/*
 * Looks up and keeps the Rigidbody2D attached to the same GameObject when the component awakes.
 */
using UnityEngine;

public class GravityController : MonoBehaviour
{
    private Rigidbody2D _myRigidbody;
    private void Awake()
    {
        _myRigidbody = GetComponent<Rigidbody2D>();
    }
    private void Update()
    {
    }
    private void FixedUpdate()
    {
    }
}
