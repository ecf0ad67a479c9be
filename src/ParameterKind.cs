/*
 * Enumerates four parameter kinds with explicit values 0 through 3.
 */
namespace X50Remote;

public enum ParameterKind
{
    Slider = 0,
    Toggle = 1,
    Enum = 2,
    Status = 3,
}
