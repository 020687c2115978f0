/*
 * Checks painted eyes and how the choice is shared. With LevelEyes off, choosing a colour swaps in
 * a copy of the body material whose skin picture is upscaled with the eye painted in. Other tests
 * check that the owner's choice reaches another client's copy without filling its custom data,
 * that DefaultColor covers characters without their own colour, and that a ragdoll takes over the
 * player's colour.
 */
using System.Linq;
using EyeColor;
using UnityEngine;
using Xunit;

public class PaintingTests : PluginTest
{
    [Fact]
    public void PaintedEyesCopyTheSkinPictureWithTheEyePaintedIn()
    {
        Start("[Eyes]\nLevelEyes = false\n");
        var body = Body(Host.Player);
        var game = body.sharedMaterial;
        var skin = ((Texture2D)game.mainTexture).GetPixels();
        Said("eyecolor Green");
        var picture = (Texture2D)body.sharedMaterial.mainTexture;
        Assert.NotSame(game, body.sharedMaterial);
        // Detail 4 scales the 256-dot skin picture to 1024.
        Assert.Equal((1024, 1024), (picture.width, picture.height));
        Assert.Contains("Painted Green eyes into 'body_skin' at detail 4 (1024 x 1024).", Output.ToString());

        // The eye's dots 118-126 x 231-234 are 472-507 x 924-939 here.
        var pixels = picture.GetPixels();
        bool InEye(int x, int y) => x >= 472 && x <= 507 && y >= 924 && y <= 939;
        // Pixels inside the eye box are gathered for the colour checks below.
        var eye = Enumerable.Range(0, pixels.Length).Where(i => InEye(i % 1024, i / 1024)).Select(i => pixels[i]).ToList();
        var green = EyeColours.Find("Green");
        Assert.Contains(green.Iris, eye);
        Assert.Contains(green.Inner, eye);
        Assert.Contains(green.Rim, eye);
        // A near-black dot is the pupil.
        Assert.Contains(eye, dot => dot.r < 0.05f && dot.g < 0.05f && dot.b < 0.05f);
        // Each dot becomes a 4 × 4 block, so pixel 4100 (column 4, row 4) must equal skin dot 1 ×
        // 256 + 1 = 257; any outside pixel that differs fails with its index.
        Assert.All(Enumerable.Range(0, pixels.Length).Where(i => !InEye(i % 1024, i / 1024) && !pixels[i].Equals(skin[i / 1024 / 4 * 256 + i % 1024 / 4])), i => Assert.Fail("dot " + i + " changed"));

        // Detail 1 keeps the skin's 256 size, and detail 8 doubles 1024 to 2048.
        Save("Detail", "1");
        Assert.Equal(256, body.sharedMaterial.mainTexture.width);
        Save("Detail", "8");
        Assert.Equal(2048, body.sharedMaterial.mainTexture.height);
        Said("eyecolor default");
        Assert.Same(game, body.sharedMaterial);
        Said("eyecolor Green");
        Save("Enabled", "false");
        Assert.Same(game, body.sharedMaterial);
    }

    [Fact]
    public void AnotherClientsCopyIsDrawnInTheOwnersChoice()
    {
        Start();
        var purple = EyeColours.Find("Purple");
        Said("eyecolor Purple");
        // The copy shows the colour while its custom data stays empty.
        Assert.Empty(Host.Copy.m_customData);
        Assert.True(Shows(Host.Copy, purple));
        // Forgetting the choice is shared too, so the copy does not keep the old colour.
        Said("eyecolor default");
        Assert.False(Shows(Host.Copy, purple));
    }

    [Fact]
    public void ACharacterWithoutItsOwnColourIsDrawnInTheDefault()
    {
        Start("[Eyes]\nDefaultColor = Red\n");
        Assert.True(Shows(Host.Player, EyeColours.Find("Red")));
        Said("eyecolor Blue");
        Assert.False(Shows(Host.Player, EyeColours.Find("Red")));
    }

    [Fact]
    public void ARagdollTakesOverThePlayersColour()
    {
        Start();
        Said("eyecolor Brown");
        var ragdoll = Host.Player.OnDeath();
        Host.Frames(3);
        // The colour is stored by name on the ragdoll's ZDO under EyeColor_colour.
        Assert.True(ragdoll.GetComponent<ZNetView>().GetZDO().GetString("EyeColor_colour".GetStableHashCode(), out var eyes));
        Assert.Equal("Brown", eyes);
        Assert.True(Shows(ragdoll, EyeColours.Find("Brown")));
        Object.Destroy(ragdoll.gameObject);
    }
}
