/*
 * Builds every shared asset in one constructor: scriptable values, cached blank clips, bounce
 * materials, icons, a cursor texture, the mixer, and prefab objects made through Host.Prefab and
 * given their components and settings. The order of the constructor matters, because later prefabs
 * take earlier ones as fields: each bullet copies HitEffect and the boss grenade takes Explosion.
 * Clip caches by name, so every request for one name returns the same clip object. The prefab
 * fields stay writable so that outside code can add a prefab after construction, as Level.Register
 * does for FlyEnemy.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// The project's assets as the host loads them once: shared values, blank sound clips, materials,
/// the mixer and the prefabs. They outlive scene loads, as assets do.
/// </summary>
public class Assets
{
    /// <summary>
    /// Each value is its own FloatVariable instance. Level hands one instance both to the component
    /// that changes it and to the HUD element that shows it, so both work on one number.
    /// </summary>
    public readonly FloatVariable Health = Value(100), MaxHealth = Value(100), Shield = Value(50), MaxShield = Value(50),
        ShieldRecharge = Value(10), ShotgunShells = Value(100), Grenades = Value(50), Overheat = Value(0),
        ChargeCooldown = Value(3), MaxChargeCooldown = Value(3);
    public readonly IntVariable CurrentWeapon = ScriptableObject.CreateInstance<IntVariable>();
    public readonly AudioMixer Mixer = new AudioMixer("MainMixer", "Master", "Sound", "Music");
    public readonly PlayerAudioLibrary PlayerSounds = ScriptableObject.CreateInstance<PlayerAudioLibrary>();
    /// <summary>
    /// Bounciness rises with the index: Bounce1 has 0.4 and Bounce2 has 0.8, and Bounce0 sets none
    /// of its own.
    /// </summary>
    public readonly PhysicsMaterial2D[] BallMaterials =
        { new PhysicsMaterial2D { name = "Bounce0" }, new PhysicsMaterial2D { name = "Bounce1", bounciness = 0.4f }, new PhysicsMaterial2D { name = "Bounce2", bounciness = 0.8f } };
    public readonly Sprite BasicIcon = new Sprite { name = "BasicIcon" }, ShotgunIcon = new Sprite { name = "ShotgunIcon" },
        GrenadeIcon = new Sprite { name = "GrenadeIcon" };
    public readonly Texture2D CursorTexture = new Texture2D(16, 16) { name = "Cursor" };
    private readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();

    public GameObject PlayerBullet, EnemyBullet, Pellet, PlayerGrenade, BossGrenade, HitEffect, DeathEffect, Explosion,
        Arrow, MousePosition, RollingEffect, Impact, FlyCrosshair, FlyEnemy, ShockPlayer, ShieldParticle, SmashWave, InputManager;

    public Assets()
    {
        // Reflection fills every public field of PlayerAudioLibrary with a clip named after that
        // field, so each such field must accept an AudioClip or SetValue throws. The clips
        // dictionary is usable here because field initializers run before the constructor body.
        foreach (var f in typeof(PlayerAudioLibrary).GetFields()) f.SetValue(PlayerSounds, Clip(f.Name));
        // HitEffect is made before the bullets because Bullet passes its current value on. If the
        // bullets were built first, each would receive null.
        HitEffect = Effect("HitEffect");
        DeathEffect = Effect("DeathEffect");
        Explosion = Effect("Explosion");
        Explosion.AddComponent<Explosion>();
        Explosion.AddComponent<Animator>().AddEvent("Entry", "DestroySelf", null, 0.5f);
        RollingEffect = Effect("RollingEffect");
        Impact = Effect("Impact");
        ShockPlayer = Effect("ShockPlayer");
        ShieldParticle = Effect("ShieldParticle");
        // Speed and damage for each prefab: PlayerBullet 20 and 20, Pellet 18 and 10, EnemyBullet
        // 8 and 10, PlayerGrenade 10 and 50. All player projectiles share the PlayerBullet layer
        // and the Bullet tag.
        PlayerBullet = Bullet("PlayerBullet", "PlayerBullet", "Bullet", 20f, 20f);
        Pellet = Bullet("Pellet", "PlayerBullet", "Bullet", 18f, 10f);
        EnemyBullet = Bullet("EnemyBullet", "EnemyBullet", "EnemyBullet", 8f, 10f);
        PlayerGrenade = Bullet("PlayerGrenade", "PlayerBullet", "Bullet", 10f, 50f);
        Arrow = Host.Prefab("Arrow");
        Arrow.AddComponent<SpriteRenderer>();
        MousePosition = Host.Prefab("MousePosition");
        FlyCrosshair = Host.Prefab("FlyCrosshair");
        FlyCrosshair.AddComponent<SpriteRenderer>();
        InputManager = Host.Prefab("InputManager");
        InputManager.AddComponent<Rewired.InputManager>();
        InputManager.AddComponent<InputManagerCheck>();

        BossGrenade = Host.Prefab("BossGrenade");
        BossGrenade.layer = LayerMask.NameToLayer("EnemyBullet");
        BossGrenade.AddComponent<CircleCollider2D>().isTrigger = true;
        BossGrenade.GetComponent<CircleCollider2D>().radius = 0.2f;
        BossGrenade.AddComponent<SpriteRenderer>();
        BossGrenade.AddComponent<AudioSource>();
        // Explosion must already exist here, since the grenade keeps a reference to that prefab.
        var grenade = BossGrenade.AddComponent<Boss1Grenade>();
        grenade.ForceToAdd = new Vector2(8f, 0f);
        grenade.explosionPrefab = Explosion;
        grenade.ExplosionDamage = 15f;
        grenade.ExplosionRadius = 1.5f;
        Host.Set(grenade, "affectedLayers", (LayerMask)LayerMask.GetMask("Player", "Enemy"));
        Host.Set(grenade, "explosion", Clip("GrenadeExplosion"));

        SmashWave = Host.Prefab("SmashWave");
        SmashWave.layer = LayerMask.NameToLayer("EnemyBullet");
        SmashWave.AddComponent<BoxCollider2D>().isTrigger = true;
        SmashWave.GetComponent<BoxCollider2D>().size = new Vector2(1.5f, 1f);
        SmashWave.AddComponent<Animator>();
        SmashWave.AddComponent<AudioSource>();
        var wave = SmashWave.AddComponent<SmashEffect>();
        Host.Set(wave, "wave", Clip("Wave"));
        Host.Set(wave, "_damage", 10f);
        // The two holders sit 1.5 units to either side of the wave's centre, which is the full
        // width of its 1.5 × 1 box.
        Child(SmashWave, "Right", 1.5f, 0f).AddComponent<WeaponHolder>();
        Child(SmashWave, "Left", -1.5f, 0f).AddComponent<WeaponHolder>();
    }

    private static FloatVariable Value(float v)
    {
        var value = ScriptableObject.CreateInstance<FloatVariable>();
        value.Value = v;
        return value;
    }

    /// <summary>A blank clip standing in for the sound asset of that name.</summary>
    public AudioClip Clip(string name, float seconds = 0.5f)
    {
        // A name seen before returns the cached clip and ignores seconds. A new name gets a mono
        // 44100 Hz clip of seconds × 44100 samples, so the default 0.5 gives 22050 samples and 0.2
        // gives 8820.
        if (!clips.TryGetValue(name, out AudioClip clip)) clips[name] = clip = AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
        return clip;
    }

    public static GameObject Child(GameObject parent, string name, float x, float y)
    {
        var go = new GameObject(name);
        // Passing false keeps the local transform, so the position set next is relative to the
        // parent: Child(go, "FirePoint", 0.6f, 0f) sits 0.6 units along the parent's x.
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    private static GameObject Effect(string name)
    {
        GameObject go = Host.Prefab(name);
        go.AddComponent<ParticleSystem>();
        return go;
    }

    private GameObject Bullet(string name, string layer, string tag, float speed, float damage)
    {
        GameObject go = Host.Prefab(name);
        go.tag = tag;
        // NameToLayer returns -1 for an unknown name, so the named layer must be defined.
        go.layer = LayerMask.NameToLayer(layer);
        var box = go.AddComponent<BoxCollider2D>();
        box.isTrigger = true;
        box.size = new Vector2(0.2f, 0.2f);
        // The body is kinematic, so physics forces do not move it, while the 0.2 × 0.2 trigger box
        // still reports contacts.
        go.AddComponent<Rigidbody2D>().isKinematic = true;
        var bullet = go.AddComponent<Bullet>();
        bullet.Damage = damage;
        Host.Set(bullet, "_speed", speed);
        Host.Set(bullet, "_timeToDestroy", 2f);
        Host.Set(bullet, "HitParticle", HitEffect);
        return go;
    }
}
