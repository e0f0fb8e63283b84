// Screens, audio and input played in the test process: the music's next track and its stop, a looping sound and
// the pool, the loading fade, the resolution picked at another refresh rate, the pad's d-pad in a run, the upgrade
// screen with only a pad, and the Randomizer's popup.
using System;
using System.Linq;
using System.Threading;
using StandIn;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static PlayerSession;

[Collection(nameof(InProcess))]
public class ScreenAndAudioTests
{
    const string Boot = "wait 5"; // fade, video and button springs are over

    // ---- music and sounds

    [Fact]
    public void AGameTrackListOfOneClipPlaysThatClipAgain()
    {
        using var game = new InProcess();
        game.Send(StartRun);
        game.Wait(2f);                                              // the intro has faded in
        SingletonMonoBehaviour<AudioSoundtrack>.Instance.GameTracks = new[] { Art.Clip("OnlyTrack", 1f) };
        SingletonMonoBehaviour<AudioManager>.Instance.StopMusic(); // the intro is over: the next track is OnlyTrack
        var frames = new Thread(() => game.Wait(2.5f)) { IsBackground = true };
        frames.Start();
        Assert.True(frames.Join(TimeSpan.FromSeconds(60)), "the game froze when the only track ended");
        Assert.Contains("audio OnlyTrack", game.Screen());
    }

    [Fact]
    public void MusicStoppedDuringItsFadeIsNotPlaying()
    {
        using var game = new InProcess();
        game.Send(Boot);
        var audio = SingletonMonoBehaviour<AudioManager>.Instance;
        var next = Art.Clip("NextTrack", 60f);
        audio.PlayMusic(next);
        game.Wait(0.2f);                                            // the menu track is fading out
        audio.StopMusic();
        game.Wait(2f);
        Assert.False(audio.IsMusicTrackPlaying(next));
    }

    [Fact]
    public void AStoppedLoopSoundLeavesItsRecycledSourceToTheNextSound()
    {
        using var game = new InProcess();
        game.Send(Boot);
        var loop = new SoundFXEngineAudioClipLoopData { Clips = new[] { Art.Clip("Loop", 5f) }, FadeInDuration = 0.1f, FadeOutDuration = 0.1f };
        loop.Play();
        game.Wait(0.5f);
        loop.Stop();
        game.Wait(0.5f);                                            // faded out, its source back in the pool
        var other = SingletonMonoBehaviour<SoundFXEngine>.Instance.Play(new[] { Art.Clip("Other", 5f) }, 1f, 1f, 1f, false);
        loop.Play();                                                // as the orbiters' next round does
        game.Wait(0.1f);
        Assert.True(other.AudioSourceRef.isPlaying);
    }

    // ---- screens

    [Fact]
    public void AShowDuringTheHideFadeEndsCovered()
    {
        using var game = new InProcess();
        game.Send(Boot);
        var loading = SingletonMonoBehaviour<LoadingManager>.Instance;
        loading.Hide();
        game.Wait(0.2f);
        loading.Show(false);
        Assert.Contains("image FadeScreen", game.Screen("wait 1"));
        Assert.False(loading.IsAnimating);
    }

    [Fact]
    public void AResolutionPickedAtAnotherRefreshRateIsTheOneSet()
    {
        using var game = new InProcess();
        game.Send(Boot);
        // A monitor without 1600 x 900 at 144 Hz: the carousel lists the 60 Hz sizes.
        var at144 = OptionsManager.AvailableRefreshRateGroups.First(g => g.RefreshRate == 144).AvailableResolutions;
        int missing = at144.FindIndex(r => r.width == 1600);
        var removed = at144[missing];
        at144.RemoveAt(missing);
        try
        {
            game.Send("press downArrow", "press downArrow", "press downArrow", "press space", "wait 1",
                "press downArrow", "press downArrow", "press downArrow", "press downArrow", "press rightArrow", "press space", // 60 -> 144 Hz
                "press upArrow", "press rightArrow", "press rightArrow", "press rightArrow", "press space");             // 2560 x 1440 -> 1280 x 720
            Assert.Equal("1280 x 720 @ 144Hz", Screen.currentResolution.ToString());
        }
        finally
        {
            at144.Insert(missing, removed);
        }
    }

    [Fact]
    public void TheUpgradeScreenFollowsThePadWithoutAKeyboard()
    {
        using var game = new InProcess();
        game.Send(StartRun);
        var manager = SingletonMonoBehaviour<UI_Manager>.Instance;
        manager.RequestUpgradeScreen();
        game.Wait(2f);
        var cards = manager.UpgradeSlotsLayout.GetComponentsInChildren<UIVampireUpgradeSlot>();
        int selected = Array.FindIndex(cards, c => c.SelectedImage.activeSelf);
        var current = typeof(Keyboard).GetProperty(nameof(Keyboard.current));
        var keyboard = Keyboard.current;
        current.SetValue(null, null);                               // only a pad is connected
        try
        {
            game.Send("pad connect", "pad press left", "wait 0.2");
            Assert.Equal(selected - 1, Array.FindIndex(cards, c => c.SelectedImage.activeSelf));
        }
        finally
        {
            current.SetValue(null, keyboard);
        }
    }

    [Fact]
    public void TheRandomizerPopupShowsItsImagesOnTheNextUpgrade()
    {
        using var game = new InProcess(AllShips);
        game.Send(StartRunOn(SubShipType.Randomizer));
        var manager = SingletonMonoBehaviour<UI_Manager>.Instance;
        manager.RequestUpgradeScreen();                             // two level-ups: two popups, one after the other
        manager.RequestUpgradeScreen();
        string second = game.Screen("wait 3");                      // the first faded out, the second slides up
        Assert.Contains("image Back: PopupFrame", second);
    }

    // ---- input in a run

    [Fact]
    public void AHeldDPadSteersTheShip()
    {
        using var game = new InProcess();
        var start = LiveRun.Position(game.Send(StartRun), "player");
        var held = LiveRun.Position(game.Send("pad connect", "pad hold right 1"), "player");
        Assert.InRange(held.x - start.x, 5f, 11f);
    }
}
