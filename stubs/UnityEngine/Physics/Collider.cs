// Stand-in for the Unity engine: Collider, the base of every collider shape. Written from how the game's scripts call it.
namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        // The Rigidbody on this object or the nearest parent, as Unity attaches it.
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody body = t.GetComponent<Rigidbody>();
                    if (body != null)
                    {
                        return body;
                    }
                }
                return null;
            }
        }

        // World-space axis-aligned box around the shape.
        public abstract Bounds bounds { get; }

        // A point inside the shape is returned as it is.
        public abstract Vector3 ClosestPoint(Vector3 position);

        // Counts for physics: enabled and on an object active in the hierarchy.
        internal bool IsLive => enabled && gameObject.activeInHierarchy;

        // Ray against the shape (world space, direction unit length). A ray that starts inside
        // does not hit the shape, as in Unity.
        internal abstract bool RaycastShape(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal);

        // The sphere ComputePenetration stands this collider in by: the one around its bounds.
        internal virtual void BoundingSphere(out Vector3 center, out float radius)
        {
            Bounds b = bounds;
            center = b.center;
            radius = b.extents.magnitude;
        }

        // Sphere against the shape: true when they touch or overlap; direction is where the sphere must
        // move to get out (unit length) and depth how far.
        internal abstract bool PenetrateSphere(Vector3 center, float radius, out Vector3 direction, out float depth);
    }
}
