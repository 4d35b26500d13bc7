// Stand-in for the Unity engine: Transform and RectTransform (hierarchy, local and world placement).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
    {
        internal Transform parent_;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 lp;
        Quaternion lr = Quaternion.identity;
        Vector3 ls = Vector3.one;

        internal Transform() { }

        internal void CopyLocal(Transform s)
        {
            lp = s.lp; lr = s.lr; ls = s.ls;
            if (this is RectTransform r && s is RectTransform o) { r.sizeDelta = o.sizeDelta; r.pivot = o.pivot; }
        }

        public Transform parent { get => parent_; set => SetParent(value); }
        public Transform root { get { var t = this; while (!(t.parent_ is null)) t = t.parent_; return t; } }
        public int childCount => children.Count;
        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException here, where Unity
        /// throws its own exception for a child index that is out of bounds.
        /// </summary>
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() { for (int i = 0; i < children.Count; i++) yield return children[i]; }

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => parent_ is null ? lp : parent_.localToWorldMatrix.MultiplyPoint3x4(lp);
            set => lp = parent_ is null ? value : parent_.worldToLocalMatrix.MultiplyPoint3x4(value);
        }
        public Quaternion rotation
        {
            get => parent_ is null ? lr : parent_.rotation * lr;
            set => lr = parent_ is null ? value : Quaternion.Inverse(parent_.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale
        {
            // This multiplies the local scales of the chain component by component and ignores
            // every rotation. Unity derives lossyScale from the world matrix instead, so a rotated
            // child under a non-uniformly scaled parent reports a different scale here. SetParent
            // with worldPositionStays rebuilds the local scale from this value.
            get { var s = parent_ is null ? Vector3.one : parent_.lossyScale; return new Vector3(s.x * ls.x, s.y * ls.y, s.z * ls.z); }
        }
        public Vector3 forward => rotation * Vector3.forward;

        // World matrix = parent's world matrix * local TRS.
        public Matrix4x4 localToWorldMatrix
        {
            get { var m = Matrix4x4.TRS(lp, lr, ls); return parent_ is null ? m : parent_.localToWorldMatrix * m; }
        }
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);

        public void Translate(Vector3 translation, Space relativeTo = Space.Self) =>
            position += relativeTo == Space.World ? translation : rotation * translation;
        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) lr = (lr * q).normalized;
            else rotation = (q * rotation).normalized;
        }
        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Rotate(new Vector3(x, y, z), relativeTo);

        // Path of child names separated by '/'; finds inactive children too.
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.children) if (c.go.name == part) { next = c; break; }
                if (next is null) return null;
                t = next;
            }
            return t;
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parent_)) return;
            for (var a = p; !(a is null); a = a.parent_) if (ReferenceEquals(a, this)) return;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            bool was = go.activeInHierarchy;
            if (parent_ is null) EngineLoop.roots.Remove(go); else parent_.children.Remove(this);
            parent_ = p;
            if (p is null) EngineLoop.roots.Add(go); else p.children.Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                var ps = p is null ? Vector3.one : p.lossyScale;
                ls = new Vector3(ps.x != 0 ? ws.x / ps.x : ls.x, ps.y != 0 ? ws.y / ps.y : ls.y, ps.z != 0 ? ws.z / ps.z : ls.z);
            }
            EngineLoop.ActivationChanged(go, was);
        }

        public void SetSiblingIndex(int index)
        {
            if (parent_ is null)
            {
                EngineLoop.roots.Remove(go);
                EngineLoop.roots.Insert(Math.Clamp(index, 0, EngineLoop.roots.Count), go);
            }
            else
            {
                parent_.children.Remove(this);
                parent_.children.Insert(Math.Clamp(index, 0, parent_.children.Count), this);
            }
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
    }

    // anchoredPosition is the local position's x, y; rect is sizeDelta around the pivot.
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        internal RectTransform() { }

        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
        public Vector3 anchoredPosition3D { get => localPosition; set => localPosition = value; }
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }
}
