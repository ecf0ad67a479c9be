/*
 * Holds fixed tables of EnumOption pairs, each mapping a numeric device value to the text shown
 * for it. Every table except VideoStatus numbers its entries contiguously from zero, so array
 * index equals value there. In VideoStatus the numbers skip, so a lookup there must search by
 * value rather than index. The same text carries different numbers in different tables: "1080i/50"
 * is 8 in InputStandard, 10 in OutputFormat and 9 in VideoStatus. A value therefore means
 * something only within its own table.
 */
namespace X50Remote;

/// <summary>
/// The X50's enumerated option lists: each entry pairs the device value with its display text.
/// </summary>
public static class X50Enums
{
    /// <summary>
    /// Three entries, values 0 to 2.
    /// </summary>
    public static readonly EnumOption[] FreezeMode = {
        new(0, "Field1"), new(1, "Field2"), new(2, "Frame"),
    };

    /// <summary>
    /// Five entries, values 0 to 4. "Trouble Slide" here is value 3, while in TestPattern it is 25.
    /// </summary>
    public static readonly EnumOption[] LossOfVideoMode = {
        new(0, "Pass"), new(1, "Freeze"), new(2, "Black"),
        new(3, "Trouble Slide"), new(4, "TSG"),
    };

    /// <summary>
    /// Twenty-six entries, values 0 to 25.
    /// </summary>
    public static readonly EnumOption[] TestPattern = {
        new(0, "Black"), new(1, "Color Bars 100%"), new(2, "Color Bars 75%"),
        new(3, "Color Bars 100% 4:3"), new(4, "Horizontal Sweep Y-only"),
        new(5, "Horizontal Sweep"), new(6, "White"), new(7, "10-Step"), new(8, "5-Step"),
        new(9, "Ramp Y-only"), new(10, "Ramp"), new(11, "Multiburst Y-only"),
        new(12, "Multiburst"), new(13, "CrossHatch"), new(14, "Dots"), new(15, "Pluge"),
        new(16, "Pathological 1"), new(17, "Pathological 2"), new(18, "Pathological 3"),
        new(19, "Pathological 4"), new(20, "Aspect 4:3"), new(21, "RP219-1"),
        new(22, "RP219-2"), new(23, "RP219-3"), new(24, "RP219-4"), new(25, "Trouble Slide"),
    };

    /// <summary>
    /// Twenty-five entries, values 0 to 24. Value 0 selects Auto, and the three "DL" formats occupy
    /// 22 to 24.
    /// </summary>
    public static readonly EnumOption[] InputStandard = {
        new(0, "Auto"), new(1, "525"), new(2, "625"),
        new(3, "720p/59.94"), new(4, "720p/60"), new(5, "720p/50"),
        new(6, "1080i/59.94"), new(7, "1080i/60"), new(8, "1080i/50"),
        new(9, "1080p/23.98"), new(10, "1080p/24"), new(11, "1080p/25"),
        new(12, "1080p/29.97"), new(13, "1080p/30"),
        new(14, "1080sF/23.98"), new(15, "1080sF/24"), new(16, "1080sF/25"),
        new(17, "1080sF/29.97"), new(18, "1080sF/30"),
        new(19, "1080p/59.94"), new(20, "1080p/60"), new(21, "1080p/50"),
        new(22, "1080p/59.94 DL"), new(23, "1080p/60 DL"), new(24, "1080p/50 DL"),
    };

    /// <summary>
    /// Twenty-seven entries, values 0 to 26. The first three are modes rather than formats, so each
    /// fixed format sits two above its InputStandard number: 525 is 1 there and 3 here, and
    /// 1080p/50 DL is 24 there and 26 here.
    /// </summary>
    public static readonly EnumOption[] OutputFormat = {
        new(0, "Follow Input"), new(1, "Follow Ref"), new(2, "Proc Bypass"),
        new(3, "525"), new(4, "625"),
        new(5, "720p/59.94"), new(6, "720p/60"), new(7, "720p/50"),
        new(8, "1080i/59.94"), new(9, "1080i/60"), new(10, "1080i/50"),
        new(11, "1080p/23.98"), new(12, "1080p/24"), new(13, "1080p/25"),
        new(14, "1080p/29.97"), new(15, "1080p/30"),
        new(16, "1080sF/23.98"), new(17, "1080sF/24"), new(18, "1080sF/25"),
        new(19, "1080sF/29.97"), new(20, "1080sF/30"),
        new(21, "1080p/59.94"), new(22, "1080p/60"), new(23, "1080p/50"),
        new(24, "1080p/59.94 DL"), new(25, "1080p/60 DL"), new(26, "1080p/50 DL"),
    };

    /// <summary>
    /// Four entries, values 0 to 3. Value 0 follows the reference rather than naming a rate.
    /// </summary>
    public static readonly EnumOption[] OutputFrameRate = {
        new(0, "Follow Ref"), new(1, "29/59 Hz"), new(2, "25/50 Hz"), new(3, "30/60 Hz"),
    };

    /// <summary>
    /// Seven entries, values 0 to 6.
    /// </summary>
    public static readonly EnumOption[] InputSelect = {
        new(0, "Auto"), new(1, "Composite"), new(2, "S-Video"), new(3, "CAV"),
        new(4, "SDI1"), new(5, "SDI2"), new(6, "Fiber"),
    };

    /// <summary>
    /// Thirty-five entries spread over values 0 to 47. Values 8, 18, 24, 30, 32, 34 to 37 and 41 to
    /// 44 are absent, so index and value part ways from index 8 on, where the element holds 9. A
    /// reported value outside the list has no entry. Values 0 and 12 describe a missing signal or
    /// module rather than a format.
    /// </summary>
    public static readonly EnumOption[] VideoStatus = {
        new(0, "Not Present"), new(1, "1080p/25"), new(2, "720p/59.94"), new(3, "720p/60"),
        new(4, "1080p/23.98"), new(5, "1080p/24"), new(6, "1080p/29.97"), new(7, "1080p/30"),
        new(9, "1080i/50"), new(10, "1035i/29.97"), new(11, "1035i/30"), new(12, "No SFP"),
        new(13, "1080i/50-295"), new(14, "1080i/59.94"), new(15, "1080i/60"),
        new(16, "525"), new(17, "625"), new(19, "720p/50"),
        new(20, "1080sF/23.98"), new(21, "1080sF/24"),
        new(22, "720p/29.97"), new(23, "720p/30"), new(25, "720p/25"),
        new(26, "720p/23.98"), new(27, "720p/24"),
        new(28, "1080sF/29.97"), new(29, "1080sF/30"), new(31, "1080sF/25"),
        new(33, "1080p/50"), new(38, "1080p/59.94"), new(39, "1080p/60"),
        new(40, "1080p/50 DL"), new(45, "1080p/59.94 DL"), new(46, "1080p/60 DL"),
        new(47, "480p/59.94"),
    };

    /// <summary>
    /// One hundred eleven contiguous entries, values 0 to 110. Single DMX channels follow 4 ×
    /// (group − 1) + (channel − 1), so Grp3 Ch2 is 9. Values 16 to 31 are single AES and analog
    /// legs, 32 to 55 are pairs, and 56 to 62 are tones, mute and line-up signals. AAP 1 fills 63
    /// to 86 and AAP 2 fills 87 to 110, each as 8 Dec singles, 4 Dec pairs, 8 singles and 4 pairs,
    /// so an AAP 2 entry is its AAP 1 counterpart plus 24.
    /// </summary>
    public static readonly EnumOption[] AudioSource = {
        new(0, "DMX Grp1 Ch1"), new(1, "DMX Grp1 Ch2"), new(2, "DMX Grp1 Ch3"), new(3, "DMX Grp1 Ch4"),
        new(4, "DMX Grp2 Ch1"), new(5, "DMX Grp2 Ch2"), new(6, "DMX Grp2 Ch3"), new(7, "DMX Grp2 Ch4"),
        new(8, "DMX Grp3 Ch1"), new(9, "DMX Grp3 Ch2"), new(10, "DMX Grp3 Ch3"), new(11, "DMX Grp3 Ch4"),
        new(12, "DMX Grp4 Ch1"), new(13, "DMX Grp4 Ch2"), new(14, "DMX Grp4 Ch3"), new(15, "DMX Grp4 Ch4"),
        new(16, "AES1a"), new(17, "AES1b"), new(18, "AES2a"), new(19, "AES2b"),
        new(20, "AES3a"), new(21, "AES3b"), new(22, "AES4a"), new(23, "AES4b"),
        new(24, "Analog Audio 1a"), new(25, "Analog Audio 1b"),
        new(26, "Analog Audio 2a"), new(27, "Analog Audio 2b"),
        new(28, "Analog Audio 3a"), new(29, "Analog Audio 3b"),
        new(30, "Analog Audio 4a"), new(31, "Analog Audio 4b"),
        new(32, "DMX Grp1 Ch1/2"), new(33, "DMX Grp1 Ch3/4"), new(34, "DMX Grp2 Ch1/2"), new(35, "DMX Grp2 Ch3/4"),
        new(36, "DMX Grp3 Ch1/2"), new(37, "DMX Grp3 Ch3/4"), new(38, "DMX Grp4 Ch1/2"), new(39, "DMX Grp4 Ch3/4"),
        new(40, "AES1a/1b"), new(41, "AES2a/2b"), new(42, "AES3a/3b"), new(43, "AES4a/4b"),
        new(44, "Analog Audio 1a/1b"), new(45, "Analog Audio 2a/2b"),
        new(46, "Analog Audio 3a/3b"), new(47, "Analog Audio 4a/4b"),
        new(48, "Dolby Out 1a/1b"), new(49, "Dolby Out 2a/2b"),
        new(50, "Dolby Out 3a/3b"), new(51, "Dolby Out 4a/4b"),
        new(52, "Lin AC Out 1a/1b"), new(53, "Lin AC Out 2a/2b"),
        new(54, "Lin AC Out 3a/3b"), new(55, "Lin AC Out 4a/4b"),
        new(56, "400 Hz Tone"), new(57, "1000 Hz Tone"), new(58, "2000 Hz Tone"), new(59, "4000 Hz Tone"),
        new(60, "Mute"), new(61, "EBU R68"), new(62, "SMPTE RP155"),
        new(63, "AAP 1 Dec Ch 1 (L)"), new(64, "AAP 1 Dec Ch 2 (R)"), new(65, "AAP 1 Dec Ch 3 (C)"),
        new(66, "AAP 1 Dec Ch 4 (LFE)"), new(67, "AAP 1 Dec Ch 5 (Ls)"), new(68, "AAP 1 Dec Ch 6 (Rs)"),
        new(69, "AAP 1 Dec Ch 7 (Lb)"), new(70, "AAP 1 Dec Ch 8 (Rb)"),
        new(71, "AAP 1 Dec Ch 1/2"), new(72, "AAP 1 Dec Ch 3/4"), new(73, "AAP 1 Dec Ch 5/6"), new(74, "AAP 1 Dec Ch 7/8"),
        new(75, "AAP 1 Ch 1 (L)"), new(76, "AAP 1 Ch 2 (R)"), new(77, "AAP 1 Ch 3 (C)"), new(78, "AAP 1 Ch 4 (LFE)"),
        new(79, "AAP 1 Ch 5 (Ls)"), new(80, "AAP 1 Ch 6 (Rs)"), new(81, "AAP 1 Ch 7 (Lb)"), new(82, "AAP 1 Ch 8 (Rb)"),
        new(83, "AAP 1 Ch 1/2"), new(84, "AAP 1 Ch 3/4"), new(85, "AAP 1 Ch 5/6"), new(86, "AAP 1 Ch 7/8"),
        new(87, "AAP 2 Dec Ch 1 (L)"), new(88, "AAP 2 Dec Ch 2 (R)"), new(89, "AAP 2 Dec Ch 3 (C)"),
        new(90, "AAP 2 Dec Ch 4 (LFE)"), new(91, "AAP 2 Dec Ch 5 (Ls)"), new(92, "AAP 2 Dec Ch 6 (Rs)"),
        new(93, "AAP 2 Dec Ch 7 (Lb)"), new(94, "AAP 2 Dec Ch 8 (Rb)"),
        new(95, "AAP 2 Dec Ch 1/2"), new(96, "AAP 2 Dec Ch 3/4"), new(97, "AAP 2 Dec Ch 5/6"), new(98, "AAP 2 Dec Ch 7/8"),
        new(99, "AAP 2 Ch 1 (L)"), new(100, "AAP 2 Ch 2 (R)"), new(101, "AAP 2 Ch 3 (C)"), new(102, "AAP 2 Ch 4 (LFE)"),
        new(103, "AAP 2 Ch 5 (Ls)"), new(104, "AAP 2 Ch 6 (Rs)"), new(105, "AAP 2 Ch 7 (Lb)"), new(106, "AAP 2 Ch 8 (Rb)"),
        new(107, "AAP 2 Ch 1/2"), new(108, "AAP 2 Ch 3/4"), new(109, "AAP 2 Ch 5/6"), new(110, "AAP 2 Ch 7/8"),
    };
}
