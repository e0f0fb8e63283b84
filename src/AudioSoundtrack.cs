/*
 * Keeps music going while the app is not paused. The first time, it plays a random FirstTimeTrack
 * entry. After that, whenever AudioManager reports the last track as neither playing nor fading,
 * it starts a random GameTracks entry.
 */
using UnityEngine;

public class AudioSoundtrack : SingletonMonoBehaviour<AudioSoundtrack>
{
    public AudioClip[] FirstTimeTrack;
    public AudioClip[] GameTracks;
    public AudioClip[] ShortTracks;

    AudioClip LastTrack;
    bool isAppPaused;
    
    void OnApplicationPause(bool pauseStatus)
    {
        isAppPaused = pauseStatus;
    }

    void Update()
    {
        if (!isAppPaused)
        {
            if (LastTrack == null)
            {
                LastTrack = FirstTimeTrack[Random.Range(0, FirstTimeTrack.Length)];
                SingletonMonoBehaviour<AudioManager>.Instance.PlayMusic(LastTrack);
            }
            else
            {

                // PlayMusic is called without looping, so this check fires when a track ends on
                // its own.
                if (!SingletonMonoBehaviour<AudioManager>.Instance.IsMusicTrackPlaying(LastTrack))
                {
                    AudioClip newTrack;
                    // A track differs from the last one unless GameTracks holds no other track.
                    do
                    {
                        newTrack = GameTracks[Random.Range(0, GameTracks.Length)];
                    } while (newTrack == LastTrack && System.Array.Exists(GameTracks, track => track != LastTrack));
                    LastTrack = newTrack;
                    SingletonMonoBehaviour<AudioManager>.Instance.PlayMusic(LastTrack);
                }
            }
        }
    }
}
