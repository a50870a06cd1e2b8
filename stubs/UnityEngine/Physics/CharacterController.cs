// Stand-in for the Unity engine: CharacterController, an upright capsule moved by Move. Written from how the game's scripts call it.
using System.Collections.Generic;

namespace UnityEngine
{
    public class CharacterController : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public float slopeLimit { get; set; } = 45f;

        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }

        // The capsule stays upright whatever the rotation; the scale stretches it.
        private float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z));
            }
        }

        private float WorldHalfHeight => Mathf.Max(height * Mathf.Abs(transform.lossyScale.y), WorldRadius * 2f) * 0.5f;

        private Vector3 WorldCenter => transform.position + Vector3.Scale(center, transform.lossyScale);

        // Other queries see the controller as the upright box around its capsule.
        private OrientedBox WorldBox
        {
            get
            {
                float r = WorldRadius;
                return OrientedBox.FromMatrix(Matrix4x4.identity, WorldCenter, new Vector3(r * 2f, WorldHalfHeight * 2f, r * 2f));
            }
        }

        public override Bounds bounds => WorldBox.bounds;

        public override Vector3 ClosestPoint(Vector3 position) => WorldBox.ClosestPoint(position, out _);

        /// <summary>
        /// Rays here stop at the box's flat faces and square edges, whereas in Unity they meet the
        /// controller's rounded capsule.
        /// </summary>
        internal override bool RaycastShape(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal)
            => WorldBox.Raycast(origin, direction, maxDistance, out distance, out normal);

        internal override bool PenetrateSphere(Vector3 c, float r, out Vector3 direction, out float depth)
            => WorldBox.PenetrateSphere(c, r, out direction, out depth);

        // Moves in short sub-steps; after each, the capsule (a chain of spheres) is pushed out of the
        // non-trigger colliders it overlaps. Walkable ground (within slopeLimit) pushes straight up,
        // so the controller neither sinks nor slides down slopes.
        public CollisionFlags Move(Vector3 motion)
        {
            // Unity also logs an error when Move is called on an inactive controller; this stub
            // just returns None.
            if (!enabled || !gameObject.activeInHierarchy)
            {
                return CollisionFlags.None;
            }
            Vector3 start = transform.position;
            float r = WorldRadius;
            float half = WorldHalfHeight;
            Vector3 offset = WorldCenter - start;

            Bounds swept = bounds;
            swept.Encapsulate(new Bounds(swept.center + motion, swept.size));
            swept.Expand(r);
            List<Collider> obstacles = new List<Collider>();
            foreach (Collider c in Physics.Candidates(Physics.AllLayers, QueryTriggerInteraction.Ignore))
            {
                if (c != this && !c.transform.IsChildOf(transform) && !Physics.IsIgnored(this, c) && c.bounds.Intersects(swept))
                {
                    obstacles.Add(c);
                }
            }

            float spacing = Mathf.Max(r * 0.5f, 0.01f);
            int steps = Mathf.Clamp(Mathf.CeilToInt(motion.magnitude / spacing), 1, 100);
            int spheres = Mathf.Max(1, Mathf.CeilToInt((half - r) * 2f / spacing)) + 1;
            float cosSlope = Mathf.Cos(slopeLimit * Mathf.Deg2Rad);
            CollisionFlags flags = CollisionFlags.None;
            Vector3 pos = start;
            for (int s = 0; s < steps; s++)
            {
                pos += motion / steps;
                for (int iteration = 0; iteration < 4; iteration++)
                {
                    bool pushed = false;
                    foreach (Collider c in obstacles)
                    {
                        // The deepest sphere of the chain decides the push out of this collider.
                        float bestDepth = 1e-5f;
                        Vector3 bestDir = Vector3.zero;
                        Vector3 bottom = pos + offset - Vector3.up * (half - r);
                        for (int i = 0; i < spheres; i++)
                        {
                            Vector3 p = bottom + Vector3.up * ((half - r) * 2f * i / Mathf.Max(1, spheres - 1));
                            if (c.PenetrateSphere(p, r, out Vector3 dir, out float depth) && depth > bestDepth)
                            {
                                bestDepth = depth;
                                bestDir = dir;
                            }
                        }
                        if (bestDir == Vector3.zero)
                        {
                            continue;
                        }
                        pushed = true;
                        // This stub has no stepOffset climbing: a ledge's vertical face pushes the
                        // controller back sideways, whereas Unity lifts it onto ledges up to
                        // stepOffset high.
                        if (bestDir.y >= cosSlope)
                        {
                            pos += Vector3.up * (bestDepth / bestDir.y);
                        }
                        else
                        {
                            pos += bestDir * bestDepth;
                        }
                        flags |= bestDir.y > 0.3f ? CollisionFlags.Below : (bestDir.y < -0.3f ? CollisionFlags.Above : CollisionFlags.Sides);
                    }
                    if (!pushed)
                    {
                        break;
                    }
                }
            }

            transform.position = pos;
            velocity = Time.deltaTime > 0f ? (pos - start) / Time.deltaTime : Vector3.zero;
            isGrounded = (flags & CollisionFlags.Below) != 0;
            return flags;
        }
    }
}
