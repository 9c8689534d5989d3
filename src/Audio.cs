using System;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// A set of interchangeable clips for one sound; each play picks one of them.
/// </summary>
[Serializable]
public class AudioGroup
{
    public AudioClip[] clips;

    /// <summary>
    /// A random clip of the group, or null when it has none.
    /// </summary>
    public AudioClip GetClip()
    {
        if (clips == null || clips.Length == 0)
        {
            return null;
        }

        return clips[Random.Range(0, clips.Length)];
    }
}

/// <summary>
/// Plays one-shot sounds on their own objects. While sound is off (enabled false) nothing plays and
/// the play calls return null.
/// </summary>
public static class Audio
{
    public static bool enabled = true;

    public static GameSound PlayClip(AudioGroup group, float volume = 1f)
    {
        return Play(group, volume, 1f);
    }

    /// <summary>
    /// As PlayClip, at a place in the world. randomPitch varies the pitch by up to 10% either way.
    /// </summary>
    public static GameSound PlayClipAt(AudioGroup group, Vector3 position, float volume = 1f, float pitch = 1f, bool randomPitch = false)
    {
        if (randomPitch)
        {
            pitch *= Random.Range(0.9f, 1.1f);
        }

        GameSound sound = Play(group, volume, pitch);
        if (sound)
        {
            sound.transform.position = position;
        }
        return sound;
    }

    /// <summary>
    /// The sound's object removes itself once the clip has played through at that pitch.
    /// </summary>
    static GameSound Play(AudioGroup group, float volume, float pitch)
    {
        if (!enabled || group == null)
        {
            return null;
        }

        AudioClip clip = group.GetClip();
        if (clip == null)
        {
            return null;
        }

        GameObject go = new GameObject("Sound " + clip.name);
        AudioSource source = go.AddComponent<AudioSource>();
        GameSound sound = go.AddComponent<GameSound>();
        sound.source = source;
        sound.volume = volume;

        source.clip = clip;
        source.volume = volume;
        source.pitch = pitch;
        source.Play();

        UnityEngine.Object.Destroy(go, clip.length / pitch);
        return sound;
    }
}
