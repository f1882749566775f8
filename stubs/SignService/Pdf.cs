// Stand-in for the e-signature service's REST API v5: tiny PDF writer (Helvetica text lines, several pages).
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SignService
{
    internal static class Pdf
    {
        private const int LinesPerPage = 48, MaxLineLength = 90;

        public static byte[] Render(IEnumerable<string> text)
        {
            var lines = new List<string>();
            foreach (string line in text.SelectMany(t => (t ?? "").Replace("\r\n", "\n").Split('\n', '\r')))
            {
                string rest = line;
                while (rest.Length > MaxLineLength)
                {
                    int cut = rest.LastIndexOf(' ', MaxLineLength);
                    if (cut <= 0) cut = MaxLineLength;
                    lines.Add(rest.Substring(0, cut));
                    rest = rest.Substring(cut).TrimStart(' ');
                }
                lines.Add(rest);
            }

            int pageCount = System.Math.Max(1, (lines.Count + LinesPerPage - 1) / LinesPerPage);
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", Enumerable.Range(0, pageCount).Select(i => (4 + 2 * i) + " 0 R")) + "] /Count " + pageCount + " >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
            };
            for (int page = 0; page < pageCount; page++)
            {
                var content = new StringBuilder("BT\n/F1 10 Tf\n14 TL\n50 742 Td\n");
                foreach (string line in lines.Skip(page * LinesPerPage).Take(LinesPerPage))
                    content.Append('(').Append(Escape(line)).Append(") Tj T*\n");
                content.Append("ET\n");
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * page) + " 0 R >>");
                objects.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "endstream");
            }

            // Every character is below 256 and written as one byte, so string offsets are byte offsets.
            var pdf = new StringBuilder("%PDF-1.4\n%\u00e2\u00e3\u00cf\u00d3\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets) pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return pdf.ToString().Select(c => (byte)c).ToArray();
        }

        private static string Escape(string s)
        {
            var sb = new StringBuilder();
            // Only codes 32 to 126 and 160 to 255 pass through unchanged, because each is written
            // as its own byte. So Unicode characters that WinAnsiEncoding can still show, such as
            // curly quotes, dashes and the euro sign, come out as '?' rather than being mapped to
            // their WinAnsi byte as a full PDF writer would.
            foreach (char c in s)
            {
                if (c == '(' || c == ')' || c == '\\') sb.Append('\\').Append(c);
                else if (c < 32) sb.Append(' ');
                else if (c >= 127 && c < 160 || c > 255) sb.Append('?');
                else sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
