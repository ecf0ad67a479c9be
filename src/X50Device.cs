/*
 * Holds a fixed catalogue of device parameters and reads and writes their values over SNMP on one
 * device endpoint. Video, audio and routing definitions are joined into Parameters, which is then
 * indexed by OID and by entry number; the static constructor rejects any Enum or Status parameter
 * without options. ReadAsync fetches OIDs in chunks of twelve with SNMPv2 Get, retries a rejected
 * chunk one OID at a time, and turns each reply into an int keyed by dotted OID. WriteAsync sends
 * one SNMPv1 Set with the write community. Static fields initialize in textual order, so
 * AudioSources and the tint colours exist before the parameter tables that use them are built.
 */
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;

namespace X50Remote;

public sealed class X50Device
{
    /// <summary>
    /// Becomes the last component of every value and range OID, so all parameters address the same
    /// slot.
    /// </summary>
    public const int Slot = 1;
    public const int Port = 161;
    /// <summary>
    /// Used only by the SNMPv2 Get path, while the write community below is used only by the SNMPv1
    /// Set in WriteAsync.
    /// </summary>
    public const string ReadCommunity = "public";
    public const string WriteCommunity = "private";

    /// <summary>
    /// Passed to every Get and Set call as the per-request wait before the library reports a
    /// timeout.
    /// </summary>
    const int TimeoutMs = 2500;
    /// <summary>
    /// Upper bound on variables per Get request; a list of 30 OIDs is sent as requests of 12, 12
    /// and 6.
    /// </summary>
    const int ChunkSize = 12;

    /// <summary>
    /// Prefix of every parameter OID; entry, column and slot are appended after it in ValueOid and
    /// RangeOid.
    /// </summary>
    const string Root = ".1.3.6.1.4.1.3142.2.4.10.1";

    public const string PageProc = "Proc amp";
    public const string PageColour = "Colour";
    public const string PageEnhance = "Enhance";
    public const string PageOutput = "Output";
    public const string PageAudio = "Audio";
    public const string PageRouting = "Routing";

    /// <summary>
    /// Fixed order of the page names; status parameters have no page and are not covered by it.
    /// </summary>
    public static readonly string[] Pages =
        [PageProc, PageColour, PageEnhance, PageOutput, PageAudio, PageRouting];

    /// <summary>
    /// Shorthand tints for the per-channel rows of the video table, which must be initialized
    /// before that table is built.
    /// </summary>
    static readonly Color R = Theme.Red;
    static readonly Color G = Theme.Green;
    static readonly Color B = Theme.Blue;

    /// <summary>
    /// Copies each audio source option with its Group set from its label, leaving the shared
    /// X50Enums array unchanged; every routing parameter uses this array as its options.
    /// </summary>
    public static readonly EnumOption[] AudioSources =
        X50Enums.AudioSource.Select(o =>
            o with
            {
                Group = AudioSourceGroup(o.Label),
            }
        ).ToArray();

    /// <summary>
    /// Checks prefixes in order with ordinal comparison and returns the first match; any label
    /// matching none of them, including an empty one, falls into "Tones and test".
    /// </summary>
    static string AudioSourceGroup(string label)
    {
        // The group number is the character straight after the seven-character prefix, so "DMX
        // Grp2 Ch1" gives "Embedded (demux) group 2"; a label must have a character at that
        // position.
        if (label.StartsWith("DMX Grp", StringComparison.Ordinal))
            return "Embedded (demux) group " + label[7];
        if (label.StartsWith("AES", StringComparison.Ordinal))
            return "AES input";
        if (label.StartsWith("Analog Audio", StringComparison.Ordinal))
            return "Analog input";
        if (label.StartsWith("Dolby", StringComparison.Ordinal)
            || label.StartsWith("Lin AC", StringComparison.Ordinal))
            return "Dolby / Lin AC";
        if (label.StartsWith("AAP 1", StringComparison.Ordinal))
            return "AAP 1";
        if (label.StartsWith("AAP 2", StringComparison.Ordinal))
            return "AAP 2";
        return "Tones and test";
    }

    /// <summary>
    /// Entries are not in numeric order; each Lock toggle lists all channels of its group as
    /// Dependents, and each channel lists only its sibling channels. Entries 20 and 21 are
    /// read-only status rows with no page.
    /// </summary>
    static readonly X50Parameter[] VideoParameters =
    [
        new() { Entry = 5, Name = "Black level", Unit = "mV", Page = PageProc, Card = "Processing", Group = "Levels", Min = -1000, Max = 1000, Default = 0, Scale = 0.1, Step = 10, Description = "Adjusts the black level of the video input" },
        new() { Entry = 6, Name = "Luma gain", Unit = "dB", Page = PageProc, Card = "Processing", Group = "Levels", Min = -600, Max = 600, Default = 0, Scale = 0.01, Step = 10, Description = "Adjusts the luma gain of the video input" },
        new() { Entry = 7, Name = "Chroma gain", Unit = "dB", Page = PageProc, Card = "Processing", Group = "Levels", Min = -300, Max = 300, Default = 0, Scale = 0.01, Step = 10, Description = "Adjusts the chroma gain of the video input" },
        new() { Entry = 8, Name = "Hue", Unit = "°", Page = PageProc, Card = "Processing", Group = "Levels", Min = -18000, Max = 17990, Default = 0, Scale = 0.01, Step = 100, Description = "Adjusts the hue phase of the input" },
        new() { Entry = 9, Name = "Cb gain", Unit = "dB", Page = PageProc, Card = "Processing", Group = "Component", Min = -600, Max = 600, Default = 0, Scale = 0.01, Step = 10, Tint = B, Description = "Adjusts the Cb channel gain of the video input" },
        new() { Entry = 10, Name = "Cr gain", Unit = "dB", Page = PageProc, Card = "Processing", Group = "Component", Min = -600, Max = 600, Default = 0, Scale = 0.01, Step = 10, Tint = R, Description = "Adjusts the Cr channel gain of the video input" },
        new() { Entry = 11, Name = "Cb offset", Unit = "%", Page = PageProc, Card = "Processing", Group = "Component", Min = 0, Max = 1000, Default = 500, Scale = 0.1, Step = 10, Tint = B, Description = "Adjusts the Cb channel offset of the video input" },
        new() { Entry = 12, Name = "Cr offset", Unit = "%", Page = PageProc, Card = "Processing", Group = "Component", Min = 0, Max = 1000, Default = 500, Scale = 0.1, Step = 10, Tint = R, Description = "Adjusts the Cr channel offset of the video input" },

        new() { Entry = 1, Name = "Enable", Page = PageProc, Card = "Clipping", Group = "Black clip", Kind = ParameterKind.Toggle, HeaderToggle = true, Max = 1, Description = "Enables black clipping" },
        new() { Entry = 2, Name = "Black clip level", Unit = "mV", Page = PageProc, Card = "Clipping", Group = "Black clip", Min = -1000, Max = 1000, Scale = 0.1, Step = 10, Description = "Sets the black clip level" },
        new() { Entry = 3, Name = "Enable", Page = PageProc, Card = "Clipping", Group = "White clip", Kind = ParameterKind.Toggle, HeaderToggle = true, Max = 1, Description = "Enables white clipping" },
        new() { Entry = 4, Name = "White clip level", Unit = "mV", Page = PageProc, Card = "Clipping", Group = "White clip", Min = 0, Max = 10000, Scale = 0.1, Step = 10, Description = "Sets the white clip level" },
        new() { Entry = 690, Name = "Enable", Page = PageProc, Card = "Clipping", Group = "RGB clip", Kind = ParameterKind.Toggle, HeaderToggle = true, Max = 1, Description = "Enables RGB clipping" },
        new() { Entry = 691, Name = "RGB minimum", Unit = "mV", Page = PageProc, Card = "Clipping", Group = "RGB clip", Min = -1000, Max = 1000, Step = 1, Description = "Adjusts the minimum limit of GBR" },
        new() { Entry = 692, Name = "RGB maximum", Unit = "mV", Page = PageProc, Card = "Clipping", Group = "RGB clip", Min = 0, Max = 1500, Step = 1, Description = "Adjusts the maximum limit of GBR" },

        new() { Entry = 45, Name = "Lock", Page = PageColour, Card = "Gain and offset", Group = "RGB gain", Kind = ParameterKind.Toggle, HeaderToggle = true, Max = 1, Dependents = [48, 46, 47] },
        new() { Entry = 48, Name = "R gain", Unit = "%", Page = PageColour, Card = "Gain and offset", Group = "RGB gain", Min = 0, Max = 2000, Default = 1000, Scale = 0.1, Step = 10, Tint = R, Dependents = [46, 47] },
        new() { Entry = 46, Name = "G gain", Unit = "%", Page = PageColour, Card = "Gain and offset", Group = "RGB gain", Min = 0, Max = 2000, Default = 1000, Scale = 0.1, Step = 10, Tint = G, Dependents = [48, 47] },
        new() { Entry = 47, Name = "B gain", Unit = "%", Page = PageColour, Card = "Gain and offset", Group = "RGB gain", Min = 0, Max = 2000, Default = 1000, Scale = 0.1, Step = 10, Tint = B, Dependents = [48, 46] },

        new() { Entry = 49, Name = "Lock", Page = PageColour, Card = "Gain and offset", Group = "RGB offset", Kind = ParameterKind.Toggle, HeaderToggle = true, Max = 1, Dependents = [52, 50, 51] },
        new() { Entry = 52, Name = "R offset", Unit = "%", Page = PageColour, Card = "Gain and offset", Group = "RGB offset", Min = -100, Max = 100, Default = 0, Step = 1, Tint = R, Dependents = [50, 51] },
        new() { Entry = 50, Name = "G offset", Unit = "%", Page = PageColour, Card = "Gain and offset", Group = "RGB offset", Min = -100, Max = 100, Default = 0, Step = 1, Tint = G, Dependents = [52, 51] },
        new() { Entry = 51, Name = "B offset", Unit = "%", Page = PageColour, Card = "Gain and offset", Group = "RGB offset", Min = -100, Max = 100, Default = 0, Step = 1, Tint = B, Dependents = [52, 50] },

        new() { Entry = 61, Name = "Lock", Page = PageColour, Card = "Gamma and knee", Group = "RGB gamma", Kind = ParameterKind.Toggle, HeaderToggle = true, Max = 1, Dependents = [64, 62, 63] },
        new() { Entry = 64, Name = "R gamma", Page = PageColour, Card = "Gamma and knee", Group = "RGB gamma", Min = 33, Max = 300, Default = 100, Scale = 0.01, Step = 1, Tint = R, Dependents = [62, 63], Description = "Adjusts the gamma value that is applied to the red component" },
        new() { Entry = 62, Name = "G gamma", Page = PageColour, Card = "Gamma and knee", Group = "RGB gamma", Min = 33, Max = 300, Default = 100, Scale = 0.01, Step = 1, Tint = G, Dependents = [64, 63], Description = "Adjusts the gamma value that is applied to the green component" },
        new() { Entry = 63, Name = "B gamma", Page = PageColour, Card = "Gamma and knee", Group = "RGB gamma", Min = 33, Max = 300, Default = 100, Scale = 0.01, Step = 1, Tint = B, Dependents = [64, 62], Description = "Adjusts the gamma value that is applied to the blue component" },

        new() { Entry = 53, Name = "Lock", Page = PageColour, Card = "Gamma and knee", Group = "White knee", Kind = ParameterKind.Toggle, HeaderToggle = true, Max = 1, Dependents = [56, 54, 55] },
        new() { Entry = 56, Name = "R white knee", Unit = "%", Page = PageColour, Card = "Gamma and knee", Group = "White knee", Min = -1000, Max = 1000, Scale = 0.1, Step = 10, Tint = R, Dependents = [54, 55] },
        new() { Entry = 54, Name = "G white knee", Unit = "%", Page = PageColour, Card = "Gamma and knee", Group = "White knee", Min = -1000, Max = 1000, Scale = 0.1, Step = 10, Tint = G, Dependents = [56, 55] },
        new() { Entry = 55, Name = "B white knee", Unit = "%", Page = PageColour, Card = "Gamma and knee", Group = "White knee", Min = -1000, Max = 1000, Scale = 0.1, Step = 10, Tint = B, Dependents = [56, 54] },

        new() { Entry = 57, Name = "Lock", Page = PageColour, Card = "Gamma and knee", Group = "Black knee", Kind = ParameterKind.Toggle, HeaderToggle = true, Max = 1, Dependents = [60, 58, 59] },
        new() { Entry = 60, Name = "R black knee", Unit = "%", Page = PageColour, Card = "Gamma and knee", Group = "Black knee", Min = -1000, Max = 1000, Scale = 0.1, Step = 10, Tint = R, Dependents = [58, 59] },
        new() { Entry = 58, Name = "G black knee", Unit = "%", Page = PageColour, Card = "Gamma and knee", Group = "Black knee", Min = -1000, Max = 1000, Scale = 0.1, Step = 10, Tint = G, Dependents = [60, 59] },
        new() { Entry = 59, Name = "B black knee", Unit = "%", Page = PageColour, Card = "Gamma and knee", Group = "Black knee", Min = -1000, Max = 1000, Scale = 0.1, Step = 10, Tint = B, Dependents = [60, 58] },

        new() { Entry = 562, Name = "Film mode (cadence detection)", Page = PageEnhance, Card = "Noise reduction", Kind = ParameterKind.Toggle, Max = 1, Description = "Configures cadence detection and film mode processing" },
        new() { Entry = 517, Name = "Enable", Page = PageEnhance, Card = "Noise reduction", Group = "Noise reducer", Kind = ParameterKind.Toggle, HeaderToggle = true, Max = 1, Description = "Enables the scaler noise reducer" },
        new() { Entry = 520, Name = "Noise reduction", Page = PageEnhance, Card = "Noise reduction", Group = "Noise reducer", Min = 0, Max = 100, Step = 1, Description = "Adjusts the level of general noise reduction" },
        new() { Entry = 518, Name = "Mosquito noise", Page = PageEnhance, Card = "Noise reduction", Group = "Noise reducer", Min = 0, Max = 100, Step = 1, Description = "Adjusts the level of mosquito noise reduction" },
        new() { Entry = 519, Name = "Block artifacts", Page = PageEnhance, Card = "Noise reduction", Group = "Noise reducer", Min = 0, Max = 100, Step = 1, Description = "Adjusts the level of block artifact noise reduction" },
        new() { Entry = 525, Name = "Noise adaptation", Page = PageEnhance, Card = "Noise reduction", Group = "Noise reducer", Min = 0, Max = 100, Step = 1, Description = "Sets the noise adaptation threshold for sharpness and texture enhancement" },
        new() { Entry = 521, Name = "Sharpness", Page = PageEnhance, Card = "Detail enhancement", Group = "Sharpness", Min = 0, Max = 100, Step = 1, Description = "Adjusts the sharpness enhancement of the picture" },
        new() { Entry = 522, Name = "Overshoot limit", Page = PageEnhance, Card = "Detail enhancement", Group = "Sharpness", Min = 0, Max = 100, Step = 1, Description = "Sets sharpness enhancement overshoot limiting" },
        new() { Entry = 523, Name = "Texture", Page = PageEnhance, Card = "Detail enhancement", Group = "Texture", Min = 0, Max = 100, Step = 1, Description = "Adjusts the texture enhancement of the video" },
        new() { Entry = 524, Name = "Overshoot limit", Page = PageEnhance, Card = "Detail enhancement", Group = "Texture", Min = 0, Max = 100, Step = 1, Description = "Sets texture enhancement overshoot limiting" },
        new() { Entry = 65, Name = "Vertical", Page = PageEnhance, Card = "Detail enhancement", Group = "Scaler bandwidth", Min = 0, Max = 100, Step = 1, Description = "Adjusts the vertical bandwidth for the scaler" },
        new() { Entry = 66, Name = "Horizontal", Page = PageEnhance, Card = "Detail enhancement", Group = "Scaler bandwidth", Min = 0, Max = 100, Step = 1, Description = "Adjusts the horizontal bandwidth for the scaler" },

        new() { Entry = 28, Name = "Frame delay", Unit = "fr", Page = PageOutput, Card = "Frame sync", Group = "Timing", Min = 0, Max = 20, Default = 0, Step = 1, Description = "Adjusts the frame delay of the frame sync" },
        new() { Entry = 29, Name = "Vertical phase", Unit = "lines", Page = PageOutput, Card = "Frame sync", Group = "Timing", Min = -1125, Max = 1125, Default = 0, Step = 1, Description = "Adjusts the vertical phase of the frame sync" },
        new() { Entry = 30, Name = "Horizontal phase", Unit = "µs", Page = PageOutput, Card = "Frame sync", Group = "Timing", Min = -70000, Max = 70000, Default = 0, Scale = 0.001, Step = 100, Description = "Adjusts the horizontal phase of the frame sync" },
        new() { Entry = 26, Name = "Freeze mode", Page = PageOutput, Card = "Frame sync", Group = "Freeze", Kind = ParameterKind.Enum, Options = X50Enums.FreezeMode, Description = "Sets the type of frozen output video" },
        new() { Entry = 25, Name = "Force freeze", Page = PageOutput, Card = "Frame sync", Group = "Freeze", Kind = ParameterKind.Toggle, Max = 1, Description = "Forces freeze on output video" },
        new() { Entry = 24, Name = "Force black", Page = PageOutput, Card = "Frame sync", Group = "Freeze", Kind = ParameterKind.Toggle, Max = 1, Description = "Forces output video to black" },
        new() { Entry = 27, Name = "On loss of input", Page = PageOutput, Card = "Frame sync", Group = "Loss of video", Kind = ParameterKind.Enum, Options = X50Enums.LossOfVideoMode, Description = "Sets the output behavior during loss of input video" },
        new() { Entry = 457, Name = "Input source", Page = PageOutput, Card = "Input and output", Group = "Input", Kind = ParameterKind.Enum, Options = X50Enums.InputSelect, Description = "Selects the input video source" },
        new() { Entry = 39, Name = "Input standard", Page = PageOutput, Card = "Input and output", Group = "Input", Kind = ParameterKind.Enum, Options = X50Enums.InputStandard, Description = "Selects the input video standard" },
        new() { Entry = 458, Name = "SDI 1 format", Page = PageOutput, Card = "Input and output", Group = "Output", Kind = ParameterKind.Enum, Options = X50Enums.OutputFormat, Description = "Selects the output video format for SDI 1" },
        new() { Entry = 461, Name = "Frame rate", Page = PageOutput, Card = "Input and output", Group = "Output", Kind = ParameterKind.Enum, Options = X50Enums.OutputFrameRate, Description = "Selects the output frame rate" },
        new() { Entry = 31, Name = "Enable", Page = PageOutput, Card = "Input and output", Group = "Test signal (SDI 1)", Kind = ParameterKind.Toggle, HeaderToggle = true, Max = 1, Description = "Activates the SDI 1 test signal generator" },
        new() { Entry = 32, Name = "Pattern", Page = PageOutput, Card = "Input and output", Group = "Test signal (SDI 1)", Kind = ParameterKind.Enum, Options = X50Enums.TestPattern, Description = "Selects the SDI 1 test pattern" },

        new() { Entry = 20, Name = "SDI 1", Kind = ParameterKind.Status, Options = X50Enums.VideoStatus },
        new() { Entry = 21, Name = "SDI 2", Kind = ParameterKind.Status, Options = X50Enums.VideoStatus },
    ];

    /// <summary>
    /// Lazy iterator consumed once while Parameters is built, producing a Lock toggle followed by
    /// eight channel rows for gain and delay, plus a master mute and eight mute rows.
    /// </summary>
    static IEnumerable<X50Parameter> AudioParameters()
    {
        // Dependents cover entries 259 to 266, the eight gain channels yielded next.
        yield return new X50Parameter
        {
            Entry = 258,
            Name = "Lock",
            Page = PageAudio,
            Card = "Output gain",
            Group = "SDI 1 embedded",
            Kind = ParameterKind.Toggle,
            HeaderToggle = true,
            Max = 1,
            Dependents = [.. Enumerable.Range(259, 8)],
            Description = "Locks the SDI 1 audio output gain controls together",
        };

        // Channel i gets entry 259 + i; for i = 3 that is entry 262 named "Ch 2 R", with
        // Dependents 259, 260, 261, 263, 264, 265 and 266.
        for (var i = 0; i < 8; i++)
            yield return new X50Parameter
            {
                Entry = 259 + i,
                Name = ChName(i),
                Unit = "dB",
                Page = PageAudio,
                Card = "Output gain",
                Group = "SDI 1 embedded",
                Min = -400,
                Max = 200,
                Default = 0,
                Scale = 0.1,
                Step = 10,
                Dependents = Deps(259, i),
                Description = "Adjusts the output audio gain of the channel",
            };

        // Stands alone with no Dependents, unlike the locked groups around it.
        yield return new X50Parameter
        {
            Entry = 453,
            Name = "Master mute",
            Page = PageAudio,
            Card = "Mute",
            Group = "All outputs",
            Kind = ParameterKind.Toggle,
            Max = 1,
            Description = "Mutes all audio output channels",
        };

        // Mute channels occupy entries 633 to 640 and, having no Lock toggle, carry no Dependents.
        for (var i = 0; i < 8; i++)
            yield return new X50Parameter
            {
                Entry = 633 + i,
                Name = ChName(i),
                Page = PageAudio,
                Card = "Mute",
                Group = "SDI 1 embedded",
                Kind = ParameterKind.Toggle,
                Max = 1,
                Description = "Mutes the audio channel",
            };

        // audio input delay
        yield return new X50Parameter
        {
            Entry = 167,
            Name = "Lock",
            Page = PageAudio,
            Card = "Input delay",
            Group = "Demux input",
            Kind = ParameterKind.Toggle,
            HeaderToggle = true,
            Max = 1,
            Dependents = [.. Enumerable.Range(168, 8)],
            Description = "Locks the demux audio input delay controls together",
        };

        // Delay channels occupy entries 168 to 175, matching the Lock toggle's Range(168, 8), and
        // each depends on its seven siblings.
        for (var i = 0; i < 8; i++)
            yield return new X50Parameter
            {
                Entry = 168 + i,
                Name = ChName(i),
                Unit = "ms",
                Page = PageAudio,
                Card = "Input delay",
                Group = "Demux input",
                Min = 0,
                Max = 1000000,
                Default = 0,
                Scale = 0.001,
                Step = 1000,
                Dependents = Deps(168, i),
                Description = "Sets the amount of user delay added to the audio channel",
            };
    }

    /// <summary>
    /// Yields 48 enum parameters in four consecutive entry blocks: 202 to 217, 218 to 233, 234 to
    /// 241 and 242 to 249.
    /// </summary>
    static IEnumerable<X50Parameter> RoutingParameters()
    {
        // Index g splits into group g / 4 + 1 and channel g % 4 + 1, so g = 5 gives entry 207
        // named "G2 Ch2".
        foreach (var g in Enumerable.Range(0, 16))
            yield return new X50Parameter
            {
                Entry = 202 + g,
                Name = $"G{g / 4 + 1} Ch{g % 4 + 1}",
                Page = PageRouting,
                Card = "SDI 1 embed",
                Kind = ParameterKind.Enum,
                Options = AudioSources,
                Description = $"Source for SDI 1 embedded group {g / 4 + 1} channel {g % 4 + 1}",
            };

        // Same naming as the block above, offset to start at entry 218.
        foreach (var g in Enumerable.Range(0, 16))
            yield return new X50Parameter
            {
                Entry = 218 + g,
                Name = $"G{g / 4 + 1} Ch{g % 4 + 1}",
                Page = PageRouting,
                Card = "SDI 2 embed",
                Kind = ParameterKind.Enum,
                Options = AudioSources,
                Description = $"Source for SDI 2 embedded group {g / 4 + 1} channel {g % 4 + 1}",
            };

        // Index c splits into pair c / 2 + 1 and side a or b by parity, so c = 3 gives entry 237
        // named "AES 2b".
        foreach (var c in Enumerable.Range(0, 8))
            yield return new X50Parameter
            {
                Entry = 234 + c,
                Name = $"AES {c / 2 + 1}{(c % 2 == 0 ? "a" : "b")}",
                Page = PageRouting,
                Card = "AES out",
                Kind = ParameterKind.Enum,
                Options = AudioSources,
                Description = $"Source for AES output {c / 2 + 1}{(c % 2 == 0 ? "a" : "b")}",
            };

        // Same pairing as the AES block, with entries 242 to 249.
        foreach (var c in Enumerable.Range(0, 8))
            yield return new X50Parameter
            {
                Entry = 242 + c,
                Name = $"Analog {c / 2 + 1}{(c % 2 == 0 ? "a" : "b")}",
                Page = PageRouting,
                Card = "Analog out",
                Kind = ParameterKind.Enum,
                Options = AudioSources,
                Description = $"Source for analog output {c / 2 + 1}{(c % 2 == 0 ? "a" : "b")}",
            };
    }

    /// <summary>
    /// Concatenation order fixes the order of AllOids and so the order in which a full read chunks
    /// its requests.
    /// </summary>
    public static readonly IReadOnlyList<X50Parameter> Parameters =
        [.. VideoParameters, .. AudioParameters(), .. RoutingParameters()];

    /// <summary>
    /// Value OIDs of every parameter in catalogue order, suitable as the input list for ReadAsync.
    /// </summary>
    public static readonly IReadOnlyList<string> AllOids =
        [.. Parameters.Select(p => p.Oid)];

    // the device keeps its range limits in their own OIDs, not packaged with the value
    public static readonly IReadOnlyList<string> RangeOids =
        [.. Parameters.Where(p => p.HasDeviceRange).SelectMany(p => new[] { p.LowRangeOid, p.HighRangeOid })];

    /// <summary>
    /// ToDictionary throws on a repeated key, so two parameters sharing an OID would make the whole
    /// type fail to initialize.
    /// </summary>
    static readonly Dictionary<string, X50Parameter> ByOid =
        Parameters.ToDictionary(p => p.Oid);

    /// <summary>
    /// Entry numbers must be unique for the same reason; the current tables use each entry once.
    /// </summary>
    static readonly Dictionary<int, X50Parameter> ByEntry =
        Parameters.ToDictionary(p => p.Entry);

    /// <summary>
    /// Runs after all static field initializers, so Parameters is complete here; its exception
    /// reaches callers as a TypeInitializationException on first use of the type.
    /// </summary>
    static X50Device()
    {
        // Selects parameters whose Kind is Enum or Status and whose Options is null, collecting
        // their names for the error message.
        var missing = Parameters
            .Where(p => p.Kind is ParameterKind.Enum or ParameterKind.Status && p.Options == null)
            .Select(p => p.Name)
            .ToList();
        if (missing.Count > 0)
            throw new InvalidOperationException("Parameters without options: " + string.Join(", ", missing));
    }

    /// <summary>
    /// Entry 457 gives Root followed by ".457.1.81.1"; only the entry number varies between
    /// parameters.
    /// </summary>
    public static string ValueOid(int entry) => Root + "." + entry + ".1.81." + Slot;
    /// <summary>
    /// Same layout as ValueOid with column 82 when high is true and 83 otherwise.
    /// </summary>
    public static string RangeOid(int entry, bool high) => Root + "." + entry + ".1." + (high ? 82 : 83) + "." + Slot;

    /// <summary>
    /// Pairs indices into left and right channels: 0 gives "Ch 1 L", 5 gives "Ch 3 R".
    /// </summary>
    static string ChName(int i) => $"Ch {i / 2 + 1} {(i % 2 == 0 ? "L" : "R")}";

    /// <summary>
    /// Entries of the seven other channels in a block of eight starting at first; Deps(168, 0)
    /// yields 169 to 175.
    /// </summary>
    static int[] Deps(int first, int index) =>
        [.. Enumerable.Range(0, 8).Where(i => i != index).Select(i => first + i)];

    /// <summary>
    /// Exact string lookup that returns null for an unknown OID, so keys must use the same dotted
    /// form ValueOid produces.
    /// </summary>
    public static X50Parameter? Find(string oid) => ByOid.GetValueOrDefault(oid);

    /// <summary>
    /// Returns null for an entry number not in the catalogue.
    /// </summary>
    public static X50Parameter? Find(int entry) => ByEntry.GetValueOrDefault(entry);

    public IPEndPoint EndPoint { get; }

    /// <summary>
    /// The port is fixed at the SNMP default; only the address varies per device.
    /// </summary>
    public X50Device(IPAddress address) =>
        EndPoint = new IPEndPoint(address, Port);

    /// <summary>
    /// Runs the blocking read on the thread pool; a token that is already cancelled cancels the
    /// task before any request is sent.
    /// </summary>
    public Task<Dictionary<string, int>> ReadAsync(IReadOnlyList<string> oids, CancellationToken ct) =>
        Task.Run(() => Read(oids, ct), ct);

    public Task WriteAsync(string oid, int value, CancellationToken ct) =>
        Task.Run(() =>
        {
            // Checking before the send avoids starting a Set once cancellation is requested.
            ct.ThrowIfCancellationRequested();
            // Blocks until the device answers or TimeoutMs elapses, and sends the value as a
            // signed 32-bit integer.
            Messenger.Set(VersionCode.V1, EndPoint, new OctetString(WriteCommunity),
                [new Variable(new ObjectIdentifier(oid), new Integer32(value))], TimeoutMs);
            // A cancellation that arrives during the blocking Set is still reported, even though
            // the device may already have applied the value.
            ct.ThrowIfCancellationRequested();
        }, ct);

    /// <summary>
    /// Returns whatever values could be read; OIDs that failed individually are simply absent from
    /// the dictionary.
    /// </summary>
    Dictionary<string, int> Read(IReadOnlyList<string> oids, CancellationToken ct)
    {
        var result = new Dictionary<string, int>();
        // Keeps the most recent per-OID failure so it can be rethrown if nothing at all was read.
        Exception? last = null;

        foreach (var chunk in oids.Chunk(ChunkSize))
        {
            // Checked between chunks so a long read stops at the next request boundary.
            ct.ThrowIfCancellationRequested();
            // Timeouts and socket errors escape the filter and abort the whole read, since
            // retrying OIDs singly would only multiply waits on an unreachable device.
            try
            {
                // Any other failure, such as an error reply, sends control to the one-at-a-time
                // fallback for this chunk only.
                Collect(Get(chunk), result);
            }
            catch (Exception ex) when (!IsNetworkFailure(ex))
            {
                // one OID the device rejects (NoSuchName) rejects the whole chunk -
                // read that chunk's OIDs one at a time instead
                foreach (var oid in chunk)
                {
                    ct.ThrowIfCancellationRequested();
                    try
                    {
                        // A single-OID request isolates a rejected OID so the rest of the chunk
                        // can still be collected.
                        Collect(Get([oid]), result);
                    }
                    catch (Exception inner) when (!IsNetworkFailure(inner))
                    {
                        // Swallowed so the remaining OIDs of the chunk are still tried.
                        last = inner;
                    }
                }
            }
        }

        // Throws only when no value was collected at all; a partial success returns normally even
        // if some OIDs failed.
        if (result.Count == 0 && last != null)
            throw last;
        ct.ThrowIfCancellationRequested();
        return result;
    }

    /// <summary>
    /// Names the library's own TimeoutException in full so it is not confused with
    /// System.TimeoutException.
    /// </summary>
    static bool IsNetworkFailure(Exception ex) =>
        ex is Lextm.SharpSnmpLib.Messaging.TimeoutException || ex is SocketException;

    /// <summary>
    /// One variable per OID with no value attached, sent as a single SNMPv2 Get using the read
    /// community.
    /// </summary>
    IList<Variable> Get(IReadOnlyList<string> oids) =>
        Messenger.Get(VersionCode.V2, EndPoint, new OctetString(ReadCommunity),
            [.. oids.Select(o => new Variable(new ObjectIdentifier(o)))], TimeoutMs);

    /// <summary>
    /// Writes every convertible variable into the shared dictionary, overwriting any earlier value
    /// for the same OID; keys get a leading dot to match the form used by ValueOid and Find.
    /// </summary>
    static void Collect(IList<Variable> vars, Dictionary<string, int> into)
    {
        foreach (var v in vars)
        {
            // Signed integers are stored as they are.
            if (v.Data is Integer32 i)
                into["." + v.Id] = i.ToInt32();
            else if (v.Data is Gauge32 or Counter32)
                into["." + v.Id] = (int)Convert.ToUInt32(v.Data.ToString(), CultureInfo.InvariantCulture);
            else if (int.TryParse(v.Data.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n))
                into["." + v.Id] = n;
        }
    }
}
