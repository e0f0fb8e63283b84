/*
 * Shows a smoothed frame rate and frame time, plus optional extra text, in a label toggled with
 * F11; updates happen only while it is visible.
 */
using TMPro;
using UnityEngine;

public class DebugStats: SingletonMonoBehaviour<DebugStats>
{
	public TextMeshProUGUI StatsText;

	private float deltaTime = 0.0f;

	public string ExtraDebugText;
	
	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.F11))
		{
			StatsText.gameObject.SetActive(!StatsText.gameObject.activeSelf);
		}
		
		if (StatsText.gameObject.activeInHierarchy)
		{
			// Moves 10% toward each unscaled frame time, e.g. from 0 to 0.0016 after one 16 ms
			// frame.
			deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
			float ms = deltaTime * 1000.0f;
			float fps = 1.0f / deltaTime;
			StatsText.text = string.Format("{1:0.} fps {0:0.0} ms", ms, fps);
			if (!string.IsNullOrEmpty(ExtraDebugText))
			{
				StatsText.text += "\n";
				StatsText.text += ExtraDebugText;
			}
		}
	}
}
