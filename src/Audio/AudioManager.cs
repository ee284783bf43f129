/*
 * Plays named sound effects and music from the clip groups in audioClips, picking a random clip
 * from a group on each call. The work is split across three sources: one-shot effects use
 * effectAudioSource, intros and debug playback use transitionAudioSource, and music uses
 * loopAudioSource, which takes over once an intro ends. Each effect name has its own cooldown,
 * which Update counts down in unscaled time. The component registers itself with GameManager in
 * OnEnable or, failing that, in Start, and it is kept across scene loads only if registration
 * succeeds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Audio;

namespace Deathrun.Audio
{
    public class AudioManager : MonoBehaviour
    {
        public List<NamedAudio> audioClips;
        
        public AudioSource transitionAudioSource;
        public AudioSource loopAudioSource;
        public AudioSource effectAudioSource;

        public AudioMixer audioMixer;

        /// <summary>
        /// Seconds left before each effect name may play again. An entry is added the first time
        /// that name plays and is never removed.
        /// </summary>
        private Dictionary<string, float> _soundDelay = new Dictionary<string, float>();

        private void Awake()
        {
            // Replaces any value set in the inspector with this GameObject's own AudioSource, so
            // the transition source must sit on the same object.
            transitionAudioSource = GetComponent<AudioSource>();
        }

        private void OnEnable()
        {
            if (!GameManager.Instance)
            {
                return;
            }
            
            // A false result means GameManager refused this instance, so the object is destroyed.
            // A true result keeps it alive across scene loads.
            if (GameManager.Instance.RegisterAudioManager(this))
            {
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void Start()
        {
            if (!GameManager.Instance)
            {
                return;
            }

            // Registration is tried again here only when GameManager exists but still holds no
            // audio manager, for example if it did not exist yet during OnEnable.
            if (GameManager.Instance.AudioManager)
            {
                return;
            }
            
            if (GameManager.Instance.RegisterAudioManager(this))
            {
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private IEnumerator TryAgainRegister()
        {
            yield return new WaitForEndOfFrame();

            if (!GameManager.Instance)
            {
                yield break;
            }

            if (GameManager.Instance.RegisterAudioManager(this))
            {
                Debug.Log("registered in TryAgain");
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void SetVolume(string channel, float volume)
        {
            // Maps a volume from 0 to 1 onto mixer decibels. Anything below 0.01 becomes -80;
            // otherwise the value is volume*35-25, so 1 gives 10, 0.5 gives -7.5 and 0.01 gives
            // -24.65.
            audioMixer.SetFloat(channel, volume < 0.01f ? -80 : (volume * 35 - 25));
        }

        void Update()
        {
            // Loops over a copy so entries can be written during the loop. A value is no longer
            // reduced once it reaches zero or dips slightly below it.
            foreach (var kvp in _soundDelay.ToList())
            {
                if (kvp.Value > 0)
                {
                    _soundDelay[kvp.Key] -= Time.unscaledDeltaTime;
                }
            }
        }
        
        public void SoundEffect(string effectName)
        {
            // A positive remaining delay means this effect played too recently, and the call is
            // dropped without a message.
            if (_soundDelay.ContainsKey(effectName))
            {
                if (_soundDelay[effectName] > 0)
                {
                    return;
                }
            }
            
            // Matches the exact, case-sensitive name. If names repeat, the first matching group
            // wins.
            NamedAudio audioContainer = audioClips.FirstOrDefault(namedAudio => namedAudio.clipName.Equals(effectName));
            if (audioContainer == null)
            {
                Debug.LogWarning("Ey du ~, der effect \"" + effectName + "\" existiert nich");
                return;
            }
            var clips = audioContainer.clips;
            // The int overload of Range excludes the upper bound, so pick runs from 0 to Count-1,
            // and an empty clip list leaves no valid index.
            int pick = UnityEngine.Random.Range(0, clips.Count);
            if (clips[pick] == null)
            {
                Debug.Log(effectName + "does not exist!~");
            }

            // Stored in seconds: the default msBetween of 20 becomes 0.02, which Update then
            // counts down.
            _soundDelay[effectName] = audioContainer.msBetween / 1000f;
            effectAudioSource.PlayOneShot(clips[pick], audioContainer.volumeScale);
        }
        
        public void DebugEffect(string clipName)
        {
            // Uses the transition source, stopping whatever it was playing, and skips the effect
            // cooldown.
            transitionAudioSource.Stop();
            NamedAudio audioContainer = audioClips.FirstOrDefault(namedAudio => namedAudio.clipName.Equals(clipName));
            if (audioContainer == null)
            {
                Debug.LogWarning("Ey du ~, der effect \"" + clipName + "\" existiert nich");
                return;
            }
            var clips = audioContainer.clips;
            int pick = UnityEngine.Random.Range(0, clips.Count);
            if (clips[pick] == null)
            {
                Debug.Log(clipName + "does not exist!~");
            }
            transitionAudioSource.volume = audioContainer.volumeScale;
            transitionAudioSource.clip = clips[pick];
            transitionAudioSource.Play();
        }

        public void StartLoop(string clipName)
        {
            
            // First throws if no group has this name, whereas SoundEffect only logs a warning.
            List<AudioClip> loopAudios = audioClips.First(namedAudio => namedAudio.clipName.Equals(clipName)).clips;
            float volume = audioClips.First(namedAudio => namedAudio.clipName.Equals(clipName)).volumeScale;
            
            int loopPick = UnityEngine.Random.Range(0, loopAudios.Count);
            
            StartLoop(loopAudios[loopPick], volume);
        }
        
        public void StartLoop(AudioClip clip, float volume = 1f)
        {
            // Both sources stop, so a running intro cannot keep playing over the new loop.
            transitionAudioSource.Stop();
            loopAudioSource.Stop();
            loopAudioSource.volume = volume;
            loopAudioSource.clip = clip;
            loopAudioSource.Play();
        }

        public void StartLoop(string startClip, string loopClip)
        {
            List<AudioClip> startAudios = audioClips.First(namedAudio => namedAudio.clipName.Equals(startClip)).clips;
            List<AudioClip> loopAudios = audioClips.First(namedAudio => namedAudio.clipName.Equals(loopClip)).clips;
            
            int startPick = UnityEngine.Random.Range(0, startAudios.Count);
            AudioClip startAudio = startAudios[startPick];
            
            int loopPick = UnityEngine.Random.Range(0, loopAudios.Count);
            AudioClip loopAudio = loopAudios[loopPick];
            
            // Only the intro starts playing here. The loop clip and volume are just prepared, and
            // StartLoopDelayed starts the loop once the transition source goes quiet.
            loopAudioSource.Stop();
            transitionAudioSource.Stop();
            transitionAudioSource.volume = audioClips.First(namedAudio => namedAudio.clipName.Equals(startClip)).volumeScale;
            transitionAudioSource.clip = startAudio;
            transitionAudioSource.Play();
            loopAudioSource.clip = loopAudio;
            loopAudioSource.volume = audioClips.First(namedAudio => namedAudio.clipName.Equals(loopClip)).volumeScale;
            StartCoroutine(StartLoopDelayed());
        }

        private IEnumerator StartLoopDelayed()
        {
            // Polls each frame until the transition source stops, either because the intro ended
            // or because another call stopped it.
            yield return new WaitUntil(() => !transitionAudioSource.isPlaying);
            loopAudioSource.time = 0f;
            loopAudioSource.Play();
        }

        public void FadeIntoLoop(float time, string clipName, float volume = -1f)
        {
            // The clip is picked before the fade, so the closure below uses one fixed choice.
            NamedAudio sAudio = audioClips.First(namedAudio => namedAudio.clipName.Equals(clipName));
            List<AudioClip> loopAudios = sAudio.clips;
            int loopPick = UnityEngine.Random.Range(0, loopAudios.Count);
            AudioClip sClip = loopAudios[loopPick];
            
            // Fades both sources together from the transition source's current volume to 0 over
            // half the time. For example, time 2 gives one second down and one second up.
            DOTween.To(() => transitionAudioSource.volume, vol =>
                {
                    transitionAudioSource.volume = vol;
                    loopAudioSource.volume = vol;
                }, 0f, time/2)
                .onComplete += () =>
            {
                transitionAudioSource.Stop();
                loopAudioSource.Stop();
                // Cancels coroutines such as a pending StartLoopDelayed, so an earlier intro
                // handover cannot restart the old loop after the swap.
                StopAllCoroutines();
                loopAudioSource.clip = sClip;
                loopAudioSource.Play();
                // Fades back up to the given volume, or to the group's volumeScale when volume
                // keeps its negative default.
                DOTween.To(() => transitionAudioSource.volume, vol =>
                    {
                        transitionAudioSource.volume = vol;
                        loopAudioSource.volume = vol;
                    }, volume < 0 ? sAudio.volumeScale : volume,
                    time/2);
            };
        }

        /// <summary>
        /// A named group of interchangeable clips that share a volume and a cooldown. clipName is
        /// the key that every lookup matches.
        /// </summary>
        [System.Serializable]
        public class NamedAudio
        {
            public string clipName;
            public List<AudioClip> clips;
            [Range(0f, 1f)]
            public float volumeScale = 1;
            /// <summary>
            /// Minimum number of milliseconds between two plays of this group through SoundEffect.
            /// </summary>
            public float msBetween = 20;
        }
    }
}
