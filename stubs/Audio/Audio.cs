// Stand-in for UnityEngine's audio (AudioClip, AudioSource, AudioMixer); the sound device prints each clip it starts, written for this project's scripts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0;

        /// <summary>
        /// The channels and stream arguments are ignored in this stub, whereas Unity's clip keeps
        /// its channel count and can stream its data.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
    }

    public class AudioSource : Behaviour
    {
        private static readonly List<AudioSource> _sounding = new List<AudioSource>();
        private float _volume = 1;
        [NonSerialized] private bool _playing;
        private readonly List<float> _shots = new List<float>();
        public AudioClip clip;
        public float pitch = 1;
        public bool loop;

        static AudioSource()
        {
            EngineHost.AddStage(FrameStage.AfterLateUpdate, Advance);
            EngineHost.Resetting += _sounding.Clear;
        }

        public float volume { get => _volume; set => _volume = Mathf.Clamp01(value); }
        [field: NonSerialized] public float time { get; set; }
        public bool isPlaying => _playing || _shots.Count > 0;

        // Play restarts a playing clip; a stopped one starts where time points (0 unless set).
        public void Play()
        {
            if (!clip || !isActiveAndEnabled) return;
            if (_playing) time = 0;
            _playing = true;
            Sound(clip);
        }

        /// <summary>
        /// volumeScale is ignored here, whereas Unity scales the one-shot's loudness by it.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1)
        {
            if (!clip || !isActiveAndEnabled) return;
            _shots.Add(clip.length);
            Sound(clip);
        }

        public void Stop()
        {
            _playing = false;
            time = 0;
            _shots.Clear();
        }

        private void Sound(AudioClip started)
        {
            EngineHost.Print("[audio] " + started.name);
            if (!_sounding.Contains(this)) _sounding.Add(this);
        }

        // The device plays on at the source's pitch; a disabled or inactive source stops.
        private static void Advance()
        {
            foreach (AudioSource s in _sounding.ToArray())
            {
                if (s && s.isActiveAndEnabled)
                {
                    float step = Time.deltaTime * Math.Abs(s.pitch), length = s.clip ? s.clip.length : 0;
                    for (int i = s._shots.Count - 1; i >= 0; i--)
                    {
                        if ((s._shots[i] -= step) <= 1e-5f) s._shots.RemoveAt(i);
                    }
                    if (s._playing && (s.time += step) >= length - 1e-5f)
                    {
                        if (s.loop && length > 0) s.time = Math.Max(s.time - length, 0) % length;
                        else
                        {
                            s._playing = false;
                            s.time = 0;
                        }
                    }
                }
                else if (s)
                {
                    s.Stop();
                }
                if (!s || !s.isPlaying) _sounding.Remove(s);
            }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _values = new Dictionary<string, float>();

        // The host names the exposed parameters (all start at 0 dB); SetFloat on another name fails as in the engine.
        public AudioMixer(params string[] exposedParameters)
        {
            foreach (string p in exposedParameters) _values[p] = 0;
        }

        public bool SetFloat(string name, float value)
        {
            if (!_values.ContainsKey(name)) return false;
            _values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => _values.TryGetValue(name, out value);
    }
}
