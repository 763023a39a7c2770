/*
 * Plays named clips from the configured assets through one of three audio sources chosen by type,
 * either directly on that source or at a world position, and keeps the three source volumes in
 * step with saved settings. Clip lookup scans every config in order and takes the first matching
 * name, so an unknown name or a type with no source makes playback do nothing. Volumes leave
 * through GetT as an AudioData snapshot and come back through SetT, which copies them onto
 * whichever sources are assigned. Reloading happens when the save system raises its change event
 * while this component is enabled, or when AudiosVolumeInitialize is called directly.
 */
using _Project.Scripts.Utilities.SaveSystem;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Serialization;

public class AudioSystem : MonoBehaviour, ISaveable<SettingsViewer.AudioData>
{
    [SerializeField] private SaveSystem _saveSystem;
    [SerializeField] private AudioConfig[] _audiosConfigs;
    [SerializeField] private AudioSource _musicSource;
    [SerializeField] private AudioSource _soundsSource;
    [SerializeField] private AudioSource _effectsSource;

    /// <summary>
    /// Key passed to the save system when loading the volume settings.
    /// </summary>
    private const string AUDIOS_SAVE_KEY = "AudioSettings";

    /// <summary>
    /// Subscribes so volumes are reapplied whenever the save system reports a changed save;
    /// OnDisable removes the same handler so a disabled object stops reacting.
    /// </summary>
    private void OnEnable()
    {
        if (_saveSystem != null)
        {
            _saveSystem.OnChangedSave += AudiosVolumeInitialize;
        }
    }

    private void OnDisable()
    {
        if (_saveSystem != null)
        {
            _saveSystem.OnChangedSave -= AudiosVolumeInitialize;
        }
    }

    /// <summary>
    /// Asks the save system to load under the fixed key, passing this component as the ISaveable
    /// argument; does nothing when no save system is assigned.
    /// </summary>
    public void AudiosVolumeInitialize()
    {
        if (_saveSystem != null)
        {
            _saveSystem.Load(AUDIOS_SAVE_KEY, this, true);
        }
    }

    public void Play(string name, AudioSourceType audioSourceType, bool isPlayOneShot = true)
    {
        var audioSource = GetAudioSourceByType(audioSourceType);

        if (audioSource != null)
        {
            var audioClip = GetAudioClipByName(name);

            if (audioClip != null)
            {
                // One-shot playback layers the clip over whatever the source is already playing;
                // otherwise the source's clip is replaced and restarted, which is how the menu
                // music is started.
                if (isPlayOneShot)
                {
                    audioSource.PlayOneShot(audioClip);
                }
                else
                {
                    audioSource.clip = audioClip;
                    audioSource.Play();
                }
            }
        }
    }

    /// <summary>
    /// Volume is read from the matching source at call time, so a later volume change does not
    /// reach a clip already playing at a point.
    /// </summary>
    public void Play3D(string name, Vector3 position, AudioSourceType audioSourceType, bool isPlayOneShot = true)
    {
        var audioClip = GetAudioClipByName(name);

        if (audioClip != null)
        {
            if (isPlayOneShot)
            {
                AudioSource.PlayClipAtPoint(audioClip, position, GetVolumeByType(audioSourceType));
            }
            else
            {
                // The hand-built source is fully 3D and fades logarithmically between 1 and 50
                // units; its object is destroyed 0.1 s after the clip's length, e.g. a 2 s clip is
                // cleaned up at 2.1 s.
                var go = new GameObject("3D Audio - " + name)
                {
                    transform =
                    {
                        position = position
                    }
                };

                var tempAudioSource = go.AddComponent<AudioSource>();

                tempAudioSource.clip = audioClip;
                tempAudioSource.volume = GetVolumeByType(audioSourceType);
                tempAudioSource.spatialBlend = 1.0f;

                tempAudioSource.rolloffMode = AudioRolloffMode.Logarithmic;
                tempAudioSource.minDistance = 1.0f;
                tempAudioSource.maxDistance = 50.0f;

                tempAudioSource.Play();

                Destroy(go, audioClip.length + 0.1f);
            }
        }
    }

    /// <summary>
    /// Returns the first clip whose name matches exactly, scanning configs and entries in array
    /// order, so an earlier duplicate hides later ones; returns null when nothing matches.
    /// </summary>
    public AudioClip GetAudioClipByName(string name)
    {
        foreach (var audioConfig in _audiosConfigs)
        {
            foreach (var audio in audioConfig.Audios)
            {
                if (audio.Name == name)
                    return audio.AudioClip;
            }
        }

        return null;
    }

    /// <summary>
    /// Falls back to full volume 1 when the type has no assigned source or is not one of the three
    /// handled values.
    /// </summary>
    private float GetVolumeByType(AudioSourceType audioSourceType)
    {
        switch (audioSourceType)
        {
            case AudioSourceType.MUSIC: return _musicSource != null ? _musicSource.volume : 1.0f;
            case AudioSourceType.SOUNDS: return _soundsSource != null ? _soundsSource.volume : 1.0f;
            case AudioSourceType.EFFECTS: return _effectsSource != null ? _effectsSource.volume : 1.0f;
            default: return 1.0f;
        }
    }

    private AudioSource GetAudioSourceByType(AudioSourceType audioSourceType)
    {
        if (audioSourceType == AudioSourceType.MUSIC)
            return _musicSource;

        if (audioSourceType == AudioSourceType.SOUNDS)
            return _soundsSource;

        if (audioSourceType == AudioSourceType.EFFECTS)
            return _effectsSource;

        return null;
    }

    /// <summary>
    /// Snapshot of the current volumes in constructor order: music, sounds, effects.
    /// </summary>
    public SettingsViewer.AudioData GetT()
    {
        return new SettingsViewer.AudioData(
            _musicSource.volume,
            _soundsSource.volume,
            _effectsSource.volume
        );
    }

    public void SetT(SettingsViewer.AudioData data)
    {
        if (data != null)
        {
            ApplyAudioSettings(data);
        }
    }

    /// <summary>
    /// Unassigned sources are skipped, leaving nothing to update for them.
    /// </summary>
    private void ApplyAudioSettings(SettingsViewer.AudioData data)
    {
        if (_musicSource != null)
            _musicSource.volume = data.MusicVolume;

        if (_soundsSource != null)
            _soundsSource.volume = data.SoundsVolume;

        if (_effectsSource != null)
            _effectsSource.volume = data.EffectsVolume;
    }
}
