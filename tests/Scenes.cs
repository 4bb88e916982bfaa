using System;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts each test on a fresh world: the project's assets and scenes registered as example/ does,
/// then either the level (scene 0) or a small scene of the same builders.
/// </summary>
public static class Scenes
{
    /// <summary>Loads scene 0, the level of the start, and returns its player.</summary>
    public static PlayerBase LoadLevel()
    {
        Host.Reset();
        Level.Register();
        Host.LoadScene(0);
        return GameManager.PlayerInstance;
    }

    /// <summary>A small scene: managers, a floor from x -20 to 20, the player at (x, 0.9), then build.</summary>
    public static PlayerBase LoadSmall(Action<PlayerBase> build = null, float x = 0f)
    {
        Host.Reset();
        Level.Register();
        Host.RegisterScene(7, () =>
        {
            PlayerBase player = Level.Player(x, 0.9f);
            Level.Managers(player);
            Level.Block("Floor", 0f, -0.5f, 40f, 1f);
            build?.Invoke(player);
        });
        Host.LoadScene(7);
        return GameManager.PlayerInstance;
    }

    /// <summary>Every clip the AudioSources on c's object played, in order of source.</summary>
    public static AudioClip[] Played(Component c) => c.GetComponents<AudioSource>().SelectMany(s => s.played).ToArray();

    /// <summary>Holds a Rewired action for some frames, then lets it go for one.</summary>
    public static void Press(string action, int frames = 1)
    {
        Host.Action(action, 1f);
        for (int i = 0; i < frames; i++) Host.Step();
        Host.Action(action, 0f);
        Host.Step();
    }
}
