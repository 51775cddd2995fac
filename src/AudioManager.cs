/*
 * Plays the game's music and sound effects and keeps one persistent instance alive across scene
 * loads. Awake keeps the first instance and destroys any later copies. The kept instance takes two
 * AudioSource components from its own GameObject and builds a lookup from SoundClip to SoundEvent.
 * Start then restores the music and sound toggles from PlayerPrefs and applies them as mute flags.
 * Sound effects go through SoundEvent objects onto the first source. Music clips are played
 * directly on the second source.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// AudioManager for managing audio in the game.
/// </summary>
public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Each value is mapped to an AudioClip through the musicTracks entries set up in the
    /// inspector.
    /// </summary>
    public enum MusicTrack
    {
        MainMenu,
        Battle,
    }

    public enum SoundClip
    {
        MatchVictory,
        MatchLoss,
        MatchDraw,
        OneMinuteRemaining,

        CrateDrop,
        BuyCard,
        BuySafe,
        OpenSafe,

        ReceiveXP,
        SelectCard,
        Stats,
        TapSafe,

        BoardHUDAppear,
        GettingCardFanfares,

        Swoosh1,
        Swoosh2,
        Swoosh3,
        Swoosh4,

        CardFlip,
        RouletteSpinLoop,
        RouletteSpinEnd,
        WheelOfFortuneSlotMachine1,
        WheelOfFortuneSlotMachine2,
        WheelOfFortuneSlotMachine3,
        WheelOfFortuneSlotMachine4,
        GenericClickForSpawn,
        SlotsPayoff,
    }

    /// <summary>
    /// Inspector row that pairs a track with its clip; PlayMusic searches these rows.
    /// </summary>
    [Serializable]
    public class MusicTrackEntry
    {
        public MusicTrack musicTrack;
        public AudioClip music;
    }

    [Serializable]
    public class SoundClipEntry
    {
        public SoundClip soundClip;
        public SoundEvent sound;
    }

    /// <summary>
    /// Set on the music source only, once in Init; nothing in this class sets the sound source's
    /// volume.
    /// </summary>
    public const float MUSIC_VOLUME = 0.4f;

    public static AudioManager Instance;
    public MusicTrackEntry[] musicTracks;
    public SoundClipEntry[] soundClips;
    /// <summary>
    /// Built once in Init from soundClips and used by PlaySound(SoundClip).
    /// </summary>
    private Dictionary<SoundClip, SoundEvent> soundDictionary;

    [HideInInspector]
    public bool musicEnabled;

    [HideInInspector]
    public bool soundsEnabled;
    private AudioSource soundsAudioSource;
    private AudioSource musicAudioSource;

    /// <summary>
    /// Only the first instance registers itself and runs Init, so the lookup and the sources exist
    /// once for the whole game.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);

            Init();
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    private void Init()
    {
        // Requires at least two AudioSource components on this GameObject: the first found is used
        // for sounds and the second for music. With fewer, indexing throws.
        AudioSource[] sources = gameObject.GetComponents<AudioSource>();
        soundsAudioSource = sources[0];
        musicAudioSource = sources[1];
        musicAudioSource.volume = MUSIC_VOLUME;

        soundDictionary = new Dictionary<SoundClip, SoundEvent>();

        // Dictionary.Add throws if two entries share the same SoundClip, so each clip may appear
        // only once in soundClips.
        for (int i = 0; i < soundClips.Length; ++i)
        {
            soundDictionary.Add(soundClips[i].soundClip, soundClips[i].sound);
        }
    }

    // Use this for initialization
    private void Start()
    {
        // Runs after Awake, so the sources already exist when ApplySettings sets their mute flags.
        LoadSettings();
    }

    public void PlayMusic(MusicTrack musicTrack)
    {
        // Array.Find returns the first matching entry or null. With no match, whatever music is
        // playing keeps playing.
        MusicTrackEntry musicEntry = Array.Find(musicTracks, delegate (MusicTrackEntry entry)
        {
            return entry.musicTrack == musicTrack;
        });

        if (musicEntry != null)
        {
            musicAudioSource.clip = musicEntry.music;
            musicAudioSource.Play();
        }
    }

    public void StopMusic()
    {
        musicAudioSource.Stop();
    }

    /// <summary>
    /// The indexer throws KeyNotFoundException for a clip that has no entry in soundClips.
    /// </summary>
    public void PlaySound(SoundClip soundClip)
    {
        soundDictionary[soundClip].Play(soundsAudioSource);
    }

    /// <summary>
    /// A null event is ignored.
    /// </summary>
    public void PlaySound(SoundEvent soundEvent)
    {
        if (soundEvent != null)
        {
            soundEvent.Play(soundsAudioSource);
        }
    }

    public void SetMusicEnabled(bool enabled = true)
    {
        musicEnabled = enabled;
        ApplySettings();
    }

    /// <summary>
    /// Sets the mute flag without changing musicEnabled, so the next ApplySettings call resets mute
    /// to match the saved setting.
    /// </summary>
    public void SetMusicMuteTemporarily(bool mute)
    {
        musicAudioSource.mute = mute;
    }

    public void SetSoundsEnabled(bool enabled = true)
    {
        soundsEnabled = enabled;
        ApplySettings();
    }

    /// <summary>
    /// The setters do not call this, so a toggle is only persisted when a caller saves explicitly.
    /// </summary>
    public void SaveSettings()
    {
        PlayerPrefs.SetInt("music", musicEnabled ? 1 : 0);
        PlayerPrefs.SetInt("sounds", soundsEnabled ? 1 : 0);
        PlayerPrefs.Save();
    }

    private void LoadSettings()
    {
        // A missing key defaults to 1, so both music and sounds start enabled on first launch.
        musicEnabled = PlayerPrefs.GetInt("music", 1) != 0;
        soundsEnabled = PlayerPrefs.GetInt("sounds", 1) != 0;
        ApplySettings();
    }

    private void ApplySettings()
    {
        musicAudioSource.mute = !musicEnabled;
        soundsAudioSource.mute = !soundsEnabled;
        // The listener is silenced only when both sources are muted. For example, music off and
        // sounds on gives volume 1.
        AudioListener.volume = musicAudioSource.mute && soundsAudioSource.mute ? 0 : 1;
    }
}
