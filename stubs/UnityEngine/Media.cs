// Stand-in for the Unity engine's media types: canvas groups, audio, animation, particles, renderers, materials,
// textures and sprites (plain: each records its state and when it started playing; nothing is drawn or heard).
using System.Collections.Generic;

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true, blocksRaycasts = true, ignoreParentGroups;
    }

    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
        }
    }

    /// <summary>Plays for the clip's length divided by the pitch (for ever while looping), in unscaled time as audio does;
    /// one-shots overlap the clip.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool mute, loop;
        bool playing;
        float clipEnd, oneShotEnd;

        float Duration(AudioClip c) { return c.length / Mathf.Abs(pitch); }

        public void Play()
        {
            playing = clip != null;
            if (playing) clipEnd = Time.unscaledTime + Duration(clip);
        }

        public void Stop() { playing = false; oneShotEnd = 0f; }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip != null) oneShotEnd = Mathf.Max(oneShotEnd, Time.unscaledTime + Duration(clip));
        }

        public bool isPlaying { get { float now = Time.unscaledTime; return (playing && (loop || now < clipEnd)) || now < oneShotEnd; } }
    }

    public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public class AnimationClip : Object
    {
        public float length = 1f;
        public WrapMode wrapMode;
    }

    /// <summary>Holds named clips (the default clip under its own name); a clip plays for its length, for ever when it
    /// loops. Playing an unknown name plays nothing and returns false, as the engine does.</summary>
    public class Animation : Behaviour
    {
        public AnimationClip clip;
        public bool playAutomatically = true;
        public WrapMode wrapMode;
        List<KeyValuePair<string, AnimationClip>> clips;
        AnimationClip current;
        float startTime;

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clips == null) clips = new List<KeyValuePair<string, AnimationClip>>();
            clips.Add(new KeyValuePair<string, AnimationClip>(newName, clip));
        }

        AnimationClip Find(string name)
        {
            if (clips != null) foreach (var kv in clips) if (kv.Key == name) return kv.Value;
            return clip != null && clip.name == name ? clip : null;
        }

        public bool Play() { return Begin(clip); }
        public bool Play(string animation) { return Begin(Find(animation)); }

        bool Begin(AnimationClip c)
        {
            if (c == null) return false;
            current = c;
            startTime = Time.time;
            return true;
        }

        public void Stop() { current = null; }

        public bool isPlaying
        {
            get
            {
                if (current == null) return false;
                WrapMode mode = current.wrapMode != WrapMode.Default ? current.wrapMode : wrapMode;
                return mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever || Time.time < startTime + current.length;
            }
        }

        void OnEnable() { if (playAutomatically && current == null) Play(); }
    }

    public class Animator : Behaviour
    {
        Dictionary<string, bool> bools;

        public void SetBool(string name, bool value)
        {
            if (bools == null) bools = new Dictionary<string, bool>();
            bools[name] = value;
        }
    }

    /// <summary>Plays until Stop, or for its duration plus the particles' lifetime when it does not loop.</summary>
    public class ParticleSystem : Component
    {
        public float duration = 5f, startLifetime = 5f, startSize = 1f, emissionRate = 10f;
        public bool loop = true, enableEmission = true;
        bool playing;
        float startTime;

        public void Play() { if (!isPlaying) startTime = Time.time; playing = true; }
        public void Stop() { playing = false; }
        public bool isPlaying { get { return playing && (loop || Time.time < startTime + duration + startLifetime); } }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        [SerializeField] Material m_Material = new Material(Shader.Find("Standard"));

        public Material sharedMaterial { get { return m_Material; } set { m_Material = value; } }

        /// <summary>The renderer's own material: the first read copies the shared one, as the engine does (a clone of the
        /// object shares it until it reads its own).</summary>
        public Material material
        {
            get
            {
                if (m_Material != null && m_Material.owner != this) m_Material = new Material(m_Material) { owner = this };
                return m_Material;
            }
            set { m_Material = value; if (value != null) value.owner = this; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Shader : Object
    {
        static Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out Shader s)) shaders[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Texture mainTexture;
        public Vector2 mainTextureScale = new Vector2(1, 1), mainTextureOffset;
        internal Renderer owner;

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }

        public Material(Material source)
        {
            name = source.name; shader = source.shader; color = source.color; mainTexture = source.mainTexture;
            mainTextureScale = source.mainTextureScale; mainTextureOffset = source.mainTextureOffset;
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>A sprite over a blank 1x1 texture of the same name (for images loaded from the game's files).</summary>
        public static Sprite Blank(string name)
        {
            return new Sprite { name = name, texture = new Texture2D(1, 1) { name = name } };
        }
    }
}
