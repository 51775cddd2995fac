/*
 * Plays its single clip once on the given source, first replacing the clip with a same-named one
 * from DebugKeys.dynamicAudioClips when that map has one. The replacement is stored back into the
 * field.
 */
using UnityEngine;

public class BasicSoundEvent : SoundEvent
{
    public AudioClip clip;

    public override void Play(AudioSource source)
    {
        if (clip != null)
        {
            if (DebugKeys.dynamicAudioClips != null && DebugKeys.dynamicAudioClips.ContainsKey(clip.name))
                clip = DebugKeys.dynamicAudioClips[clip.name];
            
            source.PlayOneShot(clip);
        }
    }
}
