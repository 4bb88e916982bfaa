/*
 * Each test builds a small level through Scenes.LoadSmall and places pieces with the Level
 * factories. It then advances simulated time with Host.Step and Host.Run and drives the player
 * with Host.Action. The checks cover positions, health values, animator triggers and the clip
 * names played for each piece. The pieces tested are the boss fight, doors, moving platforms, the
 * smasher and the boss grenade. Every test ends by asserting that Host.Errors is empty, so a
 * logged error fails the test even when every other assertion passes.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class WorldTests
{
    /// <summary>
    /// Turns the clips Scenes.Played reports for a component into their names, so assertions can
    /// use plain string Contains checks.
    /// </summary>
    private static string[] Played(Component c) =>
        Scenes.Played(c).Select(clip => clip.name).ToArray();

    private static void RunUntil(Func<bool> done, float seconds)
    {
        // Steps at most seconds / Host.FrameTime frames and stops early once done returns true. A
        // timeout is silent, so the asserts that follow the call are what catch a condition that
        // never came true.
        for (int i = 0; i < seconds / Host.FrameTime && !done(); i++) Host.Step();
    }

    /// <summary>The boss arena at 0 with the player at -12, just left of the fight trigger.</summary>
    private static Boss1 Arena(out PlayerBase player)
    {
        // The boss is captured inside the setup callback because LoadSmall returns only the
        // player.
        Boss1 boss = null;
        player = Scenes.LoadSmall(p => boss = Level.BossArena(0f), -12f);
        return boss;
    }

    private static Transform Behind(Boss1 boss)
    {
        // Each call makes a new object three units to the boss's right. It is passed as the damage
        // source so GetDamaged sees the hit coming from that side; the shield test shows this side
        // is not blocked.
        var source = new GameObject("Behind").transform;
        source.position = boss.transform.position + Vector3.right * 3f;
        return source;
    }

    [Fact]
    public void BossFightClosesTheDoorsFightsInPhaseOneAndItsDeathOpensThemAndUnlocksChargeJump()
    {
        Boss1 boss = Arena(out PlayerBase player);
        // Host.Get reads the boss's non-public doors field by name.
        Door[] doors = Host.Get<Door[]>(boss, "doors");
        Animator animator = boss.GetComponent<Animator>();
        bool fly = false;
        Host.Action("Horizontal", 1f);
        // Walking right until the player is within 1.6 of the boss takes it across the fight
        // trigger.
        RunUntil(() => player.transform.position.x > boss.transform.position.x - 1.6f, 5f);
        Host.Action("Horizontal", 0f);
        Assert.All(doors, d => Assert.False(d.open));
        // While closed, the second door's visual sits one unit right of the door; after the boss
        // dies it is back at the door's own x.
        Assert.Equal(doors[1].transform.position.x + 1f, doors[1].doorVisual.transform.position.x, 3);
        Assert.True(boss.transform.position.x < 7f);

        // The fly flag is combined with |= so it stays true once any FlyEnemy has existed, even if
        // none are left when Shoot finally fires.
        RunUntil(() => (fly |= Object.FindObjectsOfType<FlyEnemy>().Length > 0) && animator.fired.Contains("Shoot"), 6f);
        Host.Run(0.2f);
        Assert.True(fly);
        Assert.Contains("Bash", animator.fired);
        Assert.Contains("BossBash", Played(boss));
        Assert.Contains("BossThrow", Played(boss));
        Assert.NotEmpty(Object.FindObjectsOfType<Boss1Grenade>());
        // facing right the bash box covers the same span in front
        player.transform.position = new Vector3(boss.transform.position.x + 2.6f, player.transform.position.y);
        // Clearing the fired list means only a Bash fired after the player moved to the boss's
        // right can satisfy the wait.
        animator.fired.Clear();
        RunUntil(() => animator.fired.Contains("Bash"), 2.3f);
        // A localScale.x of -1 is how the boss faces right.
        Assert.Equal(-1f, boss.transform.localScale.x);
        Assert.Contains("Bash", animator.fired);

        // A 1000-point hit from behind empties the boss's 1000 health, which ends the fight in a
        // single frame.
        boss.GetDamaged(Behind(boss), 1000f);
        Host.Step();
        Assert.All(doors, d => Assert.True(d.open));
        Assert.Equal(doors[1].transform.position.x, doors[1].doorVisual.transform.position.x, 3);
        Assert.Equal(1, PlayerPrefs.GetInt("chargeJump"));
        Host.Run(1.2f);
        // Comparing with == null relies on Unity's equality treating a destroyed object as null.
        Assert.True(boss == null);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void BossShieldBlocksAFrontalBulletInPhaseOneButNotAHitFromBehind()
    {
        Boss1 boss = Arena(out _);
        // One step lets the arena settle before the bullets are spawned.
        Host.Step();
        // This bullet comes from the boss's left, the side the shield covers, so the boss's health
        // stays at 1000.
        Object.Instantiate(Level.A.PlayerBullet, boss.transform.position + new Vector3(-3f, 0.5f), Quaternion.identity);
        Host.Run(0.3f);
        Assert.Equal(1000f, boss.GetHealth);
        Assert.Contains("BossShieldHit", Played(boss));

        // This bullet is rotated 180 degrees and starts on the boss's right, so it strikes from
        // behind and takes 20 health, going from 1000 to 980.
        Object.Instantiate(Level.A.PlayerBullet, boss.transform.position + new Vector3(3f, 0.5f), Quaternion.Euler(0f, 0f, 180f));
        Host.Run(0.3f);
        Assert.Equal(980f, boss.GetHealth);
        Assert.Contains("BossHit", Played(boss));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void BossTurnsToPhaseTwoAtSeventyPercentThenSendsGroundWavesAndCharges()
    {
        Boss1 boss = Arena(out PlayerBase player);
        Animator animator = boss.GetComponent<Animator>();
        Host.Action("Horizontal", 1f);
        Host.Run(0.4f);
        Host.Action("Horizontal", 0f);
        Transform behind = Behind(boss);
        // A 299-point hit leaves 701, still above 70 percent of 1000, so phase one holds.
        boss.GetDamaged(behind, 299f);
        Host.Step();
        Assert.True(boss.PhaseOne);
        Assert.DoesNotContain("Transform", animator.fired);

        // One more point brings health to exactly 700, and PhaseOne turns false inside GetDamaged
        // before any frame is stepped.
        boss.GetDamaged(behind, 1f);
        Assert.False(boss.PhaseOne);
        Host.Run(0.04f);
        Assert.Contains("Transform", animator.fired);
        bool waves = false;
        // This wait latches the same way as the flyer wait: ground waves must have appeared at
        // some point and the wallInpact clip must have played.
        RunUntil(() => (waves |= Object.FindObjectsOfType<SmashEffect>().Length > 0) && Played(boss).Contains("wallInpact"), 8f);
        Assert.True(waves);
        Assert.Contains("ChargeUp", animator.fired);
        Assert.Contains("wallInpact", Played(boss));
        // facing right the phase two bash box covers the same span in front: the hero held 2.5 ahead
        RunUntil(() => { player.transform.position = new Vector3(boss.transform.position.x + 2.5f, 0.8f); return animator.fired.Contains("Bash2"); }, 4f);
        Assert.Equal(-1f, boss.transform.localScale.x);
        Assert.Contains("Bash2", animator.fired);
        // killed mid-dash, the charge stops where it is
        RunUntil(() => Host.Get<bool>(boss.phaseTwo, "dashing"), 6f);
        boss.GetDamaged(behind, 1000f);
        Host.Step();
        // Health is 0 after the next hit, and the boss's x staying the same over the following 0.2
        // s shows the charge movement halted.
        float x = boss.transform.position.x;
        Host.Run(0.2f);
        Assert.Equal(x, boss.transform.position.x);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void DoorsOpenAndCloseAfterTheirWaitsLoopingOrNot()
    {
        Door once = null, looping = null, shut = null;
        Scenes.LoadSmall(p =>
        {
            once = Level.Door(8f, 1.5f, false);
            once.waitUntilOpen = 0.5f;
            once.openTime = 1f;
            looping = Level.Door(12f, 1.5f, false);
            looping.isLooping = true;
            looping.openTime = 1f;
            looping.closedTime = 1f;
            shut = Level.Door(16f, 1.5f, true);
            shut.waitUntilClose = 0.5f;
        });
        Host.Step();
        once.DoorOpen();
        looping.DoorOpen();
        shut.DoorClose();
        // Reads a door's visual x, the value every timing check below compares.
        float X(Door d) => d.doorVisual.transform.position.x;

        // The once door waits 0.5 s before opening, so it is still at 8 at 0.4 s and at 7 by 0.6
        // s. It moves back to 8 between 1.2 and 1.6 s, after its 1 s openTime. The looping door
        // moves to 11 at once, back to 12 by 1.2 s, stays there through its 1 s closedTime and is
        // at 11 again at 2.2 s.
        Host.Run(0.4f);
        Assert.Equal((8f, 11f, 16f), (X(once), X(looping), X(shut)));
        Host.Run(0.2f);
        Assert.Equal((7f, 11f, 17f), (X(once), X(looping), X(shut)));
        Assert.False(shut.open);
        Host.Run(0.6f);
        Assert.Equal((7f, 12f), (X(once), X(looping)));
        Host.Run(0.4f);
        Assert.Equal((8f, 12f), (X(once), X(looping)));
        Host.Run(0.6f);
        Assert.Equal((8f, 11f), (X(once), X(looping)));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void DoorRetriesClosingWhileThePlayerIsInTheWayAndClosesOnceTheyLeave()
    {
        Door door = null;
        // The player starts at 3, inside the door's span, so each close attempt is refused while
        // it stays there.
        PlayerBase player = Scenes.LoadSmall(p => door = Level.Door(2f, 1.5f, true), 3f);
        Host.Step();
        door.DoorClose();
        Host.Run(0.7f);
        Assert.True(door.open);
        Assert.Equal(2f, door.doorVisual.transform.position.x);

        Host.Action("Horizontal", -1f);
        // Once the player is past -0.5 and 0.3 s more have passed, the retried close goes through.
        RunUntil(() => player.transform.position.x < -0.5f, 2f);
        Host.Action("Horizontal", 0f);
        Host.Run(0.3f);
        Assert.False(door.open);
        Assert.Equal(3f, door.doorVisual.transform.position.x);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void MovingPlatformTravelsItsWaypointsCarryingThePlayer()
    {
        MovingPlatform platform = null;
        PlayerBase player = Scenes.LoadSmall(p =>
        {
            platform = Level.MovingPlatform(-6f, 2f, new[] { Vector3.zero, new Vector3(4f, 0f, 0f) });
            p.transform.position = new Vector3(-6f, 3.1f, 0f);
        });
        // The offset is measured after 0.2 s, once the player rests on the platform.
        Host.Run(0.2f);
        float offset = player.transform.position.x - platform.transform.position.x;
        Host.Run(1.8f);
        // The platform moves at 2 units a second, so it reaches its far point at -2 at 2 s. It has
        // then come 2 units back to -4 a second later.
        Assert.Equal(-2f, platform.transform.position.x, 3);
        Assert.Equal(offset, player.transform.position.x - platform.transform.position.x, 3);
        Host.Run(1f);
        Assert.Equal(-4f, platform.transform.position.x, 3);
        Assert.Equal(offset, player.transform.position.x - platform.transform.position.x, 3);
        Assert.Equal(3.05f, player.transform.position.y, 2);
        Assert.Empty(Host.Errors);

        // a hero standing on the middle of a rising platform is carried up with it
        player = Scenes.LoadSmall(p =>
        {
            platform = Level.MovingPlatform(-6f, 2f, new[] { Vector3.zero, new Vector3(0f, 2.5f, 0f) });
            p.transform.position = new Vector3(-6f, 3.05f, 0f);
        });
        Host.Run(1f);
        // The platform is 2 units up after 1 s, and the player's 5.05 is its resting height of
        // 3.05 plus that rise.
        Assert.Equal(4f, platform.transform.position.y, 3);
        Assert.Equal(5.05f, player.transform.position.y, 2);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void MovingPlatformsFollowPingPongLoopAndOneWayOrders()
    {
        var points = new[] { Vector3.zero, new Vector3(2f, 0f, 0f), new Vector3(2f, 2f, 0f) };
        MovingPlatform pingPong = null, loop = null, oneWay = null;
        Scenes.LoadSmall(p =>
        {
            pingPong = Level.MovingPlatform(-16f, 6f, points);
            loop = Level.MovingPlatform(-10f, 6f, points);
            loop.MovementType = MovingPlatform.MoveType.Loop;
            oneWay = Level.MovingPlatform(-4f, 6f, points);
            oneWay.MovementType = MovingPlatform.MoveType.OneWay;
        });
        // Gives a platform's offset from its start point at (x, 6), in the same terms as the
        // waypoints.
        Vector2 At(MovingPlatform m, float x) => m.transform.position - new Vector3(x, 6f);
        void Near(Vector2 expected, Vector2 actual) => Assert.True((expected - actual).magnitude < 0.02f, $"{actual} is not {expected}");

        // Moving at 2 units a second, each platform has covered 4 units at 2 s, which reaches (2,
        // 2) for ping-pong and loop. The one-way platform is back at its first point at 2 s and 2
        // units along at 3 s, so after the last point it begins again from the first.
        Host.Run(2f);
        Near(new Vector2(2f, 2f), At(pingPong, -16f));
        Near(new Vector2(2f, 2f), At(loop, -10f));
        Near(Vector2.zero, At(oneWay, -4f));
        Host.Run(1f);
        Near(new Vector2(2f, 0f), At(pingPong, -16f));
        // halfway down the 2.83 long leg back to the first point
        Near(new Vector2(0.586f, 0.586f), At(loop, -10f));
        Near(new Vector2(2f, 0f), At(oneWay, -4f));
        Host.Run(1f);
        Near(Vector2.zero, At(pingPong, -16f));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void MovingPlatformSetSpeedRestartsTheLegAndDisableAfterOneRideStopsAtItsEnd()
    {
        MovingPlatform platform = null;
        Scenes.LoadSmall(p => platform = Level.MovingPlatform(-10f, 6f, new[] { Vector3.zero, new Vector3(4f, 0f, 0f) }));
        Host.Run(1f);
        Assert.Equal(-8f, platform.transform.position.x, 3);
        // Moving from -8 at the new speed of 4 for 0.5 s gives -6, the end of the leg, and it
        // stays there because it was disabled after one ride.
        platform.SetSpeed(4f);
        platform.DisableAfterOneRide();
        Host.Run(0.5f);
        Assert.Equal(-6f, platform.transform.position.x, 3);
        Host.Run(1f);
        Assert.Equal(-6f, platform.transform.position.x, 3);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void SmasherSmashesOutAndBackInCyclesAndKillsThePlayerItHits()
    {
        SmallSmasherBehaviour smasher = null;
        // 4 units: ten steps of 0.4 land exactly on the end target
        PlayerBase player = Scenes.LoadSmall(p => smasher = Level.Smasher(6f, 5f, 6f, 1f));
        Host.Run(0.24f);
        Assert.Equal(1f, smasher.transform.position.y, 3);
        Host.Run(1.4f);
        Assert.Equal(5f, smasher.transform.position.y, 3);
        Assert.Contains("Smash", Played(smasher));
        // The player stands clear of the smasher's path, so health is still 100.
        Assert.Equal(100f, Level.A.Health.Value);

        Host.Action("Horizontal", 1f);
        RunUntil(() => player.transform.position.x > 5.8f, 2f);
        Host.Action("Horizontal", 0f);
        // With the player now past 5.8 and under the smasher, the wait ends when the smasher is
        // back down near y 1.
        RunUntil(() => smasher.transform.position.y < 1.01f, 4f);
        Host.Step();
        Assert.Equal(0f, Level.A.Health.Value);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void BossGrenadeThrownAtThePlayerExplodesOnItAndItsExplosionRemovesItself()
    {
        Scenes.LoadSmall();
        Host.Step();
        // Rotated 180 degrees, the grenade flies left toward the player.
        GameObject grenade = Object.Instantiate(Level.A.BossGrenade, new Vector3(3f, 0.9f, 0f), Quaternion.Euler(0f, 0f, 180f));
        // 8 units a second: it reaches the player after about 0.3 s
        Host.Run(0.34f);
        Assert.Equal(35f, Level.A.Shield.Value);
        Assert.Contains("GrenadeExplosion", Played(grenade.transform));
        Explosion explosion = Object.FindObjectOfType<Explosion>();
        Assert.NotNull(explosion);
        Host.Run(0.5f);
        // Both objects compare equal to null after destruction, so the explosion and the grenade
        // are both gone within 0.5 s.
        Assert.True(explosion == null);
        Assert.True(grenade == null);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void BossGrenadeOnTheGroundDamagesATargetWithTwoCollidersOnce()
    {
        SmallEnemy enemy = null;
        Scenes.LoadSmall(p =>
        {
            enemy = Level.SmallEnemy(7f, 0.4f);
            // The added CircleCollider2D gives the enemy two colliders, so one blast could reach
            // it twice.
            enemy.gameObject.AddComponent<CircleCollider2D>();
        });
        Host.Step();
        Object.Instantiate(Level.A.BossGrenade, new Vector3(6f, 1.2f, 0f), Quaternion.Euler(0f, 0f, -90f));
        Host.Run(0.3f);
        Assert.NotNull(Object.FindObjectOfType<Explosion>());
        // Health of exactly 85 means the blast damaged the enemy only once despite its two
        // colliders.
        Assert.Equal(85f, ((IDamageble)enemy).GetHealth());
        Assert.Equal(50f, Level.A.Shield.Value);
        Assert.Empty(Host.Errors);
    }
}
