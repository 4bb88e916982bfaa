/*
 * Sets the 2D collision rules, builds the shared Assets into A and registers the two scene
 * builders with Host. Every builder reads A, so Register must run before any scene loads and
 * before any builder is called. Each builder makes GameObjects, adds components and fills their
 * fields, either directly or by name through Host.Set, taking prefabs, clips and FloatVariables
 * from A. Because those values are shared instances, the builders' outputs are linked through
 * them: the player's health and shield are the objects the HUD bars read, and ChargeJump and
 * ChargeJumpUI hold the same cooldown pair. Positions are in world units, with x to the right and
 * y up.
 */
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's part: builds in code what the scene files and prefabs hold, with their serialized
/// fields set. Scene 0 is the level; scene 1 the main menu with its demo. The other builders are
/// public so that tests put the same objects where they need them.
/// </summary>
public static class Level
{
    /// <summary>
    /// Null until Register runs; it is set once there and read by every builder below.
    /// </summary>
    public static Assets A;
    /// <summary>
    /// Looked up on each read, and -1 if no Ground layer is defined.
    /// </summary>
    public static int Ground => LayerMask.NameToLayer("Ground");

    /// <summary>The project's settings and assets, then its scenes, as the build lists them.</summary>
    public static void Register()
    {
        int player = LayerMask.NameToLayer("Player"), enemy = LayerMask.NameToLayer("Enemy");
        int playerBullet = LayerMask.NameToLayer("PlayerBullet"), enemyBullet = LayerMask.NameToLayer("EnemyBullet");
        // Player bullets pass through the player, other player bullets and enemy bullets. Enemy
        // bullets pass through enemies and each other. Pairs not named here keep whatever the
        // physics settings give them.
        Physics2D.IgnoreLayerCollision(playerBullet, player);
        Physics2D.IgnoreLayerCollision(playerBullet, playerBullet);
        Physics2D.IgnoreLayerCollision(playerBullet, enemyBullet);
        Physics2D.IgnoreLayerCollision(enemyBullet, enemy);
        Physics2D.IgnoreLayerCollision(enemyBullet, enemyBullet);
        // Assets is built after the layer rules and before everything that reads A.
        A = new Assets();
        // The fly enemy prefab is made here rather than in Assets because FlyEnemyParts reads A
        // for clips and effects, which only works once A is assigned. Its waypoint list is empty.
        A.FlyEnemy = Host.Prefab("FlyEnemy");
        FlyEnemyParts<FlyEnemy>(A.FlyEnemy, new Vector3[0]);
        Host.Resource("MainMixer", A.Mixer);
        // Scene 0 builds the level and scene 1 the menu; Host calls the matching builder when that
        // scene loads.
        Host.RegisterScene(0, BuildLevel);
        Host.RegisterScene(1, BuildMenu);
    }

    public static void BuildLevel()
    {
        // The player comes first because Managers parents the camera to it and places the
        // checkpoint at its position. Its box is 1.6 high and centred at y 0.9, so its bottom is
        // at 0.1, just above the floor's top at 0.
        PlayerBase player = Player(0f, 0.9f);
        Managers(player);
        Hud();
        // The floor is centred at x 20 and 80 wide, so it spans -20 to 60 with its top at y 0. The
        // walls are 1 wide at -20.5 and 60.5, so they sit just outside those ends and reach from y
        // -1 to 9.
        Block("Floor", 20f, -0.5f, 80f, 1f);
        Block("LeftWall", -20.5f, 4f, 1f, 10f);
        // The slope is a 6 × 2 block at x 30, turned 20 degrees about z.
        Block("Slope", 30f, -0.5f, 6f, 2f, 20f);
        Block("RightWall", 60.5f, 4f, 1f, 10f);
        SmallEnemy(9f, 0.5f);
        HealthPickup(3f, 0.5f);
        Collectable(4f, 0.5f, A.Grenades);
        TutorialTrigger(-4f, 1f);
        BigEnemy(20f, 1f);
        ShieldEnemy(40f, 1f);
        ElectricEnemy(46f, 3f);
        Turret(-12f, 3f);
        Door(-8f, 1.5f, false);
        MovingPlatform(-16f, 2f, new[] { Vector3.zero, new Vector3(0f, 3f, 0f) });
        Smasher(52f, 4f, 52f, 1f);
        Hazard(57f, 0.25f);
    }

    public static void BuildMenu()
    {
        // The menu floor spans -20 to 20. The player's 1.6-high box, centred at 0.8, has its
        // bottom at 0.
        PlayerBase player = Player(0f, 0.8f);
        Managers(player);
        Block("Floor", 0f, -0.5f, 40f, 1f);
        var menu = new GameObject("MainMenu").AddComponent<MainMenu>();
        Host.Set(menu, "menuPanel", new GameObject("MenuPanel"));
        var orb = player.gameObject.AddComponent<ControlOrb>();
        Host.Set(orb, "runSpeed", 3f);
        Host.Set(orb, "axisRaw", 1f);
        Host.Set(orb, "rotationSpeed", -360f);
        // Five events go on the Entry state: SwitchAnimation with 0, 2, 1 and 0, and EndAnimation
        // with 0, their last arguments rising from 0.5 to 4.
        var animator = player.GetComponent<Animator>();
        animator.AddEvent("Entry", "SwitchAnimation", 0, 0.5f);
        animator.AddEvent("Entry", "EndAnimation", 0, 1.5f);
        animator.AddEvent("Entry", "SwitchAnimation", 2, 2f);
        animator.AddEvent("Entry", "SwitchAnimation", 1, 3.5f);
        animator.AddEvent("Entry", "SwitchAnimation", 0, 4f);
    }

    /// <summary>A scene object at (x, y).</summary>
    public static GameObject Placed(string name, float x, float y)
    {
        // The object has no parent, so (x, y) is both its world and its local position.
        var go = new GameObject(name);
        go.transform.position = new Vector3(x, y, 0f);
        return go;
    }

    /// <summary>A trigger box of the given size on go.</summary>
    private static BoxCollider2D TriggerArea(GameObject go, float width, float height)
    {
        // The collider is added, not fetched, so a second call on one object gives a second
        // collider.
        var area = go.AddComponent<BoxCollider2D>();
        area.isTrigger = true;
        area.size = new Vector2(width, height);
        return area;
    }

    public static GameObject Block(string name, float x, float y, float width, float height, float angle = 0f)
    {
        // Blocks are tagged and layered as Ground, which is the layer the player's and
        // ElectricEnemy's CollisionMask select. The box is centred on (x, y), so before rotation a
        // block spans x ± width/2 and y ± height/2.
        var go = new GameObject(name) { tag = "Ground", layer = Ground };
        go.transform.position = new Vector3(x, y, 0f);
        // Rotation is about z only, with angle in degrees; 0 leaves the box axis-aligned.
        go.transform.rotation = Quaternion.Euler(0f, 0f, angle);
        go.AddComponent<BoxCollider2D>().size = new Vector2(width, height);
        return go;
    }

    public static PlayerBase Player(float x, float y)
    {
        var go = new GameObject("Player") { tag = "Player", layer = LayerMask.NameToLayer("Player") };
        go.transform.position = new Vector3(x, y, 0f);
        go.AddComponent<SpriteRenderer>();
        go.AddComponent<AudioSource>();
        go.AddComponent<MultiChannelAudioSource>();
        var player = go.AddComponent<PlayerBase>();
        go.AddComponent<PlayerTransformationController>();
        go.AddComponent<Aiming>();
        // The colliders, the Rigidbody2D and the controllers read from here on are fetched, not
        // added. They must already be on go after the components above are added, or GetComponent
        // gives null and the next line throws.
        go.GetComponent<BoxCollider2D>().size = new Vector2(0.8f, 1.6f);
        var ball = go.GetComponent<CircleCollider2D>();
        // The 0.4-radius circle starts disabled, while the upright shape is the 0.8 × 1.6 box.
        ball.radius = 0.4f;
        ball.enabled = false;
        var body = go.GetComponent<Rigidbody2D>();
        // Kinematic with frozen rotation, so physics forces neither move nor turn the body.
        body.isKinematic = true;
        body.freezeRotation = true;
        // The same FloatVariable instances go to the bars in Hud, so changes to health and shield
        // show there.
        Host.Set(player, "health", A.Health);
        Host.Set(player, "maxHealth", A.MaxHealth);
        Host.Set(player, "energyShield", A.Shield);
        Host.Set(player, "maxEnergyShield", A.MaxShield);
        Host.Set(player, "energyShieldRechargeRate", A.ShieldRecharge);
        // Only the Ground layer is selected, which Block, Door and MovingPlatform use.
        player.CollisionMask = LayerMask.GetMask("Ground");
        var ballController = go.GetComponent<PlayerBallController>();
        Host.Set(ballController, "_mousePosition", A.MousePosition);
        ballController._arrow = A.Arrow;
        Host.Set(ballController, "_launchSpeed", 15f);
        // All three bounce materials are passed, in the order Assets gives them.
        Host.Set(ballController, "afterCollisionMaterial", A.BallMaterials);
        go.GetComponent<PlayerAudioController>().audioLibrary = A.PlayerSounds;
        var particles = go.GetComponent<PlayerPartileController>();
        particles.Impact = A.Impact.GetComponent<ParticleSystem>();
        particles.RollingEffect = A.RollingEffect;
        // The jet pack particles sit half a unit below the player's centre.
        particles.JetPackEffect = Assets.Child(go, "JetPack", 0f, -0.5f).AddComponent<ParticleSystem>();

        // The holder sits 0.1 right of and 0.3 above the player's centre. Each weapon hangs from
        // it, with its FirePoint 0.6 further right.
        GameObject holder = Assets.Child(go, "WeaponHolder", 0.1f, 0.3f);
        holder.AddComponent<WeaponHolder>();
        // The basic weapon has no ammo variable, so it gets no ammo check. The shotgun fires 5
        // projectiles per shot and the launcher fires one.
        CallMixinActions basic = Weapon(holder, "BasicWeapon", null, A.PlayerBullet, 1);
        CallMixinActions shotgun = Weapon(holder, "Shotgun", A.ShotgunShells, A.Pellet, 5);
        CallMixinActions launcher = Weapon(holder, "GrenadeLauncher", A.Grenades, A.PlayerGrenade, 1);
        Assets.Child(go, "Crosshair", 2f, 0.3f).AddComponent<Crosshair>();
        GameObject abilities = Assets.Child(go, "Abilities", 0f, 0f);
        abilities.AddComponent<AbilityController>();
        var charge = abilities.AddComponent<ChargeJump>();
        Host.Set(charge, "ChargeJumpCooldownTimer", A.ChargeCooldown);
        Host.Set(charge, "MaxChargeJumpCooldownTimer", A.MaxChargeCooldown);
        var switching = Assets.Child(go, "WeaponSwitching", 0f, 0f).AddComponent<WeaponSwitching>();
        Host.Set(switching, "currentWeapon", A.CurrentWeapon);
        // WeaponSwitching receives the weapons in the order basic, shotgun, launcher. It shares
        // A.CurrentWeapon with the HUD's AmmoCounter and CurrentWeapon.
        Host.Set(switching, "weapons", new[] { basic, shotgun, launcher });
        return player;
    }

    /// <summary>A weapon: its logic runs an ammo check when it has a clip, then spawns projectiles.</summary>
    private static CallMixinActions Weapon(GameObject holder, string name, FloatVariable clip, GameObject projectile, int count)
    {
        GameObject go = Assets.Child(holder, name, 0f, 0f);
        go.AddComponent<Weapon>();
        go.AddComponent<AudioSource>();
        Transform fire = Assets.Child(go, "FirePoint", 0.6f, 0f).transform;
        var logic = go.AddComponent<CallMixinActions>();
        // Both lists are made fresh, so each weapon's mixins are only those added below.
        logic.checkMixins = new System.Collections.Generic.List<MixinBase>();
        logic.actionMixins = new System.Collections.Generic.List<MixinBase>();
        // With an ammo variable, CheckAmmo joins both lists at the front, ahead of the projectile
        // spawner in the action list, and each shot is set to use 1 of the clip.
        if (clip != null)
        {
            var ammo = go.AddComponent<CheckAmmo>();
            ammo.clip = clip;
            ammo.ammoPerShot = 1f;
            // The 0.2-second Click clip comes from the cache, so every weapon with ammo gets the
            // same clip object.
            Host.Set(ammo, "click", A.Clip("Click", 0.2f));
            logic.checkMixins.Add(ammo);
            logic.actionMixins.Add(ammo);
        }
        // One projectile uses CreateProjectile. More than one uses CreateProjectiles with 10
        // degrees of angle spread and 0.1 of position spread, as for the shotgun's 5.
        if (count == 1)
        {
            var shot = go.AddComponent<CreateProjectile>();
            shot.projectilePrefab = projectile.transform;
            shot.firePosition = fire;
            // The clip name follows the weapon, as BasicWeaponShot or ShotgunShot.
            Host.Set(shot, "shoot", A.Clip(name + "Shot"));
            logic.actionMixins.Add(shot);
        }
        else
        {
            var shots = go.AddComponent<CreateProjectiles>();
            shots.ProjectilePrefab = projectile.transform;
            shots.FirePosition = fire;
            shots.ProjectileCount = count;
            shots.AngleSpread = 10f;
            shots.PositionSpread = 0.1f;
            Host.Set(shots, "shoot", A.Clip(name + "Shot"));
            logic.actionMixins.Add(shots);
        }
        return logic;
    }

    /// <summary>GameManager, LevelManager, AudioManager, the input manager check and the cameras.</summary>
    public static void Managers(PlayerBase player)
    {
        var gm = new GameObject("GameManager").AddComponent<GameManager>();
        Host.Set(gm, "shotgunAmmo", A.ShotgunShells);
        Host.Set(gm, "grenades", A.Grenades);
        Host.Set(gm, "overheat", A.Overheat);
        // The first checkpoint is a plain object at the player's start position. The position is
        // copied now as a value, so later player movement does not move the checkpoint.
        var checkpoint = new GameObject("Checkpoint");
        checkpoint.transform.position = player.transform.position;
        new GameObject("LevelManager").AddComponent<LevelManager>().CurCheckPoint = checkpoint.transform;
        // The two AudioSources are on one object. Host.Set gives each its role by reference, so
        // the order of GetComponent results does not decide which plays sound and which plays
        // music.
        var audio = new GameObject("AudioManager");
        var sound = audio.AddComponent<AudioSource>();
        var music = audio.AddComponent<AudioSource>();
        var manager = audio.AddComponent<AudioManager>();
        Host.Set(manager, "sound", sound);
        Host.Set(manager, "music", music);
        // The checker gets the InputManager prefab from Assets, which carries Rewired.InputManager
        // and InputManagerCheck.
        Host.Set(new GameObject("EventSystemChecker").AddComponent<EventSystemChecker>(), "_inputManager", A.InputManager);
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        // As the player's child at local (0, 1, -10), the camera starts one unit above the player
        // and ten units back along z, facing the z = 0 plane where every object here is placed.
        camera.transform.SetParent(player.transform, false);
        camera.transform.localPosition = new Vector3(0f, 1f, -10f);
        camera.AddComponent<Camera>();
        var follow = camera.AddComponent<CameraFollow>();
        Host.Set(follow, "_player", player.transform);
        Host.Set(follow, "speed", 3f);
        // The Cinemachine virtual camera is a separate top-level object with a noise component and
        // no target set here.
        var vcam = new GameObject("CM vcam");
        vcam.AddComponent<CinemachineVirtualCamera>();
        vcam.AddComponent<CinemachineBasicMultiChannelPerlin>();
    }

    public static void Hud()
    {
        var canvas = new GameObject("Canvas");
        // Every HUD element is a child of Canvas at local (0, 0); no layout is set here.
        GameObject hp = Assets.Child(canvas, "HpBar", 0f, 0f);
        hp.AddComponent<Slider>();
        var hpBar = hp.AddComponent<PlayerHpBar>();
        // These are the same instances Player gave to PlayerBase, so the bar follows the player's
        // own values.
        Host.Set(hpBar, "playerHP", A.Health);
        Host.Set(hpBar, "playerHPmax", A.MaxHealth);
        GameObject es = Assets.Child(canvas, "ShieldBar", 0f, 0f);
        es.AddComponent<Slider>();
        var esBar = es.AddComponent<PlayerEnergyShieldBar>();
        Host.Set(esBar, "playerES", A.Shield);
        Host.Set(esBar, "playerESMax", A.MaxShield);
        esBar.EnergyShieldImage = Assets.Child(es, "ShieldImage", 0f, 0f);
        GameObject timer = Assets.Child(canvas, "Timer", 0f, 0f);
        timer.AddComponent<TextMeshProUGUI>();
        timer.AddComponent<Timer>();
        GameObject ammo = Assets.Child(canvas, "AmmoCounter", 0f, 0f);
        ammo.AddComponent<TextMeshProUGUI>();
        var counter = ammo.AddComponent<AmmoCounter>();
        // AmmoCounter gets the weapon index and the shotgun and grenade variables, which the
        // weapons and GameManager also hold.
        counter.CurrentWeapon = A.CurrentWeapon;
        counter.ShotgunShells = A.ShotgunShells;
        counter.GranadeAmount = A.Grenades;
        GameObject icon = Assets.Child(canvas, "CurrentWeapon", 0f, 0f);
        // The icon starts on BasicIcon, and CurrentWeapon gets all three icons to choose from.
        icon.AddComponent<Image>().sprite = A.BasicIcon;
        var weapon = icon.AddComponent<CurrentWeapon>();
        weapon.currentWeapon = A.CurrentWeapon;
        weapon.BasicWeapon = A.BasicIcon;
        weapon.Shotgun = A.ShotgunIcon;
        weapon.GranadeLauncher = A.GrenadeIcon;
        GameObject charge = Assets.Child(canvas, "ChargeJumpUI", 0f, 0f);
        charge.AddComponent<Image>();
        charge.AddComponent<Slider>();
        var chargeUi = charge.AddComponent<ChargeJumpUI>();
        // This is the same cooldown pair as the player's ChargeJump, so the UI reads the timer
        // that ChargeJump holds.
        Host.Set(chargeUi, "ChargeJumpCooldownTimer", A.ChargeCooldown);
        Host.Set(chargeUi, "MaxChargeJumpCooldownTimer", A.MaxChargeCooldown);
        // The canvas's Cursor component gets the 16 × 16 texture from Assets.
        Host.Set(canvas.AddComponent<Cursor>(), "cursor", A.CursorTexture);
        canvas.AddComponent<InputControl>();
        GameObject prevent = Assets.Child(canvas, "PreventInput", 0f, 0f);
        prevent.AddComponent<Image>();
        prevent.AddComponent<PreventPlayerInput>();
    }

    /// <summary>An enemy's body: sprite, animator, channels, a collider and a kinematic body.</summary>
    private static GameObject EnemyBody(string name, float x, float y, float width, float height)
    {
        // The Enemy tag and layer mean enemy bullets pass through the body, while player bullets
        // are not set to ignore it.
        var go = new GameObject(name) { tag = "Enemy", layer = LayerMask.NameToLayer("Enemy") };
        go.transform.position = new Vector3(x, y, 0f);
        go.AddComponent<SpriteRenderer>();
        go.AddComponent<Animator>();
        go.AddComponent<MultiChannelAudioSource>();
        go.AddComponent<BoxCollider2D>().size = new Vector2(width, height);
        // Kinematic, so physics forces do not push the body.
        go.AddComponent<Rigidbody2D>().isKinematic = true;
        return go;
    }

    private static void Sounds(Object enemy, string name)
    {
        // Clip names combine the prefix, as SmallHit at 0.2 seconds and SmallDead at 1 second.
        // Enemies given one prefix share clips through the cache.
        Host.Set(enemy, "enemyHitAudioClip", A.Clip(name + "Hit", 0.2f));
        Host.Set(enemy, "enemyDeadAudioClip", A.Clip(name + "Dead", 1f));
        Host.Set(enemy, "deathEffect", A.DeathEffect);
    }

    public static SmallEnemy SmallEnemy(float x, float y)
    {
        // A 0.8 square body.
        var enemy = EnemyBody("SmallEnemy", x, y, 0.8f, 0.8f).AddComponent<SmallEnemy>();
        Sounds(enemy, "Small");
        Host.Set(enemy, "bulletPrefab", A.EnemyBullet);
        Host.Set(enemy, "ShotsPerSecond", 1f);
        return enemy;
    }

    public static BigEnemy BigEnemy(float x, float y)
    {
        GameObject go = EnemyBody("BigEnemy", x, y, 1.2f, 1.9f);
        // The gun holder is 0.6 left of and 0.3 above the centre, which is the left edge of the
        // 1.2-wide box.
        Assets.Child(go, "Gun", -0.6f, 0.3f).AddComponent<WeaponHolder>();
        var enemy = go.AddComponent<BigEnemy>();
        Sounds(enemy, "Big");
        // The channel source that EnemyBody added is assigned directly.
        enemy.multiChannelAudioSource = go.GetComponent<MultiChannelAudioSource>();
        Host.Set(enemy, "bulletPrefab", A.EnemyBullet);
        Host.Set(enemy, "ShotsPerSecond", 1f);
        return enemy;
    }

    public static ShieldEnemy ShieldEnemy(float x, float y)
    {
        GameObject go = EnemyBody("ShieldEnemy", x, y, 1f, 1.9f);
        var enemy = go.AddComponent<ShieldEnemy>();
        Sounds(enemy, "Shield");
        Host.Set(enemy, "enemyDinkAudioClip", A.Clip("ShieldDink", 0.2f));
        Host.Set(enemy, "MoveSpeed", 2f);
        // The bash state gets an event that calls ShieldBash.
        go.GetComponent<Animator>().AddEvent("bash", "ShieldBash", null, 0.2f);
        return enemy;
    }

    public static ElectricEnemy ElectricEnemy(float x, float y)
    {
        var enemy = EnemyBody("ElectricEnemy", x, y, 0.8f, 0.8f).AddComponent<ElectricEnemy>();
        Sounds(enemy, "Electric");
        // Only the Ground layer is selected.
        enemy.CollisionMask = LayerMask.GetMask("Ground");
        return enemy;
    }

    /// <summary>The parts of a fly enemy of type T (FlyEnemy or TutorialEnemy) on go.</summary>
    public static T FlyEnemyParts<T>(GameObject go, Vector3[] waypoints) where T : FlyEnemy
    {
        // Works on an object that already exists, so Register can use it for the prefab while
        // FlyEnemy uses it for placed enemies. The sprite goes on a child named Sprite, so the
        // root has no SpriteRenderer.
        go.tag = "Enemy";
        go.layer = LayerMask.NameToLayer("Enemy");
        go.AddComponent<Animator>();
        var channels = go.AddComponent<MultiChannelAudioSource>();
        go.AddComponent<BoxCollider2D>().size = new Vector2(0.6f, 0.6f);
        go.AddComponent<Rigidbody2D>().isKinematic = true;
        Assets.Child(go, "Sprite", 0f, 0f).AddComponent<SpriteRenderer>();
        var fly = go.AddComponent<T>();
        // Waypoints are stored as given, including the empty array for the prefab.
        fly.Waypoints = waypoints;
        fly.multiChannelAudioSource = channels;
        fly.enemyHitAudioClip = A.Clip("FlyHit", 0.2f);
        fly.enemyDeadAudioClip = A.Clip("FlyDead", 1f);
        fly.explosionAudioClip = A.Clip("FlyExplosion", 1f);
        fly.deathEffect = A.DeathEffect;
        fly.ExplosionDamage = 30f;
        Host.Set(fly, "crosshairPrefab", A.FlyCrosshair);
        Host.Set(fly, "explosionPrefab", A.Explosion);
        // GetMask returns an int, and the cast makes it a LayerMask before it is set by name.
        Host.Set(fly, "affectedLayers", (LayerMask)LayerMask.GetMask("Player", "Enemy"));
        return fly;
    }

    public static T FlyEnemy<T>(float x, float y) where T : FlyEnemy
    {
        // The object is named after the type, such as FlyEnemy or TutorialEnemy, and gets the
        // waypoints (0, 0, 0) and (3, 0, 0).
        var go = Placed(typeof(T).Name, x, y);
        var fly = FlyEnemyParts<T>(go, new[] { Vector3.zero, new Vector3(3f, 0f, 0f) });
        // Only a TutorialEnemy, including any subclass of it, gets a Die event that calls Destroy.
        if (fly is TutorialEnemy) go.GetComponent<Animator>().AddEvent("Die", "Destroy", null, 0.5f);
        return fly;
    }

    public static Turret Turret(float x, float y)
    {
        // The 12 × 6 trigger area is on the parent, which also holds TurretTrigger. The turret is
        // its child at the same point, with the head 0.5 above it.
        var trigger = Placed("TurretTrigger", x, y);
        BoxCollider2D area = TriggerArea(trigger, 12f, 6f);
        GameObject go = Assets.Child(trigger, "Turret", 0f, 0f);
        go.tag = "Enemy";
        go.layer = LayerMask.NameToLayer("Enemy");
        go.AddComponent<SpriteRenderer>();
        go.AddComponent<CapsuleCollider2D>().size = new Vector2(0.8f, 0.8f);
        go.AddComponent<MultiChannelAudioSource>();
        Transform head = Assets.Child(go, "Head", 0f, 0.5f).transform;
        trigger.AddComponent<TurretTrigger>();
        var turret = go.AddComponent<Turret>();
        Host.Set(turret, "bulletPrefab", A.EnemyBullet);
        Host.Set(turret, "head", head);
        // The turret gets the parent's box as its trigger.
        Host.Set(turret, "trigger", area);
        Host.Set(turret, "deathEffect", A.DeathEffect);
        turret.enemyHitAudioClip = A.Clip("TurretHit", 0.2f);
        turret.enemyDeadAudioClip = A.Clip("TurretDead", 1f);
        return turret;
    }

    public static Door Door(float x, float y, bool open)
    {
        // A door is on the Ground layer, so it blocks like a wall with a 1 × 3 box centred at (x,
        // y).
        var go = new GameObject("Door") { tag = "Ground", layer = Ground };
        go.transform.position = new Vector3(x, y, 0f);
        go.AddComponent<BoxCollider2D>().size = new Vector2(1f, 3f);
        var door = go.AddComponent<Door>();
        door.open = open;
        door.doorVisual = Assets.Child(go, "DoorVisual", 0f, 0f);
        door.doorVisual.AddComponent<SpriteRenderer>();
        return door;
    }

    public static MovingPlatform MovingPlatform(float x, float y, Vector3[] waypoints)
    {
        var go = new GameObject("MovingPlatform") { tag = "Ground", layer = Ground };
        go.transform.position = new Vector3(x, y, 0f);
        go.AddComponent<BoxCollider2D>().size = new Vector2(3f, 0.5f);
        var platform = go.AddComponent<MovingPlatform>();
        platform.Waypoints = waypoints;
        platform.MovingSpeed = 2f;
        platform.VerticalRayCount = 5;
        return platform;
    }

    public static SmallSmasherBehaviour Smasher(float x, float y, float toX, float toY)
    {
        var go = Placed("SmallSmasher", x, y);
        go.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
        go.AddComponent<Rigidbody2D>().isKinematic = true;
        go.AddComponent<AudioSource>();
        var smasher = go.AddComponent<SmallSmasherBehaviour>();
        // Rest and end are top-level, not children, so moving the smasher does not move them. Rest
        // starts where the smasher starts, and targets lists rest first, then end.
        var rest = Placed("SmasherRest", x, y);
        var end = Placed("SmasherEnd", toX, toY);
        Host.Set(smasher, "targets", new[] { rest.transform, end.transform });
        Host.Set(smasher, "smashClip", A.Clip("Smash"));
        // The two dust emitters sit at the bottom corners of the 1 × 1 box: x ±0.5, y -0.5.
        smasher.smashParticle = Assets.Child(go, "Dust1", -0.5f, -0.5f).AddComponent<ParticleSystem>();
        smasher.smashParticle2 = Assets.Child(go, "Dust2", 0.5f, -0.5f).AddComponent<ParticleSystem>();
        return smasher;
    }

    public static Hazards Hazard(float x, float y)
    {
        var go = Placed("Spikes", x, y);
        // A solid 2 × 0.5 box, not a trigger.
        go.AddComponent<BoxCollider2D>().size = new Vector2(2f, 0.5f);
        return go.AddComponent<Hazards>();
    }

    public static HealthPickup HealthPickup(float x, float y)
    {
        var go = Placed("HealthPickup", x, y);
        go.AddComponent<AudioSource>();
        var pickup = go.AddComponent<HealthPickup>();
        // The BoxCollider2D is fetched, not added, so it must be on go once HealthPickup is added;
        // it is then made a trigger.
        go.GetComponent<BoxCollider2D>().isTrigger = true;
        Assets.Child(go, "Sprite", 0f, 0f).AddComponent<SpriteRenderer>();
        Host.Set(pickup, "healAmmount", 20f);
        Host.Set(pickup, "healSound", A.Clip("Heal"));
        return pickup;
    }

    public static Collectables Collectable(float x, float y, FloatVariable type)
    {
        var go = Placed("Collectable", x, y);
        go.AddComponent<SpriteRenderer>();
        go.AddComponent<AudioSource>();
        go.AddComponent<BoxCollider2D>().isTrigger = true;
        var collectable = go.AddComponent<Collectables>();
        Host.Set(collectable, "collectableType", type);
        // amount goes in as the int 5, and type can be any FloatVariable; BuildLevel passes
        // A.Grenades.
        Host.Set(collectable, "amount", 5);
        Host.Set(collectable, "sound", A.Clip("Collect"));
        return collectable;
    }

    /// <summary>A tutorial box opened while the player stands in its trigger, closed when they leave.</summary>
    public static TutorialBox TutorialTrigger(float x, float y)
    {
        var go = Placed("TutorialTrigger", x, y);
        TriggerArea(go, 2f, 2f);
        // The box sits 2 units above the centre of the 2 × 2 area.
        var box = Assets.Child(go, "TutorialBox", 0f, 2f).AddComponent<TutorialBox>();
        var enter = go.AddComponent<TriggerEnterEvent>();
        // Fresh UnityEvents are assigned before AddListener, so each event holds only the box's
        // method.
        enter.onTriggerEnter = new UnityEngine.Events.UnityEvent();
        enter.onTriggerEnter.AddListener(box.SetToOpen);
        var exit = go.AddComponent<TriggerExitEvent>();
        exit.onTriggerExit = new UnityEngine.Events.UnityEvent();
        exit.onTriggerExit.AddListener(box.SetToClosed);
        return box;
    }

    /// <summary>
    /// The boss arena: floor and walls, two open doors, the boss with its animation events, the
    /// blobbers under their checker, and the trigger that starts the fight.
    /// </summary>
    public static Boss1 BossArena(float x)
    {
        // The floor runs from x - 15 to x + 15 with its top at y 0. The walls at x ± 15.5 sit just
        // outside it, and the open doors at x ± 14 just inside.
        Block("ArenaFloor", x, -0.5f, 30f, 1f);
        Block("ArenaLeftWall", x - 15.5f, 4f, 1f, 10f);
        Block("ArenaRightWall", x + 15.5f, 4f, 1f, 10f);
        Door[] doors = { Door(x - 14f, 1.5f, true), Door(x + 14f, 1.5f, true) };
        // The boss body is 1.8 × 3 at x + 8 and centred 1.5 up, so its base rests on the arena
        // floor's top at 0.
        GameObject go = EnemyBody("Boss1", x + 8f, 1.5f, 1.8f, 3f);
        var shield = Assets.Child(go, "Shield", -1f, 0f);
        // The shield child, 1 unit to the left, holds Smash with the SmashWave prefab.
        shield.AddComponent<Smash>().smashingPrefab = A.SmashWave;
        var boss = go.AddComponent<Boss1>();
        boss.multiChannelAudioSource = go.GetComponent<MultiChannelAudioSource>();
        boss.enemyHitAudioClip = A.Clip("BossHit", 0.2f);
        boss.enemyDeadAudioClip = A.Clip("BossDead", 1f);
        boss.deathEffect = A.DeathEffect;
        boss.ShockPlayer = A.ShockPlayer;
        Host.Set(boss, "shieldHit", A.Clip("BossShieldHit", 0.2f));
        Host.Set(boss, "enterSeconPhase", A.Clip("BossPhaseTwo", 1f));
        Host.Set(boss, "doors", doors);
        // Both phase behaviours are fetched, not added, so they must be on go once Boss1 is added.
        var one = go.GetComponent<Boss1PhaseOneBehaviour>();
        Host.Set(one, "grenadePrefab", A.BossGrenade.transform);
        Host.Set(one, "_shieldHit", A.Clip("BossBash", 0.2f));
        one._shoot = A.Clip("BossThrow", 0.2f);
        one.shieldParticle = A.ShieldParticle;
        Host.Set(one, "chargeDamage", 15f);
        Host.Set(one, "x", 1f);
        Host.Set(one, "y", -0.3f);
        var two = go.GetComponent<Boss1PhaseTwoBehaviour>();
        Host.Set(two, "chargeDamage", 25f);
        // Each name serves as both the field name and the clip name, so the four fields get
        // 0.3-second clips named after themselves.
        foreach (string clip in new[] { "chargeUp", "chargeSound", "wallInpact", "shockInpact" }) Host.Set(two, clip, A.Clip(clip, 0.3f));
        var animator = go.GetComponent<Animator>();
        // Shoot calls FireGrenade with no further arguments, both bash states call ShieldBash, and
        // Slam calls CreateSmashWave.
        animator.AddEvent("Shoot", "FireGrenade");
        animator.AddEvent("Bash", "ShieldBash", null, 0.2f);
        animator.AddEvent("Bash2", "ShieldBash", null, 0.2f);
        animator.AddEvent("Slam", "CreateSmashWave", null, 0.6f);

        var checker = Placed("Boss1Checker", x, 5f);
        // Two blobbers sit at -6 and +6 from the checker at (x, 5). Each gets the FlyEnemy prefab
        // from Register and a two-point path.
        for (int i = 0; i < 2; i++)
        {
            var blobber = Assets.Child(checker, "FlyBlobber" + i, i == 0 ? -6f : 6f, 0f).AddComponent<FlyBlobber>();
            Host.Set(blobber, "fly", A.FlyEnemy);
            blobber.deathEffect = A.DeathEffect;
            blobber.Waypoints = new[] { Vector3.zero, new Vector3(2f, 0f, 0f) };
        }
        var check = checker.AddComponent<Boss1Checker>();
        Host.Set(check, "Boss1", go);

        // The start trigger is 10 units left of centre, between the left door at x - 14 and the
        // boss at x + 8. It gets the same doors array as the boss.
        var start = Placed("ActivateFight", x - 10f, 1.5f);
        TriggerArea(start, 2f, 3f);
        var fight = start.AddComponent<ActivateFight>();
        Host.Set(fight, "check", check);
        Host.Set(fight, "boss", boss);
        Host.Set(fight, "doors", doors);
        Host.Set(fight, "tuto", new GameObject("BossTutorial"));
        return boss;
    }

    /// <summary>Puts the mouse on the screen point that shows this world point.</summary>
    public static void MouseAt(Vector3 world)
    {
        // Expects an orthographic Camera.main, whose view is 2 × orthographicSize units tall over
        // Screen.height pixels, so unit is world units per pixel. With size 5 and a 1000-pixel
        // screen, unit is 0.01, and a point 1 unit right of the camera lands 100 pixels right of
        // the screen centre.
        Camera camera = Camera.main;
        float unit = 2f * camera.orthographicSize / Screen.height;
        Vector3 c = camera.transform.position;
        Host.MousePosition = new Vector3(Screen.width / 2f + (world.x - c.x) / unit, Screen.height / 2f + (world.y - c.y) / unit, 0f);
    }
}
