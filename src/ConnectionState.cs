/*
 * Enumerates four connection states with explicit values 0 through 3.
 */
namespace X50Remote;

public enum ConnectionState
{
    Disconnected = 0,
    Connecting = 1,
    Connected = 2,
    Error = 3,
}
