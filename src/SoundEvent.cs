using UnityEngine;

/// <summary>
/// Sound that can be played
/// </summary>
public abstract class SoundEvent : ScriptableObject
{
    public abstract void Play(AudioSource source);
}
