// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.Audio,
// UnityEngine.Events, UnityEngine.SceneManagement): Animator, renderers, particles, audio, UI
// widgets, UnityEvent and scene loading, each as plain state with no renderer and no sound output.
// Not Unity's code; written from the game's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keeps its parameters. Animation events, the functions a clip calls on its object, are
    /// registered by the host with AddEvent under a trigger or state name: SetTrigger and Play send
    /// them, after their delay; those under "Entry" are sent when the Animator is enabled.
    /// </summary>
    public class Animator : Behaviour
    {
        private Dictionary<string, object> parameters = new Dictionary<string, object>();
        private List<(string state, string method, object arg, float delay)> events = new List<(string, string, object, float)>();
        /// <summary>Every trigger set and state played, in order (the stand-in's own record).</summary>
        public List<string> fired = new List<string>();

        public void AddEvent(string stateOrTrigger, string method, object arg = null, float delay = 0f) =>
            events.Add((stateOrTrigger, method, arg, delay));

        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out object v) && v is bool b && b;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public float GetFloat(string name) => parameters.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public void SetTrigger(string name) { parameters[name] = true; Fire(name); }
        public void ResetTrigger(string name) => parameters[name] = false;
        public void Play(string stateName) => Fire(stateName);

        private void OnEnable() => Fire("Entry");

        private void Fire(string name)
        {
            if (name != "Entry") fired.Add(name);
            if (!isActiveAndEnabled) return;
            foreach (var e in events.Where(e => e.state == name).ToArray())
            {
                if (e.delay <= 0f) gameObject.SendMessage(e.method, e.arg);
                else Engine.Schedule(this, () => { if (isActiveAndEnabled) gameObject.SendMessage(e.method, e.arg); }, e.delay);
            }
        }

        internal override void OnCloned()
        {
            base.OnCloned();
            parameters = new Dictionary<string, object>(parameters);
            events = new List<(string, string, object, float)>(events);
            fired = new List<string>();
        }
    }

    public class Renderer : Behaviour { }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
        public Sprite sprite;
    }

    public class Sprite : Object { }
    public class Texture : Object { }
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying;
        private float duration = 1f;
        public MainModule main => new MainModule(this);
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;

        public struct MainModule
        {
            private readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public float duration { get => system.duration; set => system.duration = value; }
        }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
        /// <summary>Every clip this source played, in order (the stand-in's own record).</summary>
        public List<AudioClip> played = new List<AudioClip>();
        public void Play() { if (clip != null) played.Add(clip); }
        public void PlayOneShot(AudioClip clip) { if (clip != null) played.Add(clip); }
        internal override void OnCloned() { base.OnCloned(); played = new List<AudioClip>(); }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; internal set; }
    }

    public class AudioMixer : Object
    {
        private readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
        private readonly Dictionary<string, float> exposed = new Dictionary<string, float>();

        /// <summary>The stand-in's own way to make a mixer asset with its groups.</summary>
        public AudioMixer(string name, params string[] groupNames)
        {
            this.name = name;
            foreach (string g in groupNames) groups.Add(new AudioMixerGroup { name = g, audioMixer = this });
        }

        public AudioMixerGroup[] FindMatchingGroups(string subPath) => groups.Where(g => g.name.Contains(subPath)).ToArray();
        public bool SetFloat(string name, float value) { exposed[name] = value; return true; }
        public bool GetFloat(string name, out float value) => exposed.TryGetValue(name, out value);
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class Slider : Behaviour
    {
        private float _value;
        public float minValue, maxValue = 1f;
        public float value { get => _value; set => _value = Mathf.Clamp(value, minValue, maxValue); }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (UnityAction a in listeners.ToArray()) a(); }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public Scene(int buildIndex) { this.buildIndex = buildIndex; }
        public int buildIndex { get; }
    }

    public static class SceneManager
    {
        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        /// <summary>Loads at the end of the frame: every object not kept is destroyed and the scene built again.</summary>
        public static void LoadScene(int sceneBuildIndex) => Engine.RequestLoad(sceneBuildIndex);
        public static Scene GetActiveScene() => new Scene(Engine.activeScene);
        internal static void RaiseLoaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
        internal static void ClearHandlers() => sceneLoaded = null;
    }
}
