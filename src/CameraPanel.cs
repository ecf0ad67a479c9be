/*
 * Builds the WinForms panel that controls one networked camera. It has a header for the number,
 * name and address with connect controls, a bottom strip that picks a page, and one hidden table
 * of cards per page built from X50Device.Parameters. Connecting resolves the host, reads every
 * value and the optional slider bounds, then enables the rows and starts a two-second poll. User
 * edits go through QueueWrite into a latest-wins pending map that a single loop flushes, followed
 * by read-backs of dependent values. Every async path compares the device it captured with
 * _device, so results from a dropped or replaced connection are ignored.
 */
using X50Remote.UI;

namespace X50Remote;

/// <summary>
/// One camera: identity header, and pages of parameter cards with a page strip along the
/// bottom. The panel owns its own polling and write queue so camera IO never blocks another.
/// </summary>
public sealed class CameraPanel : Panel
{
    /// <summary>
    /// Raised when the number, name or IP field is edited and on every state change, so listeners
    /// can re-read Title, Subtitle and State.
    /// </summary>
    public event EventHandler? InfoChanged;
    /// <summary>
    /// Raised only when the strip selection changes; the constructor's ShowPage(0) does not raise
    /// it.
    /// </summary>
    public event EventHandler? PageChanged;

    /// <summary>
    /// The box is limited to 1–999 with no decimals, so the cast keeps the whole value.
    /// </summary>
    public int Number => (int)_number.Value;
    public string CameraName => _name.Text.Trim();
    public string Ip => _ip.Text.Trim();
    public ConnectionState State { get; private set; } = ConnectionState.Disconnected;
    /// <summary>
    /// True only after a connect has fully succeeded. It is still false while State is Connecting.
    /// </summary>
    public bool IsActive => _device != null;
    /// <summary>
    /// Falls back to the number when no name is set. For example, number 3 with a blank name gives
    /// "FS3".
    /// </summary>
    public string Title => string.IsNullOrEmpty(CameraName) ? $"FS{Number}" : CameraName;

    public string Subtitle
    {
        get
        {
            var where = Ip.Length > 0 ? Ip : "No address";
            // With name "Stage", number 2 and no IP this gives "FS2  ·  No address". Without a
            // name only the address is shown, because Title already carries the FS number.
            return CameraName.Length > 0 ? $"FS{Number}  ·  {where}" : where;
        }
    }

    public string Page
    {
        // The getter indexes Pages by the strip's selection. The setter ignores a name that is not
        // in Pages instead of failing.
        get => X50Device.Pages[_pageStrip.SelectedIndex];
        set
        {
            var index = Array.IndexOf(X50Device.Pages, value);
            if (index >= 0)
                _pageStrip.SelectedIndex = index;
        }
    }

    // Header
    private readonly Panel _header = new();
    private readonly ValueBox _number = new();
    private readonly FieldBox _name = new();
    private readonly FieldBox _ip = new();
    private readonly Button _connect = Theme.MakeButton("Connect", primary: true);
    private readonly Button _refresh = Theme.MakeButton("Refresh");
    private readonly StatusLight _status = new();
    /// <summary>
    /// Right-aligned readout of the Status-kind parameters, filled by UpdateInputStatus.
    /// </summary>
    private readonly Label _inputStatus = Caption("");
    private readonly Label _capNumber = Caption("FS NO.");
    private readonly Label _capName = Caption("NAME");
    private readonly Label _capIp = Caption("IP ADDRESS");

    // Body
    private readonly Panel _stripHost = new();
    private readonly PageStrip _pageStrip = new();
    private readonly Panel _pages = new();
    /// <summary>
    /// Page name to its table. ShowPage makes only one of them visible.
    /// </summary>
    private readonly Dictionary<string, TableLayoutPanel> _pageLayouts = new();
    /// <summary>
    /// Value OID to the control that shows it, covering both rows and header-toggle adapters.
    /// ApplyValues, ApplyRanges, GainRow and SetRowsActive all route through this map.
    /// </summary>
    private readonly Dictionary<string, IParameterControl> _controls = new();
    /// <summary>
    /// Last raw value per status OID. It is used to tell whether the header readout needs new text.
    /// </summary>
    private readonly Dictionary<string, int> _statusValues = new();
    /// <summary>
    /// A WinForms timer, so ticks run on the UI thread alongside the edit handlers and the shared
    /// flags need no locking.
    /// </summary>
    private readonly System.Windows.Forms.Timer _poll = new() { Interval = 2000 };
    private readonly ToolTip _tip = new();

    // Gain controls, for the derived white-balance/tint rows
    private const int RGainEntry = 48, GGainEntry = 46, BGainEntry = 47;
    private const int GainLockEntry = 45;

    /// <summary>
    /// Non-null only from a successful connect until Disconnect. Async loops capture it and stop
    /// acting once it no longer matches by reference.
    /// </summary>
    private X50Device? _device;
    /// <summary>
    /// One source per connect attempt. Disconnect cancels it and sets it to null, after which reads
    /// and writes fall back to CancellationToken.None.
    /// </summary>
    private CancellationTokenSource? _cts;
    private BalanceRow? _whiteBalance, _tint;
    private ToggleSwitch? _gainLock;

    // Write queue: one value per control, only the latest matters
    private readonly Dictionary<string, int> _pending = new();
    /// <summary>
    /// Time of the last user edit per OID. ApplyValues ignores device readings of that OID for 1500
    /// ms afterwards.
    /// </summary>
    private readonly Dictionary<string, DateTime> _touched = new();
    /// <summary>
    /// Value OIDs of dependents that must be re-read once pending writes have drained.
    /// </summary>
    private readonly HashSet<string> _dirty = new();
    /// <summary>
    /// _flushing is set while a QueueWrite loop runs and _reading while RefreshAsync runs. Both
    /// hold off the poll.
    /// </summary>
    private bool _flushing, _reading;

    public CameraPanel(CameraConfig cfg)
    {
        BackColor = Theme.Surface;
        Padding = new Padding(16, 10, 16, 16);
        DoubleBuffered = true;

        // The fill-docked page area is added first so it sits at the front of the z-order and
        // docks last. It then takes the space left between the top header and the bottom strip.
        BuildHeader(cfg);
        BuildStrip();
        BuildPages();
        Controls.Add(_pages);
        Controls.Add(_stripHost);
        Controls.Add(_header);

        _poll.Tick += (_, _) =>
        {
            // Skips the tick while a write loop, a read or a queued edit is in progress. This
            // keeps a poll from overwriting rows with values taken before the writes land.
            if (_device == null || _flushing || _reading || _pending.Count > 0) return;
            _ = RefreshAsync(fromPoll: true);
        };

        UpdateButtons();
        // Every page layout starts hidden, so this makes the first page visible.
        ShowPage(0);
    }

    /// <summary>
    /// Labels stay at a fixed height and do not resize to their text. LayoutHeader later sets their
    /// bounds to the DPI-scaled caption height.
    /// </summary>
    private static Label Caption(string text) => new()
    {
        Text = text,
        Font = Theme.SmallBold,
        ForeColor = Theme.TextDim,
        BackColor = Theme.Surface,
        AutoSize = false,
        TextAlign = ContentAlignment.MiddleLeft,
        Height = 16,
    };

    /// <summary>
    /// Scale relative to 96 DPI. At 144 DPI this is 1.5, so a 28 px field becomes 42 px.
    /// </summary>
    private float Dpi => this.DeviceDpi / 96f;

    // ---------------------------------------------------------------- construction

    private void BuildHeader(CameraConfig cfg)
    {
        _header.Dock = DockStyle.Top;
        _header.Height = 54;
        _header.BackColor = Theme.Surface;

        _number.Font = Theme.Heading;
        _number.Minimum = 1;
        _number.Maximum = 999;
        _number.Decimals = 0;
        _number.Step = 1;
        // A saved number outside 1–999 is pulled into range; for example, 0 becomes 1.
        _number.Value = Math.Clamp(cfg.Number, 1, 999);
        _number.Inner.TextAlign = HorizontalAlignment.Center;
        _number.ValueChanged += (_, _) => InfoChanged?.Invoke(this, EventArgs.Empty);

        _name.Text = cfg.Name;
        _name.PlaceholderText = "Camera name";
        _name.TextChanged += (_, _) => InfoChanged?.Invoke(this, EventArgs.Empty);

        _ip.Text = cfg.Ip;
        _ip.Font = Theme.Mono;
        _ip.PlaceholderText = "192.168.0.10";
        _ip.TextChanged += (_, _) => InfoChanged?.Invoke(this, EventArgs.Empty);
        _ip.Inner.KeyDown += (_, e) =>
        {
            if (e.KeyCode != Keys.Enter) return;
            // The Enter key is consumed here. It starts a connect only when idle, and ConnectAsync
            // itself ignores it while a connect is already running.
            e.Handled = e.SuppressKeyPress = true;
            if (!IsActive)
                _ = ConnectAsync();
        };

        _connect.Click += (_, _) => ToggleConnect();
        _refresh.Click += (_, _) => _ = RefreshAsync(false);
        _refresh.Visible = false;   // shown once connected

        _status.Text = "Not connected";
        _status.LightColor = Theme.TextDim;
        _inputStatus.TextAlign = ContentAlignment.MiddleRight;

        _header.Controls.AddRange([_capNumber, _number, _capName, _name, _capIp, _ip,
            _connect, _refresh, _status, _inputStatus]);
        // The layout runs on every header Layout event, including the PerformLayout calls from
        // SetState.
        _header.Layout += (_, _) => LayoutHeader();
    }

    /// <summary>Hand-placed header row. DPI-scaled, recomputed whenever the header resizes.</summary>
    private void LayoutHeader()
    {
        // At 96 DPI the captions are 16 px tall and the fields sit at y=20 and are 28 px tall.
        // Number spans 0–64, name 78–298, IP 312–472, Connect starts at 486, Refresh at 604, and
        // right becomes 708.
        var capH = (int)(16 * Dpi);
        var fieldY = capH + (int)(4 * Dpi);
        var fieldH = (int)(28 * Dpi);
        var gap = (int)(14 * Dpi);
        var x = 0;

        void Place(Label cap, Control field, int width)
        {
            cap.SetBounds(x, 0, width, capH);
            field.SetBounds(x, fieldY, width, fieldH);
            x += width + gap;
        }

        Place(_capNumber, _number, (int)(64 * Dpi));
        Place(_capName, _name, (int)(220 * Dpi));
        Place(_capIp, _ip, (int)(160 * Dpi));
        _connect.SetBounds(x, fieldY, (int)(110 * Dpi), fieldH);
        x += _connect.Width + (int)(8 * Dpi);
        _refresh.SetBounds(x, fieldY, (int)(90 * Dpi), fieldH);
        var right = x + _refresh.Width + gap;

        _status.Height = fieldH;
        // The status light is pushed against the right edge but never left of the buttons. In a
        // narrow header it starts at right and may be clipped.
        _status.Location = new Point(Math.Max(right, _header.Width - _status.Width), fieldY);
        // The readout shares the caption row, is at most 360 px wide and at least 10 px wide, and
        // starts no further left than right.
        _inputStatus.SetBounds(Math.Max(right, _header.Width - (int)(360 * Dpi)), 0,
            Math.Min((int)(360 * Dpi), Math.Max(10, _header.Width - right)), capH);

        // The height follows the bottom of the fields, for example 48 at 96 DPI, and replaces the
        // 54 set in BuildHeader.
        _header.Height = fieldY + fieldH;
    }

    private void BuildStrip()
    {
        _stripHost.Dock = DockStyle.Bottom;
        // The height uses the DPI the panel has at construction.
        _stripHost.Height = (int)(46 * Dpi);
        _stripHost.BackColor = Theme.Surface;

        _pageStrip.Pages = X50Device.Pages;
        _pageStrip.SelectedChanged += (_, _) =>
        {
            // The page is shown before PageChanged fires, so listeners already see the new page.
            ShowPage(_pageStrip.SelectedIndex);
            PageChanged?.Invoke(this, EventArgs.Empty);
        };
        _stripHost.Controls.Add(_pageStrip);
        // Keeps the strip pinned 2 px above the bottom of its host.
        _stripHost.Layout += (_, _) =>
            _pageStrip.Location = new Point(0, _stripHost.Height - _pageStrip.Height - (int)(2 * Dpi));
    }

    private void BuildPages()
    {
        _pages.Dock = DockStyle.Fill;
        _pages.BackColor = Theme.Surface;

        foreach (var page in X50Device.Pages)
        {
            var layout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                BackColor = Theme.Surface,
                Margin = Padding.Empty,
                Padding = Padding.Empty,
                ColumnCount = 2,
                RowCount = 1,
                Visible = false,
            };
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

            // One column per card, weighted by content: a card holding only toggles gets half
            // the width of a card with sliders or lists.
            var cardNames = X50Device.Parameters.Where(p => p.Page == page)
                .Select(p => p.Card).Distinct().ToList();
            // One column per distinct card. Distinct keeps first-seen order, so cards appear in
            // the order their first parameter is listed.
            layout.ColumnCount = Math.Max(1, cardNames.Count);
            // For example, card A with a slider and card B with only toggles get weights 2 and 1
            // out of a total of 3, giving 66.7% and 33.3%.
            var weights = cardNames
                .Select(c => X50Device.Parameters.Any(p => p.Page == page && p.Card == c
                                                           && p.Kind != ParameterKind.Toggle) ? 2f : 1f)
                .ToList();
            var total = weights.Sum();
            for (var c = 0; c < layout.ColumnCount; c++)
                layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f * weights[c] / total));

            for (var i = 0; i < cardNames.Count; i++)
            {
                var card = new Card
                {
                    Title = cardNames[i],
                    Dock = DockStyle.Fill,
                    Margin = new Padding(i == 0 ? 0 : 7, 0, i == cardNames.Count - 1 ? 0 : 7, 0),
                };
                FillCard(card, X50Device.Parameters.Where(p => p.Page == page && p.Card == cardNames[i]).ToList());
                layout.Controls.Add(card, i, 0);
            }

            _pageLayouts[page] = layout;
            _pages.Controls.Add(layout);
        }
    }

    /// <summary>Rows in card order, with a section header ahead of each new group.</summary>
    private void FillCard(Card card, List<X50Parameter> parameters)
    {
        // group tracks the section in progress, so a header is added only when the group changes.
        // first removes the top margin from the card's first header.
        string? group = null;
        var first = true;
        foreach (var p in parameters)
        {
            // Header-toggle parameters get no row of their own. They appear only as the switch on
            // their group's section header, so they show up only when an ordinary parameter of the
            // same group in this card opens that section.
            if (p.HeaderToggle)
                continue;

            if (!string.IsNullOrEmpty(p.Group) && p.Group != group)
            {
                group = p.Group;
                // Searches the whole card's list, so the header toggle may be listed anywhere in
                // its group.
                var header = parameters.FirstOrDefault(q => q.Group == p.Group && q.HeaderToggle);
                var toggle = header is null ? null : MakeHeaderToggle(header);
                card.Controls.Add(new SectionHeader(p.Group, toggle)
                {
                    Margin = new Padding(0, first ? 0 : 10, 0, 2),
                });
            }
            first = false;

            // Anything that is not a toggle or an enum, sliders included, becomes a ParameterRow.
            Control row = p.Kind switch
            {
                ParameterKind.Toggle => new ToggleRow(p),
                ParameterKind.Enum => new EnumRow(p),
                _ => new ParameterRow(p),
            };
            var control = (IParameterControl)row;
            control.UserChanged += QueueWrite;
            // Gain edits also refresh the derived balance readouts right away, without waiting for
            // a device read.
            if (p.Entry is RGainEntry or GGainEntry or BGainEntry)
                control.UserChanged += (_, _) => UpdateBalanceRows();
            _controls[p.Oid] = control;
            card.Controls.Add(row);

            // Derived white-balance and tint rows sit under Blue gain
            if (p.Entry == BGainEntry)
                AddBalanceRows(card, row);
        }
    }

    /// <summary>The parameter row for a gain entry, if this card has one.</summary>
    private ParameterRow? GainRow(int entry) =>
        _controls.GetValueOrDefault(X50Device.ValueOid(entry)) as ParameterRow;

    private void AddBalanceRows(Card card, Control after)
    {
        _whiteBalance = new BalanceRow("White balance", "Bluer", "Redder", 500, 10, 0.1, "%",
            "Moves R gain up and B gain down (or the reverse) by the same amount. Shown as half " +
            "the difference between R and B gain.");
        _tint = new BalanceRow("Tint", "Less green", "More green", 500, 10, 0.1, "%",
            "Moves G gain relative to the average of R and B gain.");
        _whiteBalance.UserChanged += OnWhiteBalanceChanged;
        _tint.UserChanged += OnTintChanged;
        card.Controls.Add(_whiteBalance);
        card.Controls.Add(_tint);
        // Both rows are appended and then moved in the child order to directly after the Blue gain
        // row, white balance first.
        var i = card.Controls.GetChildIndex(after);
        card.Controls.SetChildIndex(_whiteBalance, i + 1);
        card.Controls.SetChildIndex(_tint, i + 2);
    }

    /// <summary>
    /// White balance: R rises and B falls by the same step, clamped so neither goes outside its
    /// own range.
    /// </summary>
    private void OnWhiteBalanceChanged(int target)
    {
        var r = GainRow(RGainEntry);
        var b = GainRow(BGainEntry);
        if (r is null || b is null) return;

        // With R=600 and B=400, current is 100. A target of 150 gives delta 50, so R becomes 650
        // and B becomes 350. Integer division truncates, so R−B=101 reads as 50.
        var current = (r.Value - b.Value) / 2;
        var delta = target - current;
        // Clamp to the tighter of the two rows' headroom.
        delta = Math.Clamp(delta,
            Math.Max(r.Minimum - r.Value, b.Value - b.Maximum),
            Math.Min(r.Maximum - r.Value, b.Value - b.Minimum));

        SetGain(r, r.Value + delta);
        SetGain(b, b.Value - delta);
        UpdateBalanceRows();
    }

    /// <summary>
    /// Tint t = G - (R+B)/2: G is set to the average of R and B plus the target, within its range.
    /// </summary>
    private void OnTintChanged(int target)
    {
        var r = GainRow(RGainEntry);
        var g = GainRow(GGainEntry);
        var b = GainRow(BGainEntry);
        if (r is null || g is null || b is null) return;

        // With R=600, B=400 and a target of 20, G becomes 520, then clamped to G's own range.
        SetGain(g, Math.Clamp((r.Value + b.Value) / 2 + target, g.Minimum, g.Maximum));
        UpdateBalanceRows();
    }

    private void SetGain(ParameterRow row, int value)
    {
        // An unchanged value is skipped so no redundant write is queued. Otherwise the row is
        // updated through the same path device readings use, and the write is queued explicitly.
        if (row.Value == value) return;
        row.SetFromDevice(value);
        QueueWrite(row.Parameter, value);
    }

    private void UpdateBalanceRows()
    {
        if (_whiteBalance is null || _tint is null) return;
        var r = GainRow(RGainEntry);
        var g = GainRow(GGainEntry);
        var b = GainRow(BGainEntry);
        if (r is null || g is null || b is null) return;
        // With R=650, G=520 and B=350 the readouts are white balance 150 and tint 520−500=20.
        _whiteBalance.SetDerived((r.Value - b.Value) / 2);
        _tint.SetDerived(g.Value - (r.Value + b.Value) / 2);

        // These write gain values, so they grey out alongside Gain Lock.
        var on = IsActive && _gainLock?.Checked != true;
        _whiteBalance.SetActive(on);
        _tint.SetActive(on);
    }

    /// <summary>A section header's toggle. Writes directly rather than through the row list.</summary>
    private ToggleSwitch MakeHeaderToggle(X50Parameter p)
    {
        // The toggle starts disabled. SetRowsActive enables it through the adapter on connect.
        var toggle = new ToggleSwitch { Text = p.Name, Enabled = false };
        var adapter = new HeaderToggleAdapter(p, toggle);
        adapter.UserChanged += QueueWrite;
        // Registering under its OID lets device reads and activation reach it like any row.
        _controls[p.Oid] = adapter;

        if (p.Entry == GainLockEntry)
        {
            _gainLock = toggle;
            // Fires on both user and device changes to Gain Lock, so the balance rows enable or
            // grey out either way.
            toggle.CheckedChanged += (_, _) => UpdateBalanceRows();
        }

        if (!string.IsNullOrEmpty(p.Description))
            _tip.SetToolTip(toggle, p.Description);
        return toggle;
    }

    private void ShowPage(int index)
    {
        // The index is clamped, so an out-of-range value such as −1 shows the first page instead
        // of failing.
        var selected = X50Device.Pages[Math.Clamp(index, 0, X50Device.Pages.Length - 1)];
        foreach (var (name, layout) in _pageLayouts)
            layout.Visible = name == selected;
    }

    // ---------------------------------------------------------------- connection

    public CameraConfig ToConfig() => new()
    {
        Number = Number,
        Name = CameraName,
        Ip = Ip,
    };

    public void FocusAddress()
    {
        // Puts focus where the user most likely needs to type: the address if it is blank,
        // otherwise the name.
        if (Ip.Length == 0) _ip.Inner.Focus();
        else _name.Inner.Focus();
    }

    public void ToggleConnect()
    {
        // While Connecting this acts as Cancel, because Disconnect cancels the attempt's token.
        if (IsActive || State == ConnectionState.Connecting)
            Disconnect();
        else
            _ = ConnectAsync();
    }

    public async Task ConnectAsync()
    {
        // Prevents a second attempt from starting while one is connected or in progress.
        if (IsActive || State == ConnectionState.Connecting) return;

        var host = Ip;
        if (host.Length == 0)
        {
            SetState(ConnectionState.Error, "Enter an IP address first");
            _ip.Inner.Focus();
            return;
        }

        _cts = new CancellationTokenSource();
        var token = _cts.Token;
        SetState(ConnectionState.Connecting, $"Connecting to {host}…");

        try
        {
            // A non-literal host goes through DNS. IPv4 is preferred, then any address. An empty
            // result throws and ends up in the Error state below.
            if (!System.Net.IPAddress.TryParse(host, out var address))
            {
                var resolved = await System.Net.Dns.GetHostAddressesAsync(host, token);
                address = resolved.FirstOrDefault(a =>
                              a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                          ?? resolved.FirstOrDefault()
                          ?? throw new InvalidOperationException("Host not found");
            }

            var device = new X50Device(address);
            var values = await device.ReadAsync(X50Device.AllOids, token);
            // Disconnect may have run during the await. In that case the state it set is left
            // alone.
            if (token.IsCancellationRequested) return;
            // An empty read counts as a failure and shows as "No response".
            if (values.Count == 0)
                throw new InvalidOperationException("No data");

            // Slider bounds. Optional: without them the rows keep their own bounds.
            var ranges = new Dictionary<string, int>();
            // Cancellation is rethrown so it is not mistaken for missing ranges. Any other failure
            // leaves ranges empty and the rows keep their own bounds.
            try { ranges = await device.ReadAsync(X50Device.RangeOids, token); }
            catch (OperationCanceledException) { throw; }
            catch { /* defaults stand in */ }
            if (token.IsCancellationRequested) return;

            // The device is stored only after both reads succeed, so IsActive stays false through
            // the whole attempt.
            _device = device;
            // Clears edit times left over from an earlier session.
            _touched.Clear();
            ApplyRanges(ranges);
            ApplyValues(values, respectTouched: false);
            SetRowsActive(true);
            SetState(ConnectionState.Connected, "Connected · " + host);
            // The poll starts last, after rows already hold the first values.
            _poll.Start();
        }
        catch (OperationCanceledException) { /* user cancelled */ }
        catch (Exception)
        {
            // Failures after cancellation are ignored because Disconnect has already set the
            // state.
            if (!token.IsCancellationRequested)
                SetState(ConnectionState.Error, "No response from " + host);
        }
        finally
        {
            // This covers any path that left no final state. A cancelled attempt leaves the state
            // alone: Disconnect has set it, and a newer attempt may own it by now.
            if (_device == null && State == ConnectionState.Connecting && !token.IsCancellationRequested)
                SetState(ConnectionState.Disconnected, "Not connected");
            // Runs on every exit so the button text matches the final state.
            UpdateButtons();
        }
    }

    public void Disconnect()
    {
        // Cancelling first lets any awaiting connect, read or write stop. Clearing _device then
        // makes their ReferenceEquals checks fail.
        _cts?.Cancel();
        _cts = null;
        _poll.Stop();
        _device = null;
        // Queued edits are discarded, not sent, on disconnect. A flush loop still awaiting the old
        // device no longer holds off the next device's edits.
        _pending.Clear();
        _flushing = false;
        _dirty.Clear();
        _statusValues.Clear();
        // With _statusValues empty this blanks the readout.
        UpdateInputStatus();
        SetRowsActive(false);
        SetState(ConnectionState.Disconnected, "Not connected");
    }

    public void RefreshNow()
    {
        if (IsActive)
            _ = RefreshAsync(fromPoll: false);
    }

    private async Task RefreshAsync(bool fromPoll)
    {
        var device = _device;
        // Only one read runs at a time. A call made while one is running returns at once.
        if (device == null || _reading) return;
        _reading = true;

        var token = _cts?.Token ?? CancellationToken.None;
        try
        {
            var values = await device.ReadAsync(X50Device.AllOids, token);
            // The result is dropped if a disconnect or reconnect happened during the read.
            if (!ReferenceEquals(_device, device)) return;
            ApplyValues(values, respectTouched: true);
            // A successful read clears an earlier error, whether it came from a read or a write.
            if (State == ConnectionState.Error)
                SetState(ConnectionState.Connected, "Connected · " + Ip);
        }
        catch (OperationCanceledException) { }
        catch (Exception)
        {
            if (ReferenceEquals(_device, device))
                SetState(ConnectionState.Error, fromPoll ? $"No response from {Ip} · retrying" : $"No response from {Ip}");
        }
        finally
        {
            _reading = false;
        }
    }

    /// <summary>
    /// Latest-wins write: rapid edits to one control collapse into a single wire write,
    /// and a parameter with dependents triggers a read-back of those.
    /// </summary>
    private async void QueueWrite(X50Parameter p, int value)
    {
        var device = _device;
        if (device == null) return;

        // Overwriting the entry replaces any value still unsent for this OID.
        _pending[p.Oid] = value;
        _touched[p.Oid] = DateTime.UtcNow;
        // Dependents are recorded by value OID and re-read only after all writes are sent.
        foreach (var dependent in p.Dependents)
            _dirty.Add(X50Device.ValueOid(dependent));

        // Only one flush loop runs at a time for a device. A call that arrives mid-flush leaves its
        // value in _pending and returns, so edits made while dragging collapse to the latest value
        // per OID.
        if (_flushing) return;
        // Set before the first await, so calls arriving on the UI thread during a write see it and
        // just leave their value queued.
        _flushing = true;
        var token = _cts?.Token ?? CancellationToken.None;

        try
        {
            // Writes are sent one at a time until _pending is empty, then dependents are read
            // back. The loop ends when both are empty or the device has changed.
            while (ReferenceEquals(_device, device))
            {
                if (_pending.Count > 0)
                {
                    var next = _pending.First();
                    // The entry is removed before the await, so a newer value for the same OID
                    // queued during the write is added again and sent on a later pass.
                    _pending.Remove(next.Key);
                    await device.WriteAsync(next.Key, next.Value, token);
                    continue;
                }
                if (_dirty.Count > 0)
                {
                    // A snapshot is taken and the set cleared, so dependents marked during this
                    // read cause another pass.
                    var refresh = _dirty.ToArray();
                    _dirty.Clear();
                    var values = await device.ReadAsync(refresh, token);
                    if (ReferenceEquals(_device, device))
                        ApplyValues(values, respectTouched: true);
                    continue;
                }
                break;
            }

            // A fully drained queue clears an earlier error state.
            if (ReferenceEquals(_device, device) && State == ConnectionState.Error)
                SetState(ConnectionState.Connected, "Connected · " + Ip);
        }
        catch (OperationCanceledException) { }
        catch (Exception)
        {
            if (ReferenceEquals(_device, device))
            {
                // Edits still queued are dropped, so the poll resumes and shows what the unit holds.
                _pending.Clear();
                SetState(ConnectionState.Error, "Write failed · " + Ip);
            }
        }
        finally
        {
            // After a disconnect the flag is no longer this loop's to clear.
            if (ReferenceEquals(_device, device)) _flushing = false;
        }
    }

    private void ApplyRanges(Dictionary<string, int> ranges)
    {
        foreach (var p in X50Device.Parameters)
        {
            if (!p.HasDeviceRange) continue;
            // Both bounds must have been read. Otherwise the row keeps its own range. Only slider
            // rows take ranges.
            if (!ranges.TryGetValue(p.LowRangeOid, out var low) ||
                !ranges.TryGetValue(p.HighRangeOid, out var high)) continue;
            if (_controls.TryGetValue(p.Oid, out var control) && control is ParameterRow row)
                row.SetRange(low, high);
        }
    }

    private void ApplyValues(Dictionary<string, int> values, bool respectTouched)
    {
        var now = DateTime.UtcNow;
        var statusChanged = false;
        foreach (var (oid, raw) in values)
        {
            // For example, after a drag at time t, a poll reading at t+1.0 s is ignored for that
            // OID and one at t+2.0 s is applied.
            if (respectTouched && _touched.TryGetValue(oid, out var t) &&
                (now - t).TotalMilliseconds < 1500) continue; // user interacted; let it settle

            // OIDs with a control update it. Status parameters feed the header readout. Any other
            // OID is ignored.
            if (_controls.TryGetValue(oid, out var control))
                control.SetFromDevice(raw);
            else if (X50Device.Find(oid) is { Kind: ParameterKind.Status } p)
            {
                // The flag is set only for a new or changed value, so the label is not rewritten
                // on every poll.
                if (!_statusValues.TryGetValue(oid, out var prev) || prev != raw) statusChanged = true;
                _statusValues[oid] = raw;
            }
        }
        if (statusChanged) UpdateInputStatus();
        // The derived rows are recomputed after every batch, since any gain may have moved.
        UpdateBalanceRows();
    }

    /// <summary>The header readout for the status parameters.</summary>
    private void UpdateInputStatus()
    {
        // Parameters appear in list order, and only those with a stored reading, joined as "Name
        // Label" with five spaces between entries.
        var parts = new List<string>();
        foreach (var p in X50Device.Parameters.Where(p => p.Kind == ParameterKind.Status))
            if (_statusValues.TryGetValue(p.Oid, out var raw))
                parts.Add($"{p.Name}  {p.LabelFor(raw)}");
        _inputStatus.Text = string.Join("     ", parts);
    }

    private void SetRowsActive(bool on)
    {
        // Covers header-toggle adapters too. The balance rows follow through UpdateBalanceRows.
        foreach (var control in _controls.Values) control.SetActive(on);
        UpdateBalanceRows();
    }

    private void SetState(ConnectionState state, string text)
    {
        State = state;
        _status.LightColor = Theme.StateColor(state);
        _status.Text = text;
        // Re-runs LayoutHeader so the status light is placed again after its text changes.
        _header.PerformLayout();
        UpdateButtons();
        InfoChanged?.Invoke(this, EventArgs.Empty);
    }

    private void UpdateButtons()
    {
        var connecting = State == ConnectionState.Connecting;
        // One button serves as Connect, Cancel and Disconnect. Only Connect uses the primary
        // style.
        _connect.Text = connecting ? "Cancel" : IsActive ? "Disconnect" : "Connect";
        Theme.StyleButton(_connect, primary: !IsActive && !connecting);
        _refresh.Visible = IsActive;
        // The address can be edited only while idle.
        _ip.Active = !IsActive && !connecting;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Disconnect runs first to cancel pending work and stop the timer before the timer is
            // disposed.
            Disconnect();
            _poll.Dispose();
            _tip.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>A header toggle wired like a row, but with no row of its own.</summary>
    private sealed class HeaderToggleAdapter : IParameterControl
    {
        private readonly ToggleSwitch _toggle;
        /// <summary>
        /// Set while a device value is being applied, so that change is not sent back as a user
        /// write.
        /// </summary>
        private bool _suppress;

        public X50Parameter Parameter { get; }
        public event Action<X50Parameter, int>? UserChanged;

        public HeaderToggleAdapter(X50Parameter p, ToggleSwitch toggle)
        {
            Parameter = p;
            _toggle = toggle;
            toggle.CheckedChanged += (_, _) =>
            {
                // Checked maps to 1 and unchecked to 0.
                if (!_suppress) UserChanged?.Invoke(p, toggle.Checked ? 1 : 0);
            };
        }

        public void SetFromDevice(int raw)
        {
            _suppress = true;
            // Only a raw value of 1 turns the switch on. Any other value turns it off.
            try { _toggle.Checked = raw == 1; }
            finally { _suppress = false; }
        }
        public void SetActive(bool on) => _toggle.Enabled = on;
    }
}
