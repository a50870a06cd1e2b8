// Stand-in for the Unity engine: SphereCollider (radius scaled by the largest axis of the scale, as Unity does). Written from how the game's scripts call it.
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;

        private Vector3 WorldCenter => transform.localToWorldMatrix.MultiplyPoint3x4(center);

        private float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return Mathf.Abs(radius) * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }

        internal override void BoundingSphere(out Vector3 c, out float r)
        {
            c = WorldCenter;
            r = WorldRadius;
        }

        public override Bounds bounds => new Bounds(WorldCenter, Vector3.one * (WorldRadius * 2f));

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 c = WorldCenter;
            float r = WorldRadius;
            Vector3 d = position - c;
            return d.sqrMagnitude <= r * r ? position : c + d.normalized * r;
        }

        internal override bool RaycastShape(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Vector3 c = WorldCenter;
            float r = WorldRadius;
            Vector3 m = origin - c;
            float cTerm = Vector3.Dot(m, m) - r * r;
            if (cTerm <= 0f)
            {
                return false;
            }
            float b = Vector3.Dot(m, direction);
            float disc = b * b - cTerm;
            if (b > 0f || disc < 0f)
            {
                return false;
            }
            float t = -b - Mathf.Sqrt(disc);
            if (t > maxDistance)
            {
                return false;
            }
            distance = t;
            normal = (origin + direction * t - c).normalized;
            return true;
        }

        internal override bool PenetrateSphere(Vector3 p, float radius, out Vector3 direction, out float depth)
        {
            Vector3 d = p - WorldCenter;
            float dist = d.magnitude;
            direction = dist > 1e-8f ? d / dist : Vector3.up;
            depth = radius + WorldRadius - dist;
            return depth >= 0f;
        }
    }
}
