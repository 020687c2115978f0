/*
 * Builds the main menu's new-character panel with a FejdStartup, lets it show for two frames, and
 * checks the Eyes row that appears in it: where it sits, how its arrows step through colours, how
 * it shares room with the other rows and when it is hidden. ShowScreen passes the panel to an
 * optional callback before activation, so a test can add a layout group or a rival row first.
 * Dispose then destroys the preview player and the startup object after each test.
 */
using System.Linq;
using EyeColor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EyeRowTests : PluginTest
{
    /// <summary>
    /// Kept so Dispose can destroy it and its preview player.
    /// </summary>
    private FejdStartup _startup;

    // The main menu's character screen, shown, with the preview player and no world.
    private RectTransform ShowScreen(System.Action<RectTransform> before = null)
    {
        Start(world: false);
        _startup = new GameObject("FejdStartup").AddComponent<FejdStartup>();
        // The row holder is taken as the beard panel's parent, the container the Eyes row is
        // expected in.
        var panel = (RectTransform)_startup.m_newCharacterPanel.GetComponent<PlayerCustomizaton>().m_beardPanel.parent;
        before?.Invoke(panel);
        _startup.m_newCharacterPanel.SetActive(true);
        // Two frames let the row be added and laid out before any test reads it.
        Host.Frames(2);
        return panel;
    }

    private static string Text(Transform row, string part) => row.Find(part).GetComponent<TMP_Text>().text;

    private static void Click(Transform row, string arrow) => row.Find(arrow).GetComponent<Button>().onClick.Invoke();

    private static float Y(RectTransform panel, string row) => ((RectTransform)panel.Find(row)).anchoredPosition.y;

    [Fact]
    public void TheEyesRowStepsThroughTheColours()
    {
        var panel = ShowScreen();
        var eyes = panel.Find("EyeColor_Eyes");
        // The row is inserted directly after the beard row.
        Assert.Equal(panel.Find("BeardRow").GetSiblingIndex() + 1, eyes.GetSiblingIndex());
        Assert.Equal("Eyes", Text(eyes, "Title"));
        Assert.Equal("Vanilla", Text(eyes, "Name"));
        Click(eyes, "Right");
        Host.Frames(2);
        Assert.Equal("Blue", Text(eyes, "Name"));
        Assert.True(Shows(_startup.GetPreviewPlayer(), EyeColours.Find("Blue")));
        // From Blue, two steps left pass Vanilla and wrap round to Hazel, the last colour.
        Click(eyes, "Left");
        Click(eyes, "Left");
        Host.Frames(1);
        Assert.Equal("Hazel", Text(eyes, "Name"));
        // Changing the beard must leave the eye choice as it was.
        Click(panel.Find("BeardRow"), "Right");
        Host.Frames(1);
        Assert.Equal("Short beard", Text(panel.Find("BeardRow"), "Name"));
        Assert.Equal("Hazel", Text(eyes, "Name"));
    }

    [Fact]
    public void RoomIsMadeUnderTheBeardRow()
    {
        var panel = ShowScreen();
        // Without a layout group the panel grows by one 50-unit row, and every row below the beard
        // is pushed down 50.
        Assert.Equal(330f, panel.rect.height, 3);
        Assert.Equal(-130f, Y(panel, "BeardRow"), 3);
        Assert.Equal(-180f, Y(panel, "EyeColor_Eyes"), 3);
        Assert.Equal(-230f, Y(panel, "SkinToneRow"), 3);
        Assert.Equal(-280f, Y(panel, "HairToneRow"), 3);
    }

    [Fact]
    public void AVerticalLayoutGroupPlacesTheRow()
    {
        var panel = ShowScreen(holder => holder.gameObject.AddComponent<VerticalLayoutGroup>());
        // With a VerticalLayoutGroup the row just joins the group, which spaces the rows 40 apart.
        Assert.Equal(280f, panel.rect.height, 3);
        Assert.Equal(Y(panel, "BeardRow") - 40f, Y(panel, "EyeColor_Eyes"), 3);
        Assert.Equal(Y(panel, "EyeColor_Eyes") - 40f, Y(panel, "SkinToneRow"), 3);
    }

    [Fact]
    public void TheRowIsLeftOffWhereFeminineFigureMadeRoomFirst()
    {
        var panel = ShowScreen(holder => new GameObject("FeminineFigure_Face", typeof(RectTransform)).transform.SetParent(holder, false));
        Assert.False(panel.Find("EyeColor_Eyes").gameObject.activeSelf);
        // The row is still made but deactivated, and the reason is logged.
        Assert.Contains("The Eyes row was left off the character screen, because Feminine Figure had already made room", Output.ToString());
    }

    [Fact]
    public void EnabledOffHidesTheRow()
    {
        var eyes = ShowScreen().Find("EyeColor_Eyes").gameObject;
        Save("Enabled", "false");
        Assert.False(eyes.activeSelf);
        Save("Enabled", "true");
        Assert.True(eyes.activeSelf);
    }

    public override void Dispose()
    {
        // Both may be null if ShowScreen was never called, hence the null-conditional access.
        Object.Destroy(_startup?.m_playerInstance);
        Object.Destroy(_startup?.gameObject);
        base.Dispose();
    }
}
