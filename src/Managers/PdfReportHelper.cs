using MasterLink.ApplicationResources;
using Spire.Pdf;
using Spire.Pdf.AutomaticFields;
using Spire.Pdf.Graphics;
using System.Drawing;

namespace MasterLink.Managers
{
    public class PdfReportHelper
    {
        /// <summary>
        /// Draws a line, a version text on the left and a "page X of Y" text on the right onto
        /// every page. It takes its positions from the first page's size, so every page is assumed
        /// to share that size. A document with no pages fails here.
        /// </summary>
        public static void AddFooterToDocument(byte[] bytes, MemoryStream output, string appVersion)
        {
            /*pdf creator*/
            using PdfDocument pdf = new PdfDocument();
            /*load the byte as pdf*/
            pdf.LoadFromBytes(bytes);

            /*get page size*/
            var size = pdf.Pages[0].Size;

            /*left margin*/
            float initialLeft = 20;

            /*line: position from top*/
            float top = size.Height - 32;

            /*loop pages*/
            for (int i = 0; i < pdf.Pages.Count; i++)
            {
                #region draw horizontal line

                PdfPen pen = new PdfPen(PdfBrushes.Gray, 0.5f);
                //start x, start y, end x, end y
                pdf.Pages[i].Canvas.DrawLine(pen,
                    initialLeft,
                    top,
                    size.Width - initialLeft,
                    top);

                #endregion

                #region footer left text

                /*page number field*/
                PdfPageNumberField number = new PdfPageNumberField();
                /*page count field*/
                PdfPageCountField count = new PdfPageCountField();

                /*setting font*/
                PdfTrueTypeFont font = new PdfTrueTypeFont(new PdfTrueTypeFont(PdfFontFamily.TimesRoman.ToString(), 11, PdfFontStyle.Regular, false, true), 11);

                // FooterDescription gets the app version as its placeholder. When the version is
                // null or empty, the not-available text is used instead.
                string footerText = string.Format(PDFResources.FooterDescription, string.IsNullOrEmpty(appVersion) ? PDFResources.NA : appVersion);

                /*composite field: it's have text with multi field*/
                PdfCompositeField versionField = new PdfCompositeField(font, PdfBrushes.Black, footerText);

                versionField.StringFormat = new Spire.Pdf.Graphics.PdfStringFormat(PdfTextAlignment.Left, PdfVerticalAlignment.Top);

                /*add bounds to field*/
                var leftTextSize = font.MeasureString(versionField.Text);
                // Spire measures from the top-left corner, so top + 2 puts the text just under the
                // line, 32 points above the bottom edge.
                versionField.Bounds = new RectangleF(initialLeft, top + 2, leftTextSize.Width + 50, leftTextSize.Height + 50);


                /*draw the text*/
                versionField.Draw(pdf.Pages[i].Canvas);

                #endregion

                #region footer right text

                /*composite field: it's have text with multi field*/
                PdfCompositeField pageNumberField = new PdfCompositeField(font, PdfBrushes.Black, PDFResources.FooterPageOf, new PdfAutomaticField[] { number, count });
                pageNumberField.StringFormat = new Spire.Pdf.Graphics.PdfStringFormat(PdfTextAlignment.Right, PdfVerticalAlignment.Top);
                /*text size measure*/
                var rightTextSize = font.MeasureString(pageNumberField.Text);

                /*set bound*/
                pageNumberField.Bounds = new RectangleF(size.Width - 60 - initialLeft, top + 2, rightTextSize.Width, rightTextSize.Height);

                /*draw the text*/
                pageNumberField.Draw(pdf.Pages[i].Canvas);

                #endregion
            }
            /*pdf to memory stream*/
            pdf.SaveToStream(output);
        }
    }
}
