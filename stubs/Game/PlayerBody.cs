// Stand-in for the game's player body, the one every character wears: a 256 x 256 skin picture with
// the game's pale blue eye, and a face mesh looking along +z, skin around the eyes and, for each eye, a
// slab a little in front of the skin whose outer end is 10 degrees lower than its inner end.
using System.Collections.Generic;
using UnityEngine;

public static class PlayerBody
{
    public const float HeadHeight = 1.6f;
    private const float Slant = 10f * Mathf.Deg2Rad;
    private static Mesh _mesh;
    private static Material _material;

    // The face leans back a little: its depth grows with its height.
    public static float SkinDepth(float y) => 0.1f + 0.5f * (y - 1.68f);

    // Gives a character a body: a child with the skinned renderer, and the bones it is weighted to.
    public static SkinnedMeshRenderer Dress(Transform character)
    {
        var root = new GameObject("Armature").transform;
        root.parent = character;
        var head = new GameObject("Head").transform;
        head.parent = root;
        head.localPosition = new Vector3(0f, HeadHeight, 0f);
        var body = new GameObject("Body");
        body.transform.parent = character;
        var renderer = body.AddComponent<SkinnedMeshRenderer>();
        renderer.sharedMesh = _mesh ??= MakeMesh();
        renderer.sharedMaterial = _material ??= MakeMaterial();
        renderer.bones = new[] { root, head };
        return renderer;
    }

    private static Material MakeMaterial()
    {
        var skin = new Texture2D(256, 256) { name = "body_skin" };
        var pixels = new Color[256 * 256];
        for (var i = 0; i < pixels.Length; i++)
        {
            var x = i % 256;
            var y = i / 256;
            pixels[i] = x >= 118 && x <= 126 && y >= 231 && y <= 234 ? new Color(0.62f, 0.78f, 0.9f) : new Color(0.8f, 0.62f, 0.5f);
        }
        skin.SetPixels(pixels);
        skin.Apply();
        return new Material("PlayerBody") { mainTexture = skin };
    }

    private static Mesh MakeMesh()
    {
        var vertices = new List<Vector3>();
        var uv = new List<Vector2>();
        var triangles = new List<int>();
        // The skin: 6 x 4 quads over the face, drawn from the skin part of the picture.
        for (var row = 0; row <= 4; row++)
        {
            for (var column = 0; column <= 6; column++)
            {
                var x = -0.09f + 0.03f * column;
                var y = 1.6f + 0.04f * row;
                vertices.Add(new Vector3(x, y, SkinDepth(y)));
                uv.Add(new Vector2(0.2f + x, 0.2f + y - 1.6f));
                if (row > 0 && column > 0)
                {
                    var at = row * 7 + column;
                    triangles.AddRange(new[] { at - 8, at - 1, at, at - 8, at, at - 7 });
                }
            }
        }
        // The slabs: 9 x 4 dots of the picture, 0.024 wide, centred 0.03 to each side.
        foreach (var side in new[] { -1f, 1f })
        {
            var centre = new Vector2(0.03f * side, 1.68f);
            var along = new Vector2(side * Mathf.Cos(Slant), -Mathf.Sin(Slant)) * 0.012f;
            var up = new Vector2(side * Mathf.Sin(Slant), Mathf.Cos(Slant)) * (0.012f * 4f / 9f);
            var first = vertices.Count;
            foreach (var (corner, u, v) in new[] { (centre - along - up, 118f, 231f), (centre + along - up, 127f, 231f),
                (centre + along + up, 127f, 235f), (centre - along + up, 118f, 235f) })
            {
                vertices.Add(new Vector3(corner.x, corner.y, SkinDepth(corner.y) + 0.002f));
                uv.Add(new Vector2(u / 256f, v / 256f));
            }
            triangles.AddRange(new[] { first, first + 1, first + 2, first, first + 2, first + 3 });
        }
        var normals = new Vector3[vertices.Count];
        var weights = new BoneWeight[vertices.Count];
        for (var i = 0; i < vertices.Count; i++)
        {
            normals[i] = Vector3.forward;
            weights[i] = new BoneWeight { boneIndex0 = 1, weight0 = 1f };
        }
        return new Mesh
        {
            name = "body",
            vertices = vertices.ToArray(),
            normals = normals,
            uv = uv.ToArray(),
            triangles = triangles.ToArray(),
            boneWeights = weights,
            bindposes = new[] { Matrix4x4.identity, Matrix4x4.Translate(new Vector3(0f, -HeadHeight, 0f)) },
        };
    }
}
