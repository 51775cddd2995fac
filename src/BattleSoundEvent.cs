/*
 * Plays one randomly chosen clip as a one-shot. A same-named clip from DebugKeys.dynamicAudioClips
 * is swapped in when present, and the source's volume and pitch are randomized within the
 * configured ranges before playing.
 */
using System;
using UnityEngine;

/// <summary>
/// Sound used on battle
/// </summary>
public class BattleSoundEvent : SoundEvent
{
    public AudioClip[] clips;
    public RangedFloat volume;
    [MinMaxRange(0.0f, 2.0f)]
    public RangedFloat pitch;

    /// <summary>
    /// Gives the longest clip length in seconds, or 0 when clips is empty. A null entry would
    /// throw.
    /// </summary>
    public float GetClipLength
    {
        get
        {
            float result = 0.0f;

            for (int i = 0; i < clips.Length; ++i)
            {
                if (clips[i].length > result)
                {
                    result = clips[i].length;
                }
            }

            return result;
        }
    }

    public override void Play(AudioSource source)
    {
        if (clips.Length > 0 && source != null)
        {
            // The int overload of Random.Range excludes the upper bound, so the index runs from 0
            // to Length-1.
            AudioClip clip = clips[UnityEngine.Random.Range(0, clips.Length)];

            if (DebugKeys.dynamicAudioClips != null && DebugKeys.dynamicAudioClips.ContainsKey(clip.name))
                clip = DebugKeys.dynamicAudioClips[clip.name];

            // Volume and pitch are written to the shared source itself, so they stay in effect for
            // later sounds played on that source.
            source.volume = UnityEngine.Random.Range(this.volume.minValue, this.volume.maxValue);
            source.pitch = UnityEngine.Random.Range(this.pitch.minValue, this.pitch.maxValue);

            source.PlayOneShot(clip);
        }
    }
}
