/*
 * Static helpers for an arena game: random positions and angles checked against the
 * GeometrySurvivor_Border singleton's size, coroutines and setters that blend renderer base and
 * emission colors through Interpolations, a camera visibility test, enemy spawning registered with
 * WaveSpawner, DOTween UI fades, and small string, mask and debug utilities. Arena checks treat
 * the arena as centred on the origin in the XZ plane, comparing absolute x and z against half the
 * border's Width and Height. The color coroutines must be started with StartCoroutine; they
 * advance one frame per yield and pass their own elapsed time into Interpolations with a start
 * time of 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

public static class Helpers {
  /// <summary>
  /// Flipped on every GetRandomAntidiametricAngleBetween call and shared by all callers, so
  /// consecutive calls alternate between the drawn angle and that angle plus 180.
  /// </summary>
  private static bool _isAntidiametricAngle = false;

  public static int GetRandomAntidiametricAngleBetween(int upperLimit, int lowerLimit) {
    // The upper limit comes first in the parameters but second here; the int overload excludes it,
    // so (90, 0) draws 0..89, e.g. 30 on one call and then something like 50 + 180 = 230 on the
    // next.
    int randomAngle = UnityEngine.Random.Range(lowerLimit, upperLimit);
    if (_isAntidiametricAngle) {
      randomAngle += 180;
    }

    _isAntidiametricAngle = !_isAntidiametricAngle;
    return randomAngle;
  }

  public static Vector3 GetRandomPosInsideArenaAroundPos(Vector3 pos, float radius, float acceptableDistanceFromBoarders) {
    Vector3 randomPos = Vector3.zero;

    var counter = 0;
    do {
      // Each try lies exactly radius away from pos, on a circle rather than inside a disc, and is
      // retried until IsCloseToBoarder is false.
      randomPos = Quaternion.AngleAxis(UnityEngine.Random.value * 360, Vector3.up) * Vector3.right * radius + pos;
      counter++;
      // After 1000 rejected tries it falls back to a point on the positive x axis 0..15 units from
      // the origin, which is not tested against the border.
      if (counter > 1000) {
        randomPos = Vector3.right * UnityEngine.Random.value * 15f;
        Debug.Log("CAUTION! COUNTER LIMIT REACHED");
        break;
      }
    } while (IsCloseToBoarder(randomPos, acceptableDistanceFromBoarders));

    return randomPos;
  }


  public static bool IsCloseToBoarder(Vector3 pos, float acceptableDistanceFromBoarder) {
    // The margin shrinks the half-size: Width 40 with margin 5 gives a limit of 15, so x = 16
    // counts as close while x = 15 does not.
    float width = SingletonMonoBehaviour<GeometrySurvivor_Border>.Instance.Width / 2 - acceptableDistanceFromBoarder;
    float height = SingletonMonoBehaviour<GeometrySurvivor_Border>.Instance.Height / 2 - acceptableDistanceFromBoarder;

    if (Mathf.Abs(pos.x) > width || Mathf.Abs(pos.z) > height) {
      return true;
    }

    return false;
  }

  public static T StringToEnum<T>(string value) {
    // The final true makes the match case-insensitive; a name matching no member of T makes
    // Enum.Parse throw.
    return (T)System.Enum.Parse(typeof(T), value, true);
  }

  public static bool IsOutsideArena(Vector3 pos) {
    // Same test as IsCloseToBoarder with no margin; a point exactly on the edge counts as inside.
    if (Mathf.Abs(pos.x) > SingletonMonoBehaviour<GeometrySurvivor_Border>.Instance.Width / 2 ||
        Mathf.Abs(pos.z) > SingletonMonoBehaviour<GeometrySurvivor_Border>.Instance.Height / 2) {
      return true;
    }

    return false;
  }


  /// <summary>
  /// Reading Renderer.material gives this renderer its own material instance. A duration of 0 or
  /// less skips the loop and calls OnEnd at once.
  /// </summary>
  public static IEnumerator ChangingColor(Renderer rendRef, Color endValue, float duration, Action OnEnd = null) {
    float timePassed = 0;
    Color startValue = rendRef.material.color;

    while (timePassed < duration) {
      Color customValue = Interpolations.GetValue(startValue, endValue, InterpolationTypeId.Linear, 0, duration, timePassed);
      // Base and emission get the same interpolated value, so emission ends up at endValue too.
      SetColor(rendRef, customValue, customValue);

      yield return null;
      timePassed += Time.deltaTime;
    }

    if (OnEnd != null) {
      OnEnd();
    }
  }

  public static IEnumerator ChangingColor(Renderer[] rendererRefs, Color endValue, float duration, Action OnEnd = null) {
    float timePassed = 0;
    // Only the first renderer supplies the start color, so an empty array throws here; every
    // renderer then receives the same blended color.
    Color startValue = rendererRefs[0].material.color;

    while (timePassed < duration) {
      Color customValue = Interpolations.GetValue(startValue, endValue, InterpolationTypeId.Linear, 0, duration, timePassed);
      SetColor(rendererRefs, customValue, customValue);

      yield return null;
      timePassed += Time.deltaTime;
    }

    if (OnEnd != null) {
      OnEnd();
    }
  }

  public static IEnumerator ChangingColor(Renderer[] rendererRefs, Color endValue, Color endEmissiveValue, float duration, Action OnEnd = null) {
    float timePassed = 0;
    Color startValue = rendererRefs[0].material.color;
    // Emission starts from the first renderer's _EmissionColor and is blended toward its own
    // target alongside the base color.
    Color startEmissiveValue = rendererRefs[0].material.GetColor("_EmissionColor");

    while (timePassed < duration) {
      Color customValue = Interpolations.GetValue(startValue, endValue, InterpolationTypeId.Linear, 0, duration, timePassed);
      Color customEmissiveValue = Interpolations.GetValue(startEmissiveValue, endEmissiveValue, InterpolationTypeId.Linear, 0, duration, timePassed);

      SetColor(rendererRefs, customValue, customEmissiveValue);

      yield return null;
      timePassed += Time.deltaTime;
    }

    if (OnEnd != null) {
      OnEnd();
    }
  }

  public static IEnumerator ChangingColor(Renderer rendererRef, Color endValue, Color endEmissiveValue, float duration, Action OnEnd = null) {
    float timePassed = 0;
    // Single-renderer form of the overload above, blending base color and _EmissionColor toward
    // separate targets.
    Color startValue = rendererRef.material.color;
    Color startEmissiveValue = rendererRef.material.GetColor("_EmissionColor");

    while (timePassed < duration) {
      Color customValue = Interpolations.GetValue(startValue, endValue, InterpolationTypeId.Linear, 0, duration, timePassed);
      Color customEmissiveValue = Interpolations.GetValue(startEmissiveValue, endEmissiveValue, InterpolationTypeId.Linear, 0, duration, timePassed);

      SetColor(rendererRef, customValue, customEmissiveValue);

      yield return null;
      timePassed += Time.deltaTime;
    }

    if (OnEnd != null) {
      OnEnd();
    }
  }


  /// <summary>
  /// Writes the main color and the _EmissionColor property on the renderer's own material instance.
  /// </summary>
  public static void SetColor(Renderer rendRef, Color color, Color emissiveColor) {
    rendRef.material.color = color;
    rendRef.material.SetColor("_EmissionColor", emissiveColor);
  }

  public static void SetColor(Renderer[] rendererRefs, Color color, Color emissiveColor) {
    foreach (var rend in rendererRefs) {
      rend.material.color = color;
      rend.material.SetColor("_EmissionColor", emissiveColor);
    }
  }

  public static bool IsVisible(Vector3 pos) {
    Vector3 viewportPoint = SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef.WorldToViewportPoint(pos);

    // Bounds are exclusive and z must be positive, so the point must sit in front of the camera;
    // viewport (0.5, 1.0, 10) lies on the top edge and is not visible.
    return viewportPoint.x > 0f && viewportPoint.x < 1f && viewportPoint.y > 0f && viewportPoint.y < 1f && viewportPoint.z > 0f;
  }

  public static GameObject SpawnEnemyAtPos(GameObject ShipOwnerPrefab, GameObject subShipPrefab, Vector3 spawnPos) {
    GameObject shipOwner = UnityEngine.Object.Instantiate(ShipOwnerPrefab, spawnPos, Quaternion.identity);
    // The position given to Instantiate with a parent is in world space, so the child would start
    // at world origin; the next line moves it onto the owner.
    var subShip = UnityEngine.Object.Instantiate(subShipPrefab, Vector3.zero, Quaternion.identity, shipOwner.transform);
    subShip.transform.localPosition = Vector3.zero;

    // The ship joins AliveEnemyShips before its color and spawn time are set, so the list holds it
    // from this point.
    SingletonMonoBehaviour<WaveSpawner>.Instance.AliveEnemyShips.Add(shipOwner.GetComponent<EnemyShip>());
    subShip.GetComponent<GeometrySurvivor_Subship>().ApplyColorOnMeshes();

    var enemyShip = shipOwner.GetComponent<EnemyShip>();
    enemyShip.TimeSpawned = Time.fixedTime;
    shipOwner.GetComponent<GridColorEffectManager>().Data.Color = subShip.GetComponent<GeometrySurvivor_Subship>().PrimaryShipColor;

    // Setting transform.parent keeps the world position, so the owner stays at spawnPos under
    // EnemyHolder.
    shipOwner.transform.parent = SingletonMonoBehaviour<WaveSpawner>.Instance.EnemyHolder;

    return shipOwner;
  }

  public static void FadeUIImages(Image[] images, float targetValue, float duration, float startingAlpha) {
    foreach (var img in images) {
      // Alpha is reset on every image, but only images whose own GameObject is active get a
      // DOTween fade; inactive ones keep startingAlpha.
      img.color = new Color(img.color.r, img.color.g, img.color.b, startingAlpha);

      if (img.gameObject.activeSelf) {
        img.DOFade(targetValue, duration);
      }
    }
  }

  public static void SetTransparencyImages(Image[] images, float alpha) {
    foreach (var img in images) {
      img.color = new Color(img.color.r, img.color.g, img.color.b, alpha);
    }
  }

  public static void SetTransparencyTexts(TMPro.TMP_Text[] texts, float alpha) {
    foreach (var text in texts) {
      text.alpha = alpha;
    }
  }

  public static void FadeUITexts(TMPro.TMP_Text[] texts, float targetValue, float duration, float startingAlpha) {
    foreach (var text in texts) {
      // Same pattern as FadeUIImages: every text gets startingAlpha, only active ones are tweened.
      text.alpha = startingAlpha;

      if (text.gameObject.activeSelf) {
        text.DOFade(targetValue, duration);
      }
    }
  }

  public static string AddSpaceAfterCapitalLetter(string words) {
    string newText = string.Empty;
    // Reading words[0] makes an empty string throw. Each capital after the first gets a space,
    // e.g. "FireRateBonus" becomes "Fire Rate Bonus" and "HPBar" becomes "H P Bar".
    newText += words[0];

    for (int i = 1; i < words.Length; i++) {
      if (Char.IsUpper(words[i])) {
        newText += " ";
      }
      newText += words[i];
    }
    return newText;
  }


  public static void CheckPerformance(Action method) {
    var before = Time.realtimeSinceStartup;

    method();

    // Logs real elapsed seconds with seven decimals under a fixed label, whatever method was
    // passed.
    Debug.Log("Time for MyExpensiveFunction: " + (Time.realtimeSinceStartup - before).ToString("f7"));
  }

  public static bool IsLayerInMask(LayerMask mask, int layer) {
    // Tests one bit: layer 3 checks 1 << 3 = 8 against the mask value.
    return (mask.value & (1 << layer)) != 0;
  }

  public static Unity.Mathematics.Random CreateRandomECS() {
    // Environment.TickCount changes about once per millisecond, so calls within one tick get the
    // same seed and the same sequence; a negative tick count wraps to a large uint.
    uint seed = (uint)Environment.TickCount;
    return new Unity.Mathematics.Random(seed);
  }

  public static void PrintListItems_Debug<T>(List<T> list, string title) {
    Debug.Log("--------------" + title);
    foreach (var l in list) {
      Debug.Log(l);
    }

    Debug.Log("--------------END--> count: " + list.Count);
  }

  public static float AdjustDecimals(float value, int numberOfDecimals = 1) {
    //formula: Round(value * Pow(10, numberOfDecimals)) / Pow(10, numberOfDecimals)
    return Mathf.Round(value * Mathf.Pow(10, numberOfDecimals)) / Mathf.Pow(10, numberOfDecimals);
  }
}
