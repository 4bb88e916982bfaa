/*
 * A ScriptableObject asset, created from the editor's Create menu, that holds one AudioClip per
 * player sound. PlayerAudioController reads these fields by name, and its indexed play methods map
 * integers onto some of them.
 */
using UnityEngine;

[CreateAssetMenu]
public class PlayerAudioLibrary : ScriptableObject
{
    public AudioClip LaunchSound;
    public AudioClip GunSound;
    public AudioClip ShotgunSound;
    public AudioClip GrenadeSound;
    public AudioClip LaserSound;
    public AudioClip HurtSound;
    public AudioClip BounceSound;
    public AudioClip DeadSound;
    public AudioClip ExplosionSound;
    public AudioClip SliceSound;
    public AudioClip SliceSound2;
    public AudioClip ChargejumpSound;
    public AudioClip ChargejumpSound2;
    public AudioClip Landing;
    public AudioClip Shield;
    public AudioClip TransformToWalk;
    public AudioClip TransformToBall;
    public AudioClip TransformError;
    public AudioClip JumpSound;
}
