/*
 * Plays configured music tracks on a child AudioSource and switches between them through a short
 * silence. Play(id) looks the track up in the config loaded in Start. A coroutine then fades the
 * old clip out over 0.1 s, waits the track's silent duration and fades the new clip in, with
 * DOTween on unscaled time. Play and Stop both stop the running coroutines first, so the latest
 * call wins, and currentMusic remembers which clip is playing. Once loading is done, Update copies
 * the sound preference onto the source's mute flag.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class MusicManager : MonoBehaviour
{
    private const float FADE_OUT_DURATION = 0.1f;

    private MusicConfig config;

    private AudioSource musicSource;

    private AudioClip currentMusic;

    private void Start()
    {
        // Resources.Load yields null when the asset is missing or of another type, and Play then
        // refuses to run.
        config = Resources.Load("Configs/MusicConfig") as MusicConfig;

        if (config == null)
        {
            Debug.LogWarning("Music config not found");
        }

        // Needs a child named MusicSource that has an AudioSource; if Find returns null, this line
        // throws.
        musicSource = transform.Find("MusicSource").GetComponent<AudioSource>();
    }

    public void Play(string id)
    {
        if (config == null)
        {
            Debug.LogError("Music config not found");
            
            return;
        }

        var musicTrack = config.Get(id);

        if (musicTrack == null)
        {
            Debug.LogError("Music track with ID \"" + id + "\" not found in music config");
            
            return;
        }

        if (musicTrack.clip == null)
        {
            Debug.LogError("Music track with ID \"" + id + "\" does not have a valid clip");
            
            return;
        }
        
        Play(musicTrack.clip, musicTrack.volume, musicTrack.fadeInDuration, musicTrack.silentDuration, musicTrack.loop);
    }

    public void Stop()
    {
        // Cancels a pending switch, so the stop wins.
        StopAllCoroutines();
        StartCoroutine(StopInternal());
    }

    private IEnumerator StopInternal()
    {
        if (currentMusic != null)
        {
            FadeOut();

            yield return new WaitForSecondsRealtime(FADE_OUT_DURATION);

            // Cleared only after the fade ends, so a Play of the same clip during that fade still
            // finds it and takes the fade-back-in branch.
            currentMusic = null;
        }
    }

    private void Play(AudioClip music, float volume, float fadeDuration, float silentDuration, bool loop = true)
    {
        StopAllCoroutines();
        StartCoroutine(PlayInternal(music, volume, fadeDuration, silentDuration, loop));
    }

    private IEnumerator PlayInternal(AudioClip music, float volume, float fadeDuration, float silentDuration, bool loop)
    {
        if (currentMusic == music)
        {
            // A cancelled stop or switch may have begun fading it out, so it fades back in.
            musicSource.DOKill();
            // SetUpdate(true) runs the tween on unscaled time, matching the realtime waits, so a
            // time scale of 0 does not stall it.
            musicSource.DOFade(volume, fadeDuration).SetEase(Ease.Linear).SetUpdate(true);
            yield break;
        }
        
        if (currentMusic != null)
        {
            FadeOut();

            // With a silentDuration of 0.5, the new clip starts 0.1 + 0.5 = 0.6 s of realtime
            // later.
            yield return new WaitForSecondsRealtime(FADE_OUT_DURATION + silentDuration);
        }

        currentMusic = music;

        musicSource.loop = loop;

        musicSource.DOKill();
        // DOKill first stops any fade-out still running, so it cannot pull the volume back down;
        // the new clip then rises from silence.
        musicSource.volume = 0;
        musicSource.DOFade(volume, fadeDuration).SetEase(Ease.Linear).SetUpdate(true);
        musicSource.clip = music;
        musicSource.Play();
    }

    private void FadeOut()
    {
        musicSource.DOKill();
        musicSource.DOFade(0, FADE_OUT_DURATION).SetEase(Ease.Linear).SetUpdate(true);
    }

    private void Update()
    {
        if (!ResourceManager.instance.IsLoadingDone())
        {
            return;
        }

        // The mute flag is written only when it differs from the preference.
        if (musicSource.mute != !Preferences.instance.IsSoundOn())
        {
            musicSource.mute = !Preferences.instance.IsSoundOn();
        }
    }
}
