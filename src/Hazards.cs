/*
 * While isOn, a 2D collision hits any IDamageble object for damage equal to its current health,
 * passing this transform and false.
 */
using UnityEngine;

public class Hazards : MonoBehaviour
{
    [SerializeField]
    private bool isOn = true;

    private void OnCollisionEnter2D(Collision2D other)
    {
        if (!isOn) return;

        if (other.gameObject.GetComponent<IDamageble>() != null)
        {
            float damage = other.gameObject.GetComponent<IDamageble>().GetHealth();
            other.gameObject.GetComponent<IDamageble>().GetDamaged(transform, damage, false);
        }
    }
}
