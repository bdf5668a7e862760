// Stand-in for the backend services astroke_back-sqlite and data-storage-sqlite: writes the one-page
// PDF that a report made by /report/filter consists of.
using System.Text;

namespace Backend;

public static class Pdf
{
    /// <summary>
    /// One A4 page, one line of Helvetica text per entry. Characters outside Latin-1 become '?'.
    /// </summary>
    public static byte[] OnePage(IEnumerable<string> lines)
    {
        var text = new StringBuilder("BT /F1 12 Tf 16 TL 50 790 Td\n");
        foreach (var line in lines)
            text.Append('(').Append(Escape(line)).Append(") Tj T*\n");
        text.Append("ET");
        string[] objects =
        [
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
            $"<< /Length {text.Length} >>\nstream\n{text}\nendstream"
        ];
        // Every character is one Latin-1 byte, so string lengths are byte offsets.
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (var i = 0; i < objects.Length; i++)
        {
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        var xref = pdf.Length;
        pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        foreach (var offset in offsets)
            pdf.Append($"{offset:D10} 00000 n \n");
        pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.Latin1.GetBytes(pdf.ToString());
    }

    private static string Escape(string line)
    {
        var text = new StringBuilder();
        foreach (var c in line)
        {
            if (c is '\\' or '(' or ')') text.Append('\\');
            text.Append(c > 255 || char.IsControl(c) ? '?' : c);
        }
        return text.ToString();
    }
}
