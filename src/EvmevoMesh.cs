using UnityEngine;

namespace evmevo
{
    /// <summary>
    /// Builds its object's placement mesh, one unit wide and high, in SegmentCount segments: flat for
    /// Regular, bent along an arc of CurveAngle degrees for Curved. Its front faces -z, as a quad's.
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("Evmevo/Evmevo Mesh")]
    public class EvmevoMesh : MonoBehaviour
    {
        public EvmevoMeshType MeshType = EvmevoMeshType.Regular;
        public int SegmentCount = 1;
        /// <summary>The arc that a Curved mesh bends along; its edges come toward the viewer.</summary>
        public float CurveAngle = 90f;

        private Mesh _mesh;

        private void Awake()
        {
            var arc = MeshType == EvmevoMeshType.Curved ? CurveAngle * Mathf.Deg2Rad : 0f;
            var vertices = new Vector3[(SegmentCount + 1) * 2];
            var normals = new Vector3[vertices.Length];
            var triangles = new int[SegmentCount * 6];

            for (var i = 0; i <= SegmentCount; i++)
            {
                // On a curve the width is the arc's length, on a circle whose centre lies in front.
                var t = (float)i / SegmentCount - 0.5f;
                var angle = arc * t;
                var x = arc > 0 ? Mathf.Sin(angle) / arc : t;
                var z = arc > 0 ? -(1 - Mathf.Cos(angle)) / arc : 0f;

                vertices[i * 2] = new Vector3(x, -0.5f, z);
                vertices[i * 2 + 1] = new Vector3(x, 0.5f, z);
                normals[i * 2] = normals[i * 2 + 1] = new Vector3(-Mathf.Sin(angle), 0, -Mathf.Cos(angle));
            }

            for (var i = 0; i < SegmentCount; i++)
            {
                var b = i * 2;
                new[] { b, b + 1, b + 3, b, b + 3, b + 2 }.CopyTo(triangles, i * 6);
            }

            _mesh = new Mesh { name = "EvmevoMesh", vertices = vertices, normals = normals, triangles = triangles };
            GetComponent<MeshFilter>().sharedMesh = _mesh;

            var meshCollider = GetComponent<MeshCollider>();
            if (meshCollider != null) meshCollider.sharedMesh = _mesh;
        }

        /// <summary>The outer corners in local space: top left, top right, bottom left, bottom right.</summary>
        public Vector3[] GetMeshCorners()
        {
            var last = SegmentCount * 2;
            return new[] { _mesh.vertices[1], _mesh.vertices[last + 1], _mesh.vertices[0], _mesh.vertices[last] };
        }

        /// <summary>Degrees between the segments' combined facing and the direction to the camera.</summary>
        public double GetNetAngle()
        {
            var facing = Vector3.zero;
            foreach (var normal in _mesh.normals) facing += transform.TransformDirection(normal);
            return Vector3.Angle(facing, EvmevoCamera.ActiveCamera.transform.position - GetCenterPoint());
        }

        public Vector3 GetCenterPoint() { return transform.TransformPoint(_mesh.bounds.center); }
    }
}
