/*
 * Swaps scenes behind a loading screen, with this singleton running the coroutines. Each public
 * entry passes arrays of scene names to LoadGameRoutine. That routine shows LoadingManager and
 * waits for its animation, resets TimeController, and starts the unloads. It then loads the new
 * scenes additively with activation held back and activates them one by one. When the menu scene
 * object exists and uses a video background, the loading screen is hidden only after that video
 * has played once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public class SceneLoader : SingletonMonoBehaviour<SceneLoader>
{
    public void LoadGameFromMenu()
    {
        Debug.Log("LoadGameFromMenu");
        StartCoroutine(LoadGameRoutine(new [] { "Menu" }, new [] {"Game"}));
    }

    [Button]
    public void LoadMenuFromGame()
    {
        Debug.Log("LoadGameFromMenu");
        StartCoroutine(LoadGameRoutine(new [] { "Game" }, new [] {"Menu"}));
    }
    
    public void LoadMenu()
    {
        // Unloads nothing, so every scene that is currently loaded stays and Menu is added
        // alongside it.
        StartCoroutine(LoadGameRoutine(null, new [] {"Menu"}, true));
    }

    //  Made to load levels from editor buttons.
    public void Load(string sceneToUnload, string sceneToLoad)
    {
        // A null or empty name becomes a null array, which LoadGameRoutine treats as nothing to
        // unload.
        string[] unloadScenes = null;
        if (!string.IsNullOrEmpty(sceneToUnload))
        {
            unloadScenes = new[] { sceneToUnload };
        }

        StartCoroutine(LoadGameRoutine(unloadScenes, new[] { sceneToLoad }));
    }

    /// <summary>
    /// sceneToLoad must hold at least one name, because its first entry is logged at the start and
    /// at the end; sceneToUnload may be null. onBlackScreen runs only once LoadingManager has
    /// stopped animating.
    /// </summary>
    private IEnumerator LoadGameRoutine(string[] sceneToUnload, string[] sceneToLoad, bool showLoadingImmediately = false, float delayBetweenScenes = 0, Action onBlackScreen = null)
    {
        Debug.Log($"loading : {sceneToLoad[0]}");
        LoadingManager.Instance.Show(showLoadingImmediately);
        while (LoadingManager.Instance.IsAnimating)
        {
            yield return null;
        }

        //  Called on black screen.
        onBlackScreen?.Invoke();

        if (TimeController.Instance != null)
        {
            TimeController.Instance.ResetToOne();
        }

        var unloading = new List<AsyncOperation>();

        if (sceneToUnload != null)
        {
            for (int i = 0; i < sceneToUnload.Length; i++)
            {
                var op = SceneManager.UnloadSceneAsync(sceneToUnload[i]);
                unloading.Add(op);
            }
        }

        yield return null;
        yield return new WaitForSeconds(delayBetweenScenes);

        var asyncLoads = new List<AsyncOperation>();

        for (int i = 0; i < sceneToLoad.Length; i++)
        {
            var op = SceneManager.LoadSceneAsync(sceneToLoad[i], LoadSceneMode.Additive);
            asyncLoads.Add(op);

            // Unity holds a load at 0.9 progress while activation is off, so the loop below ends
            // there, and each scene reaches that point before the next load starts.
            op.allowSceneActivation = false;

            while (op.progress < 0.9f)
            {
                yield return null;
            }
        }

        yield return null;

        // Yields one frame for each unload that is not yet done when it is checked.
        for (int i = 0; i < unloading.Count; i++)
        {
            if (!unloading[i].isDone)
            {
                yield return null;
            }
        }

        yield return null;

        GC.Collect();

        yield return null;
        yield return null;

        for (int i = 0; i < asyncLoads.Count; i++)
        {
            // Activation is granted in array order, and each scene must finish before the next one
            // is released.
            asyncLoads[i].allowSceneActivation = true;

            while (!asyncLoads[i].isDone)
            {
                yield return null;
            }
        }

        yield return null;
        yield return null;

        if (GeometrySurvivor_MenuScene.Instance != null)
        {
            //  We make sure the video has beginned playing, so we don't get a weird flash.
            if (GeometrySurvivor_MenuScene.Instance.UseVideoBackground)
            {
                while (!GeometrySurvivor_MenuScene.Instance.VideoPlayerRef.isPrepared)
                {
                    Debug.Log("not prepared");
                    yield return null;
                }
                while (!GeometrySurvivor_MenuScene.Instance.VideoPlayerRef.isPlaying)
                {
                    Debug.Log("not playing");
                    yield return null;
                }
                // The loading screen stays up until the menu reports one complete pass of the
                // video, plus four more frames.
                while (!GeometrySurvivor_MenuScene.Instance.IsCompletedVideoPlayOnce)
                {
                    yield return null;
                }

                yield return null;
                yield return null;
                yield return null;
                yield return null;
            }
        }
        else
        {
            Debug.Log("no menu scene");
        }

        LoadingManager.Instance.Hide(false);

        Debug.Log($"loaded scene : {sceneToLoad[0]}");
    }

    public bool HasActiveSceneWithName(string sceneName)
    {
        var sceneCount = SceneManager.sceneCount;

        for (int i = 0; i < sceneCount; i++)
        {
            if (SceneManager.GetSceneAt(i).name == sceneName) return true;
        }
        
        return false;
    }
}
