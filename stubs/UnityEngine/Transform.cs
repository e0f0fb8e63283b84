// Stand-in for UnityEngine (Unity engine core): Transform hierarchy, RectTransform, Space.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component
    {
        internal Vector3 _lp;
        internal Quaternion _lr = Quaternion.identity;
        internal Vector3 _ls = Vector3.one;
        [NonSerialized] internal Transform _parent;
        [NonSerialized] internal readonly List<Transform> _children = new List<Transform>();

        internal Transform() { }

        // Hierarchy
        public Transform parent { get => _parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t._parent != null) t = t._parent; return t; } }
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == _parent) return;
            for (var a = p; a != null; a = a._parent)
                if (a == this) { Debug.LogError("SetParent: a transform can't become its own descendant"); return; }
            Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
            _parent?._children.Remove(this);
            _parent = p;
            p?._children.Add(this);
            if (worldPositionStays)
            {
                _lr = p == null ? wr : Quaternion.Inverse(p.rotation) * wr;
                _lp = p == null ? wp : p.InverseTransformPoint(wp);
                _ls = p == null ? ws : Div(ws, p.lossyScale);
            }
            if (p != null) Rt.SetSceneAndAsset(_go, p._go._scene, p._go._asset);
            Rt.Reconcile(_go);
        }

        // Local pose
        public Vector3 localPosition { get => _lp; set => _lp = value; }
        public Quaternion localRotation { get => _lr; set => _lr = value; }
        public Vector3 localScale { get => _ls; set => _ls = value; }
        public Vector3 localEulerAngles { get => _lr.eulerAngles; set => _lr = Quaternion.Euler(value); }

        // World pose (composed up the parent chain; scale applied per axis)
        public Vector3 position
        {
            get => _parent == null ? _lp : _parent.TransformPoint(_lp);
            set => _lp = _parent == null ? value : _parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get { var r = _lr; for (var t = _parent; t != null; t = t._parent) r = t._lr * r; return r; }
            set => _lr = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 lossyScale
        {
            get { var s = _ls; for (var t = _parent; t != null; t = t._parent) s = Vector3.Scale(t._ls, s); return s; }
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.rotation = rotation; this.position = position; }

        public Vector3 TransformPoint(Vector3 p)
        {
            for (var t = this; t != null; t = t._parent) p = t._lr * Vector3.Scale(t._ls, p) + t._lp;
            return p;
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (_parent != null) p = _parent.InverseTransformPoint(p);
            return Div(Quaternion.Inverse(_lr) * (p - _lp), _ls);
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        // Motion
        public void Translate(Vector3 translation) => Translate(translation, Space.Self);
        public void Translate(Vector3 translation, Space relativeTo) =>
            position += relativeTo == Space.World ? translation : TransformDirection(translation);
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z), Space.Self);
        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
        public void Rotate(Vector3 eulers, Space relativeTo) => Turn(Quaternion.Euler(eulers), relativeTo);
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z), Space.Self);
        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
        public void Rotate(Vector3 axis, float angle, Space relativeTo) => Turn(Quaternion.AngleAxis(angle, axis), relativeTo);
        void Turn(Quaternion q, Space s)
        {
            if (s == Space.Self) _lr = _lr * q;
            else rotation = q * rotation;
        }
        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var d = worldPosition - position;
            if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, worldUp);
        }

        static Vector3 Div(Vector3 a, Vector3 b) =>
            new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
    }

    /// <summary>A UI transform. Anchors are collapsed to one point with the pivot in the middle, so
    /// anchoredPosition is localPosition's x/y and rect is sizeDelta centred on the pivot.</summary>
    public sealed class RectTransform : Transform
    {
        internal Vector2 _size = new Vector2(100f, 100f);
        internal Vector2 _anchorMin = new Vector2(0.5f, 0.5f), _anchorMax = new Vector2(0.5f, 0.5f), _pivot = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// This always reads and writes localPosition's x and y, whatever anchors or pivot are set,
        /// unlike Unity, where it is measured from the anchor reference point.
        /// </summary>
        public Vector2 anchoredPosition { get => new Vector2(_lp.x, _lp.y); set => _lp = new Vector3(value.x, value.y, _lp.z); }
        public Vector2 sizeDelta { get => _size; set => _size = value; }
        public Vector2 anchorMin { get => _anchorMin; set => _anchorMin = value; }
        public Vector2 anchorMax { get => _anchorMax; set => _anchorMax = value; }
        public Vector2 pivot { get => _pivot; set => _pivot = value; }
        /// <summary>
        /// The rect is sizeDelta alone, whatever anchorMin and anchorMax hold. In Unity, anchors
        /// set apart add a share of the parent's size. With the default pivot (0.5, 0.5) and size
        /// 100 x 100, this gives (-50, -50, 100, 100).
        /// </summary>
        public Rect rect => new Rect(-_pivot.x * _size.x, -_pivot.y * _size.y, _size.x, _size.y);
    }
}
