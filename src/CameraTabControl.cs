/*
 * Paints the whole tab strip by hand: each tab is a rounded card showing a connection dot, a title
 * and a subtitle, taken from a CameraPanel in the page's Tag where one exists, followed by a "+"
 * button that raises AddRequested when left-clicked. Mouse move and leave track the hovered tab
 * and whether the pointer is over the "+" button, and repaint only when either changes. All
 * geometry starts from GetTabRect, is scaled by DeviceDpi/96 and is anchored to StripBottom, which
 * both painting and AddRect use.
 */
using System.Drawing.Drawing2D;

namespace X50Remote;

public sealed class CameraTabControl : TabControl
{
    /// <summary>
    /// Raised on a left mouse-down inside the "+" button; the control adds no page itself.
    /// </summary>
    public event EventHandler? AddRequested;
    private bool _hotAdd;
    /// <summary>
    /// Index of the hovered tab, or -1 when the pointer is over no tab.
    /// </summary>
    private int _hot = -1;

    public CameraTabControl()
    {
        // UserPaint and AllPaintingInWmPaint route all drawing, background included, through
        // OnPaint, and double buffering hides the full clear-and-redraw.
        SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
        DrawMode   = TabDrawMode.OwnerDrawFixed;
        // Fixed sizing gives every tab the same ItemSize, which the layout below relies on.
        SizeMode   = TabSizeMode.Fixed;
        Appearance = TabAppearance.Normal;
        Multiline  = true;
        HotTrack   = false;
        Padding    = new Point(0, 0);
        Margin     = System.Windows.Forms.Padding.Empty;
        Font       = Theme.Base;
        ItemSize   = new Size(160, 50);
    }

    /// <summary>
    /// For example, at 144 DPI this is 1.5, so the 160x50 item size becomes 240x75.
    /// </summary>
    private float Dpi => this.DeviceDpi / 96f;

    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        // Set again here because DeviceDpi reflects the real monitor only once the handle exists;
        // the constructor value is unscaled.
        ItemSize = new Size((int)(160 * Dpi), (int)(50 * Dpi));
    }

    private Rectangle AddRect
    {
        get
        {
            // With no tabs there is nothing to anchor to, so the button sits at the left edge.
            if (TabCount == 0) return new Rectangle(0, 2, (int)(44 * Dpi), (int)(48 * Dpi));
            Rectangle last = GetTabRect(TabCount - 1);
            int h = (int)(44 * Dpi);
            // Placed 6 scaled pixels right of the last tab, with its bottom 2 pixels above the
            // strip bottom. At Dpi 1, a last tab ending at X 160 and a strip bottom of 52 give
            // (166, 6, 44, 44).
            return new Rectangle(last.Right + (int)(6 * Dpi), StripBottom - h - (int)(2 * Dpi), (int)(44 * Dpi), h);
        }
    }

    // The bottom edge of the tab strip.
    private int StripBottom
    {
        get
        {
            // Fallback height for when there are no tab rectangles to measure.
            if (TabCount == 0) return ItemSize.Height + 4;
            int b = 0;
            // With multiline rows, the lowest bottom edge across every row is used.
            for (int i = 0; i < TabCount; i++) b = Math.Max(b, GetTabRect(i).Bottom);
            return b;
        }
    }

    /// <summary>
    /// Returns the first tab containing the point, or -1, including when the point is over the "+"
    /// button.
    /// </summary>
    private int HitTab(Point p)
    {
        for (int i = 0; i < TabCount; i++)
            if (GetTabRect(i).Contains(p)) return i;
        return -1;
    }

    // Repaint on any change that alters the tab strip — selection or
    // adding/removing a page.
    protected override void OnSelectedIndexChanged(EventArgs e)
    {
        base.OnSelectedIndexChanged(e);
        Invalidate();
    }

    protected override void OnControlAdded(ControlEventArgs e)
    {
        base.OnControlAdded(e);
        Invalidate();
    }

    protected override void OnControlRemoved(ControlEventArgs e)
    {
        base.OnControlRemoved(e);
        Invalidate();
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        int hot = HitTab(e.Location);
        bool hotAdd = AddRect.Contains(e.Location);
        // Repainting only on a change avoids a redraw for every mouse move.
        if (hot != _hot || hotAdd != _hotAdd)
        {
            _hot = hot;
            _hotAdd = hotAdd;
            Invalidate();
        }
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);
        if (_hot != -1 || _hotAdd)
        {
            _hot = -1;
            _hotAdd = false;
            Invalidate();
        }
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        // Let the base select the tab first, then handle a click on the + button.
        base.OnMouseDown(e);
        if (e.Button == MouseButtons.Left && AddRect.Contains(e.Location))
            AddRequested?.Invoke(this, EventArgs.Empty);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        // Background erasing is suppressed, so the whole client area must be cleared here.
        g.Clear(Theme.Window);

        // Draw the tabs by hand, scaled by the display DPI.
        int stripBottom = StripBottom;

        // Panel surface beneath the tab strip.
        using (var surface = new SolidBrush(Theme.Surface))
            g.FillRectangle(surface, 0, stripBottom, Width, Math.Max(0, Height - stripBottom));
        // The separator line sits on the last row of the strip; the selected card is later drawn
        // over it.
        using (var line = new Pen(Theme.Border))
            g.DrawLine(line, 0, stripBottom - 1, Width, stripBottom - 1);

        // Tabs come after the surface and line so the selected tab can cover the line.
        for (int i = 0; i < TabCount; i++)
            DrawTab(g, i, GetTabRect(i), i == SelectedIndex, i == _hot, stripBottom);
        DrawAddButton(g);

        if (TabCount == 0)
        {
            Rectangle area = new(0, stripBottom, Width, Height - stripBottom);
            TextRenderer.DrawText(g, "No frames yet. Click + to add one.", Theme.Base, area, Theme.TextDim,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }

    private void DrawTab(Graphics g, int index, Rectangle rect, bool selected, bool hot, int stripBottom)
    {
        // If the Tag holds no CameraPanel, the page text and a dim dot are used instead.
        CameraPanel? cam = TabPages[index].Tag as CameraPanel;

        int inset = (int)(3 * Dpi);
        // The selected tab sits flush with the top of its slot; the others are lowered slightly.
        int top = rect.Y + (selected ? 0 : (int)(3 * Dpi));
        // Every card reaches down to the strip bottom, whatever its tab rectangle's height, so all
        // cards meet the separator.
        Rectangle card = new(rect.X + inset, top, rect.Width - inset * 2, stripBottom - top);

        g.SmoothingMode = SmoothingMode.AntiAlias;
        Color face = selected ? Theme.Surface
                   : hot ? Theme.Mix(Theme.Window, Theme.CardHover, 0.75f)
                         : Theme.Mix(Theme.Window, Theme.Surface, 0.55f);

        GraphicsState save = g.Save();
        // The path is 12 pixels taller than the card, so the clip cuts off its lower corners and
        // only the top corners look rounded. The selected card's clip is 2 pixels deeper, so its
        // fill covers the separator and joins the surface below.
        g.SetClip(new Rectangle(card.X, card.Y, card.Width, card.Height + (selected ? 2 : 0)));
        using (GraphicsPath clip = Theme.RoundedRect(new RectangleF(card.X, card.Y, card.Width, card.Height + 12), 7 * Dpi))
        using (var brush = new SolidBrush(face))
            g.FillPath(brush, clip);
        if (!selected)
            using (var border = new Pen(Theme.Border))
            using (GraphicsPath outline = Theme.RoundedRect(new RectangleF(card.X + 0.5f, card.Y + 0.5f, card.Width - 1, card.Height + 12), 7 * Dpi))
                g.DrawPath(border, outline);
        // Removes the clip before the accent, dot and text are drawn.
        g.Restore(save);

        // Accent bar on top of the selected tab.
        if (selected)
            using (var accent = new SolidBrush(Theme.Accent))
            using (GraphicsPath bar = Theme.RoundedRect(new RectangleF(card.X + 10 * Dpi, card.Y, card.Width - 20 * Dpi, 3 * Dpi), 1.5f * Dpi))
                g.FillPath(accent, bar);

        // Connection dot, with a gentle halo while connected.
        Color dot = cam is not null ? Theme.StateColor(cam.State) : Theme.TextDim;
        // r is the halo radius, and the dot's diameter equals r: at Dpi 1 the halo is 16 pixels
        // across and the dot 8.
        float r = 8 * Dpi;
        float dotX = card.X + 16 * Dpi;
        float dotY = card.Y + card.Height / 2f;
        if (cam?.State == ConnectionState.Connected)
            using (var halo = new SolidBrush(Theme.WithAlpha(dot, 60)))
                g.FillEllipse(halo, dotX - r, dotY - r, r * 2, r * 2);
        using (var dotBrush = new SolidBrush(dot))
            g.FillEllipse(dotBrush, dotX - r / 2, dotY - r / 2, r, r);

        // Text, left aligned with ellipsis.
        int textLeft = (int)(card.X + 30 * Dpi);
        // Text starts right of the dot, which ends 20 pixels in at Dpi 1, and keeps an 8-pixel
        // right margin.
        int textWidth = card.Right - textLeft - (int)(8 * Dpi);
        string title = cam?.Title ?? TabPages[index].Text;
        string sub = cam?.Subtitle ?? "";
        // At Dpi 1 the title occupies rows 6 to 26 of the card and the subtitle rows 26 to 42.
        Rectangle titleRect = new(textLeft, (int)(card.Y + 6 * Dpi), textWidth, (int)(20 * Dpi));
        Rectangle subRect = new(textLeft, (int)(card.Y + 26 * Dpi), textWidth, (int)(16 * Dpi));
        const TextFormatFlags fmt = TextFormatFlags.Left | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPadding;
        TextRenderer.DrawText(g, title, Theme.Heading, titleRect, selected ? Theme.Text : Theme.TextMuted, fmt);
        TextRenderer.DrawText(g, sub, Theme.Small, subRect, selected ? Theme.TextMuted : Theme.TextDim, fmt);
    }

    private void DrawAddButton(Graphics g)
    {
        Rectangle ra = AddRect;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        // The half-pixel offset and one-pixel-smaller size keep the antialiased border stroke
        // inside the button rectangle.
        using (GraphicsPath p = Theme.RoundedRect(new RectangleF(ra.X + 0.5f, ra.Y + 0.5f, ra.Width - 1, ra.Height - 1), 7 * Dpi))
        {
            using (var fill = new SolidBrush(_hotAdd ? Theme.CardHover : Theme.Mix(Theme.Window, Theme.Surface, 0.55f)))
                g.FillPath(fill, p);
            using (var border = new Pen(_hotAdd ? Theme.Accent : Theme.Border))
                g.DrawPath(border, p);
        }
        using (var plus = new Pen(_hotAdd ? Theme.Text : Theme.TextMuted, 2 * Dpi))
        {
            // Each arm extends 6 scaled pixels from the center, so the plus is 12 pixels across at
            // Dpi 1.
            float cx = ra.X + ra.Width / 2f, cy = ra.Y + ra.Height / 2f, s = 6f * Dpi;
            g.DrawLine(plus, cx - s, cy, cx + s, cy);
            g.DrawLine(plus, cx, cy - s, cx, cy + s);
        }
    }
}
