/*
 * Plays the optional shoot clip once when Action runs, then spawns ProjectileCount copies of
 * ProjectilePrefab at FirePosition, each with its own random turn and sideways offset.
 */
using UnityEngine;

public class CreateProjectiles : MixinBase
{
    public Transform ProjectilePrefab;

    public int ProjectileCount;
    public float AngleSpread;
    public float PositionSpread;

    public Transform FirePosition;
    [SerializeField] private AudioClip shoot;
    private AudioSource source;

    private void Awake()
    {
        source = GetComponent<AudioSource>();
    }

    public override void Action()
    {
        if(source != null && shoot != null)
        {
            source.PlayOneShot(shoot);
        }

        // A ProjectileCount of zero or less spawns nothing, though the sound still plays.
        for (int i = 0; i < ProjectileCount; i++)
        {
            Transform t = Instantiate(ProjectilePrefab, FirePosition.position, FirePosition.rotation);

            // Turns the copy about its z axis by a random angle between -AngleSpread and
            // AngleSpread.
            t.Rotate(Vector3.forward, Random.Range(-AngleSpread, AngleSpread));

            // Only world x is shifted, so y and z stay at FirePosition.
            t.position = new Vector3(
                Random.Range(-PositionSpread, PositionSpread) + t.position.x,
                t.position.y, t.position.z
                );
        }
    }
}
