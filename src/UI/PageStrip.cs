/*
 * Draws the page names as segments inside a rounded track and sizes its own width to fit the text.
 * Moving the mouse tracks which segment is under the pointer, and a left click selects that
 * segment through SelectedIndex. SelectedIndex clamps the index and raises SelectedChanged only
 * when the selection really changes. Segment positions are recomputed from text widths on every
 * paint and hit test, so changing Pages or Font refits the width.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace X50Remote.UI;

/// <summary>The pages as a segmented strip along the bottom of the panel; clicking a segment
/// selects that page.</summary>
public sealed class PageStrip : Control
{
    /// <summary>
    /// Index of the highlighted page; it starts at 0 even while Pages is empty.
    /// </summary>
    private int _selected;
    /// <summary>
    /// Segment under the mouse, or -1 when there is none; it drives the hover fill.
    /// </summary>
    private int _hot = -1;
    public event EventHandler? SelectedChanged;
    private string[] _pages = Array.Empty<string>();
    /// <summary>
    /// Assigning a new array refits Width to the names and repaints. Editing elements of the
    /// existing array triggers neither step.
    /// </summary>
    public string[] Pages { get => _pages; set { _pages = value; FitToText(); Invalidate(); } }

    public int SelectedIndex
    {
        get => _selected;
        set
        {
            // Clamps into 0..Length-1, and with no pages the range collapses to 0; for example, 5
            // with three pages becomes 2.
            value = Math.Clamp(value, 0, Math.Max(0, _pages.Length - 1));
            // Re-selecting the current index, such as clicking the already selected segment,
            // returns here without raising SelectedChanged.
            if (value == _selected) return;
            _selected = value;
            Invalidate();
            SelectedChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public PageStrip()
    {
        SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint
                 | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
        BackColor = Theme.Surface;
        Font = Theme.Semibold;
        Height = 32;
        Cursor = Cursors.Hand;
    }

    /// <summary>
    /// Scale factor relative to 96 DPI, for example 1.5 at 144 DPI.
    /// </summary>
    private float Dpi => this.DeviceDpi / 96f;
    private int SegmentPad => (int)(16 * Dpi);

    /// <summary>
    /// At 96 DPI, a label 50 pixels wide gives a segment of 50 + 16 + 16 = 82.
    /// </summary>
    private int SegmentWidth(int i) => TextRenderer.MeasureText(_pages[i], Font).Width + SegmentPad * 2;

    private void FitToText()
    {
        // The width is a scaled 4-pixel margin on each side plus every segment width; at 96 DPI,
        // two 82-pixel segments give 4 + 164 + 4 = 172.
        int w = (int)(4 * Dpi);
        for (int i = 0; i < _pages.Length; i++) w += SegmentWidth(i);
        Width = w + (int)(4 * Dpi);
    }

    private Rectangle SegmentRect(int index)
    {
        // The left edge is the margin plus the widths of all earlier segments, and the segment is
        // inset a scaled 3 pixels at top and bottom.
        int x = (int)(4 * Dpi);
        for (int i = 0; i < index; i++) x += SegmentWidth(i);
        return new Rectangle(x, (int)(3 * Dpi), SegmentWidth(index), Height - (int)(6 * Dpi));
    }

    private int HitTest(Point p)
    {
        for (int i = 0; i < _pages.Length; i++)
            if (SegmentRect(i).Contains(p)) return i;
        // Margins and gaps between segments hit nothing.
        return -1;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.Clear(BackColor);
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        // A corner radius of half the height gives semicircular ends, and the half-pixel offset
        // puts the 1-pixel edge on pixel centres.
        using (var track = Theme.RoundedRect(new RectangleF(0.5f, 0.5f, Width - 1, Height - 1), Height / 2f))
        {
            using var fill = new SolidBrush(Theme.Field);
            using var edge = new Pen(Theme.Border);
            g.FillPath(fill, track); g.DrawPath(edge, track);
        }
        for (int i = 0; i < _pages.Length; i++)
        {
            Rectangle r = SegmentRect(i);
            bool on = i == _selected;
            // The selected segment gets the accent pill and a hovered one gets the hover fill; the
            // rest draw text only.
            if (on || i == _hot)
            {
                using var pill = Theme.RoundedRect(r, r.Height / 2f);
                using var fill = new SolidBrush(on ? Theme.Accent : Theme.CardHover);
                g.FillPath(fill, pill);
            }
            // Selected text uses a fixed dark colour so it reads against the accent fill.
            TextRenderer.DrawText(g, _pages[i], Font, r, on ? Color.FromArgb(13, 26, 43) : Theme.TextMuted,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
        }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        int hit = HitTest(e.Location);
        // Repaints only when the hovered segment changes, not on every mouse move.
        if (hit != _hot) { _hot = hit; Invalidate(); }
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);
        if (_hot != -1) { _hot = -1; Invalidate(); }
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        if (e.Button != MouseButtons.Left) return;
        int hit = HitTest(e.Location);
        // Clicks outside any segment leave the selection unchanged.
        if (hit >= 0) SelectedIndex = hit;
    }

    /// <summary>
    /// A new font changes the text widths, so the strip refits.
    /// </summary>
    protected override void OnFontChanged(EventArgs e) { base.OnFontChanged(e); FitToText(); }
}
