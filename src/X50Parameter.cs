using System.Drawing;
using System.Globalization;

namespace X50Remote;

/// <summary>
/// A parameter of the device. Encapsulates the bookkeeping behind a single SNMP entry
/// (current value and range OIDs), the scaling between the raw wire value
/// and the value shown in the UI, and display metadata (page, card, group, description).
/// </summary>
public sealed class X50Parameter
{
    private string? _oid;
    private string? _lowOid;
    private string? _highOid;
    public required int Entry { get; init; }
    public required string Name { get; init; }
    /// <summary>
    /// When true, a 1/0 toggle is shown next to the value control for enabling or disabling the parameter. <br/>
    /// This shouldn't apply to <see cref="ParameterKind.Enum"/>.
    /// </summary>
    public bool HeaderToggle { get; init; } = false;
    /// <summary> Inclusive lower bound, in raw device units. </summary>
    public int Min { get; init; } = 0;
    /// <summary> Inclusive upper bound, in raw device units. </summary>
    public int Max { get; init; } = 0;
    /// <summary> Value applied when the user resets the parameter. <c>null</c> means not resettable. </summary>
    public int? Default { get; init; } = null;
    public ParameterKind Kind { get; init; }
    /// <summary> Background tint for rows of this parameter's <see cref="Card"/>. </summary>
    public Color? Tint { get; init; }

    /// <summary>
    /// OIDs are built on first read and then cached. Entry is init-only, so the cached string
    /// cannot go stale.
    /// </summary>
    public string Oid => (_oid ??= X50Device.ValueOid(Entry));
    public string LowRangeOid => (_lowOid ??= X50Device.RangeOid(Entry, high: false));
    public string HighRangeOid => (_highOid ??= X50Device.RangeOid(Entry, high: true));

    public string Unit { get; init; } = "";
    public string Description { get; init; } = "";
    /// <summary> Presentation page this parameter appears on. </summary>
    public string Page { get; init; } = "";
    /// <summary> Card heading within the page. </summary>
    public string Card { get; init; } = "";
    /// <summary> Sub-group heading within a card, for options such as per-channel settings. </summary>
    public string Group { get; init; } = "";

    /// <summary> Scroll increment for value controls (raw units). </summary>
    public int Step { get; init; } = 1;

    /// <summary> Raw value = public value / Scale. E.g. dB * 100 has Scale 0.01. </summary>
    public double Scale { get; init; } = 1.0;

    /// <summary>
    /// Only sliders read their bounds from the device's range OIDs. Other kinds rely on Min and
    /// Max.
    /// </summary>
    public bool HasDeviceRange => Kind == ParameterKind.Slider;

    /// <summary> Named options for <see cref="ParameterKind.Enum"/>. </summary>
    public EnumOption[]? Options { get; init; }

    /// <summary>
    /// Number of decimal places implied by Scale. Scale 0.01 gives round(-log10(0.01)) = 2, so raw
    /// 1250 formats as "12.50". A Scale of 1 or more gives 0 decimals.
    /// </summary>
    public int Decimals => Scale >= 1.0 ? 0 : (int)Math.Round(-Math.Log10(Scale));

    public double ToPublic(int raw) => raw * Scale;
    /// <summary>
    /// Rounds to the nearest raw step. With Scale 0.01, 3.456 becomes raw 346. The result is not
    /// clamped to Min or Max.
    /// </summary>
    public int FromPublic(double value) => (int)Math.Round(value / Scale);

    /// <summary> Raw value formatted for display in public units. </summary>
    public string Format(int raw) => ToPublic(raw).ToString("F" + Decimals, CultureInfo.InvariantCulture);

    /// <summary> Label shown for <paramref name="value"/>, e.g. an option name or value and unit. </summary>
    public string LabelFor(int value)
    {
        // When Options is set it takes precedence over Unit and Scale, even if Kind is not Enum.
        if (Options is not null)
        {
            foreach (var option in Options)
                if (option.Value == value)
                    return option.Label;
            // A value with no matching option still gets a label, so an unexpected device value
            // stays visible.
            return $"Unknown ({value})";
        }
        // Unit is appended only when non-empty, to avoid a trailing space.
        return Format(value) + (string.IsNullOrEmpty(Unit) ? "" : " " + Unit);
    }

    /// <summary>
    /// Entries of parameters that depend on this one. Empty when nothing depends on this.
    /// </summary>
    public int[] Dependents { get; init; } = [];
}
