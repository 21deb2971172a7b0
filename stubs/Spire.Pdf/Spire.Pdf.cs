// Stand-in for the Spire.PDF package: the members PdfReportHelper calls to stamp a footer on every
// page of a finished PDF. Drawing is recorded per page in Spire's coordinates (origin at the top
// left) and stamped over each page by iTextSharp.LGPLv2.Core when the document is saved.
using System.Drawing;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Spire.Pdf.AutomaticFields;
using Spire.Pdf.Graphics;

namespace Spire.Pdf
{
    public class PdfDocument : IDisposable
    {
        private PdfReader _reader;

        public List<PdfPageBase> Pages { get; } = new();

        public void LoadFromBytes(byte[] bytes)
        {
            _reader = new PdfReader(bytes);
            for (var i = 1; i <= _reader.NumberOfPages; i++)
            {
                var size = _reader.GetPageSize(i);
                Pages.Add(new PdfPageBase(new SizeF(size.Width, size.Height)));
            }
        }

        public void SaveToStream(Stream stream)
        {
            var stamper = new PdfStamper(_reader, stream);
            stamper.Writer.CloseStream = false;
            for (var i = 0; i < Pages.Count; i++)
            {
                var content = stamper.GetOverContent(i + 1);
                foreach (var draw in Pages[i].Canvas.Drawings)
                {
                    draw(content, i + 1, Pages.Count);
                }
            }

            stamper.Close();
        }

        public void Dispose() => _reader?.Close();
    }

    public class PdfPageBase
    {
        internal PdfPageBase(SizeF size)
        {
            Size = size;
            Canvas = new PdfCanvas(size.Height);
        }

        public SizeF Size { get; }

        public PdfCanvas Canvas { get; }
    }
}

namespace Spire.Pdf.Graphics
{
    public class PdfCanvas
    {
        internal PdfCanvas(float height) => Height = height;

        internal float Height { get; }

        /// <summary>
        /// What is drawn on the page, replayed with the page number and the page count.
        /// </summary>
        internal List<Action<PdfContentByte, int, int>> Drawings { get; } = new();

        public void DrawLine(PdfPen pen, float x1, float y1, float x2, float y2) => Drawings.Add((content, _, _) =>
        {
            content.SetColorStroke(pen.Brush.Color);
            content.SetLineWidth(pen.Width);
            content.MoveTo(x1, Height - y1);
            content.LineTo(x2, Height - y2);
            content.Stroke();
        });
    }

    public class PdfBrush
    {
        internal PdfBrush(BaseColor color) => Color = color;

        internal BaseColor Color { get; }
    }

    public static class PdfBrushes
    {
        public static PdfBrush Black { get; } = new(new BaseColor(0, 0, 0));

        public static PdfBrush Gray { get; } = new(new BaseColor(128, 128, 128));
    }

    public class PdfPen
    {
        public PdfPen(PdfBrush brush, float width)
        {
            Brush = brush;
            Width = width;
        }

        internal PdfBrush Brush { get; }

        internal float Width { get; }
    }

    public enum PdfFontFamily
    {
        Helvetica,
        TimesRoman
    }

    public enum PdfFontStyle
    {
        Regular
    }

    public enum PdfTextAlignment
    {
        Left,
        Right
    }

    public enum PdfVerticalAlignment
    {
        Top
    }

    public class PdfStringFormat
    {
        /// <summary>
        /// The vertical alignment argument is ignored in this stub, so text is always placed from
        /// the top of its bounds; Spire.PDF applies the given line alignment.
        /// </summary>
        public PdfStringFormat(PdfTextAlignment alignment, PdfVerticalAlignment lineAlignment) => Alignment = alignment;

        internal PdfTextAlignment Alignment { get; }
    }

    /// <summary>
    /// A standard PDF font named by its family; the second constructor gives it another size.
    /// </summary>
    public class PdfTrueTypeFont
    {
        public PdfTrueTypeFont(string fontName, float size, PdfFontStyle style, bool isEmbedded, bool isUnicode)
        {
            // In this stub any font name other than TimesRoman gives Helvetica, and the style,
            // embedding and Unicode arguments are ignored; Spire.PDF applies them.
            Font = BaseFont.CreateFont(fontName == nameof(PdfFontFamily.TimesRoman) ? BaseFont.TIMES_ROMAN : BaseFont.HELVETICA,
                BaseFont.WINANSI, false);
            Size = size;
        }

        public PdfTrueTypeFont(PdfTrueTypeFont font, float size)
        {
            Font = font.Font;
            Size = size;
        }

        internal BaseFont Font { get; }

        internal float Size { get; }

        public SizeF MeasureString(string text) => new(Font.GetWidthPoint(text, Size), Size * 1.2f);
    }
}

namespace Spire.Pdf.AutomaticFields
{
    public abstract class PdfAutomaticField
    {
        internal abstract int Value(int pageNumber, int pageCount);
    }

    public class PdfPageNumberField : PdfAutomaticField
    {
        internal override int Value(int pageNumber, int pageCount) => pageNumber;
    }

    public class PdfPageCountField : PdfAutomaticField
    {
        internal override int Value(int pageNumber, int pageCount) => pageCount;
    }

    /// <summary>
    /// Text whose {0}, {1}, ... placeholders take the values of its automatic fields on each page.
    /// </summary>
    public class PdfCompositeField
    {
        private readonly PdfTrueTypeFont _font;
        private readonly PdfBrush _brush;
        private readonly PdfAutomaticField[] _fields;

        public PdfCompositeField(PdfTrueTypeFont font, PdfBrush brush, string text)
            : this(font, brush, text, Array.Empty<PdfAutomaticField>())
        {
        }

        public PdfCompositeField(PdfTrueTypeFont font, PdfBrush brush, string text, PdfAutomaticField[] automaticFields)
        {
            _font = font;
            _brush = brush;
            Text = text;
            _fields = automaticFields;
        }

        public string Text { get; }

        public PdfStringFormat StringFormat { get; set; }

        public RectangleF Bounds { get; set; }

        public void Draw(PdfCanvas canvas)
        {
            var bounds = Bounds;
            var alignment = StringFormat?.Alignment ?? PdfTextAlignment.Left;
            canvas.Drawings.Add((content, pageNumber, pageCount) =>
            {
                var text = string.Format(Text, _fields.Select(f => (object)f.Value(pageNumber, pageCount)).ToArray());
                var (align, x) = alignment == PdfTextAlignment.Right
                    ? (Element.ALIGN_RIGHT, bounds.Right)
                    : (Element.ALIGN_LEFT, bounds.X);
                content.BeginText();
                content.SetFontAndSize(_font.Font, _font.Size);
                content.SetColorFill(_brush.Color);
                content.ShowTextAligned(align, text, x, canvas.Height - bounds.Y - _font.Size, 0);
                content.EndText();
            });
        }
    }
}
