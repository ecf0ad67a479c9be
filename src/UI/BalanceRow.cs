/*
 * Builds one row that edits a signed integer through a slider and a typed numeric box kept in
 * step. The slider holds raw units from -range to range, and the box shows the same value times
 * scale. Every user edit ends by setting the slider, whose ValueChanged handler refreshes the box
 * and raises UserChanged. SetDerived writes both controls while _suppress mutes that event, and
 * OnLayout places each child by hand at DPI-scaled widths.
 */
namespace X50Remote.UI;

/// <summary>One balance row: name, left/right labels, slider, typed value, unit and reset button.</summary>
public sealed class BalanceRow : Control
{
    private readonly Label _name = new(), _left = new(), _right = new(), _unit = new();
    private readonly Slider _slider = new();
    private readonly ValueBox _box = new();
    private readonly Button _reset = Theme.MakeButton("↺", primary: false);
    private readonly ToolTip _tip = new();
    /// <summary>
    /// Multiplier from raw slider units to displayed units; with range 100 and scale 0.1 the box
    /// spans -10.0 to 10.0.
    /// </summary>
    private readonly double _scale;
    /// <summary>
    /// True only inside SetDerived; it mutes UserChanged and stops the box handler from writing
    /// back into the slider.
    /// </summary>
    private bool _suppress;

    public BalanceRow(
        string name, string leftLabel, string rightLabel, int range, int step,
        double scale, string unit, string description)
    {
        _scale = scale;
        SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint
            | ControlStyles.UserPaint, true);
        BackColor = Theme.Card;
        Height = 31;
        Margin = Padding.Empty;

        foreach (Label label in new[] { _name, _left, _right, _unit })
        {
            label.AutoSize = false;
            label.BackColor = Theme.Card;
            label.TextAlign = ContentAlignment.MiddleLeft;
        }
        _name.Text = name;
        _name.Font = Theme.Base;
        _left.Text = leftLabel;
        _right.Text = rightLabel;
        _left.Font = _right.Font = Theme.Small;
        _left.TextAlign = ContentAlignment.MiddleRight;
        _unit.Text = unit;
        _unit.Font = Theme.Small;

        _slider.Minimum = -range;
        _slider.Maximum = range;
        _slider.DefaultValue = 0;
        _slider.Step = step;
        _slider.Value = 0;

        // Decimal places follow the scale: 0.01 gives -log10 = 2 places, and any scale of 1 or
        // more shows whole numbers.
        _box.Decimals = scale >= 1 ? 0 : (int)Math.Round(-Math.Log10(scale));
        _box.Minimum = (decimal)(-range * scale);
        _box.Maximum = (decimal)(range * scale);
        _box.Step = (decimal)(step * scale);
        _box.Value = 0;
        _box.Font = Theme.Mono;
        _box.BackColor = Theme.Card;

        _reset.Font = new Font("Segoe UI", 11f);
        _reset.Size = new Size(28, 26);
        _reset.TabStop = false;
        _tip.SetToolTip(_reset, "Back to neutral");
        _tip.SetToolTip(_slider, description + "\nDrag, scroll or use arrow keys. "
            + "Shift = coarse, Ctrl = fine. Double-click for neutral.");
        _tip.SetToolTip(_name, description);

        _slider.ValueChanged += (_, _) =>
        {
            decimal display = (decimal)(_slider.Value * _scale);
            // Skipped when the box already shows this value, as when the change started in the
            // box.
            if (_box.Value != display)
            {
                _box.Value = display;
            }
            if (!_suppress)
            {
                UserChanged?.Invoke(_slider.Value);
            }
        };
        _box.ValueChanged += (_, _) =>
        {
            if (_suppress)
            {
                return;
            }
            // The typed value is divided back into raw units and rounded; with scale 0.1, typing
            // 2.34 gives 23.4 and the slider is set to 23.
            _slider.Value = (int)Math.Round((double)_box.Value / _scale);
        };
        // Reset and double-click both go through the slider, so they refresh the box and raise
        // UserChanged just like a drag.
        _reset.Click += (_, _) => _slider.Value = 0;
        _slider.ResetRequested += (_, _) => _slider.Value = 0;

        Controls.AddRange(new Control[] { _name, _left, _slider, _right, _box, _unit, _reset });
        // Rows start disabled and dimmed until SetActive(true) is called.
        SetActive(false);
    }

    /// <summary>
    /// Ratio of the current DPI to 96; at 144 DPI it is 1.5.
    /// </summary>
    private float Dpi => this.DeviceDpi / 96f;

    /// <summary>Fires on user changes, never from SetDerived.</summary>
    public event Action<int>? UserChanged;
    /// <summary>
    /// Raw slider units, not multiplied by the scale.
    /// </summary>
    public int Value => _slider.Value;

    // Coupled fields move the slider without refiring UserChanged.
    public void SetDerived(int value)
    {
        // The finally block clears the flag even if a setter throws, so the row keeps reporting
        // later user edits.
        _suppress = true;
        try
        {
            _slider.Value = value;
            // Also written directly, so the box matches even if the slider raises no change event.
            _box.Value = (decimal)(value * _scale);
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
        _name.ForeColor = on ? Theme.Text : Theme.TextDim;
        _left.ForeColor = _right.ForeColor = on ? Theme.TextMuted : Theme.TextDim;
        _unit.ForeColor = on ? Theme.TextMuted : Theme.TextDim;
    }

    protected override void OnLayout(LayoutEventArgs e)
    {
        base.OnLayout(e);
        // Widths are given at 96 DPI and scaled. Reset, unit, box and right label are placed from
        // the right edge inwards, name and left label from the left, and the slider takes the
        // space between, never under 20 px.
        int nameWidth = (int)(110 * Dpi);
        int boxWidth = (int)(80 * Dpi);
        int unitWidth = (int)(34 * Dpi);
        int gap = (int)(8 * Dpi);
        // Both side labels get the wider text's width plus 4 scaled px, so the two label columns
        // are equal.
        int labelWidth = Math.Max(
            TextRenderer.MeasureText(_left.Text, _left.Font).Width,
            TextRenderer.MeasureText(_right.Text, _right.Font).Width) + (int)(4 * Dpi);
        int h = Height;

        _name.SetBounds(0, 0, nameWidth, h);
        _reset.SetBounds(Width - _reset.Width, (h - _reset.Height) / 2, _reset.Width, _reset.Height);
        _unit.SetBounds(_reset.Left - gap - unitWidth, 0, unitWidth, h);
        _box.SetBounds(_unit.Left - 4 - boxWidth, (h - _box.Height) / 2, boxWidth, _box.Height);
        _right.SetBounds(_box.Left - gap - labelWidth, 0, labelWidth, h);
        _left.SetBounds(nameWidth, 0, labelWidth, h);
        int sliderLeft = _left.Right + 4;
        _slider.SetBounds(sliderLeft, (h - _slider.Height) / 2, Math.Max(20, _right.Left - 4 - sliderLeft), _slider.Height);
    }

    protected override void OnPaint(PaintEventArgs e) => e.Graphics.Clear(BackColor);

    protected override void Dispose(bool disposing)
    {
        // The tooltip is not in Controls, so it is released here.
        if (disposing) _tip.Dispose();
        base.Dispose(disposing);
    }
}
