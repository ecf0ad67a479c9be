// Stands in for an X50 frame synchronizer, which is a device: a plain SNMP v1/v2c agent on UDP
// port 161 of one loopback address, holding one integer per OID of the program's parameter table.
// It stores and answers; none of the unit's own logic (linked gains, input detection) is here.
using System.Net;
using System.Net.Sockets;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using X50Remote;

namespace X50Agent;

public sealed class Agent : IDisposable
{
    private readonly Dictionary<string, int> _values = new();
    private readonly Socket _socket = new(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

    public Agent(IPAddress address)
    {
        // Values start at the parameter's default, else its minimum; a slider's range OIDs hold
        // its bounds. The status entries start at 0, "Not Present".
        foreach (var p in X50Device.Parameters)
        {
            _values[p.Oid] = p.Default ?? p.Min;
            if (!p.HasDeviceRange) continue;
            _values[p.LowRangeOid] = p.Min;
            _values[p.HighRangeOid] = p.Max;
        }
        _socket.Bind(new IPEndPoint(address, X50Device.Port));
        new Thread(Serve) { IsBackground = true, Name = "X50 agent" }.Start();
    }

    public int this[string oid]
    {
        get { lock (_values) return _values[oid]; }
    }

    /// <summary>Drops an OID, so that a request naming it is rejected.</summary>
    public void Remove(string oid)
    {
        lock (_values) _values.Remove(oid);
    }

    private void Serve()
    {
        var buffer = new byte[65535];
        while (true)
        {
            EndPoint from = new IPEndPoint(IPAddress.Any, 0);
            int length;
            try { length = _socket.ReceiveFrom(buffer, ref from); }
            catch (Exception ex) when (ex is SocketException or ObjectDisposedException) { return; }

            Message request;
            try { request = Message.Decode(buffer, length); }
            catch (FormatException) { continue; }

            var response = Answer(request);
            if (response != null)
                _socket.SendTo(response.Encode(), from);
        }
    }

    /// <summary>A request with a wrong community, or of another type, gets no answer.</summary>
    private Message? Answer(Message request)
    {
        var isGet = request.Type == Message.GetRequest && request.Community == X50Device.ReadCommunity;
        var isSet = request.Type == Message.SetRequest && request.Community == X50Device.WriteCommunity;
        if (!isGet && !isSet) return null;

        lock (_values)
        {
            var variables = request.Variables;
            for (var i = 0; i < variables.Count; i++)
            {
                var error = !_values.ContainsKey("." + variables[i].Id) ? Message.NoSuchName
                    : isSet && variables[i].Data is not Integer32 ? Message.BadValue : 0;
                if (error != 0)
                    return Reply(request, error, i + 1, variables);
            }

            var answer = new List<Variable>();
            foreach (var v in variables)
            {
                var oid = "." + v.Id;
                if (isSet)
                {
                    _values[oid] = ((Integer32)v.Data).ToInt32();
                    Console.WriteLine($"{oid} = {_values[oid]}");
                }
                answer.Add(new Variable(v.Id, new Integer32(_values[oid])));
            }
            return Reply(request, 0, 0, answer);
        }
    }

    private static Message Reply(Message request, int status, int index, IList<Variable> variables) =>
        new(request.Version, request.Community, Message.Response, request.RequestId, status, index, variables);

    public void Dispose() => _socket.Close();

    private static void Main(string[] args)
    {
        var address = IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.1");
        using var agent = new Agent(address);
        Console.WriteLine($"X50 stand-in answering SNMP on {address}:{X50Device.Port}");
        Thread.Sleep(Timeout.Infinite);
    }
}
