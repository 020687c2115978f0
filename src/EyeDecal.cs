using System.Collections.Generic;
using System.Linq;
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

        // Whether a triangle, given by the index of its first vertex within triangles, is part of an eye
        // slab: all its UVs lie in the box.
        public static bool IsSlab(Vector2[] uv, int[] triangles, int t)
        {
            for (var i = t; i < t + 3; i++)
            {
                var dot = uv[triangles[i]] * 256f;
                if (dot.x < BoxLeft || dot.x > BoxRight || dot.y < BoxBottom || dot.y > BoxTop)
                {
                    return false;
                }
            }
            return true;
        }

        // The whole dots of a picture that the box covers: the lower left one, and how many each way.
        public static void Box(int width, int height, out int left, out int bottom, out int wide, out int high)
        {
            left = Mathf.FloorToInt(BoxLeft * width / 256f);
            bottom = Mathf.FloorToInt(BoxBottom * height / 256f);
            wide = Mathf.CeilToInt(BoxRight * width / 256f) - left;
            high = Mathf.CeilToInt(BoxTop * height / 256f) - bottom;
        }

        // A patch for each eye slab in the mesh, the eye on the -x side first, turned until its upper
        // edge is level and then raised by tilt degrees at the outer end.
        public static List<EyeDecalData> Build(Mesh mesh, float tilt)
        {
            var face = mesh.vertices;
            var uv = mesh.uv;
            var triangles = mesh.triangles;
            var weights = mesh.boneWeights;
            var skin = new List<int>();
            var slabs = new[] { new List<int>(), new List<int>() };
            for (var t = 0; t + 2 < triangles.Length; t += 3)
            {
                if (!IsSlab(uv, triangles, t))
                {
                    skin.Add(t);
                }
                else
                {
                    // The two eyes are told apart by the side of the face they lie on.
                    slabs[face[triangles[t]].x + face[triangles[t + 1]].x + face[triangles[t + 2]].x < 0f ? 0 : 1].Add(t);
                }
            }
            return slabs.Where(slab => slab.Count > 0)
                .Select(slab => Build(face, uv, triangles, weights, skin, slab, tilt)).ToList();
        }

        private static EyeDecalData Build(Vector3[] face, Vector2[] uv, int[] triangles, BoneWeight[] weights,
            List<int> skin, List<int> slab, float tilt)
        {
            // Each of the slab's vertices once.
            var corners = slab.SelectMany(t => new[] { triangles[t], triangles[t + 1], triangles[t + 2] }).Distinct().ToArray();
            var shape = new EyeShape
            {
                Face = corners.Select(i => (Vector2)face[i]).ToArray(),
                Uv = corners.Select(i => uv[i]).ToArray(),
            };
            shape.Origin = shape.Face.Aggregate(Vector2.zero, (sum, corner) => sum + corner) / corners.Length;
            // The upper edge joins the two corners highest in the picture; its inner end is the one
            // nearer the middle of the face.
            var top = Enumerable.Range(0, corners.Length).OrderByDescending(i => shape.Uv[i].y).Take(2)
                .OrderBy(i => Mathf.Abs(shape.Face[i].x)).ToArray();
            shape.Along = (shape.Face[top[1]] - shape.Face[top[0]]).normalized;
            var up = new Vector2(-shape.Along.y, shape.Along.x);
            if (up.y < 0f)
            {
                up = -up;
            }
            foreach (var corner in shape.Face)
            {
                shape.HalfWidth = Mathf.Max(shape.HalfWidth, Mathf.Abs(Vector2.Dot(corner - shape.Origin, shape.Along)));
                shape.HalfHeight = Mathf.Max(shape.HalfHeight, Mathf.Abs(Vector2.Dot(corner - shape.Origin, up)));
            }
            var data = new EyeDecalData
            {
                Bone = weights[corners[0]].boneIndex0,
                Shape = shape,
                Slant = Mathf.Atan2(shape.Along.y, Mathf.Abs(shape.Along.x)) * Mathf.Rad2Deg,
                Corners = corners.Select(i => face[i]).ToArray(),
                Right = shape.HalfWidth * (1f + Margin),
                High = shape.HalfHeight * (1f + Margin),
            };
            data.Left = -data.Right;
            data.Low = -data.High;

            // The level frame: along the face's x towards the outer end, raised there by the tilt.
            var outward = shape.Along.x < 0f ? -1f : 1f;
            var turn = tilt * Mathf.Deg2Rad;
            var level = new Vector2(outward * Mathf.Cos(turn), Mathf.Sin(turn));
            var levelUp = new Vector2(-outward * Mathf.Sin(turn), Mathf.Cos(turn));
            // Where no skin covers the patch, it stays at the slab's own depth.
            var depth = data.Corners.Average(corner => corner.z);
            // UVs come from the slab's first triangle, carried on past its edges into the margin.
            var a = triangles[slab[0]];
            var b = triangles[slab[0] + 1];
            var c = triangles[slab[0] + 2];
            var span = (face[b].x - face[a].x) * (face[c].y - face[a].y) - (face[b].y - face[a].y) * (face[c].x - face[a].x);

            var count = (Columns + 1) * (Rows + 1);
            data.Vertices = new Vector3[count];
            data.Normals = new Vector3[count];
            data.Uv = new Vector2[count];
            for (var row = 0; row <= Rows; row++)
            {
                for (var column = 0; column <= Columns; column++)
                {
                    var i = row * (Columns + 1) + column;
                    var across = data.Left + (data.Right - data.Left) * column / Columns;
                    var height = data.Low + (data.High - data.Low) * row / Rows;
                    var at = shape.Origin + level * across + levelUp * height;
                    data.Vertices[i] = new Vector3(at.x, at.y, SkinDepth(face, triangles, skin, at, out var z) ? z + Lift : depth);
                    data.Normals[i] = new Vector3(0f, 0f, 1f);
                    // The same place in the slab's own frame.
                    var on = shape.Origin + shape.Along * across + up * height;
                    var u = ((on.x - face[a].x) * (face[c].y - face[a].y) - (on.y - face[a].y) * (face[c].x - face[a].x)) / span;
                    var v = ((face[b].x - face[a].x) * (on.y - face[a].y) - (face[b].y - face[a].y) * (on.x - face[a].x)) / span;
                    data.Uv[i] = uv[a] + (uv[b] - uv[a]) * u + (uv[c] - uv[a]) * v;
                }
            }
            // Two triangles a cell, clockwise as seen from the front, as the engine draws them.
            data.Triangles = new int[Columns * Rows * 6];
            for (int cell = 0, t = 0; cell < Columns * Rows; cell++, t += 6)
            {
                var i = cell / Columns * (Columns + 1) + cell % Columns;
                var above = i + Columns + 1;
                data.Triangles[t] = i;
                data.Triangles[t + 1] = i + 1;
                data.Triangles[t + 2] = above;
                data.Triangles[t + 3] = i + 1;
                data.Triangles[t + 4] = above + 1;
                data.Triangles[t + 5] = above;
            }
            return data;
        }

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
