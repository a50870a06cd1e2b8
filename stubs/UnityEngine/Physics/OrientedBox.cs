// Stand-in for the Unity engine: the oriented box that box, capsule and controller colliders test with. Written from how the game's scripts call it.
namespace UnityEngine
{
    // A world-space box: center, three unit axes and the half size along each.
    internal struct OrientedBox
    {
        public Vector3 center;
        public Vector3 axis0, axis1, axis2;
        public Vector3 half;

        // The local box (center, size) under a local-to-world matrix; scale goes into the half sizes.
        public static OrientedBox FromMatrix(Matrix4x4 m, Vector3 localCenter, Vector3 size)
        {
            OrientedBox box = new OrientedBox();
            box.center = m.MultiplyPoint3x4(localCenter);
            Vector3 h = Vector3.zero;
            box.axis0 = Axis(m.MultiplyVector(Vector3.right), Vector3.right, Mathf.Abs(size.x) * 0.5f, out h.x);
            box.axis1 = Axis(m.MultiplyVector(Vector3.up), Vector3.up, Mathf.Abs(size.y) * 0.5f, out h.y);
            box.axis2 = Axis(m.MultiplyVector(Vector3.forward), Vector3.forward, Mathf.Abs(size.z) * 0.5f, out h.z);
            box.half = h;
            return box;
        }

        private static Vector3 Axis(Vector3 scaled, Vector3 fallback, float localHalf, out float worldHalf)
        {
            float length = scaled.magnitude;
            worldHalf = localHalf * length;
            return length > 1e-8f ? scaled / length : fallback;
        }

        private Vector3 GetAxis(int i) => i == 0 ? axis0 : (i == 1 ? axis1 : axis2);

        public Bounds bounds
        {
            get
            {
                Vector3 e = Vector3.zero;
                for (int i = 0; i < 3; i++)
                {
                    Vector3 a = GetAxis(i);
                    e += new Vector3(Mathf.Abs(a.x), Mathf.Abs(a.y), Mathf.Abs(a.z)) * half[i];
                }
                return new Bounds(center, e * 2f);
            }
        }

        public Vector3 ClosestPoint(Vector3 p, out bool inside)
        {
            Vector3 d = p - center;
            Vector3 q = center;
            inside = true;
            for (int i = 0; i < 3; i++)
            {
                Vector3 a = GetAxis(i);
                float t = Vector3.Dot(d, a);
                if (t > half[i] || t < -half[i])
                {
                    inside = false;
                    t = Mathf.Clamp(t, -half[i], half[i]);
                }
                q += a * t;
            }
            return inside ? p : q;
        }

        public bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Vector3 d = origin - center;
            float tMin = float.NegativeInfinity;
            float tMax = float.PositiveInfinity;
            bool inside = true;
            for (int i = 0; i < 3; i++)
            {
                Vector3 a = GetAxis(i);
                float o = Vector3.Dot(d, a);
                float v = Vector3.Dot(direction, a);
                if (Mathf.Abs(o) > half[i])
                {
                    inside = false;
                }
                if (Mathf.Abs(v) < 1e-9f)
                {
                    if (Mathf.Abs(o) > half[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (-half[i] - o) / v;
                float t2 = (half[i] - o) / v;
                float near = Mathf.Min(t1, t2);
                float far = Mathf.Max(t1, t2);
                if (near > tMin)
                {
                    tMin = near;
                    normal = v > 0f ? -a : a;
                }
                tMax = Mathf.Min(tMax, far);
                if (tMin > tMax)
                {
                    return false;
                }
            }
            if (inside || tMin < 0f || tMin > maxDistance)
            {
                return false;
            }
            distance = tMin;
            return true;
        }

        public bool PenetrateSphere(Vector3 c, float radius, out Vector3 direction, out float depth)
        {
            Vector3 closest = ClosestPoint(c, out bool inside);
            if (!inside)
            {
                Vector3 diff = c - closest;
                float dist = diff.magnitude;
                direction = dist > 1e-8f ? diff / dist : Vector3.up;
                depth = radius - dist;
                return dist <= radius;
            }
            // Inside: out through the nearest face.
            Vector3 d = c - center;
            int best = 0;
            float bestGap = float.PositiveInfinity;
            float bestSide = 1f;
            for (int i = 0; i < 3; i++)
            {
                float t = Vector3.Dot(d, GetAxis(i));
                float gap = half[i] - Mathf.Abs(t);
                if (gap < bestGap)
                {
                    bestGap = gap;
                    best = i;
                    bestSide = t >= 0f ? 1f : -1f;
                }
            }
            direction = GetAxis(best) * bestSide;
            depth = radius + bestGap;
            return true;
        }
    }
}
