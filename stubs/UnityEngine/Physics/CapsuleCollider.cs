// Stand-in for the Unity engine: CapsuleCollider, tested as the oriented box around the capsule. Written from how the game's scripts call it.
namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        // 0 = X, 1 = Y, 2 = Z, the axis the capsule runs along.
        public int direction { get; set; } = 1;

        internal OrientedBox WorldBox
        {
            get
            {
                float across = radius * 2f;
                Vector3 size = new Vector3(across, across, across);
                size[direction] = Mathf.Max(height, across);
                return OrientedBox.FromMatrix(transform.localToWorldMatrix, center, size);
            }
        }

        public override Bounds bounds => WorldBox.bounds;

        public override Vector3 ClosestPoint(Vector3 position) => WorldBox.ClosestPoint(position, out _);

        internal override bool RaycastShape(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal)
            => WorldBox.Raycast(origin, direction, maxDistance, out distance, out normal);

        internal override bool PenetrateSphere(Vector3 c, float radius, out Vector3 direction, out float depth)
            => WorldBox.PenetrateSphere(c, radius, out direction, out depth);
    }
}
