// Stand-in for the Unity engine: Rigidbody, moved by the engine loop in fixed steps. Written from how the game's scripts call it.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 linearVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        // Forces and velocity changes gathered until the next fixed step.
        private Vector3 pendingAcceleration;
        private Vector3 pendingVelocityChange;
        private bool hasPendingRotation;
        private Quaternion pendingRotation;

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic)
            {
                return;
            }
            switch (mode)
            {
                case ForceMode.Force:
                    pendingAcceleration += force / mass;
                    break;
                case ForceMode.Acceleration:
                    pendingAcceleration += force;
                    break;
                case ForceMode.Impulse:
                    pendingVelocityChange += force / mass;
                    break;
                case ForceMode.VelocityChange:
                    pendingVelocityChange += force;
                    break;
            }
        }

        // Takes effect in the next fixed step.
        public void MoveRotation(Quaternion rot)
        {
            pendingRotation = rot;
            hasPendingRotation = true;
        }

        // Called by the engine loop each fixed step: forces, gravity, damping (PhysX's 1/(1+dt*d)),
        // then velocity into position; a moving body then stops at walls and rests on what is under it.
        internal void FixedStep(float dt)
        {
            if (hasPendingRotation)
            {
                transform.rotation = pendingRotation;
                hasPendingRotation = false;
            }
            Vector3 acceleration = pendingAcceleration;
            Vector3 velocityChange = pendingVelocityChange;
            pendingAcceleration = Vector3.zero;
            pendingVelocityChange = Vector3.zero;
            if (isKinematic)
            {
                return;
            }

            Vector3 v = linearVelocity + velocityChange + acceleration * dt;
            if (useGravity)
            {
                v += Physics.gravity * dt;
            }
            v *= 1f / (1f + dt * linearDamping);

            Vector3 step = v * dt;
            transform.position += step;
            List<Collider> own = OwnColliders();
            if (own.Count > 0)
            {
                StopAtWalls(own, new Vector3(step.x, 0f, step.z), ref v);
                RestOnGround(own, -step.y, dt, ref v);
            }
            linearVelocity = v;
        }

        private List<Collider> OwnColliders()
        {
            List<Collider> own = new List<Collider>();
            foreach (Collider c in GetComponentsInChildren<Collider>())
            {
                if (c.IsLive && !c.isTrigger && c.attachedRigidbody == this)
                {
                    own.Add(c);
                }
            }
            return own;
        }

        private static Bounds BoundsOf(List<Collider> own)
        {
            Bounds b = own[0].bounds;
            for (int i = 1; i < own.Count; i++)
            {
                b.Encapsulate(own[i].bounds);
            }
            return b;
        }

        // A body moving sideways stops against the first non-trigger collider on its way (a ray from
        // where its centre was at the last step, reaching its side) and loses its speed into that surface.
        private void StopAtWalls(List<Collider> own, Vector3 step, ref Vector3 v)
        {
            float length = step.magnitude;
            if (length < 1e-6f)
            {
                return;
            }
            Vector3 dir = step / length;
            Bounds b = BoundsOf(own);
            float side = Mathf.Abs(dir.x) * b.extents.x + Mathf.Abs(dir.z) * b.extents.z;
            if (!Physics.RaycastNearest(b.center - step, dir, length + side, c => IsOwnOrIgnored(c, own), out RaycastHit hit))
            {
                return;
            }
            transform.position -= dir * (length + side - hit.distance);
            float into = Vector3.Dot(v, hit.normal);
            if (into < 0f)
            {
                v -= hit.normal * into;
            }
        }

        // Ground check: rays down through the body's bounds from where its centre was at the last step;
        // the body is lifted out of the highest non-trigger collider below its bottom, and loses its
        // downward speed and some sliding speed (friction).
        private void RestOnGround(List<Collider> own, float fallen, float dt, ref Vector3 v)
        {
            Bounds b = BoundsOf(own);

            float startY = b.center.y + Mathf.Max(0f, fallen);
            float reach = startY - b.min.y;
            Vector3 e = b.extents * 0.9f;
            Vector3[] offsets =
            {
                Vector3.zero, new Vector3(e.x, 0f, e.z), new Vector3(-e.x, 0f, e.z),
                new Vector3(e.x, 0f, -e.z), new Vector3(-e.x, 0f, -e.z)
            };
            float groundY = float.NegativeInfinity;
            foreach (Vector3 offset in offsets)
            {
                Vector3 origin = new Vector3(b.center.x + offset.x, startY, b.center.z + offset.z);
                if (Physics.RaycastNearest(origin, Vector3.down, reach, c => IsOwnOrIgnored(c, own), out RaycastHit hit))
                {
                    groundY = Mathf.Max(groundY, hit.point.y);
                }
            }
            if (float.IsNegativeInfinity(groundY))
            {
                return;
            }

            transform.position += Vector3.up * (groundY - b.min.y);
            if (v.y < 0f)
            {
                v.y = 0f;
            }
            Vector3 slide = new Vector3(v.x, 0f, v.z);
            slide = Vector3.MoveTowards(slide, Vector3.zero, 0.6f * Physics.gravity.magnitude * dt);
            v = new Vector3(slide.x, v.y, slide.z);
        }

        private bool IsOwnOrIgnored(Collider c, List<Collider> own)
        {
            if (c.attachedRigidbody == this)
            {
                return true;
            }
            foreach (Collider mine in own)
            {
                if (Physics.IsIgnored(mine, c))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
