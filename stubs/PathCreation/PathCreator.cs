// Stand-in for Path Creator (PathCreation): a path component holding its vertex points; plain state.
using System;
using UnityEngine;

namespace PathCreation
{
    public class PathCreator : MonoBehaviour
    {
        public VertexPath path = new VertexPath();
    }

    [Serializable]
    public class VertexPath
    {
        /// <summary>The path's points, in the creator's local space.</summary>
        public Vector3[] localPoints = new Vector3[0];
    }
}
