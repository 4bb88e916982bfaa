/*
 * Starts the child Turret's attack when the player enters this trigger, unless the turret is
 * already charging. On the turret's death, it hides all child sprites and destroys itself, and the
 * turret with it, after the given delay.
 */
using UnityEngine;

public class TurretTrigger : MonoBehaviour
{
    Turret _turret;
    bool shooting;

    void Awake()
    {
        shooting = false;
        _turret = GetComponentInChildren<Turret>();
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        shooting = _turret.charging;
        if (other.gameObject.CompareTag("Player") && !shooting)
        {
            _turret.StartAttacking();
        }
    }

    public void Die(float time)
    {
        var rendereres = GetComponentsInChildren<SpriteRenderer>();
        foreach (var item in rendereres)
        {
            Color c = Color.white;
            c.a = 0f;
            item.color = c;
        }
        Destroy(gameObject, time);
    }
}
