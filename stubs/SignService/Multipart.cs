// Stand-in for the e-signature service's REST API v5: minimal binary-safe multipart/form-data parser.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace SignService
{
    internal sealed class FormPart
    {
        public string Name, FileName, ContentType;
        public byte[] Data;

        public string Text => Encoding.UTF8.GetString(Data);
    }

    internal static class Multipart
    {
        private static readonly Regex BoundaryParam = new Regex(@"boundary=(?:""([^""]+)""|([^;\s]+))", RegexOptions.IgnoreCase);
        private static readonly Regex DispositionParam = new Regex(@";\s*(name|filename)=(?:""([^""]*)""|([^;\s]*))", RegexOptions.IgnoreCase);

        public static List<FormPart> Parse(string contentType, byte[] body)
        {
            Match m = BoundaryParam.Match(contentType ?? "");
            if (!m.Success) throw Invalid("Content-Type must be multipart/form-data with a boundary");
            string boundary = m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value;
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            byte[] nextDelimiter = Encoding.ASCII.GetBytes("\r\n--" + boundary);
            byte[] headerEnd = Encoding.ASCII.GetBytes("\r\n\r\n");

            var parts = new List<FormPart>();
            int pos = IndexOf(body, delimiter, 0);
            if (pos < 0) throw Invalid("Multipart body has no boundary");
            pos += delimiter.Length;
            while (!(pos + 1 < body.Length && body[pos] == '-' && body[pos + 1] == '-'))
            {
                int headersStart = IndexOf(body, Encoding.ASCII.GetBytes("\r\n"), pos) + 2;
                int headersEnd = IndexOf(body, headerEnd, headersStart - 2);
                if (headersStart < 2 || headersEnd < 0) throw Invalid("Malformed multipart part headers");
                int dataStart = headersEnd + 4;
                int dataEnd = IndexOf(body, nextDelimiter, dataStart);
                if (dataEnd < 0) throw Invalid("Unterminated multipart part");

                var part = new FormPart { Data = new byte[dataEnd - dataStart] };
                Buffer.BlockCopy(body, dataStart, part.Data, 0, part.Data.Length);
                string headers = headersEnd > headersStart ? Encoding.UTF8.GetString(body, headersStart, headersEnd - headersStart) : "";
                foreach (string line in headers.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int colon = line.IndexOf(':');
                    if (colon < 0) continue;
                    string name = line.Substring(0, colon).Trim(), value = line.Substring(colon + 1).Trim();
                    if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) part.ContentType = value;
                    if (!name.Equals("Content-Disposition", StringComparison.OrdinalIgnoreCase)) continue;
                    foreach (Match p in DispositionParam.Matches(value))
                    {
                        string v = p.Groups[2].Success ? p.Groups[2].Value : p.Groups[3].Value;
                        if (p.Groups[1].Value.Equals("name", StringComparison.OrdinalIgnoreCase)) part.Name = v;
                        else part.FileName = v;
                    }
                }
                parts.Add(part);
                pos = dataEnd + nextDelimiter.Length;
            }
            return parts;
        }

        private static int IndexOf(byte[] haystack, byte[] needle, int start)
        {
            for (int i = Math.Max(start, 0); i <= haystack.Length - needle.Length; i++)
            {
                int j = 0;
                while (j < needle.Length && haystack[i + j] == needle[j]) j++;
                if (j == needle.Length) return i;
            }
            return -1;
        }

        private static ServiceException Invalid(string message) => new ServiceException(400, "INVALID_MULTIPART", message);
    }
}
