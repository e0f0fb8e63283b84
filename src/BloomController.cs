/*
 * Switches between two bloom post-processing volumes, one for the menu UI and one for gameplay, by
 * setting their weights. On each active-scene change it reapplies the player's bloom option,
 * choosing the volume by whether the scene is named Menu. The ChangeFrom methods cross-fade the
 * weights for transitions between game and UI.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

public class BloomController : SingletonMonoBehaviour<BloomController>
{
    [SerializeField] Volume _bloomUI;
    [SerializeField] Volume _bloomGame;

    protected override void Awake()
    {
        base.Awake();
        //Enable Subscription
        SceneManager.activeSceneChanged += OnSceneLoaded;
        //High Quality
        if (_bloomGame.profile.TryGet<Bloom>(out var bloom))
        {
            // Only the game volume gets high-quality filtering, and only if its profile has a
            // Bloom override.
            bloom.highQualityFiltering.value = true;
        }
    }
    public void ToggleVolumeWeights(ToggleOption currentOption)
    {
        //Check scene
        bool isUINotGame;
        var scene = SceneManager.GetActiveScene();
        if (scene.name.Equals("Menu"))
        {
            isUINotGame = true;
        }
        else
        {
            isUINotGame = false;
        }

        //Change weights
        if (currentOption == ToggleOption.On)
        {
            if (isUINotGame)
            {
                SetVolumeWeights(1, 0);
            }
            else
            {
                SetVolumeWeights(0, 1);
            }
        }
        else
        {
            // With bloom off, the matching volume stays at half weight: Off in the Game scene
            // gives UI 0 and game 0.5, while the other volume stays at 0.
            float fadeOutFactor = 0.5f;
            if (isUINotGame)
            {
                SetVolumeWeights(fadeOutFactor, 0);
            }
            else
            {
                SetVolumeWeights(0, fadeOutFactor);
            }
        }
    }

    void SetVolumeWeights(float weightUI, float weightGame)
    {
        _bloomUI.weight = weightUI;
        _bloomGame.weight = weightGame;
    }

    void OnSceneLoaded(Scene oldScene, Scene newScene)
    {
        //Check VolumeBloom
        ToggleVolumeWeights(SingletonMonoBehaviour<GameSettings>.Instance.Options.Graphics.Bloom);
    }

    void OnDisable()
    {
        //Disable Subscription
        SceneManager.activeSceneChanged -= OnSceneLoaded;
    }

    public void ChangeFromGameToUI(float fadeDuration)
    {
        if(fadeDuration > 0)
        {
            // Both weights tween linearly on unscaled time, so the fade also runs while the game
            // is slowed or paused. A duration of zero or less switches the weights at once.
            DOTween.To(() => _bloomGame.weight, x => _bloomGame.weight = x, 0, fadeDuration).SetUpdate(true).SetEase(Ease.Linear);
            DOTween.To(() => _bloomUI.weight, x => _bloomUI.weight = x, 1, fadeDuration).SetUpdate(true).SetEase(Ease.Linear);
        }
        else
        {
            SetVolumeWeights(1, 0);
        }
    }
    public void ChangeFromUIToGame(float fadeDuration)
    {
        if (fadeDuration > 0)
        {
            DOTween.To(() => _bloomGame.weight, x => _bloomGame.weight = x, 1, fadeDuration).SetUpdate(true).SetEase(Ease.Linear);
            DOTween.To(() => _bloomUI.weight, x => _bloomUI.weight = x, 0, fadeDuration).SetUpdate(true).SetEase(Ease.Linear);
        }
        else
        {
            SetVolumeWeights(0, 1);
        }
    }
}
