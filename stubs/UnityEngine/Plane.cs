// A stand-in for the Unity engine: Plane, computing for real.

namespace UnityEngine
{
    public struct Plane
    {
        private Vector3 m_Normal;
        private float m_Distance;

        public Vector3 normal { get { return m_Normal; } }
        public float distance { get { return m_Distance; } }

        // Signed: positive on the side the normal points to.
        public float GetDistanceToPoint(Vector3 inPt)
        {
            return Vector3.Dot(m_Normal, inPt) + m_Distance;
        }
    }
}
