// Stand-in for the Lextm.SharpSnmpLib package (not served by NuGet here): the SNMP data types
// X50Device uses, each with its BER encoding.
namespace Lextm.SharpSnmpLib;

public enum VersionCode
{
    V1 = 0,
    V2 = 1,
}

/// <summary>A value carried in a variable binding.</summary>
public interface ISnmpData
{
}

public sealed class Integer32(int value) : ISnmpData
{
    public int ToInt32() => value;
    public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
}

public sealed class Gauge32(uint value) : ISnmpData
{
    internal uint Value => value;
    public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
}

public sealed class Counter32(uint value) : ISnmpData
{
    internal uint Value => value;
    public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
}

public sealed class OctetString(string text) : ISnmpData
{
    public override string ToString() => text;
}

/// <summary>The empty value of a request's variables, and of any type this client does not read.</summary>
public sealed class Null : ISnmpData
{
    public override string ToString() => "Null";
}

/// <summary>An OID such as ".1.3.6.1"; ToString gives it without the leading dot.</summary>
public sealed class ObjectIdentifier
{
    internal uint[] Arcs { get; }

    public ObjectIdentifier(string text) =>
        Arcs = [.. text.Trim('.').Split('.').Select(a => uint.Parse(a, System.Globalization.CultureInfo.InvariantCulture))];

    internal ObjectIdentifier(uint[] arcs) => Arcs = arcs;

    public override string ToString() => string.Join(".", Arcs);
}

public sealed class Variable(ObjectIdentifier id, ISnmpData data)
{
    public Variable(ObjectIdentifier id) : this(id, new Null())
    {
    }

    public ObjectIdentifier Id { get; } = id;
    public ISnmpData Data { get; } = data;
}
