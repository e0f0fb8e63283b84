/*
 * Fills a looping LineRenderer with resolution points on a circle of the given radius in the local
 * XZ plane, once at Start.
 */
using UnityEngine;

public class CircleLineRenderer : MonoBehaviour
{
    public LineRenderer circleRenderer;
    public int resolution = 100;
    public float radius = 1f;

    void Start()
    {
        DrawCircle();
    }

    void DrawCircle()
    {
        circleRenderer.loop = true;
        circleRenderer.positionCount = resolution;

        float angle = 0f;
        for (int i = 0; i < resolution; i++)
        {
            float x = radius * Mathf.Cos(angle);
            float z = radius * Mathf.Sin(angle);
            circleRenderer.SetPosition(i, new Vector3(x, 0f, z));
            // The points are evenly spaced; resolution 4 places them at 0, 90, 180 and 270
            // degrees.
            angle += 2f * Mathf.PI / resolution;
        }
    }
}
