namespace X50Remote;

/// <param name="Value">Raw wire value sent to the device for this option.</param>
/// <param name="Label">Option name as displayed to the user.</param>
/// <param name="Group">Optional heading, specifies a group of options. Pass null for ungrouped.</param>
public sealed record EnumOption(int Value, string Label, string? Group = null);
