/*
 * Holds named audio clips as a ScriptableObject asset; AudioSystem searches these name-clip pairs
 * to resolve a string name into a clip.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "AudiosData", menuName = "_Project/Configs/Audios")]
public class AudioConfig : ScriptableObject
{
    [SerializeField] private Audio[] _audios;

    public Audio[] Audios => _audios;
}

[System.Serializable]
public class Audio
{
    [SerializeField] private string _name;
    [SerializeField] private AudioClip _audioClip;
    
    public string Name => _name;
    public AudioClip AudioClip => _audioClip;
}
