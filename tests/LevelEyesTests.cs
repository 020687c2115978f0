/*
 * Checks level eyes on the live player: choosing a colour cuts the game's two slanted eye slabs
 * out of the body mesh and adds one flat patch per eye under the head bone. The tests read the
 * patches' vertices, UVs and painted textures. Angle measures the slope from a patch's upper inner
 * vertex to its upper outer one, so tilt is checked from geometry alone. Other tests change Tilt,
 * move the face's slab vertices, or go back to the default or off, and expect the patches to be
 * rebuilt, kept or removed in turn.
 */
using System.Linq;
using EyeColor;
using UnityEngine;
using Xunit;

public class LevelEyesTests : PluginTest
{
    // The patches' grids are 9 x 6 vertices, from the inner end to the outer and from the bottom up.
    private const int UpperInner = 5 * 9;
    /// <summary>
    /// Index 45 is column 0 of the top row and 53 is column 8 of it, the two ends of the upper
    /// edge.
    /// </summary>
    private const int UpperOuter = 5 * 9 + 8;

    /// <summary>
    /// Only meshes below bones[1] are returned, inactive ones included.
    /// </summary>
    private GameObject[] Patches() => Body(Host.Player).bones[1].GetComponentsInChildren<MeshFilter>(true).Select(filter => filter.gameObject).ToArray();

    private static float Angle(GameObject patch)
    {
        var vertices = patch.GetComponent<MeshFilter>().sharedMesh.vertices;
        var inner = vertices[UpperInner];
        var outer = vertices[UpperOuter];
        // The absolute horizontal run makes both eyes read alike though their outer ends point
        // opposite ways; a rise of 0.01 over a run of 0.0567 reads 10 degrees.
        return Mathf.Atan2(outer.y - inner.y, Mathf.Abs(outer.x - inner.x)) * Mathf.Rad2Deg;
    }

    [Fact]
    public void LevelEyesReplaceTheSlantedSlabsWithLevelPatches()
    {
        Start();
        var body = Body(Host.Player);
        var game = body.sharedMesh;
        Said("eyecolor Blue");
        // Twelve fewer indices means four triangles, two per slab, were cut from the body mesh.
        Assert.Equal(game.triangles.Length - 12, body.sharedMesh.triangles.Length);
        Assert.Contains("Built level eyes for Player: 2 eye(s) that slanted -10 and -10 degrees, now at 0.", Output.ToString());
        var patches = Patches();
        Assert.Equal(2, patches.Length);
        foreach (var patch in patches)
        {
            Assert.Equal(0f, Angle(patch), 3);
            var mesh = patch.GetComponent<MeshFilter>().sharedMesh;
            // In the body's space the head bone is 1.6 up; each vertex is Lift in front of the skin.
            Assert.All(mesh.vertices, vertex => Assert.Equal(PlayerBody.SkinDepth(vertex.y + PlayerBody.HeadHeight) + 0.0008f, vertex.z, 5));
            // The slab's UVs, with the margin around them: 9 x 4 dots about the eye's centre.
            var uv = mesh.uv;
            // The UVs average to the eye's centre dot, 122.5 and 233 out of 256.
            Assert.Equal(122.5f / 256f, uv.Average(at => at.x), 4);
            Assert.Equal(233f / 256f, uv.Average(at => at.y), 4);
            // The span is nine dots widened by an 8 percent margin, about 0.038 of the texture.
            Assert.Equal(9f * 1.08f / 256f, uv.Max(at => at.x) - uv.Min(at => at.x), 4);
            // The eye's centre falls on the pupil of the painted box, in Blue.
            var material = patch.GetComponent<MeshRenderer>().sharedMaterial;
            var picture = (Texture2D)material.mainTexture;
            // The texture may be a scaled or offset region, so the centre UV goes through the
            // material's scale and offset before a pixel is picked.
            var centre = Vector2.Scale(new Vector2(122.5f / 256f, 233f / 256f), material.mainTextureScale) + material.mainTextureOffset;
            var pixels = picture.GetPixels();
            // GetPixels is row-major from the bottom row, so the index is row times width plus
            // column.
            Assert.True(pixels[(int)(centre.y * picture.height) * picture.width + (int)(centre.x * picture.width)].r < 0.05f);
            Assert.Contains(EyeColours.Find("Blue").Iris, pixels);
        }
    }

    [Fact]
    public void TiltSavedInTheFileRaisesTheOuterEnd()
    {
        Start();
        Said("eyecolor Blue");
        Save("Tilt", "10");
        // Several frames pass so the saved Tilt reaches the patches.
        Host.Frames(4, 1f);
        Assert.All(Patches(), patch => Assert.Equal(10f, Angle(patch), 3));
    }

    [Fact]
    public void PatchesFollowAFaceThatChangesAndStayOtherwise()
    {
        Start();
        var game = Body(Host.Player).sharedMesh;
        var face = game.vertices;
        Said("eyecolor Blue");
        var before = Patches();
        var height = before[0].GetComponent<MeshFilter>().sharedMesh.vertices[UpperInner].y;
        Host.Frames(4, 1f);
        // With nothing changed, the same patch objects are kept rather than rebuilt.
        Assert.Equal(before, Patches());
        try
        {
            // The slabs' vertices, the last eight, move up.
            game.vertices = face.Select((vertex, i) => i >= face.Length - 8 ? vertex + new Vector3(0f, 0.005f, 0f) : vertex).ToArray();
            Host.Frames(4, 1f);
            var after = Patches();
            // A moved face gives fresh patch objects, whose upper edge rises by the same 0.005.
            Assert.DoesNotContain(after[0], before);
            Assert.Equal(height + 0.005f, after[0].GetComponent<MeshFilter>().sharedMesh.vertices[UpperInner].y, 4);
        }
        finally
        {
            // The original face mesh gets its vertices back even when an assertion fails.
            game.vertices = face;
        }
    }

    [Fact]
    public void TheGamesOwnColourBringsBackTheGamesMeshAndMaterial()
    {
        Start();
        var body = Body(Host.Player);
        var (mesh, material) = (body.sharedMesh, body.sharedMaterial);
        Said("eyecolor Blue");
        Said("eyecolor default");
        Assert.Empty(Patches());
        // Going back to default restores the very mesh object the body began with.
        Assert.Same(mesh, body.sharedMesh);
        Said("eyecolor Blue");
        // Turning the plugin off has the same effect as default, for mesh and material alike.
        Save("Enabled", "false");
        Assert.Empty(Patches());
        Assert.Same(mesh, body.sharedMesh);
        Assert.Same(material, body.sharedMaterial);
    }
}
