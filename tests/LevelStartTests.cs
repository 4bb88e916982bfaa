/*
 * Loads the start level and checks that the player, the Rewired input manager and the audio
 * sources are wired to the right mixer groups. It then reloads scene 0 and checks that each
 * persistent manager stays single while the player is replaced. Spawning another input manager
 * prefab must still leave one InputManagerCheck, and no errors may be logged.
 */
using UnityEngine;
using Xunit;

public class LevelStartTests
{
    [Fact]
    public void LevelStartKeepsOneManagerOfEachAcrossAReload()
    {
        PlayerBase player = Scenes.LoadLevel();
        Host.Step();
        Assert.Same(Object.FindObjectOfType<PlayerBase>(), GameManager.PlayerInstance);
        Assert.NotNull(Object.FindObjectOfType<Rewired.InputManager>());
        AudioManager audio = AudioManager.Instance;
        Assert.Equal("Sound", Host.Get<AudioSource>(audio, "sound").outputAudioMixerGroup.name);
        Assert.Equal("Music", Host.Get<AudioSource>(audio, "music").outputAudioMixerGroup.name);
        Assert.Equal("Sound", player.GetComponent<PlayerAudioController>().audioSource.outputAudioMixerGroup.name);

        UnityEngine.SceneManagement.SceneManager.LoadScene(0);
        Host.Step();
        // Both steps run before the managers are counted, so any duplicates that the reload
        // creates have had time to be removed.
        Host.Step();
        Assert.Same(audio, AudioManager.Instance);
        Assert.Single(Object.FindObjectsOfType<AudioManager>());
        Assert.Single(Object.FindObjectsOfType<GameManager>());
        Assert.Single(Object.FindObjectsOfType<InputManagerCheck>());
        Object.Instantiate(Level.A.InputManager);
        Host.Step();
        Assert.Single(Object.FindObjectsOfType<InputManagerCheck>());
        Assert.NotSame(player, GameManager.PlayerInstance);
        Assert.Same(Object.FindObjectOfType<PlayerBase>(), GameManager.PlayerInstance);
        Assert.Empty(Host.Errors);
    }
}
