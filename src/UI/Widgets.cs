/*
 * Defines three owner-drawn controls that take their colours and fonts from Theme and scale sizes
 * by the ratio of DeviceDpi to 96. Card paints a rounded, bordered panel and stacks its visible
 * children top to bottom in its own OnLayout. When the children overflow, it sets a scroll
 * minimum, and it paints its title at the current scroll offset. SectionHeader paints an
 * upper-cased label and a divider, leaving room on the right for an optional ToggleSwitch child.
 * StatusLight paints a dot with a translucent halo and refits its width whenever its text changes.
 */
using System.Drawing.Drawing2D;

namespace X50Remote.UI;

/// <summary>Rounded card that stacks its visible children vertically under an optional title.</summary>
public sealed class Card : Panel
{
    public Card()
    {
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
            | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        BackColor = Theme.Surface;
        // These insets bound both the stacked children and the title strip.
        Padding = new Padding(18, 14, 18, 16);
        // Scrolling turns on only when OnLayout sets AutoScrollMinSize.
        AutoScroll = true;
    }

    /// <summary>Blank title draws nothing and reclaims the header strip.</summary>
    public string Title
    {
        get => _title;
        set
        {
            _title = value;
            // Layout reruns because the header height depends on whether the title is empty.
            PerformLayout();
            Invalidate();
        }
    }
    private string _title = "";

    /// <summary>
    /// Extra pixels added after each child's bottom margin before the next child.
    /// </summary>
    public int Gap { get; set; } = 3;

    private float Dpi => this.DeviceDpi / 96f;
    private int HeaderHeight => string.IsNullOrEmpty(_title) ? 0 : (int)(32 * Dpi);

    /// <summary>
    /// Guard against re-entry: moving children or changing AutoScrollMinSize can raise OnLayout
    /// again while the loop runs.
    /// </summary>
    private bool _layingOut;

    protected override void OnLayout(LayoutEventArgs e)
    {
        base.OnLayout(e);
        if (_layingOut)
        {
            return;
        }
        _layingOut = true;
        try
        {
            // Vertical scroll only: every child takes the card's width.
            int y = Padding.Top + HeaderHeight;
            int right = ClientSize.Width - Padding.Horizontal;
            // AutoScrollPosition.Y is zero or negative, so adding it shifts every child up by the
            // scrolled distance.
            int scrollY = AutoScrollPosition.Y;
            foreach (Control control in Controls)
            {
                if (!control.Visible)
                {
                    continue;
                }
                y += control.Margin.Top;
                control.SetBounds(Padding.Left + control.Margin.Left, y + scrollY,
                    Math.Max(10, right - control.Margin.Horizontal), control.Height);
                // Example with Padding.Top 14 and no title: a SectionHeader (margin top 10, height
                // 24, bottom 2) lands at y 24, and the next child starts from 24 + 24 + 2 + 3 =
                // 53.
                y += control.Height + control.Margin.Bottom + Gap;
            }
            int needed = y + Padding.Bottom;
            // Width 0 keeps horizontal scrolling off, and Size.Empty removes the scroll range when
            // everything fits.
            Size min = needed > ClientSize.Height ? new Size(0, needed) : Size.Empty;
            // Assigning only on change avoids needless layout passes.
            if (AutoScrollMinSize != min)
            {
                AutoScrollMinSize = min;
            }
        }
        finally
        {
            _layingOut = false;
        }
    }

    protected override void OnScroll(ScrollEventArgs se)
    {
        base.OnScroll(se);
        Invalidate(); // the title moved with the content
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics graphics = e.Graphics;
        graphics.Clear(BackColor);
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        // Inset by half a pixel so the 1-px border falls on pixel centres. The shape uses
        // ClientSize and ignores scrolling, so the card outline stays put while children move.
        using var path = Theme.RoundedRect(new RectangleF(0.5f, 0.5f, ClientSize.Width - 1, ClientSize.Height - 1), 8 * Dpi);
        using (var fill = new SolidBrush(Theme.Card))
        {
            graphics.FillPath(fill, path);
        }

        using (var rim = new Pen(Theme.Border, 1f))
        {
            graphics.DrawPath(rim, path);
        }

        if (!string.IsNullOrEmpty(_title))
        {
            // Computed from the current scroll position.
            Rectangle headerRect = new(
                Padding.Left, Padding.Top - 2 + AutoScrollPosition.Y,
                ClientSize.Width - Padding.Horizontal, HeaderHeight);
            // Long titles are cut with an ellipsis instead of overflowing into the card edge.
            TextRenderer.DrawText(graphics, _title, Theme.Heading, headerRect, Theme.Text,
                TextFormatFlags.EndEllipsis | TextFormatFlags.NoPadding);
        }
    }
}

/// <summary>Upper-case label with a divider line and an optional trailing toggle.</summary>
public sealed class SectionHeader : Control
{
    public ToggleSwitch? Toggle { get; }

    public SectionHeader(string text, ToggleSwitch? toggle = null)
    {
        SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint
            | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        Text = text;
        Height = 24;
        // Card's layout reads this margin, giving 10 px above each header and 2 px below.
        Margin = new Padding(0, 10, 0, 2);
        BackColor = Theme.Card;
        ForeColor = Theme.TextMuted;
        Font = Theme.SmallBold;
        if (toggle is not null)
        {
            Toggle = toggle;
            // As a child control, the toggle handles its own input and painting.
            Controls.Add(toggle);
        }
    }

    protected override void OnLayout(LayoutEventArgs e)
    {
        base.OnLayout(e);
        if (Toggle is not null)
        {
            // Right-aligned and vertically centred in the header.
            Toggle.Location = new Point(Width - Toggle.Width, (Height - Toggle.Height) / 2);
        }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics graphics = e.Graphics;
        graphics.Clear(BackColor);
        string label = Text.ToUpperInvariant();
        Size labelSize = TextRenderer.MeasureText(
            graphics, label, Font, Size.Empty, TextFormatFlags.NoPadding);
        int toggleWidth = Toggle?.Width ?? 0;
        Rectangle labelRect = new(
            0, 0, Math.Max(10, Width - toggleWidth - 12), Height);
        TextRenderer.DrawText(graphics, label, Font, labelRect, ForeColor,
            TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPadding);
        int lineLeft = labelSize.Width + 10;
        int lineRight = Width - (toggleWidth + (Toggle is not null ? 12 : 0));
        // The divider runs from 10 px past the measured label to the toggle's left less 12 px, or
        // to the right edge. With width 300, a 40-px toggle and an 80-px label, it spans 90 to
        // 248. Gaps of 8 px or less draw nothing.
        if (lineRight - lineLeft > 8)
        {
            using var pen = new Pen(Theme.Border, 1f);
            int lineY = Height / 2;
            graphics.DrawLine(pen, lineLeft, lineY, lineRight, lineY);
        }
    }
}

/// <summary>Coloured dot with a soft glow, followed by a label.</summary>
public sealed class StatusLight : Control
{
    private Color _color = Theme.TextDim;

    public StatusLight()
    {
        SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint
            | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        BackColor = Theme.Surface;
        ForeColor = Theme.TextMuted;
        Font = Theme.Base;
        Height = 28;
    }

    public Color LightColor
    {
        get => _color;
        set
        {
            _color = value;
            // Changing the colour only repaints; size is unaffected.
            Invalidate();
        }
    }

    private float Dpi => this.DeviceDpi / 96f;
    private int DotSize => (int)(10 * Dpi);

    protected override void OnTextChanged(EventArgs e)
    {
        base.OnTextChanged(e);
        Size size = TextRenderer.MeasureText(Text, Font);
        // Width is dot + 10 scaled px + text width + 4; at 96 DPI with 60-px text that is 10 + 10
        // + 60 + 4 = 84.
        Width = DotSize + (int)(10 * Dpi) + size.Width + 4;
        Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics graphics = e.Graphics;
        graphics.Clear(BackColor);
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        float dot = DotSize;
        float cy = Height / 2f;
        using (var glow = new SolidBrush(Theme.WithAlpha(_color, 55)))
        {
            // The halo, at alpha 55, is 6 px wider and taller than the dot. With the dot drawn at
            // x 3, both circles share one centre.
            graphics.FillEllipse(glow, 0, cy - dot / 2 - 3, dot + 6, dot + 6);
        }

        using (var brush = new SolidBrush(_color))
        {
            graphics.FillEllipse(brush, 3, cy - dot / 2, dot, dot);
        }

        // Text starts 10 scaled px after the dot and takes the rest of the width.
        var textRect = new Rectangle((int)dot + (int)(10 * Dpi), 0, Width - (int)dot - (int)(10 * Dpi), Height);
        TextRenderer.DrawText(graphics, Text, Font, textRect, ForeColor,
            TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPadding);
    }
}
