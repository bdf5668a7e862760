// Stand-in for fo-dicom, written for this project: only the members the project calls.
using System.Buffers.Binary;
using System.Text;

namespace FellowOakDicom;

/// <summary>
/// Parses a Part 10 byte buffer: preamble, "DICM", the group 0002 meta in explicit VR little endian, then the
/// dataset in the transfer syntax the meta names. Only top-level elements are kept; sequences are skipped.
/// </summary>
internal sealed class DicomReader
{
    private const string ExplicitVrLittleEndian = "1.2.840.10008.1.2.1";
    private const string ImplicitVrLittleEndian = "1.2.840.10008.1.2";
    private const uint UndefinedLength = 0xFFFFFFFF;

    private static readonly HashSet<string> LongLengthVrs =
        ["OB", "OW", "OF", "SQ", "UT", "UN", "UC", "UR", "OD", "OL", "OV", "SV", "UV"];

    private readonly byte[] _data;
    private int _pos;

    private DicomReader(byte[] data, int pos)
    {
        _data = data;
        _pos = pos;
    }

    public static DicomDataset ReadPart10(byte[] data)
    {
        if (data.Length < 132 || Encoding.ASCII.GetString(data, 128, 4) != "DICM")
            throw new DicomFileException("Not a DICOM Part 10 file (no \"DICM\" after the 128-byte preamble).");

        var reader = new DicomReader(data, 132);
        var meta = new DicomDataset();
        while (reader._pos + 2 <= data.Length && BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(reader._pos)) == 0x0002)
            reader.ReadElement(explicitVr: true, meta);

        string? syntax = meta.GetSingleValueOrDefault<string?>(DicomTag.TransferSyntaxUID, null);
        bool explicitVr = syntax switch
        {
            ExplicitVrLittleEndian => true,
            ImplicitVrLittleEndian => false,
            null => throw new DicomFileException("The file meta information names no transfer syntax (0002,0010)."),
            _ => throw new DicomFileException(
                $"Transfer syntax {syntax} is not supported; only uncompressed explicit or implicit VR little endian is read."),
        };

        var dataset = new DicomDataset();
        while (reader._pos < data.Length)
            reader.ReadElement(explicitVr, dataset);
        return dataset;
    }

    /// <summary>
    /// Reads one element at the current position. Its value is added to <paramref name="target"/> when that is
    /// given; sequences are always skipped.
    /// </summary>
    private void ReadElement(bool explicitVr, DicomDataset? target)
    {
        Need(4);
        ushort group = BinaryPrimitives.ReadUInt16LittleEndian(_data.AsSpan(_pos));
        ushort element = BinaryPrimitives.ReadUInt16LittleEndian(_data.AsSpan(_pos + 2));
        _pos += 4;

        string vr;
        uint length;
        if (explicitVr && group != 0xFFFE)
        {
            Need(4);
            vr = Encoding.ASCII.GetString(_data, _pos, 2);
            if (LongLengthVrs.Contains(vr))
            {
                Need(8);
                length = BinaryPrimitives.ReadUInt32LittleEndian(_data.AsSpan(_pos + 4));
                _pos += 8;
            }
            else
            {
                length = BinaryPrimitives.ReadUInt16LittleEndian(_data.AsSpan(_pos + 2));
                _pos += 4;
            }
        }
        else
        {
            Need(4);
            vr = DicomTag.KnownVr(group, element) ?? "UN";
            length = BinaryPrimitives.ReadUInt32LittleEndian(_data.AsSpan(_pos));
            _pos += 4;
        }

        var tag = new DicomTag(group, element);
        if (length == UndefinedLength)
        {
            if (tag.Equals(DicomTag.PixelData))
                throw new DicomFileException("Encapsulated (compressed) pixel data is not supported.");
            // An undefined length means a sequence. With VR UN its items are implicit VR little endian.
            SkipSequence(explicitVr && vr != "UN");
            return;
        }

        Need(length);
        if (vr != "SQ")
            target?.Add(tag, vr, new ReadOnlyMemory<byte>(_data, _pos, (int)length));
        _pos += (int)length;
    }

    private void SkipSequence(bool explicitVr)
    {
        while (true)
        {
            Need(8);
            ushort group = BinaryPrimitives.ReadUInt16LittleEndian(_data.AsSpan(_pos));
            ushort element = BinaryPrimitives.ReadUInt16LittleEndian(_data.AsSpan(_pos + 2));
            uint length = BinaryPrimitives.ReadUInt32LittleEndian(_data.AsSpan(_pos + 4));
            _pos += 8;

            if (group == 0xFFFE && element == 0xE0DD)
                return;
            if (group != 0xFFFE || element != 0xE000)
                throw new DicomFileException($"Expected a sequence item at offset {_pos - 8}, found ({group:X4},{element:X4}).");

            if (length != UndefinedLength)
            {
                Need(length);
                _pos += (int)length;
                continue;
            }

            // An item of undefined length runs until its item delimitation item (FFFE,E00D).
            while (true)
            {
                Need(4);
                if (BinaryPrimitives.ReadUInt16LittleEndian(_data.AsSpan(_pos)) == 0xFFFE &&
                    BinaryPrimitives.ReadUInt16LittleEndian(_data.AsSpan(_pos + 2)) == 0xE00D)
                {
                    Need(8);
                    _pos += 8;
                    break;
                }
                ReadElement(explicitVr, null);
            }
        }
    }

    private void Need(long count)
    {
        if (_pos + count > _data.Length)
            throw new DicomFileException($"The file is truncated at offset {_pos}.");
    }
}
