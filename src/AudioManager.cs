/*
 * Keeps one audio manager alive across scenes and routes audio through the main mixer. Awake keeps
 * the first instance, marks it to survive scene loads and destroys later copies. It then puts the
 * sound and music sources on the mixer's Sound and Music groups, loading the mixer from Resources
 * when none is assigned. UpdateVolumes copies saved volumes into the mixer, PlayAtPoint plays
 * one-off clips at a position, and a sceneLoaded handler rebinds the player's audio source after
 * each load.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(AudioSourceProxy))]
[RequireComponent(typeof(MultiChannelAudioSource))]
public class AudioManager : MonoBehaviour
{
    private AudioSourceProxy proxy;
    private MultiChannelAudioSource multiSource;
    [SerializeField] private AudioMixer mainAudiomixer;
    [SerializeField] private AudioSource sound;
    [SerializeField] private AudioSource music;
    [SerializeField] private AudioSource playerAudio;

    public static AudioManager Instance;


    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        else
        {
            Destroy(gameObject);
        }

        if (mainAudiomixer == null)
        {
            mainAudiomixer = Resources.Load("MainMixer") as AudioMixer;
        }
        // FindMatchingGroups returns an array, and index 0 takes the first group whose path
        // matches the name.
        sound.outputAudioMixerGroup = mainAudiomixer.FindMatchingGroups("Sound")[0];
        music.outputAudioMixerGroup = mainAudiomixer.FindMatchingGroups("Music")[0];
        
    }
    
    void Update()
    {
        
    }

    public void UpdateVolumes()
    {
        // A missing key falls back to -20, and each value is passed unchanged to the exposed mixer
        // parameter.
        float masterVolume = PlayerPrefs.GetFloat("masterVolume", -20);
        float musicVolume = PlayerPrefs.GetFloat("musicVolume", -20);
        float soundVolume = PlayerPrefs.GetFloat("soundVolume", -20);

        mainAudiomixer.SetFloat("MasterVolume", masterVolume);
        mainAudiomixer.SetFloat("MusicVolume", musicVolume);
        mainAudiomixer.SetFloat("SoundVolume", soundVolume);
    }

    public void PlayAtPoint(AudioClip clip, Vector3 position)
    {
        GameObject go = new GameObject("Point")
        {
            transform = { position = position }
        };

        var audioSource = go.AddComponent<AudioSource>();

        audioSource.outputAudioMixerGroup = mainAudiomixer.FindMatchingGroups("Sound")[0];
        audioSource.clip = clip;

        audioSource.Play();
        // The temporary object is destroyed after clip.length seconds, so it lasts just long
        // enough for the clip to play.
        Destroy(go, clip.length);
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        RefreshReferences();
    }

    private void RefreshReferences()
    {
        //Find the referansce of the audiosources we need.
        PlayerAudioController player = FindObjectOfType<PlayerAudioController>();
        // In a scene with no PlayerAudioController, playerAudio keeps its previous reference.
        if (player == null) return;
        playerAudio = player.audioSource;
        playerAudio.outputAudioMixerGroup = mainAudiomixer.FindMatchingGroups("Sound")[0];
    }

    private void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable stops the static sceneLoaded event from
        // calling a disabled or destroyed manager.
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }
}
