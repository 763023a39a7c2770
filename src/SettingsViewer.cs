/*
 * Settings screen for audio volumes and display options. Its state lives in the widgets
 * themselves: the GetT methods snapshot widget values into AudioData and QualityData, and the SetT
 * methods write loaded values back, so SaveSystem can store each payload under its own key. Awake
 * fills the resolution dropdown, Start loads saved values, snaps the dropdown to the current
 * screen and applies everything to the engine. Apply saves and then applies, while reset changes
 * only the widgets.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using _Project.Scripts.Utilities.SaveSystem;

public class SettingsViewer : BaseViewer, ISaveable<SettingsViewer.AudioData>, ISaveable<SettingsViewer.QualityData>
{
    [SerializeField] private Slider _musicVolumeSlider;
    [SerializeField] private Slider _soundsVolumeSlider;
    [SerializeField] private Slider _effectsVolumeSlider;
    
    [SerializeField] private TMP_Dropdown _qualityDropdown;
    [SerializeField] private TMP_Dropdown _resolutionDropdown;
    [SerializeField] private Toggle _fullscreenToggle;
    [SerializeField] private Toggle _vSyncToggle;
    
    [SerializeField] private Button _applyButton;
    [SerializeField] private Button _resetButton;
    [SerializeField] private Button _clearDataButton;
    [SerializeField] private Button _backButton;
    
    [SerializeField] private SaveSystem _saveSystem;
    /// <summary>
    /// The screen that back returns to, so this viewer can be reached from more than one menu.
    /// </summary>
    [SerializeField] private BaseViewer _backViewer;
    
    private const string AUDIOS_SAVE_KEY = "AudioSettings";
    private const string QUALITY_SAVE_KEY = "QualitySettings";
    
    /// <summary>
    /// Filled once in Awake. Dropdown indices equal indices into this array, which
    /// ApplySettingsToEngine relies on.
    /// </summary>
    private Resolution[] _resolutions;
    
    [System.Serializable]
    public class AudioData
    {
        /// <summary>
        /// These defaults apply to a fresh AudioData, which ResetToDefaults uses.
        /// </summary>
        [SerializeField] private float _musicVolume = 0.25f;
        [SerializeField] private float _soundsVolume = 0.25f;
        [SerializeField] private float _effectsVolume = 0.25f;
        
        public float MusicVolume => _musicVolume;
        public float SoundsVolume => _soundsVolume;
        public float EffectsVolume => _effectsVolume;

        public AudioData() { }

        public AudioData(float musicVolume, float soundsVolume, float effectsVolume)
        {
            _musicVolume = musicVolume;
            _soundsVolume = soundsVolume;
            _effectsVolume = effectsVolume;
        }
    }
    
    [System.Serializable]
    public class QualityData
    {
        [SerializeField] private int _qualityIndex;
        [SerializeField] private int _resolutionIndex;
        /// <summary>
        /// A fresh QualityData means quality 0, resolution 0, fullscreen on and vsync off.
        /// </summary>
        [SerializeField] private bool _isFullscreen = true;
        [SerializeField] private bool _isVSync;
        
        public int QualityIndex => _qualityIndex;
        public int ResolutionIndex => _resolutionIndex;
        public bool IsFullscreen => _isFullscreen;
        public bool IsVSync => _isVSync;

        public QualityData() { }

        public QualityData(int qualityIndex, int resolutionIndex, bool isFullscreen, bool isVSync)
        {
            _qualityIndex = qualityIndex;
            _resolutionIndex = resolutionIndex;
            _isFullscreen = isFullscreen;
            _isVSync = isVSync;
        }
    }
    
    protected override void Awake()
    {
        base.Awake();
        
        // Runs before Start's load, so SetT can range-check a saved resolution index against the
        // filled options.
        InitializeResolutionDropdown();
        
        _applyButton.onClick.AddListener(SaveSettings);
        _resetButton.onClick.AddListener(ResetToDefaults);
        _clearDataButton.onClick.AddListener(ClearGameData);
        _backButton.onClick.AddListener(OnBack);
    }

    protected override void OnDestroy()
    {
        _applyButton.onClick.RemoveListener(SaveSettings);
        _resetButton.onClick.RemoveListener(ResetToDefaults);
        _clearDataButton.onClick.RemoveListener(ClearGameData);
        _backButton.onClick.RemoveListener(OnBack);
    }
    
    private void OnEnable()
    {
        EventSystem.current.SetSelectedGameObject(_backButton.gameObject);
    }
    
    private void OnBack()
    {
        Hide(false, () =>
        {
            _backViewer.Show();
        });
    }
    
    private void Start()
    {
        LoadSettings();
    }

    private void InitializeResolutionDropdown()
    {
        if (_resolutionDropdown == null) return;

        _resolutions = Screen.resolutions;
        _resolutionDropdown.ClearOptions();

        List<string> options = new List<string>();
        // Stays 0 if no mode matches the current size. Refresh rate is not compared, so the last
        // matching width and height wins.
        int currentResolutionIndex = 0;

        for (int i = 0; i < _resolutions.Length; i++)
        {
            // Example: 1920 by 1080 at 59.94Hz shows as "1920 x 1080 @ 60Hz", because F0 rounds
            // the rate.
            string option = string.Format(
                "{0} x {1} @ {2:F0}Hz",
                _resolutions[i].width,
                _resolutions[i].height,
                _resolutions[i].refreshRateRatio.value
            );
            options.Add(option);

            if (_resolutions[i].width == Screen.currentResolution.width && 
                _resolutions[i].height == Screen.currentResolution.height)
            {
                currentResolutionIndex = i;
            }
        }

        _resolutionDropdown.AddOptions(options);
        _resolutionDropdown.value = currentResolutionIndex;
        _resolutionDropdown.RefreshShownValue();
    }
    
    private void SaveSettings()
    {
        if (_saveSystem != null)
        {
            // Both payloads are taken from the widgets before the values are pushed to the engine.
            _saveSystem.Save<AudioData>(AUDIOS_SAVE_KEY, this, true);
            _saveSystem.Save<QualityData>(QUALITY_SAVE_KEY, this, true);
        }
        
        ApplySettingsToEngine();
    }

    private void LoadSettings()
    {
        if (_saveSystem != null)
        {
            _saveSystem.Load<AudioData>(AUDIOS_SAVE_KEY, this, true);
            _saveSystem.Load<QualityData>(QUALITY_SAVE_KEY, this, true);
        }
        
        // This replaces any loaded resolution index with the entry matching the current screen
        // size, when one exists.
        CorrectDropdownToCurrentScreen();
        
        ApplySettingsToEngine();
    }

    /// <summary>
    /// Only the widgets change here. Nothing is saved or applied until the apply button is pressed.
    /// </summary>
    private void ResetToDefaults()
    {
        ((ISaveable<AudioData>)this).SetT(new AudioData());
        ((ISaveable<QualityData>)this).SetT(new QualityData());
        
        CorrectDropdownToCurrentScreen();
    }

    private void ClearGameData()
    {
        if (_saveSystem != null)
        {
            _saveSystem.ClearData(false);
        }
    }

    private void CorrectDropdownToCurrentScreen()
    {
        if (_resolutionDropdown != null && _resolutions != null)
        {
            for (int i = 0; i < _resolutions.Length; i++)
            {
                if (_resolutions[i].width == Screen.currentResolution.width && 
                    _resolutions[i].height == Screen.currentResolution.height)
                {
                    _resolutionDropdown.value = i;
                    _resolutionDropdown.RefreshShownValue();
                    break;
                }
            }
        }
    }
    
    private void ApplySettingsToEngine()
    {
        // Passing true applies expensive changes, such as anti-aliasing, immediately.
        QualitySettings.SetQualityLevel(_qualityDropdown.value, true);
        // 1 waits for every vertical blank, and 0 turns vsync off.
        QualitySettings.vSyncCount = _vSyncToggle.isOn ? 1 : 0;

        // The bounds check keeps an out-of-range dropdown value from indexing the array. In that
        // case, only fullscreen mode is changed.
        if (_resolutions != null && _resolutionDropdown.value < _resolutions.Length)
        {
            Resolution selectedRes = _resolutions[_resolutionDropdown.value];
            Screen.SetResolution(selectedRes.width, selectedRes.height, _fullscreenToggle.isOn);
        }
        else
        {
            Screen.fullScreen = _fullscreenToggle.isOn;
        }
    }
    
    AudioData ISaveable<AudioData>.GetT()
    {
        // A snapshot of the current slider values, not of the last saved data.
        return new AudioData(
            _musicVolumeSlider.value,
            _soundsVolumeSlider.value,
            _effectsVolumeSlider.value
        );
    }

    QualityData ISaveable<QualityData>.GetT()
    {
        return new QualityData(
            _qualityDropdown.value,
            _resolutionDropdown.value,
            _fullscreenToggle.isOn,
            _vSyncToggle.isOn
        );
    }

    void ISaveable<AudioData>.SetT(AudioData data)
    {
        // A null payload leaves every widget as it is.
        if (data == null) return;
        
        _musicVolumeSlider.value = data.MusicVolume;
        _soundsVolumeSlider.value = data.SoundsVolume;
        _effectsVolumeSlider.value = data.EffectsVolume;
    }

    void ISaveable<QualityData>.SetT(QualityData data)
    {
        if (data == null) return;

        _qualityDropdown.value = data.QualityIndex;
        
        // Indices beyond the current option list are ignored, keeping whatever the dropdown
        // already shows.
        if (_resolutionDropdown != null && data.ResolutionIndex < _resolutionDropdown.options.Count)
        {
            _resolutionDropdown.value = data.ResolutionIndex;
        }
        
        _fullscreenToggle.isOn = data.IsFullscreen;
        _vSyncToggle.isOn = data.IsVSync;
    }
}
