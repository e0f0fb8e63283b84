/*
 * An empty ScriptableObject subclass adding no fields or behavior.
 */
using UnityEngine;


public class AdvancedScriptableObject : ScriptableObject {
}
