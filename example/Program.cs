/*
 * Resets Host, registers the project and loads scene 0. It then runs 500 frames, each time setting
 * scripted input, stepping Host once, printing state changes and, on every 25th frame, a status
 * line. At the end it prints each distinct script error by its first line. The player is read once
 * after loading, and every later call uses that instance.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// The start: loads the level as the engine would, plays ten seconds of it with scripted input
/// (walk, jump, shoot, switch weapon, change form, launch the ball) and prints what the scripts
/// make of it: a line every half second and the events in between.
/// </summary>
public static class Program
{
    /// <summary>
    /// Empty until the first frame, so that frame only stores a snapshot and prints nothing.
    /// </summary>
    private static string lastEvents = "";

    public static void Main()
    {
        Host.Reset();
        Level.Register();
        Host.LoadScene(0);
        PlayerBase player = GameManager.PlayerInstance;
        Console.WriteLine($"scene 0 loaded: player {player.name}, {UnityEngine.Object.FindObjectOfType<AudioManager>().name}, " +
                          $"input manager {(UnityEngine.Object.FindObjectOfType<Rewired.InputManager>() ? "made" : "missing")}");
        for (int frame = 1; frame <= 500; frame++)
        {
            // The time at the end of this frame, so frame 25 gives 25 × FrameTime.
            float t = frame * Host.FrameTime;
            // Input is set before Step so this step sees it, and Events runs afterwards to compare
            // the new state.
            Script(t, player);
            Host.Step();
            Events(t, player);
            if (frame % 25 == 0) Report(t, player);
        }
        // Errors are grouped by their first line, so a repeated failure prints once.
        foreach (string error in Host.Errors.Select(e => e.Split('\n')[0]).Distinct()) Console.WriteLine("script error: " + error);
    }

    /// <summary>The player's hands: Rewired actions and the mouse, by time.</summary>
    private static void Script(float t, PlayerBase player)
    {
        // Each window is open at its start and closed at its end, (from, to]. Every action is set
        // on each frame, to 0 outside its windows, so no input stays held.
        bool between(float from, float to) => t > from && t <= to;
        // The mouse aims 5 units right of the player, and 6 right and 0.2 up during (6.4, 7.3].
        Vector3 aim = between(6.4f, 7.3f) ? new Vector3(6f, 0.2f, 0f) : new Vector3(5f, 0f, 0f);
        Level.MouseAt(player.transform.position + aim);
        Host.Action("Horizontal", between(1f, 2f) ? 1f : 0f);
        Host.Action("Jump", between(2.2f, 2.24f) || between(2.5f, 2.54f) ? 1f : 0f);
        Host.Action("Shoot", between(3.5f, 3.56f) || between(4.5f, 4.52f) || between(6.6f, 7.2f) ? 1f : 0f);
        Host.Action("SwitchWeapon", between(4f, 4.02f) ? 1f : 0f);
        Host.Action("Transform", between(6f, 6.04f) ? 1f : 0f);
    }

    private static void Events(float t, PlayerBase player)
    {
        var small = UnityEngine.Object.FindObjectOfType<SmallEnemy>();
        // A snapshot of five fields joined by '|'; each field that differs from the previous
        // snapshot prints as old -> new. A destroyed or missing small enemy converts to false, so
        // its field reads gone.
        string now = $"{(PlayerBase.IsBall ? "ball form" : "standing form")}|weapon {Level.A.CurrentWeapon.Value}|" +
              $"small enemy {(small ? ((IDamageble)small).GetHealth().ToString("F0") : "gone")}|grenades {Level.A.Grenades.Value:F0}|" +
              $"bounce material {player.PlayerBallController._currentMaterial}";
        if (lastEvents != "")
        {
            string[] a = lastEvents.Split('|'), b = now.Split('|');
            for (int i = 0; i < a.Length; i++) if (a[i] != b[i]) Console.WriteLine($"  t={t:F2} {a[i]} -> {b[i]}");
        }
        lastEvents = now;
    }

    private static void Report(float t, PlayerBase player)
    {
        Vector3 p = player.transform.position;
        // Where(e => e) drops enemies that were not found, using Unity's conversion of objects to
        // bool.
        string enemies = string.Join(", ", new MonoBehaviour[] { UnityEngine.Object.FindObjectOfType<BigEnemy>(), UnityEngine.Object.FindObjectOfType<ShieldEnemy>(),
                UnityEngine.Object.FindObjectOfType<ElectricEnemy>(), UnityEngine.Object.FindObjectOfType<Turret>() }
            .Where(e => e).Select(e => $"{e.name} {((IDamageble)e).GetHealth():F0}"));
        Console.WriteLine($"t={t,4:F1} pos=({p.x,6:F2},{p.y,5:F2}) {(PlayerBase.IsBall ? "ball " : "stand")} hp={Level.A.Health.Value:F0} " +
                          $"shield={Level.A.Shield.Value,4:F1} weapon={Level.A.CurrentWeapon.Value} shells={Level.A.ShotgunShells.Value:F0} " +
                          $"grenades={Level.A.Grenades.Value:F0} | {enemies}");
    }
}
