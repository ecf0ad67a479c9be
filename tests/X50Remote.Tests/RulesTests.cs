/*
 * Checks X50Device's parameter table with no window open. It covers lookup by entry number or OID,
 * conversion between raw integers and displayed units, and the OIDs built for an entry.
 */
namespace X50Remote.Tests;

public sealed class RulesTests
{
    [Fact]
    public void ParametersFormatAndParseInPublicUnits()
    {
        var hue = X50Device.Find(8)!;
        Assert.Equal(2, hue.Decimals);
        Assert.Equal("179.90 °", hue.LabelFor(17990));
        // Hue keeps two decimals, so 3.456 scales to 345.6 and rounds to 346; the negative case
        // mirrors it to -346.
        Assert.Equal(346, hue.FromPublic(3.456));
        Assert.Equal(-346, hue.FromPublic(-3.456));

        Assert.Equal("-70.000", X50Device.Find(30)!.Format(-70000));
        Assert.Equal("5 fr", X50Device.Find(28)!.LabelFor(5));
        Assert.Equal("1.00", X50Device.Find(64)!.LabelFor(100));

        var freeze = X50Device.Find(26)!;
        Assert.Equal("Frame", freeze.LabelFor(2));
        // A raw value missing from the choice list gets a fallback label showing the number.
        Assert.Equal("Unknown (9)", freeze.LabelFor(9));
    }

    [Fact]
    public void DeviceBuildsOidsAndFindsParametersByThem()
    {
        Assert.Equal(".1.3.6.1.4.1.3142.2.4.10.1.5.1.81.1", X50Device.ValueOid(5));
        Assert.Equal(".1.3.6.1.4.1.3142.2.4.10.1.5.1.82.1", X50Device.RangeOid(5, high: true));
        Assert.Equal(".1.3.6.1.4.1.3142.2.4.10.1.5.1.83.1", X50Device.RangeOid(5, high: false));

        Assert.Same(X50Device.Find(5), X50Device.Find(X50Device.ValueOid(5)));
        Assert.Equal("Black level", X50Device.Find(5)!.Name);
        // A range OID differs from the value OID in a single component, and only the value OID
        // resolves back to a parameter.
        Assert.Null(X50Device.Find(X50Device.RangeOid(5, high: true)));
        Assert.Null(X50Device.Find(999));

        Assert.Equal("Embedded (demux) group 2", X50Device.AudioSources.Single(o => o.Value == 6).Group);
        Assert.Equal("Tones and test", X50Device.AudioSources.Single(o => o.Value == 60).Group);
    }
}
