using UnityEngine;

/// <summary>
/// Singleton instance. Makes derived class a singleton. MonoBehavior & covariance support.
/// </summary>
/// <typeparam name="T">Class to make a singleton</typeparam>
public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T> {
  /// <summary>
  /// Static per closed type T, so each derived class has its own single slot.
  /// </summary>
  static T _instance;

  /// <summary>
  /// An instance of the class, T.
  /// </summary>
  public static T Instance {
    get { return _instance; }
  }

  /// <summary>
  /// Assigns the instance on awake.
  /// </summary>
  protected virtual void Awake() {
    // The last object to Awake wins; an earlier instance is overwritten, not destroyed.
    _instance = (T)this;
  }

  /// <summary>
  /// Set the instance to null when the object is destroyed.
  /// </summary>
  protected virtual void OnDestroy() {
    // Any instance being destroyed clears the slot, even if it is not the one stored.
    _instance = null;
  }
}
