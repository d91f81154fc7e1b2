// Stand-in for UnityEngine (not the real library): Transform and RectTransform, a real hierarchy with world values through the parents.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform hostParent;
        internal List<Transform> hostChildren = new List<Transform>();
        private Vector3 lp = Vector3.zero, ls = Vector3.one;
        private Quaternion lr = Quaternion.identity;

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = Quaternion.Normalize(value); }
        public Vector3 localScale { get => ls; set => ls = value; }

        public Transform parent { get => hostParent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.hostParent != null) t = t.hostParent; return t; } }
        public int childCount => hostChildren.Count;
        /// <summary>
        /// An out-of-range index throws the list's ArgumentOutOfRangeException here, where Unity
        /// throws a UnityException saying the transform child is out of bounds.
        /// </summary>
        public Transform GetChild(int index) => hostChildren[index];
        public IEnumerator GetEnumerator() => hostChildren.ToArray().GetEnumerator();

        public Vector3 position
        {
            get => hostParent == null ? lp : hostParent.TransformPoint(lp);
            set => localPosition = hostParent == null ? value : hostParent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => hostParent == null ? lr : hostParent.rotation * lr;
            set => localRotation = hostParent == null ? value : Quaternion.Inverse(hostParent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        /// <summary>
        /// This multiplies local scales axis by axis up the chain and ignores rotation. Unity reads
        /// lossy scale from the world matrix, so the two differ for a rotated child of a
        /// non-uniformly scaled parent: a child turned 90° about z under a parent scaled (2, 1, 1)
        /// gives (2, 1, 1) here and about (1, 2, 1) in Unity.
        /// </summary>
        public Vector3 lossyScale => hostParent == null ? ls : Vector3.Scale(hostParent.lossyScale, ls);

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

        public Vector3 TransformPoint(Vector3 p)
        {
            for (var t = this; t != null; t = t.hostParent) p = t.lr * Vector3.Scale(t.ls, p) + t.lp;
            return p;
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (hostParent != null) p = hostParent.InverseTransformPoint(p);
            p = Quaternion.Inverse(lr) * (p - lp);
            return new Vector3(Div(p.x, ls.x), Div(p.y, ls.y), Div(p.z, ls.z));
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        private static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { rotation = r; position = p; }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == hostParent) return;
            if (root.gameObject != null && root.gameObject.hostBundleAsset)
            {
                Debug.LogError("Setting the parent of a transform which resides in a Prefab Asset is disabled to prevent data corruption (GameObject: '" + name + "').");
                return;
            }
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            HostDetach();
            if (p != null)
            {
                hostParent = p;
                p.hostChildren.Add(this);
            }
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                var ps = hostParent != null ? hostParent.lossyScale : Vector3.one;
                localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            if (gameObject != null) HostFrame.RefreshTree(gameObject);
        }

        internal void HostDetach()
        {
            hostParent?.hostChildren.Remove(this);
            hostParent = null;
        }

        // Used when a RectTransform replaces a plain Transform on the same object.
        internal void HostTakeOver(Transform old)
        {
            hostGameObject = old.hostGameObject;
            hostParent = old.hostParent;
            hostChildren = old.hostChildren;
            lp = old.lp; lr = old.lr; ls = old.ls;
            if (hostParent != null) hostParent.hostChildren[hostParent.hostChildren.IndexOf(old)] = this;
            foreach (var c in hostChildren) c.hostParent = this;
            old.hostDestroyed = true;
        }

        // Path of direct-child names separated by '/'.
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (var c in t.hostChildren) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition, sizeDelta = new Vector2(100f, 100f), pivot = new Vector2(0.5f, 0.5f);

        // The size follows the parent's rect through the anchors (no canvas layout beyond that).
        public Rect rect
        {
            get
            {
                var pr = (parent as RectTransform)?.rect ?? new Rect(0f, 0f, Screen.width, Screen.height);
                var size = Vector2.Scale(pr.size, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-Vector2.Scale(size, pivot), size);
            }
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }
    }
}
