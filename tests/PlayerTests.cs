/*
 * Drives the player through walking, aiming, weapons, form changes, ball launching, the charge
 * jump and input settings, each test starting from a fresh world through Scenes. Input goes in as
 * Rewired actions and mouse positions, and time advances by single steps or timed runs. Results
 * are read back from transforms, rigidbody velocity, shared level values, animator triggers and
 * the clips each AudioSource played. Near compares vectors within 0.01, Steps samples a value once
 * per frame, and ToBall with SetDown puts the ball still on the floor at a chosen x.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PlayerTests
{
    /// <summary>
    /// The player's sound library, which the played-clip lists are compared against.
    /// </summary>
    private static PlayerAudioLibrary Lib => Level.A.PlayerSounds;

    /// <summary>
    /// Positions come out of physics steps, so vectors are compared by distance rather than
    /// exactly, and the failure message shows both values.
    /// </summary>
    private static void Near(Vector3 expected, Vector3 actual) =>
        Assert.True(Vector3.Distance(expected, actual) < 0.01f, $"{actual} is not {expected}");

    /// <summary>
    /// Steps once per frame and samples read after each step, returning frames values in order; it
    /// is used to check that a property held on every frame, or to take the maximum of a
    /// trajectory.
    /// </summary>
    private static T[] Steps<T>(int frames, System.Func<T> read) =>
        Enumerable.Range(0, frames).Select(_ => { Host.Step(); return read(); }).ToArray();

    /// <summary>
    /// Spawns a player bullet at (x, y) turned angle degrees about z, so 0 points along +x, 90 up
    /// and 180 along -x.
    /// </summary>
    private static Bullet Fire(float x, float y, float angle) =>
        Object.Instantiate(Level.A.PlayerBullet, new Vector3(x, y, 0f), Quaternion.Euler(0f, 0f, angle)).GetComponent<Bullet>();

    private static void ToBall(PlayerBase p, float x)
    {
        // Press holds Transform for one frame and releases it for another before the ball is
        // placed.
        Scenes.Press("Transform");
        SetDown(p, x);
    }

    // the stand-in has no gravity: the ball is set still on the floor
    private static void SetDown(PlayerBase p, float x)
    {
        // Clearing velocity first stops motion left from the form change carrying into the placed
        // ball; y 0.4 puts it 0.4 above the floor top at 0 (floor centre -0.5, height 1).
        p.MyRigidBody.velocity = Vector2.zero;
        p.transform.position = new Vector3(x, 0.4f, 0f);
        Host.Step();
    }

    [Fact]
    public void WalkAndJumpFollowFloorWallSlopeAndAir()
    {
        // The wall's face is at x -2.5 (centre -3, width 1), and the slope is a block to the right
        // rotated 20°.
        PlayerBase p = Scenes.LoadSmall(b => { Level.Block("Wall", -3f, 2f, 1f, 4f); Level.Block("Slope", 6f, -0.5f, 6f, 2f, 20f); });
        // Lets the player settle onto the floor before walking right.
        Host.Run(0.2f);
        Host.Action("Horizontal", 1f);
        Host.Run(1.2f);
        // climbed the 20° slope
        Assert.True(p.transform.position.y > 1.2f);
        Host.Action("Horizontal", -1f);
        // For 100 frames of walking left, down the slope and into the wall, Grounded must stay
        // true on every frame.
        Assert.DoesNotContain(false, Steps(100, () => p.Grounded));
        // the wall's face at -2.5 plus the hero's half width 0.4
        Near(new Vector3(-2.1f, 0.8f, 0f), p.transform.position);
        Host.Action("Horizontal", 0f);
        Scenes.Press("Jump");
        Host.Run(0.3f);
        // The second press comes 0.3 s after the first, while the hero is still airborne, so it
        // must fire DoubleJumping rather than a second Jumping.
        Scenes.Press("Jump");
        // one jump peaks at 2.8
        Assert.True(Steps(80, () => p.transform.position.y).Max() > 3f);
        Assert.Equal(new[] { "Jumping", "DoubleJumping" }, p.MyAnimator.fired);
        // The landing clip appears exactly once across the whole double jump.
        Assert.Single(Scenes.Played(p), Lib.Landing);

        float x = p.transform.position.x;
        // Frames are 0.02 s (20 u/s moves a bullet 0.4 in one frame), so a knockback of 10 along x
        // moves the hero 10 × 0.02 = 0.2 in one step.
        p.ApplyKnockback(new Vector3(10f, 0f, 0f));
        Host.Step();
        Assert.Equal(x + 0.2f, p.transform.position.x, 3);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void AimTurnsHoldersFlipsTheHeroAndFiresTheActiveWeapon()
    {
        PlayerBase p = Scenes.LoadSmall();
        Transform holder = p.GetComponentInChildren<WeaponHolder>().transform;
        Host.Step();
        Level.MouseAt(p.transform.position + new Vector3(3f, 3f, 0f));
        Host.Step();
        // A mouse 3 right and 3 up gives a 45° aim, so holder.right is (0.707, 0.707).
        Near(new Vector3(0.707f, 0.707f, 0f), holder.right);

        Level.MouseAt(p.transform.position + new Vector3(-3f, 3f, 0f));
        // Aiming up-left flips the hero so that FacingRight is false and scale x is -1, yet
        // holder.right still points along the true aim rather than a mirrored one.
        Scenes.Press("Shoot");
        Assert.False(PlayerBase.FacingRight);
        Assert.Equal(-1f, p.transform.localScale.x);
        Near(new Vector3(-0.707f, 0.707f, 0f), holder.right);
        // The default weapon fires one PlayerBullet clone along the aim.
        Bullet bullet = Assert.Single(Object.FindObjectsOfType<Bullet>());
        Assert.Equal("PlayerBullet(Clone)", bullet.name);
        Near(new Vector3(-0.707f, 0.707f, 0f), bullet.transform.right);
        Assert.Contains("Shooting", p.MyAnimator.fired);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void EmptyClipClicksShootsNothingAndStaysAtZero()
    {
        PlayerBase p = Scenes.LoadSmall();
        Host.Step();
        // One SwitchWeapon press selects the shotgun, and leaving one shell means the first shot
        // empties it.
        Scenes.Press("SwitchWeapon");
        Level.A.ShotgunShells.Value = 1f;
        Level.MouseAt(p.transform.position + new Vector3(5f, 0f, 0f));
        // Shoot is held for 0.1 s, about 5 frames, so a second shot is tried with no shells left.
        Host.Action("Shoot", 1f);
        Host.Run(0.1f);
        // Five pellets come from the single shot and none from the click, and the shell count
        // stays at 0 rather than going below it.
        Assert.Equal(5, Object.FindObjectsOfType<Bullet>().Length);
        Assert.Equal(0f, Level.A.ShotgunShells.Value);
        AudioSource shotgun = p.GetComponentsInChildren<Weapon>().Single(w => w.name == "Shotgun").GetComponent<AudioSource>();
        Assert.Equal(new[] { "ShotgunShot", "Click" }, shotgun.played.Select(c => c.name));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void BulletsFlyHitDamageStopOnGroundAndExpire()
    {
        SmallEnemy enemy = null;
        // The enemy is on the left at x -10, and the wall on the right has its face at 9.5.
        Scenes.LoadSmall(b => { enemy = Level.SmallEnemy(-10f, 0.5f); Level.Block("Wall", 10f, 2f, 1f, 4f); });
        Host.Step();
        // Adding a Trail particle child to the prefab gives every bullet spawned afterwards a
        // trail.
        Assets.Child(Level.A.PlayerBullet, "Trail", 0f, 0f).AddComponent<ParticleSystem>();
        // One bullet goes up into open air, one left toward the enemy and one right toward the
        // wall.
        Bullet up = Fire(0f, 3f, 90f), atEnemy = Fire(-6f, 0.5f, 180f), atWall = Fire(6f, 1.5f, 0f);
        GameObject trail = atWall.GetComponentInChildren<ParticleSystem>().gameObject;
        Host.Step();
        // 20 u/s for one frame
        Near(new Vector3(0f, 3.4f, 0f), up.transform.position);
        Host.Run(1f);
        // The enemy is at 80 after one hit, and the bullets that hit the enemy and the wall are
        // destroyed (Unity's bool test is false), each leaving a HitEffect clone.
        Assert.Equal(80f, ((IDamageble)enemy).GetHealth());
        Assert.False(atEnemy);
        Assert.False(atWall);
        Assert.Equal(2, Object.FindObjectsOfType<ParticleSystem>().Count(s => s.name == "HitEffect(Clone)"));
        Host.Run(0.9f);
        // At 1.9 s the bullet that hit nothing is still active.
        Assert.True(up.gameObject.activeSelf);
        // its time is 2 s, then it goes 0.1 s later
        Host.Run(0.3f);
        Assert.False(up);
        // the detached trail goes after its 1 s duration
        Assert.False(trail);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void SwitchWeaponChangesTheFiringWeaponAndTheHud()
    {
        // Adds the HUD so that the weapon icon and the ammo counter can be read.
        PlayerBase p = Scenes.LoadSmall(b => Level.Hud());
        Image icon = Object.FindObjectOfType<CurrentWeapon>().GetComponent<Image>();
        TextMeshProUGUI ammo = Object.FindObjectOfType<AmmoCounter>().GetComponent<TextMeshProUGUI>();
        Host.Step();
        Scenes.Press("SwitchWeapon");
        // Switching cycles the weapon index 0 → 1 (shotgun) → grenade → 0 (basic), updating the
        // icon and the ammo text each time.
        Assert.Equal(1, Level.A.CurrentWeapon.Value);
        Assert.Same(Level.A.ShotgunIcon, icon.sprite);
        Level.MouseAt(p.transform.position + new Vector3(5f, 0f, 0f));
        Scenes.Press("Shoot");
        Assert.Equal(Enumerable.Repeat("Pellet(Clone)", 5), Object.FindObjectsOfType<Bullet>().Select(b => b.name));
        // One shot of five pellets spends one shell, leaving 99 of the 100 the shotgun starts
        // with.
        Assert.Equal("99", ammo.text);

        Scenes.Press("SwitchWeapon");
        Assert.Same(Level.A.GrenadeIcon, icon.sprite);
        Assert.Equal("50", ammo.text);
        Scenes.Press("SwitchWeapon");
        Assert.Equal(0, Level.A.CurrentWeapon.Value);
        Assert.Same(Level.A.BasicIcon, icon.sprite);
        // The basic weapon shows an empty counter.
        Assert.Equal("", ammo.text);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ChangeFormSwapsBodyVelocityShieldAndSounds()
    {
        PlayerBase p = Scenes.LoadSmall(b => Level.Block("Wall", 8f, 2f, 1f, 4f));
        // Walking right for 0.3 s before transforming lets the ball keep that walking speed, above
        // 4.5.
        Host.Run(0.2f);
        Host.Action("Horizontal", 1f);
        Host.Run(0.3f);
        Scenes.Press("Transform");
        Assert.True(PlayerBase.IsBall);
        Assert.False(p.MyBoxCollider.enabled);
        Assert.True(p.MyBallCollider.enabled);
        // Ball form uses the ball collider and a dynamic body; standing form goes back to the box
        // collider, a kinematic body and zero velocity.
        Assert.False(p.MyRigidBody.isKinematic);
        Assert.True(p.MyRigidBody.velocity.x > 4.5f);
        Assert.Equal(0f, Level.A.Shield.Value);

        Host.Action("Horizontal", 0f);
        SetDown(p, 2f);
        // The ball's 5 u/s is cleared on the change, but the stand-up position must still have
        // moved past 2.15.
        p.MyRigidBody.velocity = new Vector2(5f, 0f);
        Scenes.Press("Transform");
        Assert.False(PlayerBase.IsBall);
        Assert.True(p.MyBoxCollider.enabled);
        Assert.True(p.MyRigidBody.isKinematic);
        Assert.Equal(Vector2.zero, p.MyRigidBody.velocity);
        // 2.1 without the ball's 5 u/s
        Assert.True(p.transform.position.x > 2.15f);
        // Standing form restores 50 shield, and both change sounds were played.
        Assert.Equal(50f, Level.A.Shield.Value);
        Assert.Contains(Lib.TransformToBall, Scenes.Played(p));
        Assert.Contains(Lib.TransformToWalk, Scenes.Played(p));

        // rolling into the wall's face at 7.5: pushed 0.4 back out and its speed dropped, not left at 7.1
        ToBall(p, 7f);
        p.MyRigidBody.velocity = new Vector2(5f, 0f);
        Scenes.Press("Transform");
        Host.Run(0.2f);
        // After 0.2 s the hero must sit clear of the wall face, left of 6.8.
        Assert.True(p.transform.position.x < 6.8f, $"{p.transform.position.x}");
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ChangeFormIsRefusedWithNoRoomToStand()
    {
        // The ceiling spans x 4..6 with its underside at 0.95 (1.2 − 0.25); the shelf spans x
        // -6..-4 with its underside at 1.75, over the start at x -5.
        PlayerBase p = Scenes.LoadSmall(b => { Level.Block("Ceiling", 5f, 1.2f, 2f, 0.5f); Level.Block("Shelf", -5f, 2f, 2f, 0.5f); }, -5f);
        Host.Step();
        // under a shelf 1.75 above the floor turning into a ball is never refused
        ToBall(p, 3.95f);
        // Becoming a ball at 3.95 sets no magenta error colour, and the shield is 0 in ball form.
        Assert.NotEqual(Color.magenta, p.GetComponent<SpriteRenderer>().color);
        Assert.Equal(0f, Level.A.Shield.Value);
        // ceiling over x 4..6: only the upward probe at x + 0.15 meets it
        Host.Action("Transform", 1f);
        // A refused change keeps the ball, turns the sprite magenta, plays TransformError and
        // leaves the shield at 0.
        Host.Step();
        Assert.True(PlayerBase.IsBall);
        Assert.Equal(Color.magenta, p.GetComponent<SpriteRenderer>().color);
        Assert.Contains(Lib.TransformError, Scenes.Played(p));
        Assert.Equal(0f, Level.A.Shield.Value);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void BallRollsLaunchesOnReleaseAndStepsDownOnBounce()
    {
        PlayerBase p = Scenes.LoadSmall(b => Level.Block("Wall", 4f, 2f, 1f, 4f));
        Host.Step();
        ToBall(p, 0f);
        Host.Action("Horizontal", 1f);
        Host.Step();
        // Full right input spins the ball at exactly -7000, negative meaning clockwise.
        Assert.Equal(-7000f, p.MyRigidBody.angularVelocity);
        Host.Action("Horizontal", 0f);

        // The mouse is level with the ball at x 0, so the launch direction is +x.
        Level.MouseAt(new Vector3(2f, 0.4f, 0f));
        Host.Action("Shoot", 1f);
        Host.Run(0.1f);
        // Holding Shoot shows the aiming arrow.
        Assert.True(p.PlayerBallController._arrow.activeSelf);
        // The ball is moved into the air before release, and it must not launch there.
        p.transform.position = new Vector3(0f, 3f, 0f);
        Host.Action("Shoot", 0f);
        Host.Step();
        Assert.Equal(Vector2.zero, p.MyRigidBody.velocity);
        // released in the air: launches on touching ground
        SetDown(p, 0f);
        // launch speed 15, toward the mouse
        Near(new Vector3(15f, 0f, 0f), p.MyRigidBody.velocity);
        // A launch sets collider material 2; by 0.4 s at 15 u/s the ball has reached the wall face
        // at 3.5, and the bounce steps the material down to 1, plays the bounce sound and leaves
        // one Impact effect.
        Assert.Same(Level.A.BallMaterials[2], p.MyBallCollider.sharedMaterial);
        Assert.Contains(Lib.LaunchSound, Scenes.Played(p));

        Host.Run(0.4f);
        Assert.Same(Level.A.BallMaterials[1], p.MyBallCollider.sharedMaterial);
        Assert.Contains(Lib.BounceSound, Scenes.Played(p));
        Assert.Single(Object.FindObjectsOfType<ParticleSystem>(), s => s.name == "Impact(Clone)");
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ChargeJumpUnlocksChargesLaunchesAndCoolsDown()
    {
        // The charge jump starts locked, so the first Jump hold below does nothing.
        PlayerBase p = Scenes.LoadSmall(b => Level.Hud());
        ChargeJumpUI ui = Object.FindObjectOfType<ChargeJumpUI>();
        Slider bar = ui.GetComponent<Slider>();
        ChargeJump charge = p.GetComponentInChildren<ChargeJump>();
        Host.Step();
        ToBall(p, 0f);
        // While locked, holding Jump as a ball for 0.2 s neither casts nor shows the charge UI.
        Level.MouseAt(new Vector3(0f, 5f, 0f));
        Host.Action("Jump", 1f);
        Host.Run(0.2f);
        Assert.False(charge.casting);
        Assert.False(ui.GetComponent<Image>().enabled);

        // Ability index 1 is the charge jump.
        p.AbilityController.ToggleAbility(1);
        // a second unlock (another boss death) keeps it unlocked
        p.AbilityController.ToggleAbility(1);
        Host.Run(0.2f);
        // Jump is still held after unlocking, so casting starts, form changes are blocked, the UI
        // shows and the charge sound plays.
        Assert.True(charge.casting);
        Assert.False(charge.canChangeForm);
        Assert.True(ui.GetComponent<Image>().enabled);
        Assert.Contains(Lib.ChargejumpSound, Scenes.Played(p));
        Scenes.Press("Transform");
        Assert.True(PlayerBase.IsBall);
        // Cancelling mid-cast launches nothing and allows form changes again.
        charge.CancelAbility();
        Host.Action("Jump", 0f);
        Host.Step();
        Assert.False(charge.casting);
        Assert.True(charge.canChangeForm);
        Assert.Equal(Vector2.zero, p.MyRigidBody.velocity);

        // A 10-frame charge gives a quick launch above 10 u/s and drops the bar almost to empty
        // for the cooldown.
        Scenes.Press("Jump", 10);
        float quick = p.MyRigidBody.velocity.magnitude;
        Assert.True(quick > 10f);
        Assert.True(bar.value < 0.05f);
        SetDown(p, 0f);
        Scenes.Press("Jump");
        // still cooling down
        Assert.Equal(Vector2.zero, p.MyRigidBody.velocity);
        // The cooldown refills the bar over 3 s: about 0.5 at 1.5 s and full at 3 s.
        Host.Run(1.5f);
        Assert.Equal(0.5f, bar.value, 1);
        Host.Run(1.5f);
        Assert.Equal(1f, bar.value);

        // A 60-frame charge launches more than 5 u/s faster than the 10-frame one.
        Scenes.Press("Jump", 60);
        Assert.True(p.MyRigidBody.velocity.magnitude > quick + 5f);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void InputSettingsAreRereadForAimingAndLaunching()
    {
        PlayerBase p = Scenes.LoadSmall();
        Transform holder = p.GetComponentInChildren<WeaponHolder>().transform;
        Host.Step();
        // The mouse is straight right while AimY is held, so the holder follows the mouse until
        // CheckInput rereads the Gamepad setting and then points up along the stick.
        Level.MouseAt(p.transform.position + new Vector3(3f, 0f, 0f));
        Host.Action("AimY", 1f);
        PlayerPrefs.SetInt("Gamepad", 1);
        Host.Step();
        Near(Vector3.right, holder.right);
        p.MyWeapons.CheckInput();
        Host.Step();
        Near(Vector3.up, holder.right);

        Host.Action("AimY", 0f);
        ToBall(p, 0f);
        p.PlayerBallController.UpdateInputs();
        // After UpdateInputs, an AimX press launches the ball along the stick.
        Scenes.Press("AimX");
        // 1.1 × launch speed 15, along the stick
        Near(new Vector3(16.5f, 0f, 0f), p.MyRigidBody.velocity);
        // invertStick only takes effect after UpdateInputs, and then the same press launches the
        // other way.
        PlayerPrefs.SetInt("invertStick", 1);
        p.PlayerBallController.UpdateInputs();
        SetDown(p, 0f);
        Scenes.Press("AimX");
        Near(new Vector3(-16.5f, 0f, 0f), p.MyRigidBody.velocity);
        Assert.Empty(Host.Errors);
    }
}
