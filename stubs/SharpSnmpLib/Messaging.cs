// Stand-in for the Lextm.SharpSnmpLib package (not served by NuGet here): an SNMP v1/v2c client
// over UDP, with the BER message codec that the device stand-in (stubs/X50Agent) shares.
using System.Net;
using System.Net.Sockets;

namespace Lextm.SharpSnmpLib.Messaging;

/// <summary>No answer came within the timeout.</summary>
public sealed class TimeoutException(string message) : Exception(message);

public static class Messenger
{
    private static int _requestId;

    public static IList<Variable> Get(VersionCode version, IPEndPoint endpoint, OctetString community,
        IList<Variable> variables, int timeout) =>
        Request(Message.GetRequest, version, endpoint, community, variables, timeout);

    public static IList<Variable> Set(VersionCode version, IPEndPoint endpoint, OctetString community,
        IList<Variable> variables, int timeout) =>
        Request(Message.SetRequest, version, endpoint, community, variables, timeout);

    private static IList<Variable> Request(byte type, VersionCode version, IPEndPoint endpoint,
        OctetString community, IList<Variable> variables, int timeout)
    {
        var id = Interlocked.Increment(ref _requestId);
        var request = new Message(version, community.ToString(), type, id, 0, 0, variables);
        using var socket = new Socket(endpoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
        socket.SendTo(request.Encode(), endpoint);

        var buffer = new byte[65535];
        var deadline = Environment.TickCount + timeout;
        while (true)
        {
            // Short polls on this thread against a managed deadline: Mono restarts a poll that a
            // signal interrupts, so one long Socket.Poll can overrun the timeout, and a receive task
            // would wait for a free pool thread while other reads hold them all. A reply to another
            // request, or a datagram that does not parse, is passed over.
            var left = deadline - Environment.TickCount;
            if (left <= 0)
                throw new TimeoutException($"No response from {endpoint} within {timeout} ms");
            if (!socket.Poll(Math.Min(left, 50) * 1000, SelectMode.SelectRead)) continue;
            EndPoint from = new IPEndPoint(IPAddress.Any, 0);
            var length = socket.ReceiveFrom(buffer, ref from);
            Message response;
            try { response = Message.Decode(buffer, length); }
            catch (FormatException) { continue; }
            if (response.Type != Message.Response || response.RequestId != id) continue;
            if (response.ErrorStatus != 0)
                throw new InvalidOperationException(
                    $"{endpoint} answered error status {response.ErrorStatus} at index {response.ErrorIndex}");
            return response.Variables;
        }
    }
}

/// <summary>One SNMP v1/v2c message: version, community and a PDU, in BER.</summary>
internal sealed class Message(VersionCode version, string community, byte type, int requestId,
    int errorStatus, int errorIndex, IList<Variable> variables)
{
    public const byte GetRequest = 0xA0, Response = 0xA2, SetRequest = 0xA3;
    public const int NoSuchName = 2, BadValue = 3;

    private const byte Integer = 0x02, Octets = 0x04, NullTag = 0x05, Oid = 0x06, Sequence = 0x30,
        CounterTag = 0x41, GaugeTag = 0x42;

    public VersionCode Version => version;
    public string Community => community;
    public byte Type => type;
    public int RequestId => requestId;
    public int ErrorStatus => errorStatus;
    public int ErrorIndex => errorIndex;
    public IList<Variable> Variables => variables;

    public byte[] Encode()
    {
        var bindings = variables.Select(v => Tlv(Sequence, [.. EncodeOid(v.Id), .. EncodeData(v.Data)]));
        byte[] pdu = Tlv(type, [.. EncodeInteger(requestId), .. EncodeInteger(errorStatus),
            .. EncodeInteger(errorIndex), .. Tlv(Sequence, [.. bindings.SelectMany(b => b)])]);
        return Tlv(Sequence, [.. EncodeInteger((int)version),
            .. Tlv(Octets, System.Text.Encoding.UTF8.GetBytes(community)), .. pdu]);
    }

    public static Message Decode(byte[] buffer, int length)
    {
        try
        {
            var message = new Reader(buffer, 0, length).Enter(Sequence);
            var version = (VersionCode)ReadInteger(message.Next(Integer));
            var community = System.Text.Encoding.UTF8.GetString(message.Next(Octets));
            var (type, pduBytes) = message.Next();
            var pdu = new Reader(pduBytes, 0, pduBytes.Length);
            var id = ReadInteger(pdu.Next(Integer));
            var status = ReadInteger(pdu.Next(Integer));
            var index = ReadInteger(pdu.Next(Integer));
            var list = pdu.Enter(Sequence);
            var variables = new List<Variable>();
            while (!list.AtEnd)
            {
                var binding = list.Enter(Sequence);
                var oid = DecodeOid(binding.Next(Oid));
                var (tag, data) = binding.Next();
                variables.Add(new Variable(oid, DecodeData(tag, data)));
            }
            return new Message(version, community, type, id, status, index, variables);
        }
        catch (Exception ex) when (ex is IndexOutOfRangeException or ArgumentException or OverflowException)
        {
            throw new FormatException("Not an SNMP message", ex);
        }
    }

    private static byte[] EncodeData(ISnmpData data) => data switch
    {
        Integer32 i => EncodeInteger(i.ToInt32()),
        Gauge32 g => EncodeNumber(GaugeTag, g.Value),
        Counter32 c => EncodeNumber(CounterTag, c.Value),
        OctetString s => Tlv(Octets, System.Text.Encoding.UTF8.GetBytes(s.ToString())),
        _ => Tlv(NullTag, []),
    };

    private static ISnmpData DecodeData(byte tag, byte[] data) => tag switch
    {
        Integer => new Integer32(ReadInteger(data)),
        GaugeTag => new Gauge32((uint)ReadLong(data)),
        CounterTag => new Counter32((uint)ReadLong(data)),
        Octets => new OctetString(System.Text.Encoding.UTF8.GetString(data)),
        _ => new Null(),
    };

    private static byte[] EncodeInteger(long value) => EncodeNumber(Integer, value);

    private static byte[] EncodeNumber(byte tag, long value)
    {
        // Two's complement, big-endian, without the leading bytes that only repeat the sign.
        var bytes = Enumerable.Range(0, 5).Select(i => (byte)(value >> (8 * (4 - i)))).ToList();
        while (bytes.Count > 1 && ((bytes[0] == 0x00 && bytes[1] < 0x80) || (bytes[0] == 0xFF && bytes[1] >= 0x80)))
            bytes.RemoveAt(0);
        return Tlv(tag, [.. bytes]);
    }

    private static int ReadInteger(byte[] data) => checked((int)ReadLong(data));

    private static long ReadLong(byte[] data)
    {
        if (data.Length is 0 or > 5) throw new ArgumentException("Bad integer length");
        long value = (sbyte)data[0];
        foreach (var b in data.Skip(1)) value = (value << 8) | b;
        return value;
    }

    private static byte[] EncodeOid(ObjectIdentifier id)
    {
        var arcs = id.Arcs;
        var bytes = new List<byte>();
        // The first two arcs share one sub-identifier, 40 * first + second.
        foreach (var arc in new[] { arcs[0] * 40 + (arcs.Length > 1 ? arcs[1] : 0) }.Concat(arcs.Skip(2)))
        {
            var groups = new List<byte> { (byte)(arc & 0x7F) };
            for (var rest = arc >> 7; rest > 0; rest >>= 7)
                groups.Insert(0, (byte)(0x80 | (rest & 0x7F)));
            bytes.AddRange(groups);
        }
        return Tlv(Oid, [.. bytes]);
    }

    private static ObjectIdentifier DecodeOid(byte[] data)
    {
        var arcs = new List<uint>();
        uint arc = 0;
        foreach (var b in data)
        {
            arc = (arc << 7) | (uint)(b & 0x7F);
            if ((b & 0x80) != 0) continue;
            if (arcs.Count == 0)
                arcs.AddRange([Math.Min(arc / 40, 2), arc - Math.Min(arc / 40, 2) * 40]);
            else
                arcs.Add(arc);
            arc = 0;
        }
        return new ObjectIdentifier([.. arcs]);
    }

    private static byte[] Tlv(byte tag, byte[] content)
    {
        var length = new List<byte>();
        if (content.Length < 0x80)
            length.Add((byte)content.Length);
        else
        {
            for (var n = content.Length; n > 0; n >>= 8) length.Insert(0, (byte)n);
            length.Insert(0, (byte)(0x80 | length.Count));
        }
        return [tag, .. length, .. content];
    }

    /// <summary>Reads the TLVs that stand one after another in a slice of a buffer.</summary>
    private sealed class Reader(byte[] buffer, int position, int end)
    {
        public bool AtEnd => position >= end;

        public (byte Tag, byte[] Content) Next()
        {
            var tag = buffer[position++];
            int length = buffer[position++];
            if (length >= 0x80)
            {
                var count = length & 0x7F;
                if (count is 0 or > 3) throw new ArgumentException("Bad length");
                length = 0;
                for (var i = 0; i < count; i++) length = (length << 8) | buffer[position++];
            }
            if (position + length > end) throw new ArgumentException("Truncated");
            var content = new byte[length];
            Array.Copy(buffer, position, content, 0, length);
            position += length;
            return (tag, content);
        }

        public byte[] Next(byte tag)
        {
            var (actual, content) = Next();
            if (actual != tag) throw new ArgumentException($"Expected tag {tag:X2}, found {actual:X2}");
            return content;
        }

        public Reader Enter(byte tag)
        {
            var content = Next(tag);
            return new Reader(content, 0, content.Length);
        }
    }
}
