/*
 * Sizes and places four border pieces around a Width by Height rectangle centred on this object,
 * and moves the background grid to the rectangle's lower-left corner. Adjust runs from the
 * inspector context menu or when called.
 */
using Unity.Mathematics;
using UnityEngine;

public class GeometrySurvivor_Border : SingletonMonoBehaviour<GeometrySurvivor_Border>
{
    [SerializeField] public Transform Left, Right, Top, Bottom;

    [SerializeField] public int Width = 100, Height = 100;

    [SerializeField] public GridSurvivors_BackgroundGrid GridRef;

    [ContextMenu("Adjust")]
    public void Adjust()
    {
        Top.localScale = new Vector3(Width, Top.localScale.y, Top.localScale.z);
        Bottom.localScale = new Vector3(Width, Bottom.localScale.y, Bottom.localScale.z);

        Left.localScale = new Vector3(Left.localScale.x, Height, Left.localScale.z);
        Right.localScale = new Vector3(Right.localScale.x, Height, Right.localScale.z);

        // These are integer divisions, so Height 101 gives 50 and odd sizes put the edges half a
        // unit toward the centre.
        Top.localPosition = new Vector3(0, 0, Height / 2);
        Bottom.localPosition = new Vector3(0, 0, -Height / 2);
        Left.localPosition = new Vector3(-Width / 2, 0, 0);
        Right.localPosition = new Vector3(Width / 2, 0, 0);

        GridRef.transform.position = new Vector3(-Width / 2, GridRef.transform.position.y, -Height / 2);
        GridRef.WorldSize = new float2(Width, Height);
    }
}
