// Stand-in for the KYC backend: renders a document template as a real PDF (PdfPig, standard fonts),
// as the backend's document generator would for the preview and the signed copy.
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace KycServer
{
    /// <summary>
    /// Title, wrapped lines and a footer on as many A4 pages as they need.
    /// </summary>
    internal static class PdfRenderer
    {
        private const double Left = 50;
        private const double Top = 790;
        private const double Bottom = 60;
        private const double LineHeight = 16;
        private const int WrapAt = 90;

        public static byte[] Render(string title, IEnumerable<string> lines, string footer)
        {
            var builder = new PdfDocumentBuilder();
            var regular = builder.AddStandard14Font(Standard14Font.Helvetica);
            var bold = builder.AddStandard14Font(Standard14Font.HelveticaBold);
            var page = builder.AddPage(PageSize.A4);
            var y = Top;

            void Write(string text, PdfDocumentBuilder.AddedFont font, double size)
            {
                if (y < Bottom)
                {
                    page = builder.AddPage(PageSize.A4);
                    y = Top;
                }

                if (text.Length > 0)
                {
                    page.AddText(text, size, new PdfPoint(Left, y), font);
                }

                y -= LineHeight * size / 11;
            }

            Write(Printable(title), bold, 16);
            y -= LineHeight;
            foreach (var line in lines)
            {
                foreach (var part in Wrap(Printable(line)))
                {
                    Write(part, regular, 11);
                }
            }

            y -= LineHeight;
            Write(Printable(footer), regular, 9);
            return builder.Build();
        }

        /// <summary>
        /// Only characters the standard fonts' encoding holds; others become '?'.
        /// </summary>
        private static string Printable(string text)
        {
            return string.Concat((text ?? string.Empty).Select(x => (x >= 32 && x <= 126) || (x >= 160 && x <= 255) ? x : '?'));
        }

        /// <summary>
        /// Splits at spaces into pieces of at most WrapAt characters; an empty line stays one
        /// (blank) line.
        /// </summary>
        private static IEnumerable<string> Wrap(string text)
        {
            var line = string.Empty;
            foreach (var word in text.Split(' '))
            {
                if (line.Length > 0 && line.Length + word.Length + 1 > WrapAt)
                {
                    yield return line;
                    line = word;
                }
                else
                {
                    line = line.Length == 0 ? word : line + " " + word;
                }
            }

            yield return line;
        }
    }
}
