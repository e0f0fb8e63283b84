/*
 * Loops a label through one, two and three dots and blank, holding each for WaitTime (0.1 s by
 * default), from a coroutine started once in Awake.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class DotsAnimation: MonoBehaviour
{
	public float WaitTime = 3f / 30f;

	public TextMeshProUGUI TextRef;
	
	private void Awake()
	{
		StartCoroutine(Animation());
	}

	/// <summary>
	/// One full cycle spans four waits, 0.4 s with the default.
	/// </summary>
	private IEnumerator Animation()
	{
		while (true)
		{
			TextRef.text = ".";
			yield return new WaitForSeconds(WaitTime);
			TextRef.text = "..";
			yield return new WaitForSeconds(WaitTime);
			TextRef.text = "...";
			yield return new WaitForSeconds(WaitTime);
			TextRef.text = "";
			yield return new WaitForSeconds(WaitTime);
		}
	}
}
