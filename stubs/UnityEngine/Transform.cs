// Stand-in of the Unity engine: Transform and RectTransform (position, rotation and scale in a hierarchy; no layout).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        [NonSerialized] Transform m_parent;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 p = position;
            Quaternion r = rotation;
            if (!(m_parent is null)) m_parent.children.Remove(this);
            m_parent = parent;
            if (!(parent is null)) parent.children.Add(this);
            if (worldPositionStays)
            {
                position = p;
                rotation = r;
            }
        }

        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        Vector3 lossyScale { get { return m_parent is null ? localScale : Vector3.Scale(m_parent.lossyScale, localScale); } }

        public Quaternion rotation
        {
            get { return m_parent is null ? localRotation : m_parent.rotation * localRotation; }
            set { localRotation = m_parent is null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 position
        {
            get { return m_parent is null ? localPosition : m_parent.TransformPoint(localPosition); }
            set { localPosition = m_parent is null ? value : m_parent.InverseTransformPoint(value); }
        }

        /// <summary>
        /// Read-only in this stub, unlike Unity, where localEulerAngles can also be set.
        /// </summary>
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } }

        public Vector3 up { get { return rotation * new Vector3(0, 1, 0); } }

        Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }

        Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale, v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }

        public void Translate(Vector3 translation) { position = position + rotation * translation; }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;

        public Vector2 anchoredPosition
        {
            // Anchors and pivot are ignored here, so this is just localPosition; in Unity,
            // anchoredPosition is measured from the anchor reference point.
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
    }
}
