/*
 * Maps named player sound events to clips held in a PlayerAudioLibrary asset and plays each one
 * through MultiChannelAudioSource.PlayOneShotAtSequence. On Awake it caches the local AudioSource
 * and starts a coroutine that fetches the MultiChannelAudioSource on the same object, then waits
 * until that source reports Initialized. Most play methods pick a single fixed clip. The launch,
 * slice and shooting methods choose a clip by an integer index, and an index with no matching case
 * plays nothing.
 */
using System.Collections;
using UnityEngine;

public class PlayerAudioController : MonoBehaviour
{
    /// <summary>
    /// Filled from the AudioSource on the same GameObject in Awake.
    /// </summary>
    [HideInInspector] public AudioSource audioSource;
    /// <summary>
    /// Serialized, but MultiAudio overwrites it with the component found on this GameObject, so a
    /// value set in the inspector is replaced.
    /// </summary>
    [SerializeField] MultiChannelAudioSource multiChannelAudioSource;
    public PlayerAudioLibrary audioLibrary;
    private void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        StartCoroutine(MultiAudio());
    }
    /// <summary>
    /// StartCoroutine runs this body up to its first yield straight away, so the field is assigned
    /// during Awake. The loop then polls once per frame until Initialized is true, and nothing
    /// further runs after the wait ends.
    /// </summary>
    IEnumerator MultiAudio()
    {
        multiChannelAudioSource = GetComponent<MultiChannelAudioSource>();

        while (!multiChannelAudioSource.Initialized)
        {
            yield return null;
        }
    }
    private void Update()
    {
        
    }

    public void PlayHurtSound()
    {
        multiChannelAudioSource.PlayOneShotAtSequence(audioLibrary.HurtSound);
    }

    public void PlayDeathSound()
    {
        multiChannelAudioSource.PlayOneShotAtSequence(audioLibrary.DeadSound);
    }
    public void PlayBounceSound()
    {
        multiChannelAudioSource.PlayOneShotAtSequence(audioLibrary.BounceSound);
    }

    /// <summary>
    /// Index 0 plays LaunchSound, 1 plays ChargejumpSound and 2 plays ChargejumpSound2.
    /// PlayerBallController passes 0 for both mouse and stick launches.
    /// </summary>
    public void PlayLaunchSound(int i)
    {
        switch (i)
        {
            case 0:
                multiChannelAudioSource.PlayOneShotAtSequence(audioLibrary.LaunchSound);
                break;
            case 1:
                multiChannelAudioSource.PlayOneShotAtSequence(audioLibrary.ChargejumpSound);
                break;
            case 2:
                multiChannelAudioSource.PlayOneShotAtSequence(audioLibrary.ChargejumpSound2);
                break;
        }
    }

    public void PlayExplosionSound()
    {
        multiChannelAudioSource.PlayOneShotAtSequence(audioLibrary.ExplosionSound);
    }

    /// <summary>
    /// Plays the same clip as PlayLaunchSound(1).
    /// </summary>
    public void PlayChargeSound()
    {
        multiChannelAudioSource.PlayOneShotAtSequence(audioLibrary.ChargejumpSound);
    }

    public void PlayLandingSound()
    {
        multiChannelAudioSource.PlayOneShotAtSequence(audioLibrary.Landing);
    }

    public void PlayJumpSound()
    {
        multiChannelAudioSource.PlayOneShotAtSequence(audioLibrary.JumpSound);
    }

    public void PlayShieldSound()
    {
        multiChannelAudioSource.PlayOneShotAtSequence(audioLibrary.Shield);
    }
    public void PlayTransformToWalkSound()
    {
        multiChannelAudioSource.PlayOneShotAtSequence(audioLibrary.TransformToWalk);
    }
    public void PlayTransformToBallSound()
    {
        multiChannelAudioSource.PlayOneShotAtSequence(audioLibrary.TransformToBall);
    }

    public void PlayTransformErrorSound()
    {
        multiChannelAudioSource.PlayOneShotAtSequence(audioLibrary.TransformError);
    }
    /// <summary>
    /// Index 0 plays SliceSound and 1 plays SliceSound2; any other value is silent.
    /// </summary>
    public void PlaySliceSound(int i)
    {
        switch (i)
        {
            case 0:
                multiChannelAudioSource.PlayOneShotAtSequence(audioLibrary.SliceSound);
                break;
            case 1:
                multiChannelAudioSource.PlayOneShotAtSequence(audioLibrary.SliceSound2);
                break;
        }
    }
    /// <summary>
    /// Index 0 is the gun, 1 the shotgun, 2 the grenade and 3 the laser; any other value plays
    /// nothing.
    /// </summary>
    public void PlayShootingSound(int i)
    {
        switch (i)
        {
            case 0:
                multiChannelAudioSource.PlayOneShotAtSequence(audioLibrary.GunSound);
                break;
            case 1:
                multiChannelAudioSource.PlayOneShotAtSequence(audioLibrary.ShotgunSound);
                break;
            case 2:
                multiChannelAudioSource.PlayOneShotAtSequence(audioLibrary.GrenadeSound);
                break;
            case 3:
                multiChannelAudioSource.PlayOneShotAtSequence(audioLibrary.LaserSound);
                break;
        }
    }
}
