using UnityEngine;

/// <summary>
/// A playing sound. Its volume is applied to the source every frame, and the source is muted while
/// sound is off, so a long-lived sound such as the world's ambience falls silent with the setting.
/// </summary>
public class GameSound : MonoBehaviour
{
    public AudioSource source;
    public float volume = 1;

    void Awake()
    {
        if (source == null)
        {
            source = GetComponent<AudioSource>();
        }
    }

    void Update()
    {
        source.mute = !Audio.enabled;
        source.volume = volume;
    }
}
