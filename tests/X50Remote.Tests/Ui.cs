using System.Diagnostics;
using X50Remote;

// The tests share state.json and one display, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace X50Remote.Tests;

/// <summary>Keeps the state file that was there before a test, and puts it back after.</summary>
public abstract class StateTest : IDisposable
{
    private readonly string? _saved = File.Exists(AppState.FilePath) ? File.ReadAllText(AppState.FilePath) : null;

    protected StateTest() => File.Delete(AppState.FilePath);

    public void Dispose()
    {
        if (_saved is null) File.Delete(AppState.FilePath);
        else File.WriteAllText(AppState.FilePath, _saved);
    }
}

internal static class Ui
{
    /// <summary>Saves <paramref name="state"/> and opens the main window over it, as a start does.</summary>
    public static MainForm Open(AppState? state = null)
    {
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        state?.Save();
        var form = new MainForm();
        form.Show();
        Application.DoEvents();
        return form;
    }

    /// <summary>Runs the message loop until <paramref name="done"/> holds.</summary>
    public static void Pump(Func<bool> done, int timeoutMs = 10000)
    {
        var clock = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(clock.ElapsedMilliseconds < timeoutMs, "timed out waiting");
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    public static IEnumerable<T> All<T>(Control root) =>
        root.Controls.Cast<Control>().SelectMany(c => (c is T t ? [t] : Array.Empty<T>()).Concat(All<T>(c)));

    public static CameraPanel[] Panels(MainForm form) => [.. All<CameraPanel>(form)];

    public static CameraTabControl Tabs(MainForm form) => All<CameraTabControl>(form).Single();

    public static T Row<T>(Control panel, int entry) where T : UI.IParameterControl =>
        All<T>(panel).Single(r => r.Parameter.Entry == entry);

    public static string Status(CameraPanel panel) => All<UI.StatusLight>(panel).Single().Text;
}
