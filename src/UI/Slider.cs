/*
 * A hand-painted horizontal slider. Value is always clamped into Minimum..Maximum and raises
 * ValueChanged only when the clamped result differs, and mouse, wheel and keyboard input all go
 * through that one setter. ValueToX and XToValue map between values and pixels across a track
 * inset by the thumb size. An optional DefaultValue draws a tick and anchors the accent fill. A
 * double-click does not change Value; it raises ResetRequested for the owner to handle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace X50Remote.UI;

/// <summary>A styled horizontal slider: track, accent fill from the default mark to the thumb,
/// click-to-set, drag, mouse-wheel, double-click-to-reset, keyboard steps.
/// Raises <see cref="ValueChanged"/> for any value change.</summary>
public sealed class Slider : Control
{
    private int _min = 0;
    private int _max = 100;
    private int _value;
    /// <summary>
    /// Optional mark value; null draws no tick and anchors the fill at Minimum.
    /// </summary>
    private int? _default;
    /// <summary>
    /// Set between a left press and its release; mouse capture keeps moves arriving when the
    /// pointer leaves the control.
    /// </summary>
    private bool _drag;
    private bool _hover;

    public event EventHandler? ValueChanged;

    public Slider()
    {
        SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw
               | ControlStyles.Selectable | ControlStyles.UserPaint
               | ControlStyles.SupportsTransparentBackColor, true);
        BackColor = Color.Transparent;
        TabStop = true;
        Height = 28;
        Cursor = Cursors.Hand;
    }

    public int Minimum
    {
        get => _min;
        // A Minimum above Maximum pulls Maximum up with it, then re-assigning Value re-clamps the
        // current value, which may raise ValueChanged.
        set { _min = value; if (_max < _min) _max = _min; Value = _value; Invalidate(); }
    }
    public int Maximum
    {
        get => _max;
        // Mirrors Minimum: a Maximum below Minimum pulls Minimum down, then Value is re-clamped.
        set { _max = value; if (_min > _max) _min = _max; Value = _value; Invalidate(); }
    }
    public int Value
    {
        get => _value;
        set
        {
            // For example, with range 0..100, setting 130 stores 100.
            int c = Math.Clamp(value, _min, _max);
            if (c == _value) return;
            _value = c; Invalidate();
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }
    /// <summary>
    /// The wheel and arrow keys use this unit; Shift multiplies it by 10.
    /// </summary>
    public int Step { get; set; } = 1;
    public int? DefaultValue
    {
        get => _default;
        set { _default = value; Invalidate(); }
    }

    private Color _accent = Theme.Accent;
    public Color AccentColor { get => _accent; set { _accent = value; Invalidate(); } }

    private float Dpi => this.DeviceDpi / 96f;
    private float ThumbRadius => 7f * Dpi;
    /// <summary>
    /// Insetting the track by the thumb radius plus 2 keeps the thumb inside the control at either
    /// end.
    /// </summary>
    private float Pad => ThumbRadius + 2;

    private float ValueToX(int v)
    {
        // The span is floored at 1 so a control narrower than both pads cannot give a zero or
        // negative span.
        float span = Math.Max(1, Width - 2 * Pad);
        // A collapsed range puts the thumb at the left end. Otherwise the mapping is linear: at 96
        // DPI, width 118 gives Pad 9 and span 100, so value 25 in 0..50 lands at 9 + 0.5 * 100 =
        // 59.
        return _max == _min ? Pad : Pad + (float)(v - _min) / (_max - _min) * span;
    }

    private int XToValue(float x)
    {
        float span = Math.Max(1, Width - 2 * Pad);
        // Clamping maps clicks beyond either end to Minimum or Maximum; with the numbers above, x
        // = 59 gives rel 0.5 and rounds to 25.
        float rel = Math.Clamp((x - Pad) / span, 0f, 1f);
        return _min + (int)Math.Round(rel * (_max - _min));
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        float cy = Height / 2f;
        float trackH = 4f * Dpi;
        float r = ThumbRadius;
        RectangleF track = new(Pad, cy - trackH / 2f, Width - 2f * Pad, trackH);

        using (var bg = Theme.RoundedRect(track, trackH / 2f))
        using (var b = new SolidBrush(Enabled ? Theme.Track : Theme.Mix(Theme.Track, Theme.Surface, 0.5f)))
            g.FillPath(b, bg);

        // The anchor is clamped into range so the fill always starts on the track.
        int def = Math.Clamp(_default ?? _min, _min, _max);
        float dx = ValueToX(def), tx = ValueToX(_value);
        float fromX = Math.Min(dx, tx), toX = Math.Max(dx, tx);
        // The fill runs between the anchor and the thumb in either direction, and is skipped when
        // it is under half a pixel so no sliver shows at the anchor.
        if (toX - fromX > 0.5f)
        {
            RectangleF fill = new(fromX, track.Y, toX - fromX, trackH);
            Color c = Enabled ? _accent : Theme.Mix(_accent, Theme.Surface, 0.6f);
            using var bg = Theme.RoundedRect(fill, trackH / 2f);
            using var b = new SolidBrush(c);
            g.FillPath(b, bg);
        }

        if (_default != null)
        {
            using var pen = new Pen(Enabled ? Theme.TextDim : Theme.Mix(Theme.TextDim, Theme.Surface, 0.5f), 1.5f * Dpi);
            g.DrawLine(pen, dx, cy - trackH / 2 - 4 * Dpi, dx, cy + trackH / 2 + 4 * Dpi);
        }

        if (Focused && Enabled)
        {
            using var glow = new SolidBrush(Theme.WithAlpha(_accent, 70));
            float gr = r + 4 * Dpi;
            g.FillEllipse(glow, tx - gr, cy - gr, 2 * gr, 2 * gr);
        }

        // A card-coloured disc with a smaller disc 2 pixels in from its edge gives the thumb its
        // outline.
        using (var halo = new SolidBrush(Theme.Card))
            g.FillEllipse(halo, tx - r, cy - r, 2 * r, 2 * r);
        float ir = r - 2 * Dpi;
        // Colour priority is disabled, then dragging, then hover, then normal.
        Color thumb = !Enabled ? Theme.TextDim : _drag ? _accent : _hover ? Theme.Mix(Theme.Text, _accent, 0.35f) : Theme.Text;
        using (var b = new SolidBrush(thumb))
            g.FillEllipse(b, tx - ir, cy - ir, 2 * ir, 2 * ir);
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        if (!Enabled || e.Button != MouseButtons.Left) return;
        // Taking focus lets the arrow keys act right after a click.
        Focus();
        _drag = true;
        Capture = true;
        // A press jumps the value to the pointer, and the drag continues from there.
        Value = XToValue(e.X);
        Invalidate();
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        if (_drag) Value = XToValue(e.X);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);
        if (!_drag) return;
        _drag = false;
        Capture = false;
        Invalidate();
    }

    protected override void OnMouseDoubleClick(MouseEventArgs e)
    {
        base.OnMouseDoubleClick(e);
        if (Enabled && e.Button == MouseButtons.Left) ResetRequested?.Invoke(this, EventArgs.Empty);
    }

    protected override void OnMouseEnter(EventArgs e) { base.OnMouseEnter(e); _hover = true; Invalidate(); }
    protected override void OnMouseLeave(EventArgs e) { base.OnMouseLeave(e); _hover = false; Invalidate(); }
    protected override void OnGotFocus(EventArgs e) { base.OnGotFocus(e); Invalidate(); }
    protected override void OnLostFocus(EventArgs e) { base.OnLostFocus(e); Invalidate(); }
    protected override void OnEnabledChanged(EventArgs e) { base.OnEnabledChanged(e); Invalidate(); }

    protected override void OnMouseWheel(MouseEventArgs e)
    {
        base.OnMouseWheel(e);
        if (!Enabled) return;
        // Each wheel event moves one step in the direction of its delta, whatever the delta's
        // size, and marking it handled keeps it from reaching other controls.
        Value += Math.Sign(e.Delta) * StepFor(ModifierKeys);
        if (e is HandledMouseEventArgs h) h.Handled = true;
    }

    private int StepFor(Keys modifiers)
    {
        // Control is checked first, so Ctrl+Shift still moves by 1 regardless of Step.
        if (modifiers.HasFlag(Keys.Control)) return 1;
        if (modifiers.HasFlag(Keys.Shift)) return Step * 10;
        return Step;
    }

    // Keeps the arrow and paging keys on the slider instead of moving focus to the neighbouring controls.
    protected override bool IsInputKey(Keys keyData) =>
        (keyData & Keys.KeyCode) is Keys.Left or Keys.Right or Keys.Up or Keys.Down or Keys.Home or Keys.End
                                     or Keys.PageUp or Keys.PageDown || base.IsInputKey(keyData);

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (!Enabled) return;
        // The paging keys move ten times the modified step, so Shift+PageUp moves by 100 × Step.
        int s = StepFor(e.Modifiers);
        switch (e.KeyCode)
        {
            case Keys.Left or Keys.Down:
                Value -= s; e.Handled = true; break;
            case Keys.Right or Keys.Up:
                Value += s; e.Handled = true; break;
            case Keys.PageDown:
                Value -= s * 10; e.Handled = true; break;
            case Keys.PageUp:
                Value += s * 10; e.Handled = true; break;
            case Keys.Home:
                Value = _min; e.Handled = true; break;
            case Keys.End:
                Value = _max; e.Handled = true; break;
        }
    }

    public event EventHandler? ResetRequested;
}
