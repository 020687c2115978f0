using System;
using System.Collections.Generic;
using HarmonyLib;

namespace EyeColor
{
    // Lets a player choose their own eye colour: a name from the config list, any colour as a hex code
    // such as #40C0A0, or 'default' to forget a choice. The choice is saved with the character, so it
    // travels with the character to other worlds and to other players' screens, and is remembered the
    // next time the character is played. The console command is 'eyecolor'.
    internal static class EyeChoice
    {
        /// <summary>
        /// Set before the registration is tried, so the command is added at most once even if the
        /// console is set up again or adding it throws.
        /// </summary>
        private static bool _commandAdded;

        // The colour the character is drawn in: its own choice, or Default when it has none of its own.
        internal static EyeColour For(VisEquipment character, ZNetView view)
        {
            // With no valid network view there is no shared value, so only the local player's own
            // saved choice can count.
            var zdo = view != null && view.IsValid() ? view.GetZDO() : null;
            var player = character.m_playerComponent;

            // Your own character: what is saved to the world, and what is sent to everyone else.
            string saved = null;
            // A saved empty string still counts as a choice here. It wins over the shared value
            // and is shared in turn, so other players also fall back to the default.
            if (player != null && player.m_customData.TryGetValue(SaveKey, out var chosen))
            {
                saved = chosen;
                // Only the owner writes the shared value, and only when it differs, so repeated
                // calls leave it alone once it matches.
                if (zdo != null && view.IsOwner() && !(zdo.GetString(SharedKey, out var shared) && shared == chosen))
                {
                    zdo.Set(SharedKey, chosen);
                }
            }
            else if (zdo != null && zdo.GetString(SharedKey, out var fromServer))
            {
                saved = fromServer;
            }

            // Empty or unrecognised names resolve to Default rather than null.
            return !string.IsNullOrEmpty(saved) && EyeColours.TryFind(saved, out var colour) ? colour : Default;
        }

        // The name of the character's colour, or of Default when it has none of its own.
        internal static string NameFor(Player player)
        {
            return player.m_customData.TryGetValue(SaveKey, out var chosen)
                && !string.IsNullOrEmpty(chosen)
                && EyeColours.TryFind(chosen, out var colour)
                    ? colour.Name
                    : Default.Name;
        }

        // The next colour along in the config order, or the one before when the direction is negative,
        // wrapping around at both ends. The character's choice is set to it.
        internal static string Step(Player player, int direction)
        {
            var names = EyeColours.Names;
            var current = NameFor(player);
            // A hex colour is not in the list, so it gives -1 here.
            var here = Array.FindIndex(names, name => string.Equals(name, current, StringComparison.OrdinalIgnoreCase));
            if (here < 0)
            {
                // From a colour outside the list, a forward step lands on the first name and a
                // backward step on the last.
                here = direction > 0 ? -1 : 0;
            }
            // C#'s % keeps the sign of the left side, so the length is added back. With 8 names, 0
            // stepped by -1 gives (-1 % 8 + 8) % 8 = 7.
            here = ((here + direction) % names.Length + names.Length) % names.Length;
            // Only the saved choice changes here; For passes it on to other players when the
            // owner's character is next drawn.
            player.m_customData[SaveKey] = names[here];
            return names[here];
        }

        internal static void Install(Harmony harmony)
        {
            // The console command is added once the console has been set up.
            var init = AccessTools.Method(typeof(Terminal), "InitTerminal");
            // Without this method the command is skipped, but the ragdoll patch below is still
            // installed.
            if (init == null)
            {
                EyeColorPlugin.Log.LogWarning("Terminal.InitTerminal was not found in this game version, so the 'eyecolor' console command is missing.");
            }
            else
            {
                harmony.Patch(init, postfix: new HarmonyMethod(typeof(EyeChoice), nameof(AddCommand)));
            }

            // A character's ragdoll takes over its eye colour.
            var died = AccessTools.Method(typeof(Humanoid), "OnRagdollCreated");
            if (died != null)
            {
                harmony.Patch(died, postfix:
                    new HarmonyMethod(typeof(EyeChoice), nameof(AfterRagdollCreated)));
            }
        }

        private static void AfterRagdollCreated(Humanoid __instance, Ragdoll ragdoll)
        {
            try
            {
                // The Unity null test also catches a ragdoll that has already been destroyed.
                if (!ragdoll || !(__instance is Player))
                {
                    return;
                }
                var view = __instance.GetComponent<ZNetView>();
                var fallen = ragdoll.GetComponent<ZNetView>();
                // Only the ragdoll's owner may write to its ZDO.
                if (!view || !fallen || !view.IsValid() || !fallen.IsValid() || !fallen.IsOwner())
                {
                    return;
                }
                // Nothing is copied when the player made no choice, so the ragdoll shows the
                // default.
                if (view.GetZDO().GetString(SharedKey, out var eyes) && !string.IsNullOrEmpty(eyes))
                {
                    fallen.GetZDO().Set(SharedKey, eyes);
                }
            }
            catch (Exception e)
            {
                // Caught so that a failure here does not propagate out of the game's ragdoll
                // creation.
                EyeColorPlugin.Log.LogDebug("A fallen character's eye colour could not be passed on: " + e.Message);
            }
        }

        private static void AddCommand()
        {
            if (_commandAdded)
            {
                return;
            }
            _commandAdded = true;

            try
            {
                // Args[0] is the command itself. With no second word, Choose gets an empty string
                // and lists the colours.
                new Terminal.ConsoleCommand(
                    Command,
                    "[colour] gives your character an eye colour: a name, or any colour as a hex code such as " + ExampleHex
                    + ". With nothing after it, it lists the names; '" + UseDefault + "' forgets the choice.",
                    args => args.Context?.AddString(Choose(args.Args.Length > 1 ? args.Args[1] : "")),
                    false,
                    false,
                    false,
                    false,
                    false,
                    false,
                    () =>
                    {
                        var options = new List<string>(EyeColours.Names);
                        options.Add(UseDefault);
                        return options;
                    },
                    false,
                    false,
                    false);
            }
            catch (Exception e)
            {
                EyeColorPlugin.Log.LogWarning("The 'eyecolor' console command could not be added: " + e.Message);
            }
        }

        private static string Choose(string name)
        {
            var choices = string.Join(", ", EyeColours.Names);
            var player = Player.m_localPlayer;
            if (player == null)
            {
                return "Enter a world with a character first.";
            }
            // An empty saved value means the choice was forgotten.
            var hasOwn = player.m_customData.TryGetValue(SaveKey, out var own) && !string.IsNullOrEmpty(own);
            if (string.IsNullOrWhiteSpace(name))
            {
                return player.GetPlayerName() + " has "
                    + (hasOwn ? own + " eyes" : "no eye colour of its own, so the default, " + Default.Name)
                    + ". Colours: " + choices + ", or a hex code such as " + ExampleHex + ". Type '" + Command + " <colour>'"
                    + " to choose one, or '" + Command + " " + UseDefault + "' to forget the choice.";
            }
            if (string.Equals(name, UseDefault, StringComparison.OrdinalIgnoreCase))
            {
                // An empty string is stored rather than removing the key. Without the key, For
                // would read the shared value and bring back the old colour.
                player.m_customData[SaveKey] = "";
                return player.GetPlayerName() + " now has no eye colour of its own, so the default, " + Default.Name + ".";
            }
            if (!EyeColours.TryFind(name, out var colour))
            {
                return "There is no eye colour called '" + name + "'. Colours: " + choices + ", or a hex code such as " + ExampleHex + ".";
            }
            // The resolved name is stored, so '40c0a0' is saved as '#40C0A0'.
            player.m_customData[SaveKey] = colour.Name;
            EyeColorPlugin.Log.LogInfo(player.GetPlayerName() + " was given " + colour.Name + " eyes.");
            return player.GetPlayerName() + " now has " + colour.Name + " eyes. It is saved with the character.";
        }

        /// <summary>
        /// Changing this key loses every character's saved choice.
        /// </summary>
        internal const string SaveKey = EyeColorPlugin.PluginGuid + ".colour";
        /// <summary>
        /// The shared value is read by this hash on every client, so all clients must hash the same
        /// string.
        /// </summary>
        private static readonly int SharedKey = StringExtensionMethods.GetStableHashCode("EyeColor_colour");

        // What a character without a colour of its own is drawn in: the game's own blue at first, then
        // the colour of the 'DefaultColor' setting.
        internal static EyeColour Default = EyeColours.VanillaEyes;
        private const string Command = "eyecolor";

        private const string ExampleHex = "#40C0A0";
        private const string UseDefault = "default";
    }
}
