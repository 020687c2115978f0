using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace EyeColor
{
    // Draws every character's eyes in its colour: painted into a copy of the skin picture, or, with
    // LevelEyes on, as level patches of their own in place of the game's slanted eyes.
    internal static class EyeSkin
    {
        // Level eyes are built again this often, in seconds, so a face that changes is followed.
        private const float RebuildEvery = 3f;

        // Level eyes are painted this many dots for each of the picture's.
        private const int LevelDetail = 8;

        // The paint, outwards from the eye's centre, in its half height.
        private const float PupilRadius = 0.35f;
        private const float InnerRadius = 0.55f;
        private const float IrisRadius = 0.85f;
        private const float RimRadius = 1f;

        // The lash line runs this far down from the eye's upper edge, in its half height.
        private const float LashWidth = 0.2f;

        private static readonly Color Pupil = new Color(0.03f, 0.02f, 0.02f, 1f);
        private static readonly Color White = new Color(0.93f, 0.91f, 0.88f, 1f);
        private static readonly Color Lash = new Color(0.12f, 0.07f, 0.05f, 1f);

        // What one character shows, and what the game gave it.
        private sealed class Drawn
        {
            public VisEquipment Character;
            public SkinnedMeshRenderer Body;

            // The game's own mesh and material: what the body had when this mod had not set it.
            public Mesh GameMesh;
            public Material GameMaterial;

            // What this mod last put on the body.
            public Mesh Mesh;
            public Material Material;

            public EyeColour Shown;
            public int Settings = -1;

            // The level eyes, with what they were built from.
            public readonly List<GameObject> Patches = new List<GameObject>();
            public List<EyeDecalData> Decals = new List<EyeDecalData>();
            public EyeColour PatchColour;
            public float PatchTilt;
        }

        private static readonly Dictionary<VisEquipment, Drawn> Characters = new Dictionary<VisEquipment, Drawn>();

        // Painted pictures, shared by every character with the same skin and colour.
        private static readonly Dictionary<(Texture2D, EyeColour, int), Texture2D> Painted = new Dictionary<(Texture2D, EyeColour, int), Texture2D>();
        private static readonly Dictionary<(Texture2D, EyeColour), Texture2D> Boxes = new Dictionary<(Texture2D, EyeColour), Texture2D>();

        // Each game mesh without its eye slabs, for level eyes.
        private static readonly Dictionary<Mesh, Mesh> Stripped = new Dictionary<Mesh, Mesh>();

        private static bool _enabled = true;
        private static bool _level = true;
        private static float _tilt;
        private static int _detail = 4;

        // Counts each Set, so every character is drawn again after one.
        private static int _settings;
        private static float _rebuildAt;

        internal static bool Install(Harmony harmony)
        {
            var update = AccessTools.Method(typeof(VisEquipment), "UpdateVisuals");
            if (update == null)
            {
                EyeColorPlugin.Log.LogWarning("VisEquipment.UpdateVisuals was not found in this game version, so eyes keep the game's colour. The 'eyecolor' console command still works.");
                return false;
            }
            harmony.Patch(update, postfix: new HarmonyMethod(typeof(EyeSkin), nameof(AfterUpdateVisuals)));
            return true;
        }

        // The game dresses every character here, so each one is seen.
        private static void AfterUpdateVisuals(VisEquipment __instance)
        {
            if (!Characters.ContainsKey(__instance) && __instance.m_bodyModel)
            {
                Characters[__instance] = new Drawn { Character = __instance, Body = __instance.m_bodyModel };
            }
        }

        internal static void Set(bool enabled, bool level, float tilt, int detail)
        {
            _enabled = enabled;
            _level = level;
            _tilt = tilt;
            _detail = detail;
            foreach (var key in Painted.Keys.Where(key => key.Item3 != detail).ToList())
            {
                Object.Destroy(Painted[key]);
                Painted.Remove(key);
            }
            _settings++;
        }

        internal static void Sweep()
        {
            foreach (var gone in Characters.Keys.Where(character => !character || !character.m_bodyModel).ToList())
            {
                Characters.Remove(gone);
            }
            var rebuild = Time.time >= _rebuildAt;
            if (rebuild)
            {
                _rebuildAt = Time.time + RebuildEvery;
            }
            foreach (var drawn in Characters.Values)
            {
                Draw(drawn, rebuild);
            }
        }

        private static void Draw(Drawn drawn, bool rebuild)
        {
            var body = drawn.Body;
            // Whatever the game has put on the body since is its own.
            var changed = false;
            if (body.sharedMesh != drawn.Mesh)
            {
                drawn.GameMesh = body.sharedMesh;
                changed = true;
            }
            if (body.sharedMaterial != drawn.Material)
            {
                drawn.GameMaterial = body.sharedMaterial;
                changed = true;
            }
            var colour = _enabled ? EyeChoice.For(drawn.Character, drawn.Character.GetComponent<ZNetView>()) : EyeColours.VanillaEyes;
            if (!changed && colour == drawn.Shown && drawn.Settings == _settings)
            {
                if (rebuild && drawn.Patches.Count > 0)
                {
                    Level(drawn, colour);
                }
                return;
            }
            drawn.Shown = colour;
            drawn.Settings = _settings;

            if (colour.IsVanilla)
            {
                Show(drawn, drawn.GameMesh, drawn.GameMaterial);
                RemovePatches(drawn);
            }
            else if (!_level)
            {
                var skin = (Texture2D)drawn.GameMaterial.mainTexture;
                if (!Painted.TryGetValue((skin, colour, _detail), out var picture))
                {
                    picture = Paint(skin, 0, 0, skin.width, skin.height, _detail, colour, EyeDecal.Build(drawn.GameMesh, 0f));
                    Painted[(skin, colour, _detail)] = picture;
                }
                Show(drawn, drawn.GameMesh, new Material(drawn.GameMaterial) { mainTexture = picture });
                RemovePatches(drawn);
            }
            else
            {
                Show(drawn, StrippedOf(drawn.GameMesh), drawn.GameMaterial);
                Level(drawn, colour);
            }
        }

        private static void Show(Drawn drawn, Mesh mesh, Material material)
        {
            // A copy of the game's material made here is let go once it is replaced.
            if (drawn.Material != drawn.GameMaterial && drawn.Material != material)
            {
                Object.Destroy(drawn.Material);
            }
            drawn.Body.sharedMesh = drawn.Mesh = mesh;
            drawn.Body.sharedMaterial = drawn.Material = material;
        }

        private static Mesh StrippedOf(Mesh game)
        {
            if (Stripped.TryGetValue(game, out var stripped))
            {
                return stripped;
            }
            var uv = game.uv;
            var triangles = game.triangles;
            var kept = new List<int>();
            for (var t = 0; t + 2 < triangles.Length; t += 3)
            {
                if (!EyeDecal.IsSlab(uv, triangles, t))
                {
                    kept.AddRange(new[] { triangles[t], triangles[t + 1], triangles[t + 2] });
                }
            }
            stripped = Object.Instantiate(game);
            stripped.name = game.name + " without eyes";
            stripped.triangles = kept.ToArray();
            Stripped[game] = stripped;
            return stripped;
        }

        // Builds level eyes from the game's mesh, unless those shown still fit its slabs, the tilt and
        // the colour.
        private static void Level(Drawn drawn, EyeColour colour)
        {
            var decals = EyeDecal.Build(drawn.GameMesh, _tilt);
            if (drawn.Patches.Count == decals.Count && drawn.PatchColour == colour && drawn.PatchTilt == _tilt
                && drawn.Decals.Zip(decals, (was, now) => EyeDecal.SameCorners(was.Corners, now.Corners)).All(same => same))
            {
                return;
            }
            RemovePatches(drawn);
            var skin = (Texture2D)drawn.GameMaterial.mainTexture;
            EyeDecal.Box(skin.width, skin.height, out var left, out var bottom, out var wide, out var high);
            if (!Boxes.TryGetValue((skin, colour), out var picture))
            {
                picture = Paint(skin, left, bottom, wide, high, LevelDetail, colour, decals);
                Boxes[(skin, colour)] = picture;
            }
            var poses = drawn.GameMesh.bindposes;
            foreach (var decal in decals)
            {
                // The patch hangs under the eye's bone, so its vertices go into the bone's space.
                var patch = new GameObject("EyeColor_Eye");
                patch.transform.SetParent(drawn.Body.bones[decal.Bone], false);
                patch.AddComponent<MeshFilter>().sharedMesh = new Mesh
                {
                    name = "EyeColor_Eye",
                    vertices = decal.Vertices.Select(vertex => poses[decal.Bone].MultiplyPoint3x4(vertex)).ToArray(),
                    normals = decal.Normals.Select(normal => poses[decal.Bone].MultiplyVector(normal)).ToArray(),
                    uv = decal.Uv,
                    triangles = decal.Triangles,
                };
                // The picture is the box alone, so the UVs are moved and scaled onto it.
                patch.AddComponent<MeshRenderer>().sharedMaterial = new Material(drawn.GameMaterial)
                {
                    mainTexture = picture,
                    mainTextureScale = new Vector2((float)skin.width / wide, (float)skin.height / high),
                    mainTextureOffset = new Vector2(-(float)left / wide, -(float)bottom / high),
                };
                drawn.Patches.Add(patch);
            }
            drawn.Decals = decals;
            drawn.PatchColour = colour;
            drawn.PatchTilt = _tilt;
            EyeColorPlugin.Log.LogInfo("Built level eyes for " + drawn.Character.name + ": " + decals.Count + " eye(s) that slanted "
                + string.Join(" and ", decals.Select(decal => decal.Slant.ToString("0.#"))) + " degrees, now at " + _tilt.ToString("0.#") + ".");
        }

        private static void RemovePatches(Drawn drawn)
        {
            foreach (var patch in drawn.Patches)
            {
                // Each patch's mesh and material were made for it alone, and go with it.
                Object.Destroy(patch.GetComponent<MeshFilter>().sharedMesh);
                Object.Destroy(patch.GetComponent<MeshRenderer>().sharedMaterial);
                Object.Destroy(patch);
            }
            drawn.Patches.Clear();
            drawn.Decals.Clear();
        }

        // A copy of part of the skin picture, each dot made detail x detail dots, with the eyes painted
        // where the eye slabs take their UVs from.
        private static Texture2D Paint(Texture2D skin, int left, int bottom, int wide, int high, int detail, EyeColour colour, List<EyeDecalData> eyes)
        {
            var source = skin.GetPixels();
            var across = wide * detail;
            var pixels = new Color[across * high * detail];
            for (var y = 0; y < high * detail; y++)
            {
                for (var x = 0; x < across; x++)
                {
                    pixels[y * across + x] = source[(bottom + y / detail) * skin.width + left + x / detail];
                }
            }
            foreach (var eye in eyes.Select(decal => decal.Shape))
            {
                // The eye's extent in the new picture's dots.
                var low = new Vector2((eye.Uv.Min(uv => uv.x) * skin.width - left) * detail, (eye.Uv.Min(uv => uv.y) * skin.height - bottom) * detail);
                var top = new Vector2((eye.Uv.Max(uv => uv.x) * skin.width - left) * detail, (eye.Uv.Max(uv => uv.y) * skin.height - bottom) * detail);
                var centre = (low + top) / 2f;
                var half = (top.y - low.y) / 2f;
                for (var y = Mathf.FloorToInt(low.y); y < Mathf.CeilToInt(top.y); y++)
                {
                    for (var x = Mathf.FloorToInt(low.x); x < Mathf.CeilToInt(top.x); x++)
                    {
                        // The middle of the dot, in half heights from the centre.
                        var dx = (x + 0.5f - centre.x) / half;
                        var dy = (y + 0.5f - centre.y) / half;
                        var r = Mathf.Sqrt(dx * dx + dy * dy);
                        pixels[y * across + x] = dy > 1f - LashWidth ? Lash
                            : r < PupilRadius ? Pupil
                            : r < InnerRadius ? colour.Inner
                            : r < IrisRadius ? colour.Iris
                            : r < RimRadius ? colour.Rim
                            : White;
                    }
                }
            }
            var picture = new Texture2D(across, high * detail) { name = skin.name + " " + colour.Name + " eyes" };
            picture.SetPixels(pixels);
            picture.Apply();
            EyeColorPlugin.Log.LogInfo("Painted " + colour.Name + " eyes into '" + skin.name + "' at detail " + detail
                + " (" + picture.width + " x " + picture.height + ").");
            return picture;
        }
    }
}
