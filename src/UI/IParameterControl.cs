using System;

namespace X50Remote.UI;

/// <summary>A control bound to one device parameter.</summary>
public interface IParameterControl
{
    X50Parameter Parameter { get; }

    /// <summary>Reflect a value read back from the device without raising UserChanged.</summary>
    void SetFromDevice(int raw);

    /// <summary>
    /// EnumRow calls SetActive(false) in its constructor, so it starts in the inactive look.
    /// </summary>
    void SetActive(bool on);

    /// <summary>A value picked by the operator.</summary>
    event Action<X50Parameter, int> UserChanged;
}
