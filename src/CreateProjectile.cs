/*
 * Plays the optional shoot clip once when Action runs and spawns one projectilePrefab at
 * firePosition's position and rotation.
 */
using UnityEngine;
using UnityEngine.Events;

public class CreateProjectile : MixinBase
{
    public Transform projectilePrefab;
    public Transform firePosition;
    [SerializeField] private AudioClip shoot;
    private AudioSource source;

    private void Awake()
    {
        // Stays null when no AudioSource is attached, so Action skips the sound.
        source = GetComponent<AudioSource>();
    }

    public override void Action()
    {
        if (source != null && shoot != null)
        {
            source.PlayOneShot(shoot);
        }
        Instantiate(projectilePrefab, firePosition.position, firePosition.rotation);
    }
}
