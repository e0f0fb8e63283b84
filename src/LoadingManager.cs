/*
 * Shows and hides a full-screen image, either at once by switching its GameObject on or off, or
 * through a coroutine that changes the image's alpha over unscaled time. Show and Hide stop any
 * running fade before starting a new one. IsAnimating stays true from that start until the
 * coroutine ends, so IsVisible reports the screen as visible during fade-ins and fade-outs alike.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LoadingManager : SingletonMonoBehaviour<LoadingManager>
{
	public RawImage FadeScreen;
	public float FadeInLength = 0.5f;
	public float FadeOutLength = 0.5f;
	public InterpolationTypeId FadeInInterpolation;
	public InterpolationTypeId FadeOutInterpolation;
	public bool IsAnimating { get; private set; }

	public void Show(bool immediate)
	{
		if (immediate)
		{
			FadeScreen.gameObject.SetActive(true);
			return;
		}

		// A new fade replaces the one still running, so the later call sets the end state.
		StopAllCoroutines();
		IsAnimating = true;
		StartCoroutine(AlphaFadeBackgroundImage(0, 1, FadeInLength, FadeInInterpolation));
	}

	public void Hide(bool immediate = false)
	{
		if (immediate)
		{
			FadeScreen.gameObject.SetActive(false);
			return;
		}

		StopAllCoroutines();
		IsAnimating = true;
		StartCoroutine(AlphaFadeBackgroundImage(1, 0, FadeOutLength, FadeOutInterpolation));
	}

	public bool IsVisible()
	{
		if (IsAnimating)
		{
			return true;
		}

		if (FadeScreen.gameObject.activeSelf)
		{
			return true;
		}

		return false;
	}

	private IEnumerator AlphaFadeBackgroundImage(float from, float to, float timeLength, InterpolationTypeId id)
	{
		FadeScreen.gameObject.SetActive(true);
		FadeScreen.color = new Color(FadeScreen.color.r, FadeScreen.color.g, FadeScreen.color.b, from);
		// Unscaled time keeps the fade moving while the time scale is zero, for example during a
		// pause.
		var timeStarted = Time.unscaledTime;
		while (Time.unscaledTime - timeStarted < timeLength)
		{
			var alpha = Interpolations.GetValue(from, to, id, timeStarted, timeLength);
			FadeScreen.color = new Color(FadeScreen.color.r, FadeScreen.color.g, FadeScreen.color.b, alpha);

			yield return null;
		}

		// Sets the alpha to the target exactly, since the last loop frame can stop short of it.
		FadeScreen.color = new Color(FadeScreen.color.r, FadeScreen.color.g, FadeScreen.color.b, to);
		// Only a fade to zero deactivates the object, so once IsAnimating clears, IsVisible falls
		// back to activeSelf.
		if (to == 0)
		{
			FadeScreen.gameObject.SetActive(false);
		}

		IsAnimating = false;
	}
}
