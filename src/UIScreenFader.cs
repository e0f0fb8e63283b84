/*
 * Fades a UI screen in and out by scaling its root and the alpha of every Image, RawImage, Text,
 * TextMeshProUGUI and Shadow beneath it. An optional background image fades alongside. Callers
 * first pass the root to PrepareToFadeIn, which collects the graphics with their original alphas
 * or reuses a cached list. They then call FadeIn, FadeOut, FadeOutNow or HideImmediately. Fades
 * are coroutines timed on unscaled time, so they advance regardless of Time.timeScale, and a full
 * fade-out ends with the root deactivated.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections;

public class UIScreenFader : MonoBehaviour
{
    /// <summary>
    /// Holds one graphic under the faded root together with the alpha it had when captured, so
    /// fades can scale it back to that design value.
    /// </summary>
    public class StoredUIObject
    {
        public GameObject UIObject;
        public float StoredAlpha;
        public float ShadowAlpha;

        public void SetAlpha(float alphaFactor)
        {
            // The factor is relative: 1 restores the captured alpha and 0 hides the graphic. For
            // example, StoredAlpha 0.6 with factor 0.5 writes 0.3.
            SetAlpha(UIObject, alphaFactor * StoredAlpha);
        }

        /// <summary>
        /// Writes the same absolute alpha to every supported graphic on the object, Shadow effect
        /// colour included, and keeps each colour's RGB.
        /// </summary>
        public static void SetAlpha(GameObject UIObject, float alpha)
        {
            Shadow shadowComp = UIObject.GetComponent<Shadow>();
            if (shadowComp != null)
            {
                shadowComp.effectColor = new Color(shadowComp.effectColor.r, shadowComp.effectColor.g, shadowComp.effectColor.b, alpha);
            }

            RawImage rawImage = UIObject.GetComponent<RawImage>();
            if (rawImage != null)
            {
                rawImage.color = new Color(rawImage.color.r, rawImage.color.g, rawImage.color.b, alpha);
            }

            Image image = UIObject.GetComponent<Image>();
            if (image != null)
            {
                image.color = new Color(image.color.r, image.color.g, image.color.b, alpha);
            }

            Text text = UIObject.GetComponent<Text>();
            if (text != null)
            {
                text.color = new Color(text.color.r, text.color.g, text.color.b, alpha);
            }

            TextMeshProUGUI tmProText = UIObject.GetComponent<TextMeshProUGUI>();
            if (tmProText != null)
            {
                tmProText.color = new Color(tmProText.color.r, tmProText.color.g, tmProText.color.b, alpha);
            }
        }
    }



    /// <summary>
    /// Filled by PrepareToFadeIn and read by every fade method, so a screen must be prepared before
    /// it is faded.
    /// </summary>
    public List<StoredUIObject> StoredObjectsForAnimation = new();

    public bool IsFadingFromNormalToSmall { get; private set; }
    public bool IsFadingFromSmallToNormal { get; private set; }



    public float FadeInFromScale;
    public float FadeOutToScale;

    public InterpolationTypeId FadeInInterpolation;
    public InterpolationTypeId FadeOutInterpolation;

    public float FadeInLength;
    public float FadeOutLength;


    // ---------------------------------------------------------

    GameObject RootFadeScreen;

    public Image BackgroundImage;
    [Range(0, 1)] public float MaxBackgroundImageAlpha;
    public float BackgroundImageAlphaLength;


    // ==========================================

    public bool IsPerformingAnyKindOfFade() => IsFadingFromNormalToSmall || IsFadingFromSmallToNormal;

    public void GetStateOfObjectsNow(GameObject rootUIScreen, List<StoredUIObject> cachedUIObjects)
    {
        RecursiveFind(rootUIScreen.transform, cachedUIObjects);
    }

    /// <summary>
    /// Walks depth-first and adds a node's descendants before the node itself, so children come
    /// before their parents; the root passed in is never added. A node gets one entry for each
    /// matching component type. ShadowAlpha comes from a Shadow on the same node and is 0 when
    /// there is none.
    /// </summary>
    void RecursiveFind(Transform root, List<StoredUIObject> lista)
    {
        for (int i = 0; i < root.transform.childCount; i++)
        {
            RecursiveFind(root.transform.GetChild(i), lista);



            // Adding everythin that we want to fade in and out

            float shadowAlpha = 0f;
            Shadow shadowComp = root.transform.GetChild(i).GetComponent<Shadow>();
            if (shadowComp != null)
            {
                shadowAlpha = shadowComp.effectColor.a;
            }

            RawImage rawImage = root.transform.GetChild(i).GetComponent<RawImage>();
            if (rawImage != null)
            {
                lista.Add(new StoredUIObject
                {
                    UIObject = rawImage.gameObject,
                    StoredAlpha = rawImage.color.a,
                    ShadowAlpha = shadowAlpha
                }); ;
            }

            Image image = root.transform.GetChild(i).GetComponent<Image>();
            if (image != null)
            {
                lista.Add(new StoredUIObject
                {
                    UIObject = image.gameObject,
                    StoredAlpha = image.color.a,
                    ShadowAlpha = shadowAlpha
                }); ;
            }

            Text text = root.transform.GetChild(i).GetComponent<Text>();
            if (text != null)
            {
                lista.Add(new StoredUIObject
                {
                    UIObject = text.gameObject,
                    StoredAlpha = text.color.a,
                    ShadowAlpha = shadowAlpha
                }); ;
            }

            TextMeshProUGUI tmProText = root.transform.GetChild(i).GetComponent<TextMeshProUGUI>();
            if (tmProText != null)
            {
                lista.Add(new StoredUIObject
                {
                    UIObject = tmProText.gameObject,
                    StoredAlpha = tmProText.color.a,
                    ShadowAlpha = shadowAlpha
                }); ;
            }
        }
    }

    public void PrepareToFadeIn(GameObject rootUIScreen, List<StoredUIObject> cachedUIObjects = null)
    {
        RootFadeScreen = rootUIScreen;


        StoredObjectsForAnimation.Clear();

        if (cachedUIObjects == null)
        {
            // Without a cache, alphas are read from the live hierarchy. A screen captured during
            // or after a fade-out would record values near 0 and keep them.
            RecursiveFind(rootUIScreen.transform, StoredObjectsForAnimation);
        }
        else
        {
            // The entries are shared with the caller's list, not cloned, so the same
            // StoredUIObject instances serve every show.
            StoredObjectsForAnimation.AddRange(cachedUIObjects);
        }
    }

    /// <summary>
    /// Graphics drop to alpha 0 at once. The root is then deactivated only by the background fade's
    /// final step, which needs fadeBackground and a BackgroundImage.
    /// </summary>
    public void FadeOutNow(bool fadeBackground = true)
    {
        // We just need to make sure everythin is set to not visible

        for (int i = 0; i < StoredObjectsForAnimation.Count; i++)
        {
            StoredObjectsForAnimation[i].SetAlpha(0f);
        }

        if (fadeBackground)
        {
            StartCoroutine(AlphaFadeBackgroundImage(MaxBackgroundImageAlpha, 0f, BackgroundImageAlphaLength, true));
        }
    }

    public void FadeOut(bool fadeBackground = true)
    {
        if (fadeBackground)
        {
            StartCoroutine(AlphaFadeBackgroundImage(MaxBackgroundImageAlpha, 0f, BackgroundImageAlphaLength));
        }

        // Both coroutines run side by side. When RootFadeScreen is this component's own object,
        // deactivating it at the end of the fade-out makes Unity stop a background fade that
        // outlasts FadeOutLength.
        StartCoroutine(MakeFadeOut());
    }

    public void HideImmediately()
    {
        // Relies on the RootFadeScreen stored by an earlier PrepareToFadeIn; alphas and running
        // coroutines are left as they are.
        RootFadeScreen.SetActive(false);

        if (BackgroundImage != null)
        {
            BackgroundImage.gameObject.SetActive(false);
        }
    }

    IEnumerator MakeFadeOut()
    {
        IsFadingFromNormalToSmall = true;

        // One frame is skipped before the start time is taken, so the interval is counted from the
        // next frame.
        yield return null;

        float timeStarted = Time.unscaledTime;
        float timeLength = FadeOutLength;
        // GetValue receives the start time and length, so each frame derives its position from the
        // clock. For example, with FadeOutLength 0.5 the loop runs until 0.5 s of unscaled time
        // have passed; with 0 it is skipped.
        while (Time.unscaledTime - timeStarted < timeLength)
        {
            float valueToReach = Interpolations.GetValue(1f, 0f, FadeOutInterpolation, timeStarted, timeLength);

            for (int i = 0; i < StoredObjectsForAnimation.Count; i++)
            {
                StoredObjectsForAnimation[i].SetAlpha(valueToReach);
            }

            float scale = Interpolations.GetValue(1f, FadeOutToScale, FadeOutInterpolation, timeStarted, timeLength);
            RootFadeScreen.transform.localScale = new Vector3(scale, scale, 1f);

            yield return null;
        }


        // We just need to make sure everythin is set to not visible

        for (int i = 0; i < StoredObjectsForAnimation.Count; i++)
        {
            // The last loop frame can stop short of the end values, so alpha 0 and FadeOutToScale
            // are forced here before the root is deactivated.
            StoredObjectsForAnimation[i].SetAlpha(0f);
        }

        RootFadeScreen.transform.localScale = new Vector3(FadeOutToScale, FadeOutToScale, 1f);


        IsFadingFromNormalToSmall = false;


        RootFadeScreen.SetActive(false);
    }

    public void FadeIn(bool fadeBackground = true)
    {
        // The root is activated and each graphic set to alpha 0 at FadeInFromScale before the
        // coroutine starts, so nothing shows at full opacity during the frame MakeFadeIn skips.
        RootFadeScreen.SetActive(true);


        // We just need to make sure everythin is set to not visible

        for (int i = 0; i < StoredObjectsForAnimation.Count; i++)
        {
            StoredObjectsForAnimation[i].SetAlpha(0f);
        }

        RootFadeScreen.transform.localScale = new Vector3(FadeInFromScale, FadeInFromScale, 1f);


        if (fadeBackground)
        {
            StartCoroutine(AlphaFadeBackgroundImage(0f, MaxBackgroundImageAlpha, BackgroundImageAlphaLength));
        }

        StartCoroutine(MakeFadeIn());
    }

    IEnumerator MakeFadeIn()
    {
        IsFadingFromNormalToSmall = true;

        yield return null;

        float timeStarted = Time.unscaledTime;
        float timeLength = FadeInLength;
        while (Time.unscaledTime - timeStarted < timeLength)
        {
            // The factor runs from 0 to 1, so each graphic climbs to its own captured alpha rather
            // than to full opacity.
            float valueToReach = Interpolations.GetValue(0f, 1f, FadeInInterpolation, timeStarted, timeLength);

            for (int i = 0; i < StoredObjectsForAnimation.Count; i++)
            {
                StoredObjectsForAnimation[i].SetAlpha(valueToReach);
            }

            float scale = Interpolations.GetValue(FadeInFromScale, 1f, FadeInInterpolation, timeStarted, timeLength);
            RootFadeScreen.transform.localScale = new Vector3(scale, scale, 1f);

            yield return null;
        }


        // We just need to make sure everythin is fully visible

        for (int i = 0; i < StoredObjectsForAnimation.Count; i++)
        {
            // After the last frame, which may stop short, the factor is set to 1 to restore the
            // captured alphas and the scale to 1.
            StoredObjectsForAnimation[i].SetAlpha(1f);
        }

        RootFadeScreen.transform.localScale = new Vector3(1f, 1f, 1f);


        IsFadingFromNormalToSmall = false;
    }

    /// <summary>
    /// The timer runs even without a BackgroundImage, so with alsoDisableFader the reset waits the
    /// full timeLength. Interpolation here is always linear.
    /// </summary>
    IEnumerator AlphaFadeBackgroundImage(float from, float to, float timeLength, bool alsoDisableFader = false)
    {
        if (BackgroundImage != null)
        {
            BackgroundImage.gameObject.SetActive(true);
            // The start alpha is applied at once so the image does not show its previous value for
            // a frame.
            BackgroundImage.color = new Color(BackgroundImage.color.r, BackgroundImage.color.g, BackgroundImage.color.b, from);
        }


        float timeStarted = Time.unscaledTime;
        while (Time.unscaledTime - timeStarted < timeLength)
        {
            float valueToReach = Interpolations.GetValue(from, to, InterpolationTypeId.Linear, timeStarted, timeLength);

            if (BackgroundImage != null)
            {
                BackgroundImage.color = new Color(BackgroundImage.color.r, BackgroundImage.color.g, BackgroundImage.color.b, valueToReach);
            }

            yield return null;
        }


        // We just need to make sure the final alpha is reached

        if (BackgroundImage != null)
        {
            BackgroundImage.color = new Color(BackgroundImage.color.r, BackgroundImage.color.g, BackgroundImage.color.b, to);
        }


        // Final cleaning
        if (to == 0f)
        {
            // Only fades that end at 0 hide the image; a fade-in leaves it active at
            // MaxBackgroundImageAlpha.
            if (BackgroundImage != null)
            {
                BackgroundImage.gameObject.SetActive(false);
            }

            if (alsoDisableFader)
            {
                IsFadingFromNormalToSmall = false;

                if (BackgroundImage != null)
                {
                    RootFadeScreen.SetActive(false);
                }
            }
        }
    }
}
