using System.Collections.Generic;
using UnityEngine;

namespace EyeColor
{
    // An eye colour: what the iris is drawn in, the pale ring nearest the pupil, and the darker ring around
    // it.
    public sealed class EyeColour
    {
        public string   Name = "";
        public Color    Iris;
        public Color    Inner;
        public Color    Rim;

        // The game's own blue. Choosing it restores the vanilla eyes, the same as leaving the colour
        // unset, but is shown under its own name.
        public bool     IsVanilla;
    }

    // The eye colours the config file can choose between. A name, or a colour as a hex code such as
    // #40C0A0; the file is the readable list.
    public static class EyeColours
    {
        public const string Vanilla = "Vanilla";

        /// <summary>
        /// Its colour fields are left at their defaults; IsVanilla is what marks it.
        /// </summary>
        public static readonly EyeColour VanillaEyes = new EyeColour { Name = Vanilla, IsVanilla = true };

        public static readonly EyeColour[] All = new EyeColour[]
        {
            // Inner toward white, Rim toward a dark tint of the same colour.
            Make("Blue",   0.20f, 0.47f, 0.92f,  0.52f, 0.76f, 1.00f,  0.05f, 0.13f, 0.38f),
            Make("Green",  0.20f, 0.66f, 0.27f,  0.62f, 0.90f, 0.42f,  0.04f, 0.24f, 0.09f),
            Make("Purple", 0.52f, 0.27f, 0.86f,  0.78f, 0.60f, 1.00f,  0.20f, 0.07f, 0.40f),
            Make("Pink",   0.95f, 0.36f, 0.68f,  1.00f, 0.70f, 0.86f,  0.52f, 0.10f, 0.33f),
            Make("Red",    0.84f, 0.08f, 0.06f,  1.00f, 0.36f, 0.18f,  0.32f, 0.01f, 0.01f),
            Make("Brown",  0.47f, 0.25f, 0.09f,  0.72f, 0.42f, 0.15f,  0.17f, 0.07f, 0.02f),
            Make("Hazel",  0.55f, 0.44f, 0.18f,  0.80f, 0.56f, 0.20f,  0.22f, 0.20f, 0.08f),
        };

        /// <summary>
        /// A new array on each call, with Vanilla at index 0 and then All in order. The settings
        /// text skips index 0 to list the others.
        /// </summary>
        public static string[] Names
        {
            get
            {
                var names = new string[All.Length + 1];
                names[0] = Vanilla;
                for (var i = 0; i < All.Length; i++)
                {
                    names[i + 1] = All[i].Name;
                }
                return names;
            }
        }

        // Found by name first, then as a hex code such as #40C0A0. Hex colours are remembered while the
        // game is running, so every spelling of one finds the same colour.
        private static readonly Dictionary<string, EyeColour> Custom
            = new Dictionary<string, EyeColour>(System.StringComparer.OrdinalIgnoreCase);

        public static bool TryFind(string name, out EyeColour colour)
        {
            // On failure the result is Vanilla, so callers can use it directly.
            colour = VanillaEyes;
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }
            // The trimmed spelling is the one looked up and remembered.
            name = name.Trim();
            if (string.Equals(name, Vanilla, System.StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            foreach (var known in All)
            {
                if (string.Equals(known.Name, name, System.StringComparison.OrdinalIgnoreCase))
                {
                    colour = known;
                    return true;
                }
            }
            if (Custom.TryGetValue(name, out var earlier))
            {
                colour = earlier;
                return true;
            }
            // The '#' is optional, and exactly six hex digits are required; six digits always fit
            // in an int.
            var digits = name.StartsWith("#", System.StringComparison.Ordinal) ? name.Substring(1) : name;
            if (digits.Length != 6
                || !int.TryParse(digits, System.Globalization.NumberStyles.HexNumber,
                    System.Globalization.CultureInfo.InvariantCulture, out var value))
            {
                return false;
            }
            var iris = new Color(((value >> 16) & 0xFF) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f, 1f);
            // For #40C0A0 the iris is about (0.25, 0.75, 0.63). Inner moves 38% of the way to
            // white, giving r ≈ 0.54. Rim keeps 36% of each channel, giving r ≈ 0.09.
            colour = new EyeColour
            {
                Name  = "#" + digits.ToUpperInvariant(),
                Iris  = iris,
                Inner = Color.Lerp(iris, Color.white, 0.38f),
                Rim   = new Color(iris.r * 0.36f, iris.g * 0.36f, iris.b * 0.36f, 1f),
            };
            // A colour already remembered under the code's shown spelling is used as itself; otherwise the
            // new one is remembered under that spelling. Either way it is also remembered under the
            // spelling that was asked for.
            if (Custom.TryGetValue(colour.Name, out var preset))
            {
                // So '40c0a0' and '#40C0A0' resolve to the same instance.
                colour = preset;
            }
            else
            {
                Custom[colour.Name] = colour;
            }
            // Entries are never removed, so every new spelling asked for adds one for as long as
            // the game runs.
            Custom[name] = colour;
            return true;
        }

        public static EyeColour Find(string name)
        {
            return TryFind(name, out var colour) ? colour : VanillaEyes;
        }

        private static EyeColour Make(string name, float irisR, float irisG, float irisB,
            float innerR, float innerG, float innerB, float rimR, float rimG, float rimB)
        {
            return new EyeColour
            {
                Name  = name,
                Iris  = new Color(irisR, irisG, irisB, 1f),
                Inner = new Color(innerR, innerG, innerB, 1f),
                Rim   = new Color(rimR, rimG, rimB, 1f),
            };
        }
    }
}
