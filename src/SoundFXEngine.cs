/*
 * Keeps a fixed pool of AudioSource objects for short sound effects, created disabled in Awake
 * from Prefab under this transform. Play takes the last free source from Available, moves it to
 * Used, picks a random clip and pitch and starts it. Update then refreshes each used source's
 * volume every frame and returns it to Available once it stops playing or has run for
 * AutoRecycleAfterTime seconds. SoundFXEngineAudioClipData holds a clip set with pitch, volume and
 * a minimum gap between plays, and forwards to the singleton's Play.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SoundFXEngine : SingletonMonoBehaviour<SoundFXEngine>
{
    public GameObject Prefab;
    public int PoolSize = 100;
    public float AutoRecycleAfterTime = float.MaxValue;
    public AudioClip[] TestSounds;
    [System.NonSerialized] public List<AudioSourcePoolItemData> Available = new List<AudioSourcePoolItemData>();
    [System.NonSerialized] public List<AudioSourcePoolItemData> Used = new List<AudioSourcePoolItemData>();
    public SoundFXEngineAudioClipData ShipDeathSfx1;

    protected override void Awake()
    {
        base.Awake();

        for (int i = 0; i < PoolSize; i++)
        {
            GameObject instance = Instantiate(Prefab, transform);
            AudioSourcePoolItemData item = new AudioSourcePoolItemData();
            item.AudioSourceRef = instance.GetComponent<AudioSource>();
            Available.Add(item);
            item.AudioSourceRef.enabled = false;
        }
    }

    public void RecycleAllNow()
    {
        // The increment undoes itself, so i stays 0 and each pass stops the front item and moves
        // it to Available until Used is empty.
        for (int i = 0; i < Used.Count; i--, i++)
        {
            Used[i].AudioSourceRef.Stop();
            Used[i].AudioSourceRef.enabled = false; 
            Available.Add(Used[i]);
            Used.RemoveAt(i);
        }
    }

    void Update()
    {        
        for (int i = 0; i < Used.Count; i++)
        {
            Used[i].SetFinalVolume();

            if (Time.time - Used[i].TimeSpawned >= AutoRecycleAfterTime || Used[i].AudioSourceRef.isPlaying == false)
            {
                Used[i].AudioSourceRef.enabled = false;
                Available.Add(Used[i]);
                Used.RemoveAt(i);
                // Steps back so the item that RemoveAt shifted into slot i is not skipped.
                i--;
            }
        }
    }

    public AudioSourcePoolItemData Play(AudioClip[] clips, float minPitch, float maxPitch, float desiredVolume, bool loop)
    {
        if (clips == null || clips.Length == 0)
        {
            return null;
        }

        if (Available.Count > 0)
        {
            var item = Available[Available.Count - 1];
            Available.RemoveAt(Available.Count - 1);
            Used.Add(item);
            item.AudioSourceRef.enabled = true;
            // The int overload of Random.Range excludes its upper bound, so the index always falls
            // inside clips.
            item.AudioSourceRef.clip = clips[UnityEngine.Random.Range(0, clips.Length)];
            item.AudioSourceRef.pitch = UnityEngine.Random.Range(minPitch, maxPitch);
            item.TimeSpawned = Time.time;
            item.AudioSourceRef.loop = loop;
            item.AudioSourceRef.Play();
            item.FadingVolume = 1;
            item.DesiredVolume = desiredVolume;
            item.SetFinalVolume();
            return item;
        }
        // Returns null when every source is in Used, so callers must expect null here as well as
        // for an empty clip list.
        Debug.LogWarning("no more sound slots available to play sound");
        return null;
    }

    public class AudioSourcePoolItemData
    {
        public AudioSource AudioSourceRef;
        public float TimeSpawned;
        public float DesiredVolume;
        public float FadingVolume;

        public void SetFinalVolume()
        {
            // Time.timeScale is a factor, so a paused game (scale 0) silences every playing
            // effect; for example DesiredVolume 0.5, a sound setting of 0.8 and normal time give
            // 0.4.
            AudioSourceRef.volume = FadingVolume * DesiredVolume * SingletonMonoBehaviour<GameSettings>.Instance.Options.Audio.SoundVolume * Time.timeScale;
        }
    }

    IEnumerator Test()
    {
        while (true)
        {
            Play(TestSounds, 0.8f, 1.2f, 1, false);
            yield return new WaitForSeconds(3);
        }
    }
}

[System.Serializable]
public class SoundFXEngineAudioClipData
{
    public float MinPitch = 1;
    public float MaxPitch = 1;
    [Range(0, 1)] public float ShootVolumeAdjuster = 1;
    public float MinimumTimeForNextPlay;
    public AudioClip[] Clips;
    float LastTimePlayed;

    public virtual void Play()
    {
        // LastTimePlayed starts at 0, so nothing plays before Time.time reaches
        // MinimumTimeForNextPlay; with a gap of 0.2 and a play at 1.0, a call at 1.1 is ignored
        // and one at 1.2 plays. The time is stamped even if the pool has no free source.
        if (Time.time - LastTimePlayed >= MinimumTimeForNextPlay)
        {
            LastTimePlayed = Time.time;
            SingletonMonoBehaviour<SoundFXEngine>.Instance.Play(Clips, MinPitch, MaxPitch, ShootVolumeAdjuster, false);
        }
    }
}
