/*
 * Binds the settings controls to engine settings. In Start, the fullscreen toggle and quality
 * dropdown load the current screen mode and quality level, then get wired to their setters. The
 * three volume setters write exposed mixer parameters.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Rendering.Universal;
using UnityEngine.Serialization;
using Toggle = UnityEngine.UI.Toggle;

namespace Deathrun.UI
{
    public class UISettings : MonoBehaviour
    {
        public AudioMixer audioMixer;
        public Toggle isFullscreenToggle;
        public TMP_Dropdown resolutionDropdown;
        public TMP_Dropdown qualityDropdown;
        private Resolution[] _resolutions;
        
        // Start is called before the first frame update
        void Start()
        {
            isFullscreenToggle.isOn = Screen.fullScreen;
            isFullscreenToggle.onValueChanged.AddListener(SetFullscreen);
            // The value is set before the listener is added, so loading the current level does not
            // call SetQuality.
            qualityDropdown.value=QualitySettings.GetQualityLevel();
            qualityDropdown.onValueChanged.AddListener(SetQuality);
        }
        
        public void SetGlobalVolume(float volume)
        {
            // Turns a linear slider value into decibels: 1 gives 0 dB, 0.1 gives -20 dB and 0.5
            // about -6 dB.
            audioMixer.SetFloat("Master", Mathf.Log10(volume) * 20f);
        }
        
        public void SetMusicVolume(float volume)
        {
            audioMixer.SetFloat("Music", Mathf.Log10(volume) * 20f);
        }
        
        public void SetSoundsVolume(float volume)
        {
            audioMixer.SetFloat("SFX", Mathf.Log10(volume) * 20f);
        }

        public void SetQuality(int qualityIndex)
        {
            
            QualitySettings.SetQualityLevel(qualityIndex);
        }


        public void SetFullscreen(bool isFullscreen)
        {
            Screen.fullScreen = isFullscreen;
            // Applies the mode again along with the current resolution's width and height.
            Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, isFullscreen);
        }
    }
}
