using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the music and the sound effects; while enabled it is behind the static delegates the game
/// calls. sfxClips holds one clip per SFXType, at the type's index.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public static Action onStartMusic = delegate { };
    public static Action<SFXType> playSFX = delegate { };
    public static Action<bool, bool> fadeMusic = delegate { };

    const float FADE_TIME = 2f;

    public AudioSource musicSource;
    public AudioSource sfxSource;
    public AudioClip music;
    public List<AudioClip> sfxClips;

    void OnEnable()
    {
        onStartMusic = startMusic;
        playSFX = play;
        fadeMusic = fade;
    }

    void OnDisable()
    {
        onStartMusic = delegate { };
        playSFX = delegate { };
        fadeMusic = delegate { };
    }

    void startMusic()
    {
        musicSource.clip = music;
        musicSource.Play();
    }

    void play(SFXType type)
    {
        int index = (int)type;
        if (index < sfxClips.Count && sfxClips[index] != null)
        {
            sfxSource.PlayOneShot(sfxClips[index]);
        }
    }

    /// <summary>
    /// Fades the music out (or back in) over FADE_TIME seconds, or at once when instant.
    /// </summary>
    void fade(bool fadeOut, bool instant)
    {
        StopAllCoroutines();
        float target = fadeOut ? 0f : 1f;
        if (instant)
        {
            musicSource.volume = target;
        }
        else
        {
            StartCoroutine(fadeRoutine(target));
        }
    }

    IEnumerator fadeRoutine(float target)
    {
        float start = musicSource.volume;
        for (float t = 0; t < FADE_TIME; t += Time.deltaTime)
        {
            musicSource.volume = Mathf.Lerp(start, target, t / FADE_TIME);
            yield return null;
        }

        musicSource.volume = target;
    }
}
