// Stand-in for the Unity engine: Physics, the scene queries over live colliders. Written from how the game's scripts call it.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        private static readonly Vector3 DefaultGravity = new Vector3(0f, -9.81f, 0f);
        private static readonly HashSet<(int, int)> ignoredPairs = new HashSet<(int, int)>();

        public static Vector3 gravity { get; set; } = DefaultGravity;

        internal static void ResetState()
        {
            gravity = DefaultGravity;
            ignoredPairs.Clear();
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            int a = collider1.GetInstanceID();
            int b = collider2.GetInstanceID();
            if (ignore)
            {
                ignoredPairs.Add((a, b));
                ignoredPairs.Add((b, a));
            }
            else
            {
                ignoredPairs.Remove((a, b));
                ignoredPairs.Remove((b, a));
            }
        }

        internal static bool IsIgnored(Collider a, Collider b) => ignoredPairs.Contains((a.GetInstanceID(), b.GetInstanceID()));

        // Live colliders in the mask; triggers count unless the query ignores them (UseGlobal hits
        // triggers, as Unity's default queriesHitTriggers).
        internal static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction query)
        {
            foreach (Collider c in EngineHost.All<Collider>())
            {
                if (!c.IsLive || ((1 << c.gameObject.layer) & layerMask) == 0)
                {
                    continue;
                }
                if (c.isTrigger && query == QueryTriggerInteraction.Ignore)
                {
                    continue;
                }
                yield return c;
            }
        }

        // Unordered, as Unity's; at most results.Length hits.
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            if (direction.sqrMagnitude < 1e-12f)
            {
                return 0;
            }
            Vector3 dir = direction.normalized;
            int count = 0;
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
            {
                if (count >= results.Length)
                {
                    break;
                }
                if (c.RaycastShape(origin, dir, maxDistance, out float distance, out Vector3 normal))
                {
                    results[count++] = new RaycastHit
                    {
                        point = origin + dir * distance,
                        normal = normal,
                        distance = distance,
                        collider = c
                    };
                }
            }
            return count;
        }

        // Nearest hit, skipping the colliders the filter refuses (the engine's own ground checks).
        internal static bool RaycastNearest(Vector3 origin, Vector3 direction, float maxDistance,
            System.Func<Collider, bool> skip, out RaycastHit hit)
        {
            hit = new RaycastHit();
            bool found = false;
            foreach (Collider c in Candidates(AllLayers, QueryTriggerInteraction.Ignore))
            {
                if (skip(c) || !c.RaycastShape(origin, direction, maxDistance, out float distance, out Vector3 normal))
                {
                    continue;
                }
                maxDistance = distance;
                hit = new RaycastHit { point = origin + direction * distance, normal = normal, distance = distance, collider = c };
                found = true;
            }
            return found;
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results,
            int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            int count = 0;
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
            {
                if (count >= results.Length)
                {
                    break;
                }
                if (c.PenetrateSphere(position, radius, out _, out _))
                {
                    results[count++] = c;
                }
            }
            return count;
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
            {
                if (c.PenetrateSphere(position, radius, out _, out _))
                {
                    return true;
                }
            }
            return false;
        }

        // colliderA stands in as the sphere around its bounds (a sphere collider as itself), moved to positionA/rotationA; colliderB is
        // exact, at positionB/rotationB. direction moves A out of B by distance.
        public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA,
            Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
        {
            direction = Vector3.zero;
            distance = 0f;
            if (colliderA == null || colliderB == null || !colliderA.IsLive || !colliderB.IsLive ||
                IsIgnored(colliderA, colliderB))
            {
                return false;
            }
            // Unity tests colliderA's own shape, so for anything but a sphere collider the
            // direction and distance here can differ from Unity's.
            colliderA.BoundingSphere(out Vector3 centerA, out float radius);
            Transform ta = colliderA.transform;
            Vector3 center = positionA + rotationA * (Quaternion.Inverse(ta.rotation) * (centerA - ta.position));

            // Into B's present frame, then the answer back out of it.
            Transform tb = colliderB.transform;
            Quaternion toActual = tb.rotation * Quaternion.Inverse(rotationB);
            Vector3 local = tb.position + toActual * (center - positionB);
            if (!colliderB.PenetrateSphere(local, radius, out Vector3 dir, out float depth) || depth <= 0f)
            {
                return false;
            }
            direction = Quaternion.Inverse(toActual) * dir;
            distance = depth;
            return true;
        }
    }
}
