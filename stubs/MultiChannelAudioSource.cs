// Stand-in for MultiChannelAudioSource, an audio package: one-shots played in turn through several
// AudioSource channels made on its own object, so overlapping sounds don't cut each other off.
// AudioSourceProxy is the package's component that AudioManager requires. Not the package's code;
// written from the game's calls.
using UnityEngine;

public class MultiChannelAudioSource : MonoBehaviour
{
    [SerializeField] private int channelCount = 4;
    private AudioSource[] channels;
    private int next;

    public bool Initialized { get; private set; }

    private void Awake()
    {
        channels = new AudioSource[channelCount];
        for (int i = 0; i < channelCount; i++) channels[i] = gameObject.AddComponent<AudioSource>();
        Initialized = true;
    }

    public void PlayOneShotAtSequence(AudioClip clip)
    {
        channels[next].PlayOneShot(clip);
        next = (next + 1) % channels.Length;
    }
}

public class AudioSourceProxy : MonoBehaviour { }
