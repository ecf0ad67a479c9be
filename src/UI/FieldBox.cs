/*
 * Draws a rounded, filled field and hosts a borderless TextBox inside it, forwarding Text, Font
 * and TextChanged so the pair acts like one edit control. OnLayout keeps the box padded and
 * vertically centred. Focus changes on the inner box trigger a repaint, so the outline switches to
 * the accent colour. ValueBox builds on it to hold a decimal clamped to a range. Typed text is
 * parsed on Enter, on leaving the box, and before each arrow-key or wheel step, and each set of
 * Value rewrites the text in invariant format.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Drawing.Drawing2D;

namespace X50Remote.UI;

// Rounded dark editable field: full-rounded filled rect. Host that owns the text box.
public class FieldBox : Control
{
    public FieldBox()
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer |
                 ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
        BackColor = Theme.Surface;
        Height = 28;
        Box.BorderStyle = BorderStyle.None;
        Box.BackColor = Theme.Field;
        Box.ForeColor = Theme.Text;
        Box.Font = Theme.Base;
        Box.GotFocus += (_, _) => Invalidate();
        Box.LostFocus += (_, _) => Invalidate();
        // Re-raises the inner box's text changes as this control's own TextChanged.
        Box.TextChanged += (_, _) => OnTextChanged(EventArgs.Empty);
        Controls.Add(Box);
    }

    public TextBox Inner => Box;

    public override string Text
    {
        get => Box.Text;
        // Null is stored as an empty string.
        [param: AllowNull]
        set => Box.Text = value ?? "";
    }

    public string PlaceholderText
    {
        get => Box.PlaceholderText;
        set => Box.PlaceholderText = value;
    }

    public override Font Font
    {
        get => Box.Font;
        [param: AllowNull]
        set
        {
            // A null font falls back to the theme font. Relayout follows because the single-line
            // box height, and so its centred position, depends on the font.
            Box.Font = value ?? Theme.Base;
            PerformLayout();
        }
    }

    public bool Active
    {
        get => _active;
        set
        {
            _active = value;
            // Inactive makes the box read-only and drops it from tab order instead of disabling
            // it; the field background stays the same and only the text dims.
            Box.ReadOnly = !value;
            Box.TabStop = value;
            Box.BackColor = Theme.Field;
            Box.ForeColor = value ? Theme.Text : Theme.TextDim;
            Box.Cursor = value ? Cursors.IBeam : Cursors.Default;
            Invalidate();
        }
    }

    protected float Dpi => this.DeviceDpi / 96f;

    protected override void OnLayout(LayoutEventArgs e)
    {
        base.OnLayout(e);
        int pad = (int)(8 * Dpi);
        // Pads the box 8 px (scaled) on each side and centres it vertically, e.g. a 20 px box in a
        // 28 px field sits at y 4; width never drops below 10 and y never below 0.
        Box.SetBounds(pad, Math.Max(0, (Height - Box.Height) / 2), Math.Max(10, Width - 2 * pad), Box.Height);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.Clear(BackColor);
        g.SmoothingMode = SmoothingMode.AntiAlias;
        using var path = Theme.RoundedRect(new RectangleF(0.5f, 0.5f, Width - 1, Height - 1), 5 * Dpi);
        using (var fill = new SolidBrush(Theme.Field))
            g.FillPath(fill, path);
        // The outline uses the accent colour only while the inner box has focus and the field is
        // active.
        using var pen = new Pen(Box.Focused && _active ? Theme.Accent : Theme.Border, 1f);
        g.DrawPath(pen, path);
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        // Clicks on the padding around the text box still move focus into it.
        Box.Focus();
    }

    protected readonly TextBox Box = new();
    private bool _active = true;
}

// Numeric box with clamping/validation.
public sealed class ValueBox : FieldBox
{
    public decimal Minimum
    {
        get => _min;
        // Changing a bound re-clamps the current value through the setter, which may raise
        // ValueChanged. A Minimum above Maximum pulls Maximum up with it, and a Maximum below
        // Minimum pulls Minimum down, as the slider does.
        set { _min = value; if (_max < _min) _max = _min; Value = _value; }
    }

    public decimal Maximum
    {
        get => _max;
        set { _max = value; if (_min > _max) _min = _max; Value = _value; }
    }

    public decimal Step { get; set; } = 1;

    public int Decimals
    {
        get => _decimals;
        set { _decimals = value; RefreshText(); }
    }

    public decimal Value
    {
        get => _value;
        set
        {
            // Clamps to the range, e.g. 150 with range 0..100 becomes 100. The text is refreshed
            // even when the value is unchanged, which also undoes out-of-range or differently
            // formatted typing; ValueChanged fires only on an actual change.
            decimal v = Math.Clamp(value, _min, _max);
            bool changed = v != _value;
            _value = v;
            RefreshText();
            if (changed) ValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public event EventHandler? ValueChanged;

    public ValueBox()
    {
        Box.TextAlign = HorizontalAlignment.Center;
        Box.KeyDown += OnBoxKeyDown;
        Box.Leave += (_, _) => Commit();
        Box.MouseWheel += OnBoxWheel;
        RefreshText();
    }

    private void RefreshText()
    {
        // Uses invariant fixed-point text with Decimals places, e.g. 3.5 with 2 decimals gives
        // 3.50. The box is written only when the text differs, so an unchanged value raises no
        // TextChanged.
        string t = _value.ToString("F" + _decimals, CultureInfo.InvariantCulture);
        if (Box.Text != t) Box.Text = t;
    }

    private void Commit()
    {
        // Accepts a comma as the decimal separator, so 1,5 parses as 1.5.
        if (decimal.TryParse(Box.Text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out decimal v))
            Value = v;
        else
            RefreshText(); // revert invalid input
    }

    private void OnBoxKeyDown(object? sender, KeyEventArgs e)
    {
        if (!Active) return;
        switch (e.KeyCode)
        {
            case Keys.Enter:
                Commit();
                Box.SelectAll();
                e.Handled = e.SuppressKeyPress = true;
                break;
            // Escape throws away typed text by rewriting the last committed value.
            case Keys.Escape:
                RefreshText();
                Box.SelectAll();
                e.Handled = e.SuppressKeyPress = true;
                break;
            // Commits first so the step applies to the text as typed, not the last committed
            // value; the Value setter then clamps the result.
            case Keys.Up:
                Commit();
                Value += Step;
                e.Handled = true;
                break;
            case Keys.Down:
                Commit();
                Value -= Step;
                e.Handled = true;
                break;
        }
    }

    private void OnBoxWheel(object? sender, MouseEventArgs e)
    {
        if (!Active) return;
        Commit();
        // Moves one Step per wheel event in the wheel's direction, whatever the delta size; the
        // event is marked handled so a parent does not scroll too.
        Value += Math.Sign(e.Delta) * Step;
        if (e is HandledMouseEventArgs h) h.Handled = true;
    }

    private decimal _min;
    /// <summary>
    /// The range is 0 to 100 until Minimum and Maximum are set.
    /// </summary>
    private decimal _max = 100;
    private decimal _value;
    private int _decimals;
}
