using System.Net;
using System.Runtime.CompilerServices;

namespace X50Remote;

/// <summary>Mono has no per-process DPI mode; the one value the program asks for.</summary>
public enum HighDpiMode
{
    SystemAware,
}

/// <summary>Members the program calls that Mono's runtime does not have.</summary>
internal static class MonoExtensions
{
    private static readonly int ScreenDpi = ReadScreenDpi();
    private static readonly ConditionalWeakTable<TextBox, Label> Placeholders = new();

    private static int ReadScreenDpi()
    {
        try
        {
            using var g = Graphics.FromHwnd(IntPtr.Zero);
            return g.DpiX > 0 ? (int)Math.Round(g.DpiX) : 96;
        }
        catch
        {
            return 96;
        }
    }

    extension(Control control)
    {
        /// <summary>The display's DPI; 96 where Mono has no reading.</summary>
        public int DeviceDpi => ScreenDpi;
    }

    extension(TextBox box)
    {
        /// <summary>A dim hint shown inside the empty box.</summary>
        public string PlaceholderText
        {
            get => Placeholders.TryGetValue(box, out var hint) ? hint.Text : "";
            set
            {
                var hint = Placeholders.GetValue(box, b =>
                {
                    var label = new Label { AutoSize = true, ForeColor = Theme.TextDim, Cursor = Cursors.IBeam };
                    label.Click += (_, _) => b.Focus();
                    b.TextChanged += (_, _) => label.Visible = b.TextLength == 0;
                    b.FontChanged += (_, _) => label.Font = b.Font;
                    b.BackColorChanged += (_, _) => label.BackColor = b.BackColor;
                    b.Controls.Add(label);
                    return label;
                });
                hint.Text = value;
                hint.Font = box.Font;
                hint.BackColor = box.BackColor;
                hint.Visible = box.TextLength == 0;
            }
        }
    }

    extension(Application)
    {
        /// <summary>Returns false: Mono keeps no DPI mode to set.</summary>
        public static bool SetHighDpiMode(HighDpiMode mode) => false;
    }

    extension(Dns)
    {
        public static Task<IPAddress[]> GetHostAddressesAsync(string host, CancellationToken token) =>
            Task.Run(() => Dns.GetHostAddresses(host), token);
    }

    extension<T>(IEnumerable<T> source)
    {
        /// <summary>Splits the sequence into arrays of at most <paramref name="size"/> items.</summary>
        public IEnumerable<T[]> Chunk(int size)
        {
            var items = source.ToList();
            for (var i = 0; i < items.Count; i += size)
                yield return items.GetRange(i, Math.Min(size, items.Count - i)).ToArray();
        }
    }
}
