using System.Collections.Generic;
using UnityEngine;

namespace EyeColor
{
    // An eye that is drawn as a patch of its own over the face.
    public sealed class EyeDecalData
    {
        // The eye's own bone in the figure.
        public int         Bone;

        // The eye socket the patch is cut from.
        public EyeShape    Shape;

        // The extent and slant of the eye.
        public float       Left;
        public float       Right;
        public float       Low;
        public float       High;
        public float       Slant;

        // The patch's mesh.
        public Vector3[]   Vertices     = new Vector3[0];
        public Vector3[]   Normals      = new Vector3[0];
        public Vector2[]   Uv           = new Vector2[0];
        public int[]       Triangles    = new int[0];

        public Vector3[]   Corners     = new Vector3[0];
    }

    public static class EyeDecal
    {
        private const float BoxLeft   = 117f;
        private const float BoxRight  = 128.5f;
        private const float BoxBottom = 230.5f;
        private const float BoxTop    = 236.5f;

        private const int Columns = 8;
        private const int Rows = 5;

        private const float Lift = 0.0008f;

        private const float Margin = 0.08f;

        // Whether two lists of corners hold the same points, to within a tiny distance.
        public static bool SameCorners(Vector3[] left, Vector3[] right)
        {
            // Null or differing lengths count as different.
            if (left == null || right == null || left.Length != right.Length)
            {
                return false;
            }
            for (var i = 0; i < left.Length; i++)
            {
                // A squared distance of 1e-10 allows each point to differ by about 1e-5.
                if ((left[i] - right[i]).sqrMagnitude > 1e-10f)
                {
                    return false;
                }
            }
            return true;
        }

        // The largest depth of the skin triangles that cover a spot, and whether any of them covers it.
        // Triangles with no area are skipped.
        private static bool SkinDepth(Vector3[] face, int[] triangles, List<int> skin, Vector2 at, out float depth)
        {
            // Left at float.MinValue when nothing covers the spot, so the return value must be
            // checked.
            depth = float.MinValue;
            var covered = false;
            foreach (var t in skin)
            {
                // Each entry in skin is the index of a triangle's first vertex within triangles.
                var a = face[triangles[t]];
                var b = face[triangles[t + 1]];
                var c = face[triangles[t + 2]];
                // Twice the signed area in x and y. Dividing by it makes u and v the same for
                // either winding.
                var span = (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
                if (Mathf.Abs(span) < 1e-12f)
                {
                    continue;
                }
                // u and v are the weights of b and c. The 0.001 slack keeps a spot on an edge
                // shared by two triangles from being missed by both.
                var u = ((at.x - a.x) * (c.y - a.y) - (at.y - a.y) * (c.x - a.x)) / span;
                var v = ((b.x - a.x) * (at.y - a.y) - (b.y - a.y) * (at.x - a.x)) / span;
                if (u < -0.001f || v < -0.001f || u + v > 1.001f)
                {
                    continue;
                }
                // Where triangles overlap, the largest interpolated depth is kept.
                var z = a.z + u * (b.z - a.z) + v * (c.z - a.z);
                if (z > depth)
                {
                    depth = z;
                }
                covered = true;
            }
            return covered;
        }
    }

    // One eye socket in the face (see EyeDecalData.Shape).
    public sealed class EyeShape
    {
        public float         HalfWidth;
        public float         HalfHeight;
        public Vector2       Origin;

        public Vector2[]     Uv          = new Vector2[0];

        // The corners of this shape in the face.
        public Vector2[]     Face        = new Vector2[0];

        public Vector2       Along       = Vector2.right;
    }
}
