/*
 * Sets process-wide WinForms options: visual styles, GDI text rendering and system-aware DPI
 * scaling.
 */
namespace X50Remote;

internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.SetHighDpiMode(HighDpiMode.SystemAware);
    }
}
