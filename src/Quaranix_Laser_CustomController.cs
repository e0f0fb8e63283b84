/*
 * Draws a straight LineRenderer beam from this object forward for MaxLength, with no hit test. It
 * scales the main and noise textures by the beam's length so they tile instead of stretching.
 * OnEnable sets the endpoints at once, and Update keeps them following while UpdateSaver is false.
 */
using UnityEngine;

public class Quaranix_Laser_CustomController : MonoBehaviour
{
    public float MaxLength;
    public LineRenderer Laser;

    public float MainTextureLength = 1f;
    public float NoiseTextureLength = 1f;

    /// <summary>
    /// x and z hold the main and noise tiling along the beam, while y and w stay 1.
    /// </summary>
    Vector4 Length = new Vector4(1,1,1,1);

    bool LaserSaver;
    bool UpdateSaver;
    void OnEnable()
    {
        var ray = new Ray(this.transform.position, this.transform.forward);
        var hitPoint = ray.origin + ray.direction * MaxLength;
        Laser.SetPosition(0, this.transform.position);
        Laser.SetPosition(1, hitPoint);
    }
    void Update()
    {
        // These use the previous frame's values, so the first frame tiles at 1.
        Laser.material.SetTextureScale("_MainTex", new Vector2(Length[0], Length[1]));
        Laser.material.SetTextureScale("_Noise", new Vector2(Length[2], Length[3]));

        if (Laser != null && UpdateSaver == false)
        {
            var ray = new Ray(this.transform.position, this.transform.forward);
            var hitPoint = ray.origin + ray.direction * MaxLength;

            Laser.SetPosition(0, this.transform.position);
            Laser.SetPosition(1, hitPoint);

            // Tiling grows with length: MaxLength 10 and MainTextureLength 0.5 give 5.
            Length[0] = MainTextureLength * Vector3.Distance(this.transform.position, hitPoint);
            Length[2] = NoiseTextureLength * Vector3.Distance(this.transform.position, hitPoint);

            // LaserSaver makes this enable happen only once.
            if (Laser.enabled == false && LaserSaver == false)
            {
                LaserSaver = true;
                Laser.enabled = true;
            }
        }
    }
}
