/*
 * Drives the main window through the saved state file. Each test saves or writes a state, opens
 * the form with Ui.Open and inspects the camera panels, tabs and cards it builds. StateTest puts
 * the earlier state file back after each test. Because of that, a second Ui.Open within one test
 * reads only what closing the first form saved.
 */
using System.Reflection;
using X50Remote.UI;

namespace X50Remote.Tests;

public sealed class MainFormTests : StateTest
{
    [Fact]
    public void StartRestoresTheSavedCamerasTabAndPage()
    {
        // SelectedIndex 1 points at the unnamed camera 7, so its tab must come up selected on the
        // audio page.
        using var form = Ui.Open(new AppState
        {
            Cameras = [new() { Number = 3, Name = "Studio", Ip = "127.0.0.5" }, new() { Number = 7, Ip = "127.0.0.6" }],
            SelectedIndex = 1,
            Page = X50Device.PageAudio,
        });

        var panels = Ui.Panels(form);
        Assert.Equal("X50 Remote", form.Text);
        // An unnamed camera's title falls back to FS plus its number, here FS7.
        Assert.Equal(["Studio", "FS7"], panels.Select(p => p.Title));
        // The FS prefix appears in the subtitle only when a name has taken the title; the unnamed
        // camera shows just its address.
        Assert.Equal(["FS3  ·  127.0.0.5", "127.0.0.6"], panels.Select(p => p.Subtitle));
        Assert.Equal(1, Ui.Tabs(form).SelectedIndex);
        // Hidden cards are filtered out, so this pins exactly which cards the audio page shows.
        Assert.Equal(["Output gain", "Mute", "Input delay"],
            Ui.All<Card>(panels[1]).Where(c => c.Visible).Select(c => c.Title));
    }

    [Fact]
    public void EditedHeaderPageAndBoundsAreSavedOnCloseAndRestored()
    {
        using (var form = Ui.Open(new AppState { Cameras = [new() { Number = 1 }] }))
        {
            var panel = Ui.Panels(form).Single();
            var name = Ui.All<FieldBox>(panel).First(f => f is not ValueBox);
            // The number's ValueBox shares a parent with the name box, which is the first FieldBox
            // that is not a ValueBox.
            Ui.All<ValueBox>(name.Parent).Single().Value = 4;
            name.Text = "Cam A";
            Ui.All<PageStrip>(panel).Single().SelectedIndex = 3;
            Assert.Equal("Cam A", panel.Title);
            // With no IP the subtitle reads No address, and the new number 4 shows at once.
            Assert.Equal("FS4  ·  No address", panel.Subtitle);
            form.Bounds = new Rectangle(10, 20, 900, 700);
            form.Close();
        }

        using var again = Ui.Open();
        var restored = Ui.Panels(again).Single();
        Assert.Equal((4, "Cam A"), (restored.Number, restored.CameraName));
        Assert.Equal(X50Device.PageOutput, restored.Page);
        Assert.Equal(new Rectangle(10, 20, 900, 700), again.Bounds);
    }

    [Fact]
    public void OlderLayoutConvertsNumberingCamerasByPosition()
    {
        // This layout has no camera numbers, so cameras are numbered by position; the junk entry
        // still yields camera 2, with no name or address.
        File.WriteAllText(AppState.FilePath,
            """{ "NumFrameStores": 3, "FrameStoreData": [ { "IP": "127.0.0.8", "Name": "A" }, "junk", { "Name": "C" } ] }""");
        using var form = Ui.Open();

        var panels = Ui.Panels(form);
        Assert.Equal([1, 2, 3], panels.Select(p => p.Number));
        Assert.Equal(["A", "FS2", "C"], panels.Select(p => p.Title));
        Assert.Equal(["127.0.0.8", "", ""], panels.Select(p => p.Ip));
    }

    [Fact]
    public void UnreadableStateFileGivesDefaults()
    {
        File.WriteAllText(AppState.FilePath, "{ not json");
        using var form = Ui.Open();

        Assert.Empty(Ui.Panels(form));
        Assert.Equal(0, Ui.Tabs(form).TabCount);
    }

    [Fact]
    public void PlusAddsACameraAboveTheHighestNumberAndSelectsIt()
    {
        using var form = Ui.Open(new AppState { Cameras = [new() { Number = 5 }, new() { Number = 2 }] });
        var tabs = Ui.Tabs(form);
        var last = tabs.GetTabRect(tabs.TabCount - 1);

        // A click just right of the last tab, where the + button is drawn.
        typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(tabs, [new MouseEventArgs(MouseButtons.Left, 1, last.Right + 20, last.Bottom - 20, 0)]);

        // The new camera gets 6, one above the highest number 5 rather than the count plus one,
        // and is appended last.
        Assert.Equal([5, 2, 6], Ui.Panels(form).Select(p => p.Number));
        Assert.Equal(2, tabs.SelectedIndex);
    }
}
