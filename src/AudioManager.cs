/*
 * Plays one-shot effects and a single music track with fades. Each frame Update applies the
 * settings' sound and music volumes, multiplying the music volume by LocalMusicVolume, a 0–1 fade
 * factor. The FadeAndPlay coroutine lowers and raises that factor. PlayMusic restarts the
 * coroutine, and MusicRoutine tracks it so IsMusicTrackPlaying and StopMusic can see a fade in
 * progress. The shop methods sweep a child low-pass filter's cutoff on unscaled time.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

public class AudioManager : SingletonMonoBehaviour<AudioManager>
{
    public AudioSource OneOffSource;
    public AudioSource MusicSource;
    public AudioSource ShopMusic;

    public float TargetCutoffLowPassFilter;
    
    float LocalMusicVolume = 0f;

    Coroutine MusicRoutine;
    
    void Start()
    {
        
    }

    void Update()
    {
        // This runs every frame, so a settings change or a fade step takes effect on the next
        // frame.
        MusicSource.volume = SingletonMonoBehaviour<GameSettings>.Instance.Options.Audio.MusicVolume * LocalMusicVolume;
        OneOffSource.volume = SingletonMonoBehaviour<GameSettings>.Instance.Options.Audio.SoundVolume;
    }

    public void PlaySfx(AudioClip clip)
    {
        if(clip != null)
        {
            OneOffSource.clip = clip;
            OneOffSource.PlayOneShot(clip);
        }
    }

    public void PlaySfx(AudioClip[] clipArray, Vector3 position)
    {
        if (clipArray != null && clipArray.Length > 0)
        {
            var clipIndex = Random.Range(0, clipArray.Length);
            var clip = clipArray[clipIndex];
            PlaySfx(clip);
        }
    }

    public void PlaySfx(AudioClip[] clipArray)
    {
        if (clipArray != null && clipArray.Length > 0)
        {
            var clipIndex = Random.Range(0, clipArray.Length);
            var clip = clipArray[clipIndex];
            PlaySfx(clip);
        }
    }

    public void PlaySfx(AudioClip[] clipArray, float delay)
    {
        if (clipArray != null && clipArray.Length > 0)
        {
            var clipIndex = Random.Range(0, clipArray.Length);
            var clip = clipArray[clipIndex];
            // The clip is chosen now; only its playback waits for the delay.
            StartCoroutine(PlaySfxWithDelay(clip, delay));
        }
    }
    IEnumerator PlaySfxWithDelay(AudioClip newClip, float delayToStart)
    {
        yield return new WaitForSeconds(delayToStart);
        PlaySfx(newClip);
    }

    public void PlayMusic(AudioClip clip, float delayToStart = 0, bool loop = false)
    {
        // Stopping the running routine leaves LocalMusicVolume wherever that fade reached, and the
        // new routine continues from that value.
        if (MusicRoutine != null)
        {
            StopCoroutine(MusicRoutine);
        }
        MusicRoutine = StartCoroutine(FadeAndPlay(clip, delayToStart, loop));
    }

    public bool IsMusicTrackPlaying(AudioClip clip)
    {
        if (MusicSource.clip == clip && MusicSource.isPlaying)
            return true;

        // Any running fade counts as playing, whatever its clip, so callers polling for a track's
        // end do not start another track mid-fade.
        if (MusicRoutine != null)
            return true;

        return false;
    }

    public void StopMusic()
    {
        if (MusicRoutine != null)
        {
            StopCoroutine(MusicRoutine);
            MusicRoutine = null;
        }
        MusicSource.Stop();
        MusicSource.clip = null;
    }

    public void StartShopMusic()
    {
        var lowPass = GetComponentInChildren<AudioLowPassFilter>();
        // SetUpdate(true) runs the tween on unscaled time, so it keeps going while the game is
        // slowed for the upgrade screen. The tween takes half the slowdown length.
        DOTween.To(() => lowPass.cutoffFrequency, x => lowPass.cutoffFrequency = x, TargetCutoffLowPassFilter, SingletonMonoBehaviour<UI_Manager>.Instance.SlowDownToUpgradeLength/2).SetUpdate(true).SetEase(Ease.InSine);
    }
    public void EndShopMusic()
    {
        var lowPass = GetComponentInChildren<AudioLowPassFilter>();
        // Restores the cutoff to 22000 Hz over half the speed-up length, also on unscaled time.
        DOTween.To(() => lowPass.cutoffFrequency, x => lowPass.cutoffFrequency = x, 22000f, SingletonMonoBehaviour<UI_Manager>.Instance.SpeedupToUpgradeLength / 2).SetUpdate(true).SetEase(Ease.OutSine);
    }

    private IEnumerator FadeAndPlay(AudioClip newClip, float delayToStart, bool loop)
    {
        // Let original clip fade away
        if (MusicSource.clip != null && MusicSource.isPlaying)
        {
            while (LocalMusicVolume > 0)
            {
                // The volume drops by one per second of frame time, so a full-volume track fades
                // out in about one second.
                LocalMusicVolume -= Time.deltaTime;

                if (LocalMusicVolume <= 0)
                {
                    LocalMusicVolume = 0;
                    MusicSource.Stop();
                    MusicSource.clip = null;

                    if (newClip != null)
                    {
                        break;
                    }
                    continue;
                }

                yield return null;
            }
        }

        if (delayToStart > 0)
        {
            yield return new WaitForSeconds(delayToStart);
        }

        // Start new clip source at volume 0;
        MusicSource.loop = loop;
        MusicSource.clip = newClip;
        MusicSource.Play();

        while (LocalMusicVolume <= 1f)
        {
            // Rising at 1.2 per second, a fade from 0 reaches full volume in about 0.83 s. If the
            // factor is already 1, as after StopMusic, the first step clamps it and the new clip
            // starts at full volume.
            LocalMusicVolume += Time.deltaTime * 1.2f;

            if (LocalMusicVolume >= 1)
            {
                LocalMusicVolume = 1;
                break;
            }
            yield return null;
        }
        // A routine that got here without yielding is still inside StartCoroutine, which stores
        // MusicRoutine after it; one frame's wait keeps this clear from being overwritten.
        yield return null;
        MusicRoutine = null;
        yield break;
    }
}
