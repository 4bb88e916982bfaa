/*
 * Xunit tests that build small scenes with Scenes and Level, step the game frame by frame through
 * Host, and check how each enemy type moves, shoots, takes damage and dies. The helpers all work
 * on the same running game: Until and Shots advance frames, Fire spawns player bullets, and Played
 * checks which clips a component played. Each test ends by asserting that Host recorded no errors
 * during the run.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class EnemyTests
{
    private static float Shield => Level.A.Shield.Value;

    /// <summary>
    /// Steps one frame at a time and tests done after each step, so it stops at the first frame
    /// where the condition holds; it returns false once the rounded number of frames for the given
    /// seconds has run out.
    /// </summary>
    private static bool Until(System.Func<bool> done, float seconds)
    {
        for (int i = 0; i < System.Math.Round(seconds / Host.FrameTime); i++)
        {
            Host.Step();
            if (done()) return true;
        }
        return false;
    }

    /// <summary>Runs the frames and returns every enemy bullet seen alive meanwhile.</summary>
    private static List<Bullet> Shots(float seconds)
    {
        // The callback always returns false, so Until runs every frame of the span; bullets are
        // kept in the order first seen, which makes the first entry the earliest shot.
        var seen = new List<Bullet>();
        Until(() =>
        {
            // ToArray fixes the batch found this frame before AddRange grows the list that the
            // Contains filter reads, and Contains compares by reference so each bullet is counted
            // once.
            seen.AddRange(Object.FindObjectsOfType<Bullet>().Where(b => b.CompareTag("EnemyBullet") && !seen.Contains(b)).ToArray());
            return false;
        }, seconds);
        return seen;
    }

    private static void Fire(Vector3 from, Vector3 at, float damage)
    {
        // The bullet is turned about z so its right axis points from the start at the target; for
        // example, from (-3, 1) to (0, 1) the difference is (3, 0) and the angle is 0 degrees,
        // while from (3, 0) towards the origin it is 180 degrees.
        Vector3 d = at - from;
        GameObject bullet = Object.Instantiate(Level.A.PlayerBullet, from, Quaternion.Euler(0f, 0f, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg));
        bullet.GetComponent<Bullet>().Damage = damage;
    }

    /// <summary>
    /// Matches by clip name only, among the clips Scenes recorded as played by that component.
    /// </summary>
    private static bool Played(Component c, string clip) => Scenes.Played(c).Any(p => p.name == clip);

    [Fact]
    public void SmallEnemyPatrolsTurnsAtWallAndLedgeAndShootsThePlayerInItsViewCone()
    {
        SmallEnemy atWall = null, atLedge = null;
        Scenes.LoadSmall(p =>
        {
            // The enemy at 10 has a wall at x 5 to its left, and the one at -17 starts near where
            // it has to turn without a wall; after 1.5 seconds both must have flipped to a
            // localScale.x of -1 and stay within the asserted spans.
            atWall = Level.SmallEnemy(10f, 0.5f);
            Level.Block("Wall", 5f, 1f, 1f, 2f);
            atLedge = Level.SmallEnemy(-17f, 0.5f);
        }, 18f);
        Host.Run(1.5f);
        Assert.Equal(-1f, atWall.transform.localScale.x);
        Assert.InRange(atWall.transform.position.x, 6.4f, 8f);
        Assert.Equal(-1f, atLedge.transform.localScale.x);
        Assert.InRange(atLedge.transform.position.x, -19.1f, -16f);

        List<Bullet> shots = Shots(2.5f);
        Assert.NotEmpty(shots);
        // A right axis with x above 0.99 means the first enemy bullet travels along positive x,
        // towards the player placed at 18.
        Assert.True(shots[0].transform.right.x > 0.99f);
        // it stops where the player at 18 comes within its sight range of 5
        Assert.InRange(atWall.transform.position.x, 12.6f, 13.2f);
        Assert.Empty(Host.Errors);

        // one with a round collider, which its required Collider2D allows, dies and goes too
        SmallEnemy round = null;
        Scenes.LoadSmall(p =>
        {
            var go = new GameObject("RoundEnemy") { layer = LayerMask.NameToLayer("Enemy") };
            go.transform.position = new Vector3(10f, 0.5f, 0f);
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<Animator>();
            go.AddComponent<CircleCollider2D>();
            go.AddComponent<Rigidbody2D>().isKinematic = true;
            round = go.AddComponent<SmallEnemy>();
        });
        Fire(new Vector3(7f, 0.5f), round.transform.position, 100f);
        Host.Run(0.3f);
        // Unity's overloaded equality makes a destroyed object compare equal to null, so this
        // checks that the enemy was removed.
        Assert.True(round == null);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void SmallEnemyDoesNotShootThroughGroundBetweenItAndThePlayer()
    {
        SmallEnemy enemy = null;
        GameObject cover = null;
        Scenes.LoadSmall(p =>
        {
            enemy = Level.SmallEnemy(4f, 0.5f);
            // The thin block at x 1.5 stands between the enemy at 4 and the player, so the enemy
            // walks left but must not fire while it is there.
            cover = Level.Block("Cover", 1.5f, 1f, 0.2f, 2f);
        });
        Assert.Empty(Shots(0.3f));
        Assert.True(enemy.transform.position.x < 4f);

        Object.Destroy(cover);
        // Once the block is gone the enemy must fire within 0.2 seconds, showing that only the
        // block stopped the shots before.
        Assert.NotEmpty(Shots(0.2f));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void BigEnemyWalksOnItsControllerStopsAndTurnsAtWallsAndTurnsToShootWhenHitFromBehind()
    {
        BigEnemy hunter = null, blocked = null, turner = null;
        Scenes.LoadSmall(p =>
        {
            hunter = Level.BigEnemy(14f, 1f);
            blocked = Level.BigEnemy(-10f, 1f);
            Level.Block("Curb", -13f, 0.2f, 1f, 0.4f);
            turner = Level.BigEnemy(-2f, 1f);
            Level.Block("Wall", -6f, 1.5f, 1f, 3f);
        }, 18f);
        Assert.Empty(Shots(1f));
        // The hunter at 14 must stop between 10.8 and 11.2 without having fired during the first
        // second.
        Assert.InRange(hunter.transform.position.x, 10.8f, 11.2f);
        // the curb, lower than the wall probe, stops it at its right face (-12.5) plus half its width
        Assert.InRange(blocked.transform.position.x, -11.95f, -11.85f);
        Assert.Equal(-1f, turner.transform.localScale.x);
        // The turner at -2 must have flipped to face the other way and stay right of the wall at
        // -6, whose right face is at -5.5.
        Assert.InRange(turner.transform.position.x, -4.6f, -3f);

        Level.MouseAt(hunter.transform.position);
        Scenes.Press("Shoot");
        // The player's shot comes from behind the hunter, so it must flip to a negative
        // localScale.x within a second, with its health at 80 after the hit.
        Assert.True(Until(() => hunter.transform.localScale.x < 0f, 1f));
        Assert.Equal(80f, hunter.GetHealth());
        Assert.NotEmpty(Shots(2f));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ShieldEnemyPatrolsTurnsToThePlayerAfterItsTimeAndBashesOffTenShield()
    {
        ShieldEnemy basher = null, patrol = null;
        Scenes.LoadSmall(p =>
        {
            basher = Level.ShieldEnemy(5f, 1f);
            patrol = Level.ShieldEnemy(-12f, 1f);
            Level.Block("Wall", -16f, 1.5f, 1f, 3f);
        }, 8f);
        Host.Run(1.9f);
        Assert.Equal(1f, basher.transform.localScale.x);
        // Over the first 1.9 seconds the basher neither turns nor moves from 5; the next 0.2
        // seconds must bring the turn.
        Assert.Equal(5f, basher.transform.position.x);
        Host.Run(0.2f);
        Assert.Equal(-1f, basher.transform.localScale.x);

        Assert.True(Until(() => Shield < 50f, 3f));
        // The bash must take the shield to 40 while health stays at 100, so the hit lands on the
        // shield only.
        Assert.Equal(40f, Shield, 3);
        Assert.Equal(100f, Level.A.Health.Value);
        Assert.Contains("bash", basher.GetComponent<Animator>().fired);
        Assert.Equal(-1f, patrol.transform.localScale.x);
        Assert.InRange(patrol.transform.position.x, -14.3f, -7f);

        // once the player it saw is out of range it turns at the ledge again
        GameManager.PlayerInstance.transform.position = new Vector3(-19f, 0.9f, 0f);
        Assert.True(Until(() => basher.transform.localScale.x > 0f, 8f));
        Assert.InRange(basher.transform.position.x, 18f, 20f);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ShieldEnemyBlocksABulletOnItsShieldSideButNotOneFromBehind()
    {
        ShieldEnemy enemy = null;
        Scenes.LoadSmall(p => enemy = Level.ShieldEnemy(0f, 1f), 15f);
        Fire(new Vector3(-3f, 1f), enemy.transform.position, 20f);
        Host.Run(0.3f);
        // With the default scale a bullet from the left leaves health at 100, while one from the
        // right brings it down to 80.
        Assert.Equal(100f, enemy.GetHealth());

        Fire(enemy.transform.position + new Vector3(3f, 0f), enemy.transform.position, 20f);
        Host.Run(0.3f);
        Assert.Equal(80f, enemy.GetHealth());
        // facing right the shield covers the same span in front: this bullet touches 0.21 ahead
        enemy.transform.localScale = new Vector3(-1f, 1f, 1f);
        Fire(enemy.transform.position + new Vector3(2.85f, 0f), enemy.transform.position, 20f);
        Host.Run(0.3f);
        Assert.Equal(80f, enemy.GetHealth());
        // No bullet may be left alive after these hits, blocked or not.
        Assert.Empty(Object.FindObjectsOfType<Bullet>());
        // with no death clip it dies and goes at once
        Host.Set(enemy, "enemyDeadAudioClip", null);
        // An 80-damage hit from the left after the flip takes the remaining 80 health.
        Fire(enemy.transform.position + new Vector3(-3f, 0f), enemy.transform.position, 80f);
        Host.Run(0.3f);
        Assert.True(enemy == null);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ElectricEnemyFallsWalksAtThePlayerInSightChargesJumpsAndHurtsOnContact()
    {
        ElectricEnemy enemy = null;
        Scenes.LoadSmall(p => enemy = Level.ElectricEnemy(10f, 2.5f));
        Host.Run(1f);
        Assert.Equal(10f, enemy.transform.position.x);
        // Dropped from y 2.5, the enemy must land at about 0.4 without moving along x while the
        // player stays still.
        Assert.InRange(enemy.transform.position.y, 0.39f, 0.45f);

        Host.Action("Horizontal", 1f);
        // Moving the player right until the enemy starts walking left puts the player in its
        // sight; the contact must then bring the shield to 45 and fire the Jump trigger.
        Assert.True(Until(() => enemy.transform.position.x < 10f, 1f));
        Host.Action("Horizontal", 0f);
        Assert.True(Until(() => Shield < 50f, 2f));
        Assert.Equal(45f, Shield, 3);
        Assert.Contains("Jump", enemy.MyAnimator.fired);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void FlyEnemyPatrolsItsWaypointsThenChasesMarksAndDivesToExplodeOnThePlayer()
    {
        FlyEnemy fly = null;
        PlayerBase player = Scenes.LoadSmall(p => fly = Level.FlyEnemy<FlyEnemy>(0f, 3f), 8.5f);
        Host.Run(1f);
        // With the player at 8.5 out of reach, the fly reaches about x 3 after one second and is
        // back near 0 after the second.
        Assert.InRange(fly.transform.position.x, 2.85f, 3.15f);
        Host.Run(1f);
        Assert.InRange(fly.transform.position.x, -0.15f, 0.15f);

        Host.Action("Horizontal", -1f);
        Host.Run(0.5f);
        Host.Action("Horizontal", 0f);
        // The crosshair is found by the name of its spawned clone among sprite renderers, and
        // gives null once it has been removed.
        GameObject Crosshair() => Object.FindObjectsOfType<SpriteRenderer>().FirstOrDefault(s => s.name == "FlyCrosshair(Clone)")?.gameObject;
        Assert.True(Until(() => Crosshair() != null, 3f));
        Assert.Contains("targeting", fly.MyAnimator.fired);
        // The crosshair must appear within 0.3 of the player, after the player walked left for
        // half a second into range.
        Assert.True(Vector3.Distance(Crosshair().transform.position, player.transform.position) < 0.3f);

        Assert.True(Until(() => Shield < 50f, 2f));
        Assert.Equal(10f, Shield, 3);
        Assert.NotNull(Object.FindObjectOfType<Explosion>());
        Assert.True(Played(fly, "FlyExplosion"));
        Host.Run(1.1f);
        // After the dive's explosion the fly must be gone within 1.1 seconds, and so must its
        // crosshair.
        Assert.True(fly == null);
        Assert.Null(Crosshair());

        // a player coming into range behind a wall is not seen, so the patrol goes on
        Scenes.LoadSmall(p => { fly = Level.FlyEnemy<FlyEnemy>(0f, 3f); Level.Block("Wall", 5f, 2f, 1f, 4f); }, 7f);
        Host.Run(2f);
        // With the wall at 5 between the fly and the player at 7, the fly is back near x 0 after
        // two seconds, as in its plain patrol.
        Assert.InRange(fly.transform.position.x, -0.15f, 0.15f);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ShotFlyEnemyDropsAndBlastsWhileTheTutorialEnemyGoesByItsDieEvent()
    {
        FlyEnemy fly = null;
        TutorialEnemy tutorial = null;
        Scenes.LoadSmall(p =>
        {
            fly = Level.FlyEnemy<FlyEnemy>(0f, 3f);
            tutorial = Level.FlyEnemy<TutorialEnemy>(-10f, 3f);
        });
        Fire(new Vector3(-1f, 3f), fly.transform.position, 100f);
        Fire(new Vector3(-11f, 3f), tutorial.transform.position, 100f);
        Assert.True(Until(() => Shield < 50f, 1f));
        // the blast's ExplosionDamage of 30, dropped onto the player below
        Assert.Equal(20f, Shield, 3);
        // The shot fly must have dropped from y 3 to between 1.5 and 2.5, and the tutorial enemy
        // must have fired its Die trigger.
        Assert.InRange(fly.transform.position.y, 1.5f, 2.5f);
        Assert.NotNull(Object.FindObjectOfType<Explosion>());
        Assert.True(Played(fly, "FlyDead"));
        Assert.Contains("Die", tutorial.MyAnimator.fired);

        Host.Run(1.1f);
        Assert.True(fly == null);
        Assert.True(tutorial == null);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void TurretStartsWhenThePlayerEntersFiresBurstsOfSixAndDiesWithItsTrigger()
    {
        Turret turret = null;
        PlayerBase player = Scenes.LoadSmall(p => turret = Level.Turret(0f, 3f), 8f);
        // With the player at 8 the turret fires nothing; walking left for up to a second must set
        // its charging flag.
        Assert.Empty(Shots(0.3f));
        Host.Action("Horizontal", -1f);
        Assert.True(Until(() => turret.charging, 1f));
        Host.Action("Horizontal", 0f);
        List<Bullet> burst = Shots(2.4f);
        Assert.Equal(6, burst.Count);
        Vector3 aim = (player.transform.position - turret.transform.position).normalized;
        // All six bullets of the burst must come within 2.4 seconds, and the last must point
        // within a dot product of 0.95 of the direction to the player.
        Assert.True(Vector3.Dot(burst[5].transform.right, aim) > 0.95f);
        // A further bullet not in the first burst within 0.8 seconds shows that the bursts repeat.
        Assert.NotEmpty(Shots(0.8f).Except(burst));

        GameObject trigger = turret.transform.parent.gameObject;
        Level.MouseAt(turret.transform.position);
        Scenes.Press("Shoot", 5);
        Host.Run(0.5f);
        Assert.Equal(0f, turret.GetHealth());
        // Five shots bring health to 0, hide the sprite through a zero alpha and play the death
        // clip; a second later the parent trigger object must be destroyed too.
        Assert.Equal(0f, turret.GetComponent<SpriteRenderer>().color.a);
        Assert.True(Played(turret, "TurretDead"));
        Host.Run(1f);
        Assert.True(trigger == null);
        Assert.Empty(Host.Errors);
    }
}
