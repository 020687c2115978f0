/*
 * Reads the config file written on load and watches the logged summary as values are saved,
 * checking that an unknown colour falls back to Vanilla and that out-of-range numbers are brought
 * back into range.
 */
using System.IO;
using Xunit;

public class SettingsTests : PluginTest
{
    [Fact]
    public void LoadingWritesTheFiveSettingsAndLogsTheSummary()
    {
        Start();
        var file = File.ReadAllText(ConfigPath);
        foreach (var line in new[] { "[General]", "## Paint eye colours.", "Enabled = True", "[Eyes]", "## The eye colour of a character", "DefaultColor = Vanilla",
            "## Draw coloured eyes level.", "LevelEyes = True", "## With LevelEyes on: how far", "Tilt = 0", "## With LevelEyes off: how finely", "Detail = 4" })
        {
            Assert.Contains(line, file);
        }
        Assert.Contains("Eye colours: default Vanilla, level eyes tilted 0 degrees.", Output.ToString());
    }

    [Fact]
    public void SavingTheFileAppliesTheChangeAndKeepsValuesInRange()
    {
        Start();
        Save("DefaultColor", "Green");
        Assert.Contains("Eye colours: default Green, level eyes tilted 0 degrees.", Output.ToString());
        // An unknown name is reported with the known choices, and the summary falls back to
        // Vanilla while naming the rejected value.
        Save("DefaultColor", "Teal");
        Assert.Contains("DefaultColor 'Teal' is neither one of Vanilla, Blue", Output.ToString());
        Assert.Contains("Eye colours: default Vanilla, level eyes tilted 0 degrees ('Teal' is not a colour this mod knows).", Output.ToString());
        // A tilt of 40 is capped at 15 degrees.
        Save("Tilt", "40");
        Assert.Contains("level eyes tilted 15 degrees", Output.ToString());
        Save("LevelEyes", "false");
        // With LevelEyes off the summary reports the painting detail instead of the tilt, and a
        // saved 3 comes out as 1.
        Save("Detail", "3");
        Assert.Contains("painted in the game's eye at detail 1", Output.ToString());
    }
}
