// Stand-in for fo-dicom, written for this project: only the members the project calls.
using System.Buffers.Binary;
using System.Globalization;
using System.Text;

namespace FellowOakDicom;

/// <summary>
/// The top-level data elements of a file, each kept as its value representation and raw little-endian bytes.
/// </summary>
public class DicomDataset
{
    private readonly Dictionary<DicomTag, (string Vr, ReadOnlyMemory<byte> Value)> _elements = new();

    internal void Add(DicomTag tag, string vr, ReadOnlyMemory<byte> value) => _elements[tag] = (vr, value);

    internal bool TryGetRaw(DicomTag tag, out string vr, out ReadOnlyMemory<byte> value)
    {
        bool found = _elements.TryGetValue(tag, out var element);
        vr = element.Vr;
        value = element.Value;
        return found;
    }

    /// <summary>
    /// The first value of the element converted to T (int, double, float, short, ushort, uint, long, string,
    /// or their nullable forms). Returns <paramref name="defaultValue"/> when the element is absent, empty,
    /// or its value does not convert to T. Multi-valued strings such as "40\400" give their first value.
    /// </summary>
    public T GetSingleValueOrDefault<T>(DicomTag tag, T defaultValue)
    {
        Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        if (!_elements.TryGetValue(tag, out var element) || element.Value.IsEmpty)
            return defaultValue;

        string vr = element.Vr;
        if (vr == "UN")
            vr = DicomTag.KnownVr(tag.Group, tag.Element) ?? vr;

        object? value = ReadFirst(vr, element.Value.Span);
        if (value is null)
            return defaultValue;

        object? converted = Convert(value, target);
        return converted is null ? defaultValue : (T)converted;
    }

    private static object? ReadFirst(string vr, ReadOnlySpan<byte> bytes)
    {
        switch (vr)
        {
            case "US" when bytes.Length >= 2: return BinaryPrimitives.ReadUInt16LittleEndian(bytes);
            case "SS" when bytes.Length >= 2: return BinaryPrimitives.ReadInt16LittleEndian(bytes);
            case "UL" when bytes.Length >= 4: return BinaryPrimitives.ReadUInt32LittleEndian(bytes);
            case "SL" when bytes.Length >= 4: return BinaryPrimitives.ReadInt32LittleEndian(bytes);
            case "FL" when bytes.Length >= 4: return BinaryPrimitives.ReadSingleLittleEndian(bytes);
            case "FD" when bytes.Length >= 8: return BinaryPrimitives.ReadDoubleLittleEndian(bytes);
            case "AE" or "AS" or "CS" or "DA" or "DS" or "DT" or "IS" or "LO" or "LT" or "PN" or "SH" or "ST"
                or "TM" or "UC" or "UI" or "UR" or "UT":
                string text = Encoding.Latin1.GetString(bytes);
                // Single-text VRs may contain a backslash; only the multi-valued ones are split.
                if (vr is not ("LT" or "ST" or "UR" or "UT"))
                    text = text.Split('\\')[0];
                text = text.Trim(' ', '\0');
                return text.Length == 0 ? null : text;
            default:
                return null;
        }
    }

    private static object? Convert(object value, Type target)
    {
        if (target == typeof(string))
            return value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value.ToString();

        double number;
        if (value is string s)
        {
            if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return null;
        }
        else
        {
            number = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        if (target == typeof(double)) return number;
        if (target == typeof(float)) return (float)number;

        // Integer targets: decimal strings ("40.5") are rounded; out-of-range values do not convert.
        double rounded = Math.Round(number, MidpointRounding.AwayFromZero);
        if (target == typeof(int)) return rounded is >= int.MinValue and <= int.MaxValue ? (int)rounded : null;
        if (target == typeof(short)) return rounded is >= short.MinValue and <= short.MaxValue ? (short)rounded : null;
        if (target == typeof(ushort)) return rounded is >= ushort.MinValue and <= ushort.MaxValue ? (ushort)rounded : null;
        if (target == typeof(uint)) return rounded is >= uint.MinValue and <= uint.MaxValue ? (uint)rounded : null;
        if (target == typeof(long)) return rounded is >= long.MinValue and <= long.MaxValue ? (long)rounded : null;
        throw new NotSupportedException($"GetSingleValueOrDefault does not convert to {target.Name}.");
    }
}
