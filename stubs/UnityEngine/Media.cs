// Stand-in for Unity's audio, video, playables and animator (AudioClip, AudioSource, AudioMixer, Sprite, VideoPlayer,
// PlayableDirector, Animator, MeshFilter, MeshRenderer), written for this project: plain holders that remember what was played or set.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Playables;
using UnityEngine.Video;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private AudioClip()
        {
        }

        /// <summary>A silent clip: the example's placeholder for an imported sound.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name };
        }
    }

    public class AudioSource : Behaviour
    {
        [NonSerialized] internal readonly List<AudioClip> played = new List<AudioClip>();

        public float volume { get; set; } = 1f;
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null)
            {
                played.Add(clip);
            }
        }

        internal override string Describe()
        {
            return played.Count == 0 ? "audio: nothing played" : $"audio: last clip {played[played.Count - 1].name} ({played.Count} played)";
        }
    }

    /// <summary>An image asset; here only a name.</summary>
    public sealed class Sprite : Object
    {
        /// <summary>The stand-in's placeholder sprite (Unity has no public constructor).</summary>
        public Sprite(string name)
        {
            this.name = name;
        }
    }

    /// <summary>A model's mesh holder; nothing is drawn here.</summary>
    public sealed class MeshFilter : Component
    {
    }

    /// <summary>A model's renderer; nothing is drawn here.</summary>
    public class MeshRenderer : Component
    {
    }

    public enum AnimatorUpdateMode
    {
        Normal,
    }

    /// <summary>Keeps its parameters (in the order first set) and the last state played; a trigger counts how often it was set.</summary>
    public class Animator : Behaviour
    {
        [NonSerialized] private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        [NonSerialized] private readonly List<string> order = new List<string>();
        [NonSerialized] private string state;

        public bool applyRootMotion { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }

        public void SetTrigger(string name)
        {
            int count = parameters.TryGetValue(name, out object old) && old is Trigger t ? t.count : 0;
            Set(name, new Trigger { count = count + 1 });
        }

        public void SetBool(string name, bool value) => Set(name, value);

        public void Play(string stateName) => state = stateName;

        private void Set(string name, object value)
        {
            if (!parameters.ContainsKey(name))
            {
                order.Add(name);
            }
            parameters[name] = value;
        }

        internal override string Describe()
        {
            IEnumerable<string> parts = order.Select(n => parameters[n] is Trigger t ? $"{n}(trigger x{t.count})" : $"{n}={parameters[n]}");
            if (state != null)
            {
                parts = parts.Append("state " + state);
            }
            string text = string.Join(" ", parts);
            return "animator: " + (text.Length == 0 ? "nothing set" : text);
        }

        private sealed class Trigger
        {
            public int count;
        }
    }

    public static partial class Host
    {
        /// <summary>Advances the playing videos and directors by the frame's (scaled) time.</summary>
        static partial void MediaFrame()
        {
            foreach (VideoPlayer video in Engine.Live<VideoPlayer>())
            {
                if (video.isActiveAndEnabled)
                {
                    video.Advance(Time.deltaTime);
                }
            }
            foreach (PlayableDirector director in Engine.Live<PlayableDirector>())
            {
                if (director.isActiveAndEnabled)
                {
                    director.Advance(Time.deltaTime);
                }
            }
        }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>Keeps its exposed float parameters (in dB).</summary>
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> exposed = new Dictionary<string, float>();

        /// <summary>The stand-in's way to make a mixer (Unity has no public constructor): these exposed parameters, each at 0 dB.</summary>
        public AudioMixer(params string[] exposedParameters)
        {
            name = "AudioMixer";
            foreach (string parameter in exposedParameters)
            {
                exposed[parameter] = 0f;
            }
        }

        public bool SetFloat(string name, float value)
        {
            if (!exposed.ContainsKey(name))
            {
                return false;
            }
            exposed[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => exposed.TryGetValue(name, out value);
    }
}

namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        /// <summary>The stand-in's placeholder clip (Unity imports clips): a name and a length in seconds.</summary>
        public VideoClip(string name, double length)
        {
            this.name = name;
            this.length = length;
        }

        public double length { get; }
    }

    /// <summary>Plays its clip from awake (when playOnAwake); raises loopPointReached once when time reaches the clip's length, then stops.</summary>
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        [field: NonSerialized]
        public event EventHandler loopPointReached;

        [NonSerialized] private bool playing;
        [NonSerialized] private double current;

        public VideoClip clip { get; set; }
        public bool playOnAwake { get; set; } = true;

        private void Awake()
        {
            if (playOnAwake && clip != null)
            {
                playing = true;
            }
        }

        internal void Advance(float dt)
        {
            if (!playing || clip == null)
            {
                return;
            }
            current += dt;
            if (current >= clip.length - 1e-6)
            {
                playing = false;
                current = 0;
                loopPointReached?.Invoke(this);
            }
        }
    }
}

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused,
        Playing,
    }

    /// <summary>What a director plays (a Timeline in Unity); here a name and a duration.</summary>
    public class PlayableAsset : ScriptableObject
    {
        /// <summary>The stand-in's placeholder asset: a name and a duration in seconds.</summary>
        public PlayableAsset(string name, double duration)
        {
            this.name = name;
            this.duration = duration;
        }

        public virtual double duration { get; }
    }

    /// <summary>Plays its asset from awake (when playOnAwake), advances time by the scaled frame time, stops at the duration.</summary>
    public class PlayableDirector : Behaviour
    {
        [field: NonSerialized]
        public event Action<PlayableDirector> played;

        [field: NonSerialized]
        public event Action<PlayableDirector> stopped;

        [NonSerialized] private PlayState current = PlayState.Paused;

        public PlayableAsset playableAsset { get; set; }
        public bool playOnAwake { get; set; } = true;
        public PlayState state => current;
        public double duration => playableAsset != null ? playableAsset.duration : 0;

        [field: NonSerialized]
        public double time { get; set; }

        private void Awake()
        {
            if (playOnAwake && playableAsset != null)
            {
                current = PlayState.Playing;
                played?.Invoke(this);
            }
        }

        internal void Advance(float dt)
        {
            if (current != PlayState.Playing)
            {
                return;
            }
            time += dt;
            if (time >= duration - 1e-6)
            {
                current = PlayState.Paused;
                time = 0;
                stopped?.Invoke(this);
            }
        }
    }
}
