/*
 * Drives the player's particle effects. A rolling effect, parented to the player, plays while in
 * ball form and moving faster than 5 units per second. Impact bursts are created as separate
 * instances at collision points and destroyed after the prefab system's duration. The jet pack
 * effect is switched on and off by other callers.
 */
using UnityEngine;

public class PlayerPartileController : MonoBehaviour
{
    public ParticleSystem Impact;
    public GameObject RollingEffect;
    public ParticleSystem JetPackEffect;
    private PlayerBase _player;
    private GameObject RollingEffectInstance;
    private void Awake()
    {
        _player = GetComponent<PlayerBase>();
        RollingEffectInstance = Instantiate(RollingEffect, this.transform);
        RollingEffectInstance.GetComponent<ParticleSystem>().Stop();
    }


    private void Update()
    {
        // Checked every frame, so the rolling effect follows both form changes and the speed
        // threshold; at a speed of exactly 5 it stops.
        if (_player.MyRigidBody.velocity.magnitude > 5 && PlayerBase.IsBall)
        {
            RollingEffectInstance.GetComponent<ParticleSystem>().Play();
        }
        else
        {
            RollingEffectInstance.GetComponent<ParticleSystem>().Stop();
        }

    }

    public void PlayImpactEffect(Vector3 position, Vector3 normal)
    {
        // Vector3.Angle is unsigned, so its sign is taken from the normal: a normal pointing right
        // turns the burst clockwise, one pointing left counter-clockwise.
        GameObject slash = Instantiate(Impact.gameObject, position, Quaternion.Euler(0, 0, -Mathf.Sign(normal.x) * Vector3.Angle(Vector3.up, normal)));
        // The burst is removed once the prefab's main duration has elapsed.
        Destroy(slash, Impact.main.duration);
    }
    

    public void JetPackEnable()
    {
        JetPackEffect.Play();
    }

    public void JetPackDisable()
    {
        JetPackEffect.Stop();
    }
}
