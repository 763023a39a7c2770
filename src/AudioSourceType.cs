/// <summary>
/// Audio categories for music, sounds and effects, numbered from zero.
/// </summary>
public enum AudioSourceType
{
    MUSIC = 0,
    SOUNDS = 1,
    EFFECTS = 2
}
