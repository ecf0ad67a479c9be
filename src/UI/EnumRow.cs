using System;
using System.Drawing;
using System.Windows.Forms;

namespace X50Remote.UI;

/// <summary>A labelled drop-down for an enumerated parameter.  One control per parameter, so
/// the labels line up no matter which parameters a page stacks together.</summary>
public sealed class EnumRow : Control, IParameterControl
{
    private readonly Label _name = new();
    private readonly DropDown _drop = new();
    private readonly ToolTip _tip = new();
    private bool _suppress;

    /// <summary>A value picked by the operator (never a value reflected from the device).</summary>
    public event Action<X50Parameter, int>? UserChanged;
    public X50Parameter Parameter { get; }

    public EnumRow(X50Parameter p)
    {
        Parameter = p;
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        BackColor = Theme.Card;
        Height = 32;
        Margin = Padding.Empty;

        _name.Text = p.Name;
        _name.Font = Theme.Base;
        _name.AutoSize = false;
        _name.TextAlign = ContentAlignment.MiddleLeft;
        _name.BackColor = Theme.Card;

        _drop.Options = p.Options ?? Array.Empty<EnumOption>();
        // The _suppress check keeps values pushed in by SetFromDevice from echoing back as
        // operator changes. A null dropdown value raises nothing.
        _drop.ValueChanged += (_, _) => { if (!_suppress && _drop.Value is int v) UserChanged?.Invoke(Parameter, v); };
        if (!string.IsNullOrEmpty(p.Description))
            _tip.SetToolTip(_drop, p.Description);

        Controls.Add(_name);
        Controls.Add(_drop);
        SetActive(false);
    }

    /// <summary>Reflect a value read back from the device without raising UserChanged.</summary>
    public void SetFromDevice(int raw)
    {
        // The flag must be set before the assignment so the ValueChanged handler sees it, and
        // finally clears it even if the setter throws.
        _suppress = true;
        try { _drop.Value = raw; } finally { _suppress = false; }
    }

    public void SetActive(bool on)
    {
        _drop.Active = on;
        _name.ForeColor = on ? Theme.Text : Theme.TextDim;
    }

    protected override void OnLayout(LayoutEventArgs e)
    {
        base.OnLayout(e);
        float dpi = this.DeviceDpi / 96f;
        // The label is its measured text plus 6 px, capped at 110 px, both scaled by DPI. At 144
        // DPI the cap is 165 px.
        int labelW = Math.Min((int)(110 * dpi), TextRenderer.MeasureText(_name.Text, _name.Font).Width + (int)(6 * dpi));
        int gap = (int)(8 * dpi);
        // The dropdown is capped at 240 scaled px but never narrower than 60 px, so a very narrow
        // row lets it run past the right edge.
        int dropW = Math.Min((int)(240 * dpi), Math.Max(60, Width - labelW - gap));
        _name.SetBounds(0, 0, labelW, Height);
        _drop.SetBounds(labelW + gap, (Height - _drop.Height) / 2, dropW, _drop.Height);
    }

    protected override void OnPaint(PaintEventArgs e) => e.Graphics.Clear(BackColor);

    protected override void Dispose(bool disposing)
    {
        if (disposing) _tip.Dispose();
        base.Dispose(disposing);
    }
}
