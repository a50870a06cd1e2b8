// Stand-in for the Unity engine: BoxCollider (an oriented box, scaled by the transform). Written from how the game's scripts call it.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        internal OrientedBox WorldBox => OrientedBox.FromMatrix(transform.localToWorldMatrix, center, size);

        public override Bounds bounds => WorldBox.bounds;

        public override Vector3 ClosestPoint(Vector3 position) => WorldBox.ClosestPoint(position, out _);

        internal override bool RaycastShape(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal)
            => WorldBox.Raycast(origin, direction, maxDistance, out distance, out normal);

        internal override bool PenetrateSphere(Vector3 c, float radius, out Vector3 direction, out float depth)
            => WorldBox.PenetrateSphere(c, radius, out direction, out depth);
    }
}
