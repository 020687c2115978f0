using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using EyeColor;
using UnityEngine;

// Harmony's patches and the plug-in's statics are process-wide, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Loads the plug-in as the example does, with the console's and the log's lines captured.
public abstract class PluginTest : IDisposable
{
    protected static readonly string ConfigPath = Path.GetFullPath(Path.Combine("BepInEx", "config", EyeColorPlugin.PluginGuid + ".cfg"));
    protected readonly StringWriter Output = new StringWriter();
    private readonly TextWriter _console = Console.Out;
    protected Host Host;

    protected PluginTest()
    {
        Console.SetOut(Output);
    }

    // Starts from a config file holding only these lines, as a user's edited file would.
    protected Host Start(string settings = "", bool world = true)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
        File.WriteAllText(ConfigPath, settings);
        Host = new Host();
        if (world) Host.EnterWorld();
        Host.Frames(2);
        return Host;
    }

    // Saves one setting into the file while the game runs, and runs frames until it has been read.
    protected void Save(string key, string value)
    {
        File.WriteAllText(ConfigPath, Regex.Replace(File.ReadAllText(ConfigPath), "^" + key + " = .*$", key + " = " + value, RegexOptions.Multiline));
        for (var waited = 0; waited < 12; waited++)
        {
            Thread.Sleep(100);
            Host.Frames(1);
        }
    }

    protected string Said(string line)
    {
        Output.GetStringBuilder().Clear();
        Host.Run(line);
        return Output.ToString();
    }

    // Every picture a character is drawn with: its body's, and its level eyes'.
    protected static Color[][] Pictures(Component character)
    {
        return character.GetComponentsInChildren<Renderer>(true)
            .Select(renderer => ((Texture2D)renderer.sharedMaterial.mainTexture).GetPixels()).ToArray();
    }

    protected static bool Shows(Component character, EyeColour colour)
    {
        return Pictures(character).Any(pixels => pixels.Contains(colour.Iris));
    }

    protected static SkinnedMeshRenderer Body(Component character) => character.GetComponent<VisEquipment>().m_bodyModel;

    public virtual void Dispose()
    {
        Host?.Dispose();
        Console.SetOut(_console);
    }
}
