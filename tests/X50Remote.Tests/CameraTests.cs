using System.Diagnostics;
using System.Net;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using X50Agent;
using X50Remote.UI;

namespace X50Remote.Tests;

/// <summary>One device stand-in for the camera tests, on its own loopback address.</summary>
public sealed class AgentFixture : IDisposable
{
    public const string Address = "127.0.0.21";
    public Agent Agent { get; } = new(IPAddress.Parse(Address));
    public void Dispose() => Agent.Dispose();
}

[CollectionDefinition("agent")]
public sealed class AgentCollection : ICollectionFixture<AgentFixture>;

[Collection("agent")]
public sealed class CameraTests(AgentFixture fixture) : StateTest
{
    private const string Silent = "127.0.0.99";
    private readonly Agent _unit = fixture.Agent;

    private static int OnUnit(Agent unit, int entry) => unit[X50Device.ValueOid(entry)];

    /// <summary>A Set from outside the program, as another controller would send it.</summary>
    private static void SetOnUnit(string oid, int value) =>
        Messenger.Set(VersionCode.V1, new IPEndPoint(IPAddress.Parse(AgentFixture.Address), X50Device.Port),
            new OctetString(X50Device.WriteCommunity), [new Variable(new ObjectIdentifier(oid), new Integer32(value))], 2000);

    private static Button ConnectButton(CameraPanel panel) =>
        Ui.All<Button>(panel).Single(b => b.Text is "Connect" or "Cancel" or "Disconnect");

    private static CameraPanel Connect(MainForm form, string address = AgentFixture.Address)
    {
        var panel = Ui.Panels(form).Single();
        ConnectButton(panel).PerformClick();
        Ui.Pump(() => panel.State == ConnectionState.Connected);
        Assert.Equal("Connected · " + address, Ui.Status(panel));
        return panel;
    }

    private static MainForm Open(string address = AgentFixture.Address) =>
        Ui.Open(new AppState { Cameras = [new() { Ip = address }] });

    [Fact]
    public void ConnectReadsValuesAndRangesAndDisconnectDeactivates()
    {
        SetOnUnit(X50Device.RangeOid(5, high: true), 500);
        SetOnUnit(X50Device.ValueOid(5), 123);
        SetOnUnit(X50Device.RangeOid(520, high: false), 150);
        SetOnUnit(X50Device.RangeOid(520, high: true), 250);
        using var form = Open();
        var panel = Connect(form);

        var row = Ui.Row<ParameterRow>(panel, 5);
        Assert.Equal((123, 500), (row.Value, row.Maximum));
        Assert.Equal(250, Ui.Row<ParameterRow>(panel, 520).Maximum);
        Assert.True(Ui.All<Slider>(row).Single().Enabled);

        ConnectButton(panel).PerformClick();
        Assert.Equal("Not connected", Ui.Status(panel));
        Assert.False(Ui.All<Slider>(row).Single().Enabled);
    }

    [Fact]
    public void EmptyOrSilentAddressGivesItsErrorAndConnectingCancels()
    {
        using var form = Open("");
        var panel = Ui.Panels(form).Single();
        ConnectButton(panel).PerformClick();
        Assert.Equal("Enter an IP address first", Ui.Status(panel));

        Ui.All<FieldBox>(panel).Last(f => f is not ValueBox).Text = Silent;
        ConnectButton(panel).PerformClick();
        Assert.Equal(ConnectionState.Connecting, panel.State);
        Thread.Sleep(1000);
        ConnectButton(panel).PerformClick();
        Assert.Equal((ConnectionState.Disconnected, "Not connected"), (panel.State, Ui.Status(panel)));

        // The cancelled attempt ends a second before this one, and leaves its state alone.
        ConnectButton(panel).PerformClick();
        Ui.Pump(() => panel.State != ConnectionState.Connecting);
        Assert.Equal("No response from " + Silent, Ui.Status(panel));
    }

    [Fact]
    public void EditsLandOnTheUnitLatestWinsAndDependentsAreReadBack()
    {
        using var form = Open();
        var panel = Connect(form);
        SetOnUnit(X50Device.ValueOid(260), -100);

        var slider = Ui.All<Slider>(Ui.Row<ParameterRow>(panel, 259)).Single();
        slider.Value = -10;
        slider.Value = -20;
        slider.Value = -30;
        Ui.All<ToggleSwitch>(Ui.Row<ToggleRow>(panel, 25)).Single().Checked = true;
        Ui.All<SectionHeader>(panel).Single(h => h.Text == "Black clip").Toggle!.Checked = true;
        Ui.All<DropDown>(Ui.Row<EnumRow>(panel, 26)).Single().Value = 2;
        Ui.All<DropDown>(Ui.Row<EnumRow>(panel, 218)).Single().Value = 60;

        Ui.Pump(() => Ui.Row<ParameterRow>(panel, 260).Value == -100);
        Assert.Equal([-30, 1, 1, 2, 60], new[] { 259, 25, 1, 26, 218 }.Select(e => OnUnit(_unit, e)));
    }

    [Fact]
    public void WhiteBalanceAndTintMoveTheGainsUntilGainLock()
    {
        using var form = Open();
        var panel = Connect(form);
        var rows = Ui.All<BalanceRow>(panel).ToArray();

        Ui.All<Slider>(rows[0]).Single().Value = 100;
        Ui.All<Slider>(rows[1]).Single().Value = 50;
        Ui.Pump(() => OnUnit(_unit, 46) == 1050);
        Assert.Equal((1100, 900), (OnUnit(_unit, 48), OnUnit(_unit, 47)));

        Ui.All<SectionHeader>(panel).Single(h => h.Text == "RGB gain").Toggle!.Checked = true;
        Assert.All(rows, r => Assert.False(Ui.All<Slider>(r).Single().Enabled));
    }

    [Fact]
    public void RefreshShowsUnitChangesAndInputStatus()
    {
        using var form = Open();
        var panel = Connect(form);
        SetOnUnit(X50Device.ValueOid(6), 250);
        SetOnUnit(X50Device.ValueOid(20), 14);

        panel.RefreshNow();
        Ui.Pump(() => Ui.Row<ParameterRow>(panel, 6).Value == 250);
        Assert.Contains(Ui.All<Label>(panel), l => l.Text == "SDI 1  1080i/59.94     SDI 2  Not Present");
        SetOnUnit(X50Device.ValueOid(20), 0);
    }

    [Fact]
    public void PollReportsALostUnitAndRecovers()
    {
        const string address = "127.0.0.22";
        var unit = new Agent(IPAddress.Parse(address));
        using var form = Open(address);
        var panel = Connect(form, address);

        unit.Dispose();
        Ui.Pump(() => Ui.Status(panel) == $"No response from {address} · retrying");
        var back = new Agent(IPAddress.Parse(address));
        Ui.Pump(() => panel.State == ConnectionState.Connected);

        // An edit made after a reconnect goes out while a write to the lost unit is still waiting.
        back.Dispose();
        var slider = Ui.All<Slider>(Ui.Row<ParameterRow>(panel, 28)).Single();
        slider.Value = 5;
        ConnectButton(panel).PerformClick();
        using var again = new Agent(IPAddress.Parse(address));
        ConnectButton(panel).PerformClick();
        Ui.Pump(() => panel.State == ConnectionState.Connected);
        slider.Value = 7;
        Ui.Pump(() => OnUnit(again, 28) == 7);
    }

    [Fact]
    public void ConnectOnStartConnectsEveryCamera()
    {
        using var form = Ui.Open(new AppState
        {
            ConnectOnStart = true,
            Cameras = [.. Enumerable.Range(1, 8).Select(n => new CameraConfig { Number = n, Ip = AgentFixture.Address })],
        });
        Ui.Pump(() => Ui.Panels(form).All(p => p.State == ConnectionState.Connected));
    }

    [Fact]
    public void ReadReturnsTheOtherOidsWhenTheUnitLacksOne()
    {
        var device = new X50Device(IPAddress.Parse(AgentFixture.Address));
        string[] oids = [X50Device.ValueOid(5), X50Device.ValueOid(999), X50Device.ValueOid(6)];

        var values = device.ReadAsync(oids, default).Result;
        Assert.Equal([oids[0], oids[2]], values.Keys.OrderBy(k => k));
        Assert.Equal(12, device.ReadAsync([.. X50Device.AllOids.Take(12), oids[1]], default).Result.Count);
        Assert.ThrowsAny<Exception>(() => device.ReadAsync([oids[1]], default).GetAwaiter().GetResult());
    }

    [Fact]
    public void NetworkFailureIsNotRetriedOidByOid()
    {
        var device = new X50Device(IPAddress.Parse(Silent));
        var clock = Stopwatch.StartNew();

        Assert.Throws<Lextm.SharpSnmpLib.Messaging.TimeoutException>(
            () => device.ReadAsync([.. X50Device.AllOids.Take(24)], default).GetAwaiter().GetResult());
        Assert.InRange(clock.ElapsedMilliseconds, 2000, 4999);
    }

    [Fact]
    public void RejectedSetShowsWriteFailed()
    {
        const string address = "127.0.0.23";
        using var unit = new Agent(IPAddress.Parse(address));
        using var form = Open(address);
        var panel = Connect(form, address);

        unit.Remove(X50Device.ValueOid(28));
        Ui.All<Slider>(Ui.Row<ParameterRow>(panel, 28)).Single().Value = 5;
        Ui.All<Slider>(Ui.Row<ParameterRow>(panel, 29)).Single().Value = 5;
        Ui.Pump(() => panel.State == ConnectionState.Error);
        Assert.Equal("Write failed · " + address, Ui.Status(panel));
        // The edit queued behind the rejected one does not stop the poll.
        Ui.Pump(() => panel.State == ConnectionState.Connected);
    }
}
