/*
 * Reads the mod's settings, installs the patches of EyeSkin, EyeChoice and EyeRow, and passes the
 * settings on to them through ApplySettings. Settings reach ApplySettings by two paths: edits made
 * while the game runs raise _settingsChanged, and saves to the config file set a deadline in
 * _reloadAt from the watcher's threads. Update acts on both at most once a frame, reloading the
 * file first when its deadline has passed, then applying. When EyeSkin's patches went in, Update
 * also calls EyeSkin.Sweep every frame.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;

namespace EyeColor
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    // Makes the eyes a different colour.
    public class EyeColorPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// This id names the Harmony instance and begins EyeChoice.SaveKey, so changing it loses
        /// every choice already saved with characters.
        /// </summary>
        public const string PluginGuid = "com.lanbevio.valheim.eyecolor";
        public const string PluginName = "Eye Color";
        public const string PluginVersion = "1.0.0";
        private const string Section = "Eyes";

        /// <summary>
        /// Other classes log through this field, which stays null until Awake assigns it.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource Log;
        private Harmony _harmony;
        private ConfigEntry<bool> _enabled;
        private ConfigEntry<string> _default;
        private ConfigEntry<bool> _level;
        private ConfigEntry<float> _tilt;
        private ConfigEntry<int> _detail;
        private System.IO.FileSystemWatcher _watcher;

        // What the settings were last applied as, so the one-line summary only shows when it has changed.
        private string _applied = "";

        // Watching the file fires while it is still being written, so the change is read half a second
        // after the last write was seen.
        private long _reloadAt;

        // The watcher only says that the file changed; the reading is taken here, where Unity calls are
        // allowed, and the settings are applied here too.
        private bool _settingsChanged;

        // Whether the painting patches were installed; the scans run only then.
        private bool _painting;

        private void Awake()
        {
            Log = Logger;
            _enabled = Config.Bind("General", "Enabled", true,
                "Paint eye colours. Off shows the game's own eyes on everyone and hides the Eyes row. Takes effect at once.");

            // The description lists every name but the first, Vanilla, which it has already named:
            // from the eight names it joins the seven from Blue on.
            _default = Config.Bind(Section, "DefaultColor", "Vanilla",
                "The eye colour of a character that has not been given one of its own: your characters until you choose a colour for them, and other players who do not have this mod. Vanilla is the game's own pale blue. The others are "
                + string.Join(", ", EyeColours.Names, 1, EyeColours.Names.Length - 1)
                + ", or any colour as a hex code such as #40C0A0. To choose a character's own colour, use the Eyes row when making it, or play it and type 'eyecolor' in the console. Takes effect at once, also when this file is saved while the game runs.");
            _level = Config.Bind(Section, "LevelEyes", true,
                "Draw coloured eyes level. The game's eye is a slanted slab, and Feminine Figure turns its outer end down, which with an iris and a lash line can look sad. On: the eye keeps its size, outline and paint but is turned until its upper edge is level, and is drawn as a patch of its own in place of the game's. Off: the eye is painted in the game's own slab, slant and all. Takes effect at once, also when this file is saved while the game runs.");
            _tilt = Config.Bind(Section, "Tilt", 0f,
                new ConfigDescription("With LevelEyes on: how far the outer end of the eye is raised from level, in degrees. 0 is level; below 0 the outer end droops. Takes effect within a few seconds, also when this file is saved while the game runs.",
                    new AcceptableValueRange<float>(-15f, 15f)));
            _detail = Config.Bind(Section, "Detail", 4,
                new ConfigDescription("With LevelEyes off: how finely the eye is painted. The game's eye is a patch of about 9 by 4 dots of the skin picture; this is how many times finer the painted one is each way. 4 shows an iris and a pupil; 8 is sharper in close-ups; 1 is as coarse as the game. Each step up takes four times the memory: about 5 MB at 4 and 21 MB at 8, for each eye colour and skin on screen. Takes effect at once.",
                    new AcceptableValueList<int>(1, 2, 4, 8)));
            // The handler only raises a flag; Update applies the change on the next frame.
            Config.SettingChanged += (_, _) => _settingsChanged = true;
            // Applied before any patch is installed, so EyeChoice.Default, EyeRow.Enabled and
            // EyeSkin's settings are set before patched code can run.
            ApplySettings();
            _harmony = new Harmony(PluginGuid);
            _painting = EyeSkin.Install(_harmony);
            if (_painting)
            {
                Log.LogInfo("Watching for characters. 'Built level eyes' and 'Painted ... eyes' lines follow when the first one with a colour is drawn.");
            }
            EyeChoice.Install(_harmony);
            EyeRow.Install(_harmony);
            WatchConfigFile();
        }

        private void Update()
        {
            // The watcher's events set this field from other threads, so it is read atomically.
            var stamp = System.Threading.Interlocked.Read(ref _reloadAt);
            // Zero means no reload is due. Each file event pushes the deadline back, so a burst of
            // writes leads to a single reload half a second after the last.
            if (stamp != 0 && System.DateTime.UtcNow.Ticks >= stamp)
            {
                // Cleared before reading, so a write seen during the reload schedules another.
                System.Threading.Interlocked.Exchange(ref _reloadAt, 0);
                // A read that fails, because the file was not readable when the time came, simply waits
                // for the next time the file is written.
                try { Config.Reload(); _settingsChanged = true; }
                catch (System.Exception e) { Log.LogWarning("The config file could not be read again; keeping the current settings. " + e.Message); }
            }
            // Reload raises SettingChanged for the values it changes, so both paths end in one
            // ApplySettings here.
            if (_settingsChanged)
            {
                _settingsChanged = false;
                ApplySettings();
            }
            if (_painting)
            {
                EyeSkin.Sweep();
            }
        }

        private void OnDestroy()
        {
            _watcher?.Dispose();
            // Removes only the patches made under this plugin's id.
            _harmony?.UnpatchSelf();
        }

        private void ApplySettings()
        {
            // An unknown name leaves fallback at VanillaEyes, so the default becomes Vanilla.
            var known = EyeColours.TryFind(_default.Value, out var fallback);
            // The summary decides whether anything is applied. While Enabled is false it is just
            // "off", so edits to the other settings wait until Enabled changes. Detail counts only
            // with LevelEyes off, Tilt only with it on. Tilt is rounded to one decimal, so 2.01
            // and 2.04 both read "2".
            var summary = !_enabled.Value
                ? "off"
                : _level.Value
                    ? $"default {fallback.Name}, level eyes tilted {_tilt.Value:0.#} degrees"
                    : $"default {fallback.Name}, painted in the game's eye at detail {_detail.Value}";
            if (!known)
            {
                summary += " ('" + _default.Value + "' is not a colour this mod knows)";
            }
            // A reload of an unchanged file ends here without logging again.
            if (summary == _applied)
            {
                return;
            }
            _applied = summary;

            if (!known)
            {
                Log.LogWarning("DefaultColor '" + _default.Value + "' is neither one of " + string.Join(", ", EyeColours.Names)
                    + " nor a hex code such as #40C0A0, so the default is Vanilla.");
            }
            Log.LogInfo(_enabled.Value
                ? "Eye colours: " + summary + "."
                : "Eye colours are off (Enabled = false).");

            EyeChoice.Default = fallback;
            EyeRow.Enabled = _enabled.Value;
            EyeSkin.Set(_enabled.Value, _level.Value, _tilt.Value, _detail.Value);
        }

        private void WatchConfigFile()
        {
            // Editors often save by writing a new file and renaming it into place, so creating and
            // renaming the file are watched as well as changing it.
            try
            {
                var path = Config.ConfigFilePath;
                // Filtering on the file's own name keeps the other config files in the folder from
                // causing reloads.
                _watcher = new System.IO.FileSystemWatcher(System.IO.Path.GetDirectoryName(path), System.IO.Path.GetFileName(path))
                {
                    NotifyFilter = System.IO.NotifyFilters.FileName | System.IO.NotifyFilters.Size
                        | System.IO.NotifyFilters.LastWrite | System.IO.NotifyFilters.CreationTime,
                };
                System.IO.FileSystemEventHandler schedule =
                    (_, _) => System.Threading.Interlocked.Exchange(ref _reloadAt, System.DateTime.UtcNow.AddSeconds(0.5).Ticks);
                _watcher.Changed += schedule;
                _watcher.Created += schedule;
                // Renamed takes a different delegate type, so the same scheduling is written again
                // here.
                _watcher.Renamed += (_, _) => System.Threading.Interlocked.Exchange(ref _reloadAt, System.DateTime.UtcNow.AddSeconds(0.5).Ticks);
                _watcher.EnableRaisingEvents = true;
            }
            catch (System.Exception e)
            {
                // The plugin still runs; only reloading on save is lost.
                Log.LogWarning("Could not watch the config file, so changes to it apply on the next launch. " + e.Message);
            }
        }
    }
}
