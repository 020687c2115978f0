/*
 * Drives the eyecolor console command through Said and checks its replies, the value saved in the
 * player's custom data and its tab options. A separate test calls EyeColours.Find and TryFind
 * directly, without Start, to check name and hex lookup.
 */
using EyeColor;
using Xunit;

public class ConsoleTests : PluginTest
{
    [Fact]
    public void EyecolorTellsGivesAndForgetsColours()
    {
        Start();
        Assert.Contains("Astrid has no eye colour of its own, so the default, Vanilla. Colours: Vanilla, Blue, Green, Purple, Pink, Red, Brown, Hazel, or a hex code", Said("eyecolor"));
        Assert.Contains("Astrid now has Green eyes.", Said("eyecolor green"));
        Assert.Contains("Astrid has Green eyes.", Said("eyecolor"));
        Assert.Contains("Astrid now has #40C0A0 eyes.", Said("eyecolor 40c0a0"));
        Assert.Contains("Astrid now has #4080FF eyes.", Said("eyecolor #4080ff"));
        // Whatever spelling was typed, the saved value is the normalised code with a leading # and
        // upper-case digits, the same text the reply shows.
        Assert.Equal("#4080FF", Host.Player.m_customData[EyeChoice.SaveKey]);
        Assert.Contains("Astrid now has no eye colour of its own, so the default, Vanilla.", Said("eyecolor default"));
        Assert.Contains("There is no eye colour called 'teal'.", Said("eyecolor teal"));
        // Tab completion offers the named colours in menu order plus the word default, and no hex
        // codes.
        Assert.Equal(new[] { "Vanilla", "Blue", "Green", "Purple", "Pink", "Red", "Brown", "Hazel", "default" }, Terminal.commands["eyecolor"].GetTabOptions());
    }

    [Fact]
    public void EyecolorWithoutACharacterSaysToEnterAWorld()
    {
        Start(world: false);
        Assert.Contains("Enter a world with a character first.", Said("eyecolor Blue"));
    }

    [Fact]
    public void ColoursAreFoundByTrimmedNameOrByExactlySixHexDigits()
    {
        Assert.Same(EyeColours.Find("Hazel"), EyeColours.Find("  hAZEL "));
        Assert.True(EyeColours.TryFind(" vanilla", out var vanilla) && vanilla.IsVanilla);
        // Five or seven digits, a non-hex digit, an empty string and an unknown name all fail, yet
        // the out value is still set to the vanilla colour rather than left null.
        foreach (var wrong in new[] { "", "#12345", "1234567", "#GGGGGG", "Teal" })
        {
            Assert.False(EyeColours.TryFind(wrong, out var fallback));
            Assert.Same(EyeColours.VanillaEyes, fallback);
        }
        // Every spelling of one code is the same colour, its Inner toward white and its Rim darker.
        var hex = EyeColours.Find("#40c0a0");
        Assert.Same(hex, EyeColours.Find("40C0A0"));
        Assert.Equal("#40C0A0", hex.Name);
        Assert.Equal(0x40 / 255f, hex.Iris.r, 4);
        // Inner moves each channel 38 percent of the way to 1: for 0x40, 0.251 + 0.749 × 0.38 ≈
        // 0.536.
        Assert.Equal(0x40 / 255f + (1f - 0x40 / 255f) * 0.38f, hex.Inner.r, 4);
        // Rim scales the channel by 0.36: for green 0xC0, 0.753 × 0.36 ≈ 0.271.
        Assert.Equal(0xC0 / 255f * 0.36f, hex.Rim.g, 4);
    }
}
