/*
 * Shows one selected int value from a list of labelled options as an owner-drawn field, and lets
 * the user pick it from a ContextMenuStrip opened under the field. The Options setter rebuilds the
 * menu and a value-to-item map. Open uses that map to tick the current item and its group before
 * showing the menu. Menu item clicks, arrow keys and the mouse wheel all end in the Value setter,
 * which repaints and raises ValueChanged only when the value actually changes. Active gates
 * opening, keys and wheel, while setting Value from code still works when inactive.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Drawing2D;

namespace X50Remote.UI;

// Dark-themed dropdown: owner-drawn field plus a themed dropdown list
// instead of the light native popup. Carries optional int-valued enum options; sub-groups
// render as submenus.
public sealed class DropDown : Control
{
    /// <summary>
    /// Selectable and TabStop let the field take keyboard focus, so OnKeyDown and the wheel handler
    /// can act on it.
    /// </summary>
    public DropDown()
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer |
                 ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
        BackColor = Theme.Card;
        Font = Theme.Base;
        Height = 28;
        Cursor = Cursors.Hand;
        TabStop = true;

        _menu.Renderer = Theme.MenuRenderer;
        _menu.BackColor = Theme.Card;
        _menu.ForeColor = Theme.Text;
        _menu.Font = Theme.Base;
        _menu.ShowImageMargin = false;
        _menu.ShowCheckMargin = true;
        // Clears the open flag however the menu closes, so the hover fill and accent border drawn
        // for an open menu go away.
        _menu.Closed += (_, _) => { _open = false; Invalidate(); };
    }

    public EnumOption[] Options
    {
        get => _options;
        // Replaces the whole menu. Options with an empty group go at the top level in order; the
        // rest go under one submenu per distinct group name, created the first time that name
        // appears. A later option with the same value replaces the earlier one in _items, so only
        // the later one gets ticked. The current Value is kept even if no new option matches it,
        // and DisplayText then shows it as unknown.
        set
        {
            _options = value;
            _menu.Items.Clear();
            _items.Clear();
            var submenus = new Dictionary<string, ToolStripMenuItem>();
            foreach (var o in _options)
            {
                var item = new ToolStripMenuItem(o.Label) { Tag = o.Value, ForeColor = Theme.Text, BackColor = Theme.Card };
                // Each item captures its own option, so clicking it sets Value through the setter,
                // which raises ValueChanged if the value differs.
                item.Click += (_, _) => Value = o.Value;
                _items[o.Value] = item;
                if (string.IsNullOrEmpty(o.Group))
                {
                    _menu.Items.Add(item);
                }
                else
                {
                    if (!submenus.TryGetValue(o.Group, out var menu))
                    {
                        menu = new ToolStripMenuItem(o.Group) { ForeColor = Theme.Text, BackColor = Theme.Card };
                        menu.DropDown.BackColor = Theme.Card;
                        submenus[o.Group] = menu;
                        _menu.Items.Add(menu);
                    }
                    menu.DropDownItems.Add(item);
                }
            }
            Invalidate();
        }
    }

    public int? Value
    {
        get => _value;
        set
        {
            // Equal values, including null to null, return early, so there is no repaint and no
            // event.
            if (_value == value) return;
            _value = value;
            Invalidate();
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Inactive drops the hand cursor and the tab stop and dims the text in paint; Open, OnKeyDown
    /// and OnMouseWheel then do nothing.
    /// </summary>
    public bool Active
    {
        get => _active;
        set
        {
            _active = value;
            Cursor = value ? Cursors.Hand : Cursors.Default;
            TabStop = value;
            Invalidate();
        }
    }

    public event EventHandler? ValueChanged;

    /// <summary>
    /// Scale factor against 96 DPI, e.g. 1.5 at 144 DPI; every pixel size used in painting is
    /// multiplied by it.
    /// </summary>
    private float Dpi => this.DeviceDpi / 96f;

    private string DisplayText
    {
        get
        {
            // Null shows a dash, and a value with no matching option shows e.g. Unknown (7) rather
            // than a blank field.
            if (_value is int v)
            {
                foreach (var o in _options)
                    if (o.Value == v) return o.Label;
                return $"Unknown ({v})";
            }
            return "–";
        }
    }

    // ---- Paint ----

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.Clear(BackColor);
        g.SmoothingMode = SmoothingMode.AntiAlias;
        // The half-pixel offset and the one-pixel-smaller size put the 1-pixel outline on pixel
        // centres, so it stays inside the client area.
        using (var path = Theme.RoundedRect(new RectangleF(0.5f, 0.5f, Width - 1, Height - 1), 5 * Dpi))
        {
            using (var fill = new SolidBrush(_active && (_hover || _open) ? Theme.Mix(Theme.Field, Theme.CardHover, 0.5f) : Theme.Field))
                g.FillPath(fill, path);
            using var pen = new Pen(_active && (Focused || _open) ? Theme.Accent : Theme.Border);
            g.DrawPath(pen, path);
        }

        int arrowW = (int)(24 * Dpi);
        // Text runs from an 8 px inset to where the arrow area starts: at 96 DPI and width 200 it
        // spans x 8 to 176, leaving 24 px for the arrow, and longer labels end in an ellipsis.
        var textRect = new Rectangle((int)(8 * Dpi), 0, Width - arrowW - (int)(8 * Dpi), Height);
        TextRenderer.DrawText(g, DisplayText, Font, textRect, _active ? Theme.Text : Theme.TextDim,
            TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPadding);

        using var arrow = new Pen(_active ? Theme.TextMuted : Theme.TextDim, 1.6f * Dpi);
        // Centres a downward chevron in the arrow area; at 96 DPI it is 7 px wide and 3.5 px tall
        // around (Width - 12, Height / 2).
        float cx = Width - arrowW / 2f, cy = Height / 2f, s = 3.5f * Dpi;
        g.DrawLines(arrow, new[] { new PointF(cx - s, cy - s / 2), new PointF(cx, cy + s / 2), new PointF(cx + s, cy - s / 2) });
    }

    private void Open()
    {
        if (!_active || _options.Length == 0) return;
        Focus();

        // Clears the ticks on all top-level entries first, then ticks the item for the current
        // value and, when it sits in a submenu, its group entry too, so the group holding the
        // selection shows a check.
        foreach (var parent in _menu.Items.OfType<ToolStripMenuItem>()) parent.Checked = false;
        foreach (var (value, item) in _items)
        {
            item.Checked = _value == value;
            if (item.Checked && item.OwnerItem is ToolStripMenuItem parent) parent.Checked = true;
        }

        _open = true;
        Invalidate();
        // Opens at the field's bottom-left corner, directly below it.
        _menu.Show(this, new Point(0, Height));
    }

    // ---- Mouse, keyboard & wheel ----

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        if (e.Button == MouseButtons.Left) Open();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (!_active) return;
        switch (e.KeyCode)
        {
            case Keys.Enter:
            case Keys.Space:
                Open();
                e.Handled = true;
                break;
            case Keys.Up:
            case Keys.Down:
                StepSelection(e.KeyCode == Keys.Down ? 1 : -1);
                e.Handled = true;
                break;
        }
    }

    /// <summary>
    /// WinForms normally treats Up and Down as focus-navigation keys; reporting them as input keys
    /// routes them to OnKeyDown for stepping.
    /// </summary>
    protected override bool IsInputKey(Keys keyData)
    {
        var key = keyData & Keys.KeyCode;
        return key is Keys.Up or Keys.Down || base.IsInputKey(keyData);
    }

    private void StepSelection(int delta)
    {
        if (_options.Length == 0) return;
        // With no value, or a value not in the list, idx is -1, so Down selects the first option
        // and Up also clamps to the first. Steps stop at either end: with three options and the
        // last selected, Down clamps to index 2 and Value stays unchanged.
        int idx = _value is int v ? Array.FindIndex(_options, o => o.Value == v) : -1;
        int next = Math.Clamp(idx + delta, 0, _options.Length - 1);
        Value = _options[next].Value;
    }

    protected override void OnMouseWheel(MouseEventArgs e)
    {
        base.OnMouseWheel(e);
        if (!_active || !Focused) return;
        // Wheel up (positive delta) moves to the previous option and wheel down to the next;
        // marking the event handled keeps it from also scrolling a parent.
        StepSelection(-Math.Sign(e.Delta));
        if (e is HandledMouseEventArgs h) h.Handled = true;
    }

    protected override void OnMouseEnter(EventArgs e) { base.OnMouseEnter(e); _hover = true; Invalidate(); }
    protected override void OnMouseLeave(EventArgs e) { base.OnMouseLeave(e); _hover = false; Invalidate(); }
    protected override void OnGotFocus(EventArgs e) { base.OnGotFocus(e); Invalidate(); }
    protected override void OnLostFocus(EventArgs e) { base.OnLostFocus(e); Invalidate(); }

    protected override void Dispose(bool disposing)
    {
        // The menu is not a child in Controls, so it is disposed here along with the field.
        if (disposing) _menu.Dispose();
        base.Dispose(disposing);
    }

    private readonly ContextMenuStrip _menu = new();
    private readonly Dictionary<int, ToolStripMenuItem> _items = new();
    private EnumOption[] _options = Array.Empty<EnumOption>();
    private int? _value;
    private bool _hover, _open;
    private bool _active = true;
}
