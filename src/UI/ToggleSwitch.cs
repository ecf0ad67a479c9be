/*
 * Paints a rounded pill with a sliding knob and an optional caption, and resizes itself to fit the
 * caption whenever Text or Font changes. Checked raises CheckedChanged only on a real change.
 * Click, Space and Enter all flip the state through that setter, and each is ignored while the
 * control is disabled. Hover, focus and enabled changes only repaint.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace X50Remote.UI;

/// <summary>Pill-style toggle with a caption to its right; any change of <see cref="Checked"/>
/// raises <see cref="CheckedChanged"/>.  Click, Space and Enter all toggle,
/// in the same spirit as the native <c>CheckBox</c> it replaces.</summary>
public sealed class ToggleSwitch : Control
{
    private bool _checked;
    private bool _hover;

    public event EventHandler? CheckedChanged;

    public ToggleSwitch()
    {
        SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw
               | ControlStyles.Selectable | ControlStyles.UserPaint
               | ControlStyles.SupportsTransparentBackColor, true);
        BackColor = Color.Transparent;
        ForeColor = Theme.Text;
        Font = Theme.Base;
        Cursor = Cursors.Hand;
        Height = 22;
        TabStop = true;
    }

    public bool Checked
    {
        get => _checked;
        set
        {
            if (_checked == value) return;
            _checked = value; Invalidate();
            CheckedChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    private float Dpi => this.DeviceDpi / 96f;
    private int PillWidth => (int)(34 * Dpi);
    private int PillHeight => (int)(18 * Dpi);

    public void FitToText()
    {
        Size t = string.Empty == Text ? new Size(0, 0) : TextRenderer.MeasureText(Text, Font);
        Width = PillWidth + (string.IsNullOrEmpty(Text) ? 0 : (int)(8 * Dpi) + t.Width + 2);
        Height = Math.Max(PillHeight + 2, t.Height + 2);
    }

    protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); FitToText(); Invalidate(); }

    protected override void OnFontChanged(EventArgs e) { base.OnFontChanged(e); FitToText(); }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        int w = PillWidth, h = PillHeight;
        // The pill sits at the left edge, centred vertically, and the half-pixel offset sharpens
        // its edge.
        RectangleF pill = new(0.5f, (Height - h) / 2f, w, h);

        Color on = Enabled ? Theme.Accent : Theme.Mix(Theme.Accent, Theme.Surface, 0.6f);
        // When off, the track lightens slightly under the mouse.
        Color off = Enabled ? (_hover ? Theme.Mix(Theme.Track, Theme.Text, 0.1f) : Theme.Track)
                            : Theme.Mix(Theme.Track, Theme.Surface, 0.5f);

        using (var p = Theme.RoundedRect(pill, h / 2f))
        using (var b = new SolidBrush(_checked ? on : off))
            g.FillPath(b, p);

        if (Focused && Enabled)
        {
            using var ring = new Pen(Theme.WithAlpha(Theme.Accent, 110), 1.5f);
            // The focus ring is the pill grown by 2 pixels on each side.
            using var rp = Theme.RoundedRect(RectangleF.Inflate(pill, 2f, 2f), h / 2f + 2);
            g.DrawPath(ring, rp);
        }

        // The knob radius is half the pill height less a 2.5-pixel inset. At 96 DPI that is 6.5,
        // so the knob centre sits at 9.5 when off and at 25.5 when on.
        float d = h / 2f - 2.5f * Dpi;
        float cx = _checked ? pill.Right - 2.5f * Dpi - d : pill.X + 2.5f * Dpi + d;
        float cy = pill.Y + h / 2f;
        using (var b = new SolidBrush(Enabled ? Color.White : Theme.TextMuted))
            g.FillEllipse(b, cx - d, cy - d, 2 * d, 2 * d);

        if (!string.IsNullOrEmpty(Text))
        {
            // The caption area starts after the pill and gap, and EndEllipsis trims a caption
            // wider than the space left.
            var r = new Rectangle(w + (int)(8 * Dpi), 0, Width - w - (int)(8 * Dpi), Height);
            TextRenderer.DrawText(g, Text, Font, r, Enabled ? ForeColor : Theme.TextDim,
                TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis
              | TextFormatFlags.NoPadding);
        }
    }

    protected override void OnClick(EventArgs e)
    {
        base.OnClick(e);
        if (!Enabled) return;
        // Taking focus shows the ring and lets Space toggle next.
        Focus();
        Checked = !Checked;
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (!Enabled) return;
        if (e.KeyCode is Keys.Space or Keys.Enter)
        {
            Checked = !Checked;
            e.Handled = true;
        }
    }

    protected override void OnMouseEnter(EventArgs e) { base.OnMouseEnter(e); _hover = true; Invalidate(); }
    protected override void OnMouseLeave(EventArgs e) { base.OnMouseLeave(e); _hover = false; Invalidate(); }
    protected override void OnGotFocus(EventArgs e) { base.OnGotFocus(e); Invalidate(); }
    protected override void OnLostFocus(EventArgs e) { base.OnLostFocus(e); Invalidate(); }
    protected override void OnEnabledChanged(EventArgs e) { base.OnEnabledChanged(e); Invalidate(); }
}
