/*
 * Collects per-instance matrices for each group every frame and draws them with GPU instancing,
 * one RenderMeshInstanced call per group. Start puts the two inspector groups into a list and
 * fills every color slot with a random opaque color. Each Update queues ten unit-scale matrices at
 * x = 0 to 9 into the first group only, then draws every group. Draw sets the count back to zero,
 * so matrices must be added again each frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class GPUInstancing : SingletonMonoBehaviour<GPUInstancing>
{
    [System.Serializable] public class GPUGroupData
    {
        public Mesh MeshRef;
        public Material MaterialRef;

        [System.NonSerialized] public int Count;
        /// <summary>
        /// Holds 1023 slots, the same length as the color array, so instance i is drawn with color
        /// i.
        /// </summary>
        [System.NonSerialized] private Matrix4x4[] MatrixPerInstance = new Matrix4x4[1023];
        [System.NonSerialized] public Vector4[] BaseColorPerInstance = new Vector4[1023];

        public void Clear()
        {
            Count = 0;
        }
        public void Add(ref Matrix4x4 matrix)
        {
            // At most 1023 instances, the array's length, are kept; extra adds are dropped without
            // error.
            if (Count < MatrixPerInstance.Length)
            {
                MatrixPerInstance[Count] = matrix;
                Count++;
            }
        }

        public void Draw()
        {
            if (Count > 0)
            {
                var rp = new RenderParams(MaterialRef);
                // A new property block is made for each draw and carries the whole color array as
                // _BaseColor, but only the first Count entries belong to drawn instances.
                rp.matProps = new MaterialPropertyBlock();
                rp.matProps.SetVectorArray("_BaseColor", BaseColorPerInstance);
                // Draws submesh 0 for the first Count matrices.
                Graphics.RenderMeshInstanced(rp, MeshRef, 0, MatrixPerInstance, Count);
                Count = 0;
            }
        }
    }

    public GPUGroupData Experience;
    public GPUGroupData Credit;

    List<GPUGroupData> Groups = new List<GPUGroupData>();
    // Start is called before the first frame update
    void Start()
    {
        Groups.Add(Experience);
        Groups.Add(Credit);
        
        for(int g = 0; g < Groups.Count; g++)
        {
            for(int v = 0; v < Groups[g].BaseColorPerInstance.Length; v++)
            {
                Groups[g].BaseColorPerInstance[v] = new Vector4(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), 1);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        for (int i = 0; i < 10; i++)
        {
            Matrix4x4 matrix = Matrix4x4.TRS(new Vector3(i, 0, 0), Quaternion.identity, Vector3.one);            

            Groups[0].Add(ref matrix);
        }

        for (int i = 0; i < Groups.Count; i++)
        {
            Groups[i].Draw();
        }
    }

    private void LateUpdate()
    {
        
    }
}
