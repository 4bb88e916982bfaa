/*
 * Covers health and shield damage, pickups, the HUD, the camera, trigger areas, audio routing, the
 * menu scene and input blocking, each test starting from the level, a small scene or the menu
 * scene. Damage and healing go through the shared Health and Shield values, which the HUD bars and
 * the reload also read, while PlayerPrefs carry the death count, volumes and input settings.
 * WalkUntil moves the hero with the Horizontal action until a condition holds, and every test ends
 * by asserting that no errors were logged.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class SurvivalTests
{
    /// <summary>
    /// Health and Shield are shared values, so tests set and read them directly rather than through
    /// the player.
    /// </summary>
    private static FloatVariable Health => Level.A.Health;
    private static FloatVariable Shield => Level.A.Shield;

    /// <summary>
    /// Holds Horizontal for at most 200 frames (4 s at 0.02 s each), checking done before each
    /// step, then releases it and fails if done never became true.
    /// </summary>
    private static void WalkUntil(float direction, Func<bool> done)
    {
        Host.Action("Horizontal", direction);
        for (int i = 0; i < 200 && !done(); i++) Host.Step();
        Host.Action("Horizontal", 0f);
        Assert.True(done());
    }

    /// <summary>
    /// Vectors must match within 0.001.
    /// </summary>
    private static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-3f, $"{expected} != {actual}");

    [Fact]
    public void HazardKillsTheHeroCountsTheDeathAndReloadsTheLevelWithAmmoReset()
    {
        PlayerBase player = Scenes.LoadLevel();
        Host.Step();
        // Ammo is moved off its starting values so that the reload can be seen to reset it.
        Level.A.ShotgunShells.Value = 10f;
        Level.A.Grenades.Value = 3f;
        // At x 57 in the level the hero dies within one step.
        player.transform.position = new Vector3(57f, 0.9f, 0f);
        Host.Step();
        Assert.Equal(0f, Health.Value);
        Assert.False(PlayerBase.IsAlive);
        Assert.Contains("Dying", player.MyAnimator.fired);
        // The Deaths count in PlayerPrefs is 1 after this single death.
        Assert.Equal(1, PlayerPrefs.GetInt("Deaths"));
        // The reload comes about 2 s after death: at 1.9 s the same player is still current, and
        // after 2.1 s and a step a new one is current with 100 health, 100 shells and 50 grenades.
        Host.Run(1.9f);
        Assert.Same(player, GameManager.PlayerInstance);
        Host.Run(0.2f);
        Host.Step();
        Assert.NotSame(player, GameManager.PlayerInstance);
        Assert.True(PlayerBase.IsAlive);
        Assert.Equal(100f, Health.Value);
        Assert.Equal(100f, Level.A.ShotgunShells.Value);
        Assert.Equal(50f, Level.A.Grenades.Value);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ShieldTakesHitsFirstAndRechargesOnlyAfterThreeSecondsWithoutHits()
    {
        PlayerBase player = Scenes.LoadSmall();
        Host.Step();
        // A 20-point hit comes off the 50 shield first, leaving 30 and health untouched.
        player.GetDamaged(player.transform, 20f);
        Assert.Equal(30f, Shield.Value);
        Assert.Equal(100f, Health.Value);
        // The shield has not moved after 2.9 s without a hit; the next 0.5 s crosses the 3 s mark.
        Host.Run(2.9f);
        Assert.Equal(30f, Shield.Value);
        Host.Run(0.5f);
        // 10 per second for the last 0.4 s
        Assert.InRange(Shield.Value, 33f, 35f);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void HitLargerThanTheShieldSplitsAndHitsWithoutShieldGoToHealth()
    {
        PlayerBase player = Scenes.LoadSmall();
        Host.Step();
        // A hit of 8 on a shield of 5 takes 5 from the shield and 3 from health, giving 97; the
        // next 10 goes wholly to health, giving 87, and both hits fire Hit.
        Shield.Value = 5f;
        player.GetDamaged(player.transform, 8f);
        Assert.Equal(0f, Shield.Value);
        Assert.Equal(97f, Health.Value);
        player.GetDamaged(player.transform, 10f);
        Assert.Equal(0f, Shield.Value);
        Assert.Equal(87f, Health.Value);
        Assert.Equal(2, player.MyAnimator.fired.Count(f => f == "Hit"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void HealthPickupHealsWithAGreenFlashAndGoes()
    {
        HealthPickup pickup = null;
        // The pickup sits at x 2, in the hero's path to the right.
        PlayerBase player = Scenes.LoadSmall(p => pickup = Level.HealthPickup(2f, 0.5f));
        Host.Step();
        Health.Value = 50f;
        WalkUntil(1f, () => Health.Value != 50f);
        // The pickup heals 20 (50 → 70), flashes the sprite green and plays Heal; within 0.6 s the
        // colour is white again and the pickup is destroyed.
        Assert.Equal(70f, Health.Value);
        SpriteRenderer sprite = player.GetComponent<SpriteRenderer>();
        Assert.Equal(Color.green, sprite.color);
        Assert.Contains(Level.A.Clip("Heal"), pickup.GetComponent<AudioSource>().played);
        Host.Run(0.6f);
        Assert.Equal(Color.white, sprite.color);
        // Comparing with == null uses Unity's check for a destroyed object.
        Assert.True(pickup == null);
        Assert.Equal(70f, Health.Value);
        // a heal past the maximum stops at it
        player.ApplyHealthChange(40f);
        Assert.Equal(100f, Health.Value);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void CollectableAddsItsAmountOncePlaysItsSoundFadesAndGoes()
    {
        Collectables item = null;
        // The collectable at x 2 adds to grenades, which start at 50.
        PlayerBase player = Scenes.LoadSmall(p => item = Level.Collectable(2f, 0.5f, Level.A.Grenades));
        Host.Step();
        WalkUntil(1f, () => Level.A.Grenades.Value != 50f);
        // The first touch adds 5 and sets the sprite's alpha to 0.
        Assert.Equal(55f, Level.A.Grenades.Value);
        Assert.Equal(0f, item.GetComponent<SpriteRenderer>().color.a);
        AudioSource source = item.GetComponent<AudioSource>();
        // Leaving and touching it again must neither add again nor replay the sound.
        player.transform.position = new Vector3(-3f, 0.8f, 0f);
        Host.Step();
        player.transform.position = item.transform.position;
        Host.Step();
        Assert.Equal(55f, Level.A.Grenades.Value);
        Assert.Equal(new[] { Level.A.Clip("Collect") }, source.played);
        // The collectable is destroyed within 0.5 s.
        Host.Run(0.5f);
        Assert.True(item == null);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void HudShowsBarFractionsTimerCursorAndLastInputDevice()
    {
        PlayerBase player = Scenes.LoadSmall(p => Level.Hud());
        Host.Step();
        // With health at 25 of 100, and a 20 hit leaving 30 of the 50 shield, the bars read 0.25
        // and 0.6.
        Health.Value = 25f;
        player.GetDamaged(player.transform, 20f);
        // The timer started 10 s back and 1.5 s more is run, so it shows 11.5 to one decimal.
        Object.FindObjectOfType<LevelManager>().TimerStartTime = Time.time - 10f;
        // For the cursor rect: x is 400 − 15 = 385 and y, counted from the top, is 1080 − 300 − 15
        // = 765.
        Host.MousePosition = new Vector3(400f, 300f, 0f);
        // A held joystick button puts the input state at Controler.
        Host.Key(KeyCode.Joystick1Button0, true);
        Host.Run(1.5f);
        Assert.Equal(0.25f, Object.FindObjectOfType<PlayerHpBar>().GetComponent<Slider>().value, 3);
        Assert.Equal(0.6f, Object.FindObjectOfType<PlayerEnergyShieldBar>().GetComponent<Slider>().value, 3);
        Assert.Equal(11.5f.ToString("F1"), Object.FindObjectOfType<Timer>().GetComponent<TextMeshProUGUI>().text);
        // a 31 px cursor (1.6% of 1920) centred on the mouse, GUI y counted from the top
        Assert.Contains(GUI.drawn, d => d.texture == Level.A.CursorTexture && d.rect.Equals(new Rect(385f, 765f, 31f, 31f)));
        InputControl input = Object.FindObjectOfType<InputControl>();
        Assert.Equal(InputControl.eInputState.Controler, input.GetInputState());
        // Pressing the button again keeps Controler, while releasing it and moving the mouse
        // switches to MouseKeyboard.
        Host.Key(KeyCode.Joystick1Button0, false);
        Host.Step();
        Host.Key(KeyCode.Joystick1Button0, true);
        Host.Step();
        Assert.Equal(InputControl.eInputState.Controler, input.GetInputState());
        Host.Key(KeyCode.Joystick1Button0, false);
        Host.MousePosition = new Vector3(500f, 300f, 0f);
        Host.Step();
        Assert.Equal(InputControl.eInputState.MouseKeyboard, input.GetInputState());
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void CameraFollowsThePlayerAtItsOffsetAndKeypadPansItWithoutPlayer()
    {
        PlayerBase player = Scenes.LoadSmall();
        CameraFollow follow = Object.FindObjectOfType<CameraFollow>();
        // After walking past x 2 and 0.5 s more, the camera sits at the player plus (0, 1, -10).
        WalkUntil(1f, () => player.transform.position.x > 2f);
        Host.Run(0.5f);
        Near(player.transform.position + new Vector3(0f, 1f, -10f), follow.transform.position);
        // Clearing _player stops the follow so that the keypad pans the camera.
        Host.Set(follow, "_player", null);
        Vector3 start = follow.transform.position;
        Host.Key(KeyCode.Keypad9, true);
        Host.Key(KeyCode.Keypad6, true);
        // Keypad6 pans right, so one second moves the camera 15 along x.
        Host.Run(1f);
        // Keypad9 sets the pan speed to 15 per second
        Near(start + new Vector3(15f, 0f, 0f), follow.transform.position);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void TriggerEventsOpenTheTutorialBoxOnEnterAndCloseItOnExit()
    {
        TutorialBox box = null;
        // Walking right into the trigger at x 2.5 sets the animator's open flag, and walking on
        // out clears it.
        Scenes.LoadSmall(p => box = Level.TutorialTrigger(2.5f, 1f));
        Animator animator = box.GetComponent<Animator>();
        WalkUntil(1f, () => animator.GetBool("open"));
        WalkUntil(1f, () => !animator.GetBool("open"));
        // The flag cleared only after the hero passed x 3.5.
        Assert.True(GameManager.PlayerInstance.transform.position.x > 3.5f);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void TriggerEventsThatWorkOnlyOnceFireOnce()
    {
        TutorialBox box = null;
        PlayerBase player = Scenes.LoadSmall(p => box = Level.TutorialTrigger(2.5f, 1f));
        GameObject area = box.transform.parent.gameObject;
        // With worksOnlyOnce set, entering and leaving twice fires each event once, and the box
        // ends closed.
        area.GetComponent<TriggerEnterEvent>().worksOnlyOnce = true;
        area.GetComponent<TriggerExitEvent>().worksOnlyOnce = true;
        int enters = 0, exits = 0;
        area.GetComponent<TriggerEnterEvent>().onTriggerEnter.AddListener(() => enters++);
        area.GetComponent<TriggerExitEvent>().onTriggerExit.AddListener(() => exits++);
        // The hero is put in at 2.5 and out at 6 twice, with one step at each position.
        foreach (float x in new[] { 2.5f, 6f, 2.5f, 6f })
        {
            player.transform.position = new Vector3(x, 0.8f, 0f);
            Host.Step();
        }
        Assert.Equal(1, enters);
        Assert.Equal(1, exits);
        Assert.False(box.GetComponent<Animator>().GetBool("open"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void AudioManagerSendsSavedVolumesToTheMixerAndPlaysAtPointThroughItsSoundSource()
    {
        Scenes.LoadSmall();
        Host.Step();
        // UpdateVolumes sends the saved -5 to MusicVolume, and MasterVolume and SoundVolume read
        // -20.
        PlayerPrefs.SetFloat("musicVolume", -5f);
        AudioManager.Instance.UpdateVolumes();
        Assert.True(Level.A.Mixer.GetFloat("MusicVolume", out float music));
        Level.A.Mixer.GetFloat("MasterVolume", out float master);
        Level.A.Mixer.GetFloat("SoundVolume", out float sound);
        Assert.Equal(new[] { -5f, -20f, -20f }, new[] { music, master, sound });
        AudioClip clip = Level.A.Clip("Boom");
        // PlayAtPoint plays through an object named Point at the given position on the Sound
        // group, leaving the manager's own sound source silent.
        AudioManager.Instance.PlayAtPoint(clip, new Vector3(3f, 1f, 0f));
        AudioSource point = Object.FindObjectsOfType<AudioSource>().Single(s => s.gameObject.name == "Point");
        Assert.Equal(new[] { clip }, point.played);
        Near(new Vector3(3f, 1f, 0f), point.transform.position);
        Assert.Equal("Sound", point.outputAudioMixerGroup.name);
        Assert.Empty(Host.Get<AudioSource>(AudioManager.Instance, "sound").played);
        Host.Step();
        // a scene with no player in it, as a menu may be, loads cleanly
        Host.RegisterScene(8, () => new GameObject("Menu"));
        Host.LoadScene(8);
        Host.Step();
        Assert.Empty(Host.Errors);
    }

    /// <summary>
    /// Loads scene 1, the menu scene, on a fresh world, in the same way as Scenes.LoadLevel.
    /// </summary>
    private static PlayerBase LoadMenu()
    {
        Host.Reset();
        Level.Register();
        Host.LoadScene(1);
        return GameManager.PlayerInstance;
    }

    [Fact]
    public void MenuDemoTurnsPlayerControlsOffAndItsAnimationEventsRunJumpAndRollTheHero()
    {
        // In the menu the player and its standing, ball and aiming controls are off; within 2.4 s
        // the hero has still run over 2 right and jumped over 2 high, and by 4.1 s it is a ball
        // spinning at -360.
        PlayerBase player = LoadMenu();
        Animator animator = player.GetComponent<Animator>();
        Assert.False(player.enabled);
        Assert.False(player.PlayerStandingController.enabled);
        Assert.False(player.PlayerBallController.enabled);
        Assert.False(player.GetComponent<Aiming>().enabled);
        Vector3 start = player.transform.position;
        Host.Run(2.4f);
        Assert.True(player.transform.position.x > start.x + 2f);
        Assert.Contains("Jumping", animator.fired);
        Assert.True(player.transform.position.y > start.y + 2f);
        Host.Run(1.7f);
        Assert.True(PlayerBase.IsBall);
        Assert.True(animator.GetBool("isBall"));
        Assert.Equal(-360f, player.MyRigidBody.angularVelocity);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ClosingTheMenuTurnsTheStandingHeroToABallAndLaunchesIt()
    {
        PlayerBase player = LoadMenu();
        Host.Run(1f);
        Assert.False(PlayerBase.IsBall);
        // PlayGame turns the standing hero into a ball in one step, and by 0.6 s its velocity is
        // (-35, 50).
        Object.FindObjectOfType<MainMenu>().PlayGame();
        Host.Step();
        Assert.True(PlayerBase.IsBall);
        Assert.True(player.MyBallCollider.enabled);
        Host.Run(0.6f);
        Near(new Vector2(-35f, 50f), player.MyRigidBody.velocity);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void PreventInputMakesTheOverlayCatchClicksForThreeSeconds()
    {
        Scenes.LoadSmall(p => Level.Hud());
        Host.Step();
        PreventPlayerInput prevent = Object.FindObjectOfType<PreventPlayerInput>();
        Image image = prevent.GetComponent<Image>();
        // The overlay starts as a non-target, so clicks pass through it.
        Assert.False(image.raycastTarget);
        // PreventInput makes the overlay a raycast target at once and releases it after 3 s: still
        // on at 2.9 s and off by 3.1 s.
        prevent.StartCoroutine(prevent.PreventInput());
        Assert.True(image.raycastTarget);
        Host.Run(2.9f);
        Assert.True(image.raycastTarget);
        Host.Run(0.2f);
        Assert.False(image.raycastTarget);
        Assert.Empty(Host.Errors);
    }
}
