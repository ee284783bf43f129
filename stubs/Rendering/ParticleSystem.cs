// Stand-in for UnityEngine's ParticleSystem (play state and the module values the scripts read and write; nothing is simulated), written for this project's scripts.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public bool playOnAwake = true;
        [SerializeField] internal MinMaxGradient StartColor = Color.white;
        [SerializeField] internal MinMaxCurve StartSpeed = 5;
        [SerializeField] internal MinMaxCurve RateOverTime = 10;
        [System.NonSerialized] private bool? _playing;
        [System.NonSerialized] private bool _paused;

        public bool isPlaying => (_playing ?? playOnAwake) && !_paused;
        public bool isPaused => _paused;
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        public float emissionRate { get => RateOverTime.constant; set => RateOverTime = value; }

        // As in the engine, these reach the child systems too.
        public void Play() => ForAll(p => { p._playing = true; p._paused = false; });
        /// <summary>
        /// Makes isPlaying false at once; in Unity, Stop by default only stops emitting, and
        /// isPlaying stays true until existing particles have died.
        /// </summary>
        public void Stop() => ForAll(p => { p._playing = false; p._paused = false; });
        public void Pause() => ForAll(p => p._paused = true);

        private void ForAll(System.Action<ParticleSystem> action)
        {
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true))
            {
                action(p);
            }
        }

        public struct MainModule
        {
            private readonly ParticleSystem _system;
            internal MainModule(ParticleSystem system) { _system = system; }
            public MinMaxGradient startColor { get => _system.StartColor; set => _system.StartColor = value; }
            public MinMaxCurve startSpeed { get => _system.StartSpeed; set => _system.StartSpeed = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem _system;
            internal EmissionModule(ParticleSystem system) { _system = system; }
            public MinMaxCurve rateOverTime { get => _system.RateOverTime; set => _system.RateOverTime = value; }
        }

        [System.Serializable]
        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [System.Serializable]
        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }
}
