using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A looping sound whose volume fades in on Play and fades out on Stop, driven by coroutines hosted
/// on the SoundFXEngine singleton.
/// </summary>
[System.Serializable]
public class SoundFXEngineAudioClipLoopData : SoundFXEngineAudioClipData
{
    //This is the ref to the audioSource current in use by the clip...
    SoundFXEngine.AudioSourcePoolItemData PoolItemRef;
    public float FadeInDuration;
    public float FadeOutDuration;

    Coroutine VolumeRoutine;

    public override void Play()
    {
        // Restarting while a fade is running stops that fade and the old source, so two fades
        // never fight over one pool item.
        if(VolumeRoutine != null)
        {
            SingletonMonoBehaviour<SoundFXEngine>.Instance.StopCoroutine(VolumeRoutine);
            VolumeRoutine = null;

            if(PoolItemRef != null)
            {
                PoolItemRef.AudioSourceRef.Stop();
            }
        }

        // The last argument asks the engine for a looping source; a null return means nothing is
        // playing and no fade starts.
        PoolItemRef = SingletonMonoBehaviour<SoundFXEngine>.Instance.Play(Clips, MinPitch, MaxPitch, ShootVolumeAdjuster, true);
        if(PoolItemRef != null)
        {
            // The source starts silent and the fade-in raises it to full.
            PoolItemRef.FadingVolume = 0f;
            PoolItemRef.SetFinalVolume();

            VolumeRoutine = SingletonMonoBehaviour<SoundFXEngine>.Instance.StartCoroutine(VolumeUp());
        }
    }
    public void Stop()
    {
        if(VolumeRoutine != null)
        {
            SingletonMonoBehaviour<SoundFXEngine>.Instance.StopCoroutine(VolumeRoutine);
            VolumeRoutine = null;
        }

        // With no source playing, Stop does nothing more; otherwise the fade-out stops the source
        // once it reaches zero.
        if(PoolItemRef != null)
        {
            VolumeRoutine = SingletonMonoBehaviour<SoundFXEngine>.Instance.StartCoroutine(VolumeDown());
        }
    }

    IEnumerator VolumeUp()
    {
        //Start from zero and go to 1 lerping
        float speed = 1f / FadeInDuration;
        // Each frame adds deltaTime / FadeInDuration; with a 0.5 second fade at 60 fps that is
        // about 0.033 per frame, reaching 1 in about 30 frames.
        while(PoolItemRef.FadingVolume < 1f)
        {
            PoolItemRef.FadingVolume += Time.deltaTime * speed;
            yield return null;
        }
        // Clamp, since the last step can overshoot past 1.
        PoolItemRef.FadingVolume = 1f;
    }

    IEnumerator VolumeDown()
    {
        //Start from 1 and go to zero lerping
        float speed = 1f / FadeOutDuration;
        while(PoolItemRef.FadingVolume > 0f)
        {
            PoolItemRef.FadingVolume -= Time.deltaTime * speed;
            yield return null;
        }
        // Clamp, since the last step can go below zero.
        PoolItemRef.FadingVolume = 0f;

        PoolItemRef.AudioSourceRef.Stop();
        // The stopped source goes back to the pool for other sounds, so it is no longer this one's.
        PoolItemRef = null;
    }
}
