// Stand-in for UnityEngine's Transform and RectTransform: hierarchy, local/world TRS, rect layout values.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentTr;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos, localScl = Vector3.one;
        Quaternion localRot = Quaternion.identity;

        internal Transform() { }
        internal virtual void CopyTransform(Transform o) { localPos = o.localPos; localRot = o.localRot; localScl = o.localScl; }

        public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
        public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
        public Vector3 localScale { get { return localScl; } set { localScl = value; } }
        public Vector3 localEulerAngles { get { return localRot.eulerAngles; } set { localRot = Quaternion.Euler(value); } }
        public Vector3 position
        {
            get { return (object)parentTr == null ? localPos : parentTr.TransformPoint(localPos); }
            set { localPos = (object)parentTr == null ? value : parentTr.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return (object)parentTr == null ? localRot : parentTr.rotation * localRot; }
            set { localRot = (object)parentTr == null ? value : Quaternion.Inverse(parentTr.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale { get { return (object)parentTr == null ? localScl : Vector3.Scale(parentTr.lossyScale, localScl); } }

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = localRot * Vector3.Scale(localScl, p) + localPos;
            return (object)parentTr == null ? v : parentTr.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if ((object)parentTr != null) p = parentTr.InverseTransformPoint(p);
            var v = Quaternion.Inverse(localRot) * (p - localPos);
            return new Vector3(Div(v.x, localScl.x), Div(v.y, localScl.y), Div(v.z, localScl.z));
        }
        static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        public void Rotate(Vector3 eulers) { localRot = localRot * Quaternion.Euler(eulers); }

        public Transform parent { get { return parentTr; } set { SetParent(value, true); } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if ((object)p == parentTr) return;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            int scene = go.scene.handle;
            if ((object)parentTr != null) parentTr.children.Remove(this);
            parentTr = p;
            if ((object)p != null) p.children.Add(this);
            else go.sceneHandle = scene;
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                var ps = (object)p == null ? Vector3.one : p.lossyScale;
                localScl = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            EngineHost.ActivationChanged(this);
        }
        public void DetachChildren() { foreach (var c in children.ToArray()) c.SetParent(null, true); }

        /// <summary>
        /// For a root object this stub reads the index from the host's root list, but
        /// SetSiblingIndex below does nothing for roots, while Unity reorders them.
        /// </summary>
        public int GetSiblingIndex() { return (object)parentTr == null ? EngineHost.RootIndex(go) : parentTr.children.IndexOf(this); }
        public void SetSiblingIndex(int index)
        {
            if ((object)parentTr == null) return;
            var l = parentTr.children;
            l.Remove(this);
            l.Insert(Mathf.Clamp(index, 0, l.Count), this);
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        /// <summary>
        /// Unlike Unity, which returns null when no child matches, each missing name on the path
        /// gets a new child GameObject, made as an asset if this object is one, so the call never
        /// returns null.
        /// </summary>
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform found = null;
                foreach (var c in t.children) if (!c.destroyed && c.go.name == part) { found = c; break; }
                if ((object)found == null)
                {
                    var g = new GameObject(part);
                    g.asset = t.go.asset;
                    g.tr.SetParent(t, false);
                    found = g.tr;
                }
                t = found;
            }
            return t;
        }

        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Edge { Right = 1, Top = 2, Bottom = 3 }

        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);

        internal RectTransform() { }
        internal override void CopyTransform(Transform o)
        {
            base.CopyTransform(o);
            var r = (RectTransform)o;
            sizeDelta = r.sizeDelta; pivot = r.pivot; anchorMin = r.anchorMin; anchorMax = r.anchorMax;
        }

        public Vector2 anchoredPosition
        {
            get { var p = localPosition; return new Vector2(p.x, p.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        Vector2 ParentSize()
        {
            var p = parentTr as RectTransform;
            return (object)p == null ? Vector2.zero : p.rect.size;
        }
        public Rect rect
        {
            get
            {
                var ps = ParentSize();
                float w = sizeDelta.x + (anchorMax.x - anchorMin.x) * ps.x, h = sizeDelta.y + (anchorMax.y - anchorMin.y) * ps.y;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            var ps = ParentSize();
            var d = sizeDelta;
            d[i] = size - ps[i] * (anchorMax[i] - anchorMin[i]);
            sizeDelta = d;
        }
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int i = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            float a = end ? 1f : 0f;
            anchorMin[i] = a;
            anchorMax[i] = a;
            var d = sizeDelta;
            d[i] = size;
            sizeDelta = d;
            var p = anchoredPosition;
            p[i] = end ? -inset - size * (1f - pivot[i]) : inset + size * pivot[i];
            anchoredPosition = p;
        }
    }
}
