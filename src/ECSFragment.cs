/*
 * Authoring component whose fragment data is copied onto an entity during baking.
 */
using UnityEngine;

public class ECSFragment : MonoBehaviour
{
    public ECSECSFragmentComponentData Data;   
}
