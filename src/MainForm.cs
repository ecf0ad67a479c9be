namespace X50Remote;

/// <summary>The main window: one tab per camera, restored from and saved to <see cref="AppState"/>.</summary>
public sealed class MainForm : Form
{
    private readonly AppState _state = AppState.Load();
    private readonly CameraTabControl _tabs = new() { Dock = DockStyle.Fill };

    public MainForm()
    {
        Text = "X50 Remote";
        BackColor = Theme.Window;
        Size = new Size(1280, 800);
        Controls.Add(_tabs);

        foreach (var cfg in _state.Cameras)
            AddCamera(cfg);
        if (_tabs.TabCount > 0)
            _tabs.SelectedIndex = Math.Clamp(_state.SelectedIndex, 0, _tabs.TabCount - 1);

        if (_state.WindowWidth > 0 && _state.WindowHeight > 0)
        {
            StartPosition = FormStartPosition.Manual;
            Bounds = new Rectangle(_state.WindowX, _state.WindowY, _state.WindowWidth, _state.WindowHeight);
        }
        if (_state.Maximized)
            WindowState = FormWindowState.Maximized;

        _tabs.AddRequested += (_, _) =>
        {
            var panel = AddCamera(new CameraConfig { Number = Panels.Select(p => p.Number).DefaultIfEmpty(0).Max() + 1 });
            _tabs.SelectedIndex = _tabs.TabCount - 1;
            panel.FocusAddress();
        };
    }

    private IEnumerable<CameraPanel> Panels => _tabs.TabPages.Cast<TabPage>().Select(t => (CameraPanel)t.Tag);

    private CameraPanel AddCamera(CameraConfig cfg)
    {
        var panel = new CameraPanel(cfg) { Dock = DockStyle.Fill, Page = _state.Page };
        panel.InfoChanged += (_, _) => _tabs.Invalidate();
        panel.PageChanged += (_, _) => _state.Page = panel.Page;
        var tab = new TabPage { Tag = panel, BackColor = Theme.Surface };
        tab.Controls.Add(panel);
        _tabs.TabPages.Add(tab);
        return panel;
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        if (_state.ConnectOnStart)
            foreach (var panel in Panels)
                _ = panel.ConnectAsync();
    }

    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        if (keyData != Keys.F5 || _tabs.SelectedTab?.Tag is not CameraPanel panel)
            return base.ProcessCmdKey(ref msg, keyData);
        panel.RefreshNow();
        return true;
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        base.OnFormClosing(e);
        var bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
        _state.Cameras = [.. Panels.Select(p => p.ToConfig())];
        _state.SelectedIndex = _tabs.SelectedIndex;
        _state.WindowX = bounds.X;
        _state.WindowY = bounds.Y;
        _state.WindowWidth = bounds.Width;
        _state.WindowHeight = bounds.Height;
        _state.Maximized = WindowState == FormWindowState.Maximized;
        _state.Save();
    }
}
