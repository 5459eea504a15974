// Stand-in for the rest of the Unity engine API that the game calls: Debug, Application,
// PlayerPrefs (a file in the data folder), Screen, Input (fed by the host), rendering components
// with no renderer behind them, particles, Animator, AudioSource, Camera, Physics (hits nothing)
// and JsonUtility.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Engine.Print("[log] " + message);
        public static void LogWarning(object message) => Engine.Print("[warning] " + message);
        public static void LogError(object message) => Engine.Print("[error] " + message);
        public static void LogException(Exception e) => Engine.Report(e);
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum RuntimePlatform { Android, IPhonePlayer, LinuxPlayer }

    public static class Application
    {
        /// <summary>
        /// Fixed writable values; in Unity, version comes from the player settings,
        /// internetReachability reflects the device's network and persistentDataPath is a per-user
        /// absolute folder, all read-only.
        /// </summary>
        public static string version = "1.0.0";
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string persistentDataPath = "data";
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        /// <summary>
        /// Only prints; Unity opens the URL, and its Quit closes the player.
        /// </summary>
        public static void OpenURL(string url) => Engine.Print("[url] " + url);
        public static void Quit() => Engine.Print("[quit]");
    }

    /// <summary>Key-value settings kept in a file in the data folder.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> _values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.txt");

        private static Dictionary<string, string> Values
        {
            get
            {
                if (_values != null) return _values;
                _values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (var line in File.ReadAllLines(FilePath))
                    {
                        var i = line.IndexOf('\t');
                        if (i > 0) _values[line.Substring(0, i)] = Unescape(line.Substring(i + 1));
                    }
                return _values;
            }
        }

        internal static void Reload() => _values = null;

        private static string Unescape(string s) => s.Replace("\\n", "\n").Replace("\\\\", "\\");
        private static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\n", "\\n");

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, Values.Select(p => p.Key + "\t" + Escape(p.Value)));
        }

        private static void Set(string key, string value)
        {
            // Every change is written to the file at once; Unity writes preferences to disk only
            // on Save or when the application quits.
            Values[key] = value;
            Save();
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void SetInt(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));
        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out var v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : defaultValue;
        public static void SetFloat(string key, float value) => Set(key, value.ToString(CultureInfo.InvariantCulture));
        public static float GetFloat(string key, float defaultValue = 0) =>
            Values.TryGetValue(key, out var v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : defaultValue;
        public static void SetString(string key, string value) => Set(key, value);
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? v : defaultValue;
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
    }

    public static class Screen
    {
        /// <summary>
        /// Writable fields with fixed portrait values; Unity reports the actual display size
        /// through read-only properties.
        /// </summary>
        public static int width = 1080;
        public static int height = 1920;
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    public enum KeyCode { None, Escape, Space, Return }

    public static class Input
    {
        public static int touchCount => Engine.CurrentTouches.Length;
        public static Touch[] touches => Engine.CurrentTouches;
        public static Touch GetTouch(int index) => Engine.CurrentTouches[index];
        public static Vector3 mousePosition => Vector3.zero;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
        public static float GetAxis(string axis) => 0;
        /// <summary>
        /// GetKeyDown and GetKey test the same set; in Unity GetKeyDown is true only in the frame
        /// the key was pressed, and GetKey stays true while it is held.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => Engine.KeysDown.Contains(key);
        public static bool GetKey(KeyCode key) => Engine.KeysDown.Contains(key);
    }

    public class Mesh : Object
    {
        public Mesh() { name = "Mesh"; }
    }

    public class Sprite : Object { }

    public class Texture : Object { }

    public class Font : Object { }

    public class Shader : Object { }

    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;
        private readonly Dictionary<string, Vector2> _textureScales = new Dictionary<string, Vector2>();

        public Material() { }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
            foreach (var p in source._textureScales) _textureScales[p.Key] = p.Value;
        }

        /// <summary>
        /// Answers by property name alone, whatever the shader; Unity checks the material's shader.
        /// </summary>
        public bool HasProperty(string property) => property == "_MainTex" || property == "_Color";
        public void SetTextureScale(string property, Vector2 scale) => _textureScales[property] = scale;
        public Vector2 GetTextureScale(string property) => _textureScales.TryGetValue(property, out var s) ? s : Vector2.one;
    }

    public class Gradient
    {
        public Color[] colors = { Color.white };
    }

    public class AnimationCurve { }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        [NonSerialized] private Material _own;

        /// <summary>As Unity: the first read gives this renderer its own copy of the material.</summary>
        public Material material
        {
            get
            {
                if (_own == null && sharedMaterial != null) _own = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" };
                return _own ?? sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                _own = null;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        private readonly Dictionary<int, float> _weights = new Dictionary<int, float>();
        public void SetBlendShapeWeight(int index, float value) => _weights[index] = value;
        public float GetBlendShapeWeight(int index) => _weights.TryGetValue(index, out var v) ? v : 0;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class TrailRenderer : Renderer
    {
        public Gradient colorGradient = new Gradient();
        public float time = 1;
        public bool emitting = true;
        public void Clear() { }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
        /// <summary>
        /// mesh and sharedMesh are the same field; in Unity reading mesh gives the filter its own
        /// copy of the shared mesh.
        /// </summary>
        public Mesh sharedMesh { get => mesh; set => mesh = value; }
    }

    public enum SpriteMaskInteraction { None, VisibleInsideMask, VisibleOutsideMask }

    public enum ParticleSystemSimulationSpace { Local, World, Custom }

    public class ParticleSystemRenderer : Renderer
    {
        public SpriteMaskInteraction maskInteraction;
    }

    /// <summary>Holds its particles; nothing emits or moves them but the code.</summary>
    public class ParticleSystem : Component
    {
        public int maxParticles = 20;
        public ParticleSystemSimulationSpace simulationSpace = ParticleSystemSimulationSpace.World;
        public Transform customSimulationSpace;
        public bool emissionEnabled = true;
        public Particle[] particles = new Particle[0];
        public bool isPlaying;

        public struct Particle
        {
            public Vector3 position;
            public Vector3 velocity;
        }

        public struct MainModule
        {
            private readonly ParticleSystem _system;
            internal MainModule(ParticleSystem system) { _system = system; }
            public int maxParticles { get => _system.maxParticles; set => _system.maxParticles = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => _system.simulationSpace; set => _system.simulationSpace = value; }
            public Transform customSimulationSpace { get => _system.customSimulationSpace; set => _system.customSimulationSpace = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem _system;
            internal EmissionModule(ParticleSystem system) { _system = system; }
            public bool enabled { get => _system.emissionEnabled; set => _system.emissionEnabled = value; }
        }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        public int GetParticles(Particle[] buffer)
        {
            var n = Math.Min(buffer.Length, particles.Length);
            Array.Copy(particles, buffer, n);
            return n;
        }

        public void SetParticles(Particle[] buffer, int size)
        {
            particles = new Particle[size];
            Array.Copy(buffer, particles, size);
        }

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    /// <summary>Records the last parameter set; the scene code may attach the events a clip would fire.</summary>
    public class Animator : Behaviour
    {
        public string LastParameter;
        public bool LastValue;
        /// <summary>Host API: what a clip started by a parameter would fire.</summary>
        public Dictionary<string, Action> ClipEvents = new Dictionary<string, Action>();

        public void SetBool(string parameter, bool value)
        {
            LastParameter = parameter;
            LastValue = value;
            if (value && ClipEvents.TryGetValue(parameter, out var clip)) clip();
        }

        public void SetTrigger(string parameter) => SetBool(parameter, true);
        /// <summary>
        /// Only the most recently set parameter can read true; Unity keeps a separate value for
        /// each parameter.
        /// </summary>
        public bool GetBool(string parameter) => LastParameter == parameter && LastValue;
    }

    /// <summary>Plays nothing; Play prints the object's name.</summary>
    public class AudioSource : Behaviour
    {
        public bool isPlaying;
        public bool loop;
        public float volume = 1;

        public void Play()
        {
            isPlaying = true;
            Engine.Print("[audio] " + name);
        }

        public void Stop() => isPlaying = false;
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public static Camera main => Engine.Find<Camera>();

        /// <summary>
        /// Ignores screenPos and casts straight along the camera's forward axis; Unity casts
        /// through the given screen point.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 screenPos) => new Ray(transform.position, transform.forward);
    }

    /// <summary>No physics: nothing is ever hit.</summary>
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = default;
            return false;
        }
    }

    public static class JsonUtility
    {
        /// <summary>Public and [SerializeField] fields of simple types, as Unity writes them.</summary>
        public static string ToJson(object obj)
        {
            var parts = new List<string>();
            foreach (var f in obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                var v = f.GetValue(obj);
                string s = v switch
                {
                    null => "null",
                    string str => "\"" + str.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"",
                    bool b => b ? "true" : "false",
                    Enum e => Convert.ToInt32(e).ToString(),
                    IFormattable n => n.ToString(null, CultureInfo.InvariantCulture),
                    _ => "{}"
                };
                parts.Add("\"" + f.Name + "\":" + s);
            }
            return "{" + string.Join(",", parts) + "}";
        }
    }
}
