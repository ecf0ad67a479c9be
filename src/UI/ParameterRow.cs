/*
 * Binds one X50Parameter to editing controls and reports user edits through UserChanged with the
 * raw integer value. ParameterRow keeps a Slider on raw values and a ValueBox on the values from
 * ToPublic; each one's ValueChanged handler updates the other, with FromPublic converting box
 * input back to raw. SetFromDevice and SetRange raise _suppress while they write, and the handlers
 * read it to hold back UserChanged and the box-to-slider write. ToggleRow does the same for a
 * switch, mapping checked to 1 and unchecked to 0. Both rows start inactive until SetActive(true).
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Drawing2D;

namespace X50Remote.UI;

// Slider row over a numeric parameter: label | slider | numeric box | unit | reset.
public sealed class ParameterRow : Control, IParameterControl
{
    public X50Parameter Parameter { get; }

    public int Value => _slider.Value;

    public int Minimum => _slider.Minimum;

    public int Maximum => _slider.Maximum;

    public event Action<X50Parameter, int>? UserChanged;

    public ParameterRow(X50Parameter p)
    {
        Parameter = p;
        SetStyle(ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
        BackColor = Theme.Card;
        Height = 31;
        Margin = Padding.Empty;

        _name.Text = p.Name;
        _name.Font = Theme.Base;
        _name.AutoSize = false;
        _name.TextAlign = ContentAlignment.MiddleLeft;
        _name.BackColor = Theme.Card;

        _slider.Minimum = p.Min;
        _slider.Maximum = p.Max;
        _slider.DefaultValue = p.Default;
        _slider.Step = p.Step;
        _slider.AccentColor = p.Tint ?? Theme.Accent;
        // The range is assigned before the value. With no default, the slider starts at 0 clamped
        // into range, e.g. 0 for -10..10 and 10 for 10..50.
        _slider.Value = p.Default ?? Math.Clamp(0, p.Min, p.Max);

        _box.Decimals = p.Decimals;
        // Bounds go in before Value because ValueBox clamps against its current range, which is 0
        // to 100 by default.
        _box.Minimum = (decimal)p.ToPublic(p.Min);
        _box.Maximum = (decimal)p.ToPublic(p.Max);
        _box.Step = (decimal)(p.Step * p.Scale);
        _box.Value = (decimal)p.ToPublic(_slider.Value);
        _box.Font = Theme.Mono;
        _box.BackColor = Theme.Card;

        _unit.Text = p.Unit;
        _unit.Font = Theme.Small;
        _unit.AutoSize = false;
        _unit.TextAlign = ContentAlignment.MiddleLeft;
        _unit.BackColor = Theme.Card;

        _reset.Font = new Font("Segoe UI", 11f);
        _reset.Size = new Size(28, 26);
        _reset.TabStop = false;
        _reset.Visible = p.Default.HasValue;
        if (p.Default is int d)
            _tip.SetToolTip(_reset, "Reset to default (" + p.Format(d) + (string.IsNullOrEmpty(p.Unit) ? "" : " " + p.Unit) + ")");
        string hint = "Drag, scroll or use arrow keys. Shift = coarse, Ctrl = fine." + (p.Default.HasValue ? " Double-click to reset." : "");
        _tip.SetToolTip(_slider, string.IsNullOrEmpty(p.Description) ? hint : p.Description + "\n" + hint);
        if (!string.IsNullOrEmpty(p.Description))
            _tip.SetToolTip(_name, p.Description);

        _slider.ValueChanged += (_, _) =>
        {
            int raw = _slider.Value;
            decimal view = (decimal)p.ToPublic(raw);
            // Writes the box only when its value differs; when it does, the box's own handler
            // writes FromPublic of that value back to the slider unless suppressed.
            if (_box.Value != view) _box.Value = view;
            if (!_suppress) UserChanged?.Invoke(Parameter, raw);
        };
        _box.ValueChanged += (_, _) =>
        {
            // While suppressed, box changes from SetRange re-clamping or SetFromDevice are not
            // pushed back into the slider.
            if (_suppress) return;
            _slider.Value = p.FromPublic((double)_box.Value);
        };
        _reset.Click += (_, _) => ResetToDefault();
        _slider.ResetRequested += (_, _) => ResetToDefault();

        Controls.AddRange(new Control[] { _name, _slider, _box, _unit, _reset });
        SetActive(false);
    }

    private float Dpi => this.DeviceDpi / 96f;

    private void ResetToDefault()
    {
        // Parameters without a default ignore reset, and their reset button is hidden.
        if (Parameter.Default is int d) _slider.Value = d;
    }

    // Programmatic readback from the device. Widens the working range if needed (calibration
    // may have moved limits since this control was built).
    public void SetFromDevice(int raw)
    {
        _suppress = true;
        try
        {
            // A value outside the current range widens the range just enough to include it before
            // the slider is set, e.g. 120 with range 0..100 gives 0..120.
            if (raw < _slider.Minimum || raw > _slider.Maximum)
                SetRange(Math.Min(raw, _slider.Minimum), Math.Max(raw, _slider.Maximum));
            _slider.Value = raw;
            _box.Value = (decimal)Parameter.ToPublic(raw);
        }
        finally
        {
            _suppress = false;
        }
    }

    public void SetRange(int low, int high)
    {
        // Empty or inverted ranges are ignored, e.g. SetRange(5, 5) leaves the row unchanged.
        if (high <= low) return;
        _suppress = true;
        try
        {
            _slider.Minimum = low;
            _slider.Maximum = high;
            // Box bounds are converted with ToPublic so both controls cover the same span.
            _box.Minimum = (decimal)Parameter.ToPublic(low);
            _box.Maximum = (decimal)Parameter.ToPublic(high);
        }
        finally
        {
            _suppress = false;
        }
    }

    public void SetActive(bool on)
    {
        _slider.Enabled = on;
        _box.Active = on;
        _reset.Enabled = on;
        // Active names take the parameter's tint when it has one.
        _name.ForeColor = on ? (Parameter.Tint ?? Theme.Text) : Theme.TextDim;
        _unit.ForeColor = on ? Theme.TextMuted : Theme.TextDim;
    }

    protected override void OnLayout(LayoutEventArgs e)
    {
        base.OnLayout(e);
        // Lays out right to left from fixed widths. At 96 DPI and width 400, the reset button sits
        // at x 372, the unit at 330 and the box at 246, and the slider gets x 118 with width 120,
        // never less than 20.
        int nameW = (int)(110 * Dpi), boxW = (int)(80 * Dpi), unitW = (int)(34 * Dpi), pad = (int)(8 * Dpi);
        int h = Height;

        _name.SetBounds(0, 0, nameW, h);
        _reset.SetBounds(Width - _reset.Width, (h - _reset.Height) / 2, _reset.Width, _reset.Height);
        _unit.SetBounds(_reset.Left - pad - unitW, 0, unitW, h);
        _box.SetBounds(_unit.Left - 4 - boxW, (h - _box.Height) / 2, boxW, _box.Height);
        int left = nameW + pad;
        _slider.SetBounds(left, (h - _slider.Height) / 2, Math.Max(20, _box.Left - pad - left), _slider.Height);
    }

    protected override void OnPaint(PaintEventArgs e) => e.Graphics.Clear(BackColor);

    protected override void Dispose(bool disposing)
    {
        // The tooltip is a component, not a child control, so it is disposed here with the row.
        if (disposing) _tip.Dispose();
        base.Dispose(disposing);
    }

    private readonly Label _name = new();
    private readonly Label _unit = new();
    private readonly Slider _slider = new();
    private readonly ValueBox _box = new();
    private readonly Button _reset = Theme.MakeButton("↺", false);
    private readonly ToolTip _tip = new();
    private bool _suppress;
}

// Toggle row over a 0/1 parameter.
public sealed class ToggleRow : Control, IParameterControl
{
    public ToggleRow(X50Parameter p)
    {
        Parameter = p;
        SetStyle(ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
        BackColor = Theme.Card;
        Height = 28;
        Margin = Padding.Empty;
        _name.Text = p.Name;
        _name.Font = Theme.Base;
        _name.AutoSize = false;
        _name.TextAlign = ContentAlignment.MiddleLeft;
        _name.BackColor = Theme.Card;
        _toggle.Text = "";
        // Reports 1 for on and 0 for off, but only for changes made while not suppressed.
        _toggle.CheckedChanged += (_, _) => { if (!_suppress) UserChanged?.Invoke(Parameter, _toggle.Checked ? 1 : 0); };
        if (!string.IsNullOrEmpty(p.Description))
            _tip.SetToolTip(_toggle, p.Description);
        Controls.Add(_name);
        Controls.Add(_toggle);
        SetActive(false);
    }

    public event Action<X50Parameter, int>? UserChanged;

    public X50Parameter Parameter { get; }

    public void SetFromDevice(int raw)
    {
        _suppress = true;
        // Only raw 1 checks the switch; 0 or any other value, e.g. 2, leaves it off.
        try { _toggle.Checked = raw == 1; }
        finally { _suppress = false; }
    }

    public void SetActive(bool on)
    {
        _toggle.Enabled = on;
        _name.ForeColor = on ? Theme.Text : Theme.TextDim;
    }

    protected override void OnLayout(LayoutEventArgs e)
    {
        base.OnLayout(e);
        // The switch sits at the right edge, centred vertically, and the name fills the rest less
        // an 8 px gap, at least 10 px wide.
        _toggle.Location = new Point(Width - _toggle.Width, (Height - _toggle.Height) / 2);
        _name.SetBounds(0, 0, Math.Max(10, _toggle.Left - 8), Height);
    }

    protected override void OnPaint(PaintEventArgs e) => e.Graphics.Clear(BackColor);

    protected override void Dispose(bool disposing)
    {
        // As in ParameterRow, the tooltip is not a child control, so it is disposed with the row.
        if (disposing) _tip.Dispose();
        base.Dispose(disposing);
    }

    private readonly Label _name = new();
    private readonly ToggleSwitch _toggle = new();
    private readonly ToolTip _tip = new();
    private bool _suppress;
}
