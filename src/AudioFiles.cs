/*
 * Singleton that holds music and menu clips plus a list of effect entries. Awake re-indexes that
 * list into an array by SoundFxId, so GetAudiClip can return a random clip for an id without
 * searching.
 */
using System;
using UnityEngine;

public class AudioFiles : SingletonMonoBehaviour<AudioFiles>
{
    [Header("Music")]
    public AudioClip MainMenuTrack;
    public AudioClip ShopTrack;
    [Header("Menu")]
    public AudioClip[] UISelectorMoveClip;
    public AudioClip[] UISelectAcceptClip;
    public AudioClip[] UIErrorClip;
    public AudioClip[] GeometrySurvivor;
    [Header("Game")]
    public AudioClip[] EnemyShipDestroyed;
    public AudioClip[] PlayerShipDestroyed;
    public AudioClip[] PlayerShipHit;
    public AudioClip[] GameOver;
    public AudioClip[] Victory;
    public AudioClip[] GameOverVO;
    public AudioClip[] WarningVO;
    public AudioClip[] CriticalVO;
    public AudioClip[] LevelUp;
    public AudioClip[] LevelUpEnd;
    public AudioClip[] AcquireMutation;
    public AudioClip[] AcquireMutationEnd;

    [Serializable]
    class SoundFXData
    {
        public AudioClip[] AudioClips;
        public SoundFxId Id;
    }
    [SerializeField] private SoundFXData[] SoundClips;
    private SoundFXData[] SortedSoundClips;

    protected override void Awake()
    {
        base.Awake();
        SortedSoundClips = new SoundFXData[(int)SoundFxId.Count];
        for (var i = 0; i < SoundClips.Length; i++)
        {
            // Each entry lands in its id's slot. If two entries share an id, the later one wins,
            // and ids with no entry stay null.
            SortedSoundClips[(int)SoundClips[i].Id] = SoundClips[i];
        }
    }

    public AudioClip GetAudiClip(SoundFxId id)
    {
        if(SortedSoundClips[(int)id] != null)
        {
            var clipArray = SortedSoundClips[(int)id].AudioClips;
            // Random.Range with int bounds excludes the upper bound, so every clip in the array
            // can be picked.
            var index = UnityEngine.Random.Range(0, clipArray.Length);
            return clipArray[index];
        }

        return null;
    } 
}
