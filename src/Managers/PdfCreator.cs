/*
 * Builds an audit report as a PDF byte array with iTextSharp, writing into an in-memory stream in
 * a fixed top-to-bottom order: a title and logo row, a thick rule, a centred subtitle, a thin
 * rule, the user and customer blocks side by side, a tested-by row, a measuring-data table of file
 * nodes and an optional comments block. The user, customer, measuring-data and comments sections
 * are left out when their inputs are null or empty. Static fonts and colours shared by all calls
 * style the sections, and the embedded logo is read into memory through ReadFully. Any exception
 * is reported to App Center Crashes and then rethrown to the caller.
 */
using MasterLink.ApplicationResources;
using MasterLink.Entities.Models;
using MasterLink.Interfaces;
using Microsoft.AppCenter.Crashes;
using Spire.Pdf;
using Spire.Pdf.AutomaticFields;
using Spire.Pdf.Graphics;
using System.Reflection;
using IText = iTextSharp.text;

namespace MasterLink.Managers;

/// <summary>
/// Keeps no per-call state; the only things shared between calls are the static font and colour
/// objects below.
/// </summary>
public class PdfCreator : IPDFCreator
{
    #region PDF Font

    /// <summary>
    /// iText's default font, used for the label and value text in the section tables.
    /// </summary>
    private static IText.Font helvetica = new IText.Font();

    private static IText.Font helvetica14 = new IText.Font(
        IText.Font.HELVETICA,
        14);

    /// <summary>
    /// White bold 11 pt text, used only on the black header cells that open each section table.
    /// </summary>
    private static IText.Font helveticaWhite = new IText.Font(
        IText.Font.HELVETICA,
        11,
        IText.Font.BOLD,
        new IText.BaseColor(255, 255, 255));

    private static IText.Font helveticaBold = new IText.Font(
        IText.Font.HELVETICA,
        11,
        IText.Font.BOLD);

    private static IText.Font helveticaBigBold = new IText.Font(
        IText.Font.HELVETICA,
        18,
        IText.Font.BOLD);

    private static IText.BaseColor blackColor = new IText.BaseColor(0, 0, 0);
    /// <summary>
    /// Light grey background for the label cells in the tested-by row, so labels stand apart from
    /// their values.
    /// </summary>
    private static IText.BaseColor grayColor = new IText.BaseColor(220, 220, 220);

    #endregion

    #region PDF Tables

    /// <summary>
    /// Create pdf file of audit report
    /// </summary>
    /// <param name="nodes">list of testprogram inforamtion</param>
    /// <param name="user">user information</param>
    /// <param name="customer">customer inforamtion</param>
    /// <param name="comment">user inputed comments while drawing</param>
    /// <param name="version">app version</param>
    /// <returns>PDF file byte array</returns>
    /// <exception cref="Exception">throw exception on error</exception>
    public byte[] CreatePdfReport(List<RootNodeListItem> nodes, User user, Customer customer, string comment, Version version)
    {
        // Captured once per report as two-digit day, two-digit month and four-digit year separated
        // by dots, from the local clock, and printed as the test date.
        string date = DateTime.Now.ToString("dd.MM.yyyy");
        // The whole build, including loading the logo resource, sits inside this try so that any
        // failure is reported before it reaches the caller.
        try
        {
            // Created with iText's default page size and margins, since no page settings are
            // passed in.
            IText.Document document = new IText.Document();

            //MemoryStream that will contain the contents of pdf file
            using (MemoryStream output = new MemoryStream())
            {

                // Initialise pdf writer stream
                using (iTextSharp.text.pdf.PdfWriter writer = iTextSharp.text.pdf.PdfWriter.GetInstance(document, output))
                {
                    // Open pdf for writing
                    document.Open();

                    // Main Table
                    iTextSharp.text.pdf.PdfPTable mainTable = new iTextSharp.text.pdf.PdfPTable(5);
                    // 100 makes the table span the full width between the page margins.
                    mainTable.WidthPercentage = 100;
                    // This only affects cells added from plain phrases or images; explicitly built
                    // PdfPCell objects ignore DefaultCell, which is why the title and logo cells
                    // set their own borders.
                    mainTable.DefaultCell.Border = 0;

                    // Title and Logo Table

                    iTextSharp.text.pdf.PdfPCell titleCell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(PDFResources.Title, helveticaBigBold));
                    titleCell.BackgroundColor = IText.BaseColor.White;
                    // The title spans 3 of the 5 columns and the logo takes the other 2, so
                    // together they fill exactly one row.
                    titleCell.Colspan = 3;
                    // 0 is iText's left alignment.
                    titleCell.HorizontalAlignment = 0;
                    titleCell.UseVariableBorders = true;
                    // The border is hidden by painting it white on a white background rather than
                    // by removing it.
                    titleCell.BorderColor = IText.BaseColor.White;
                    mainTable.AddCell(titleCell);

                    // Create resource byte array
                    string resourceName = "MasterLink.Resources.Images.logo.png";
                    using Stream resourceStream = typeof(PdfCreator).GetTypeInfo().Assembly.GetManifestResourceStream(resourceName);
                    // Copies the manifest resource into a byte array so the image is built from
                    // its own memory stream; the resource name must match the embedded file's full
                    // name, namespace and folder path included.
                    byte[] resourceBytes = ReadFully(resourceStream);
                    using (Stream ms = new MemoryStream(resourceBytes, 0, resourceBytes.Length, true, true))
                    {
                        var image = iTextSharp.text.Image.GetInstance(ms);
                        image.SpacingAfter = 30f;
                        // Scales the logo to fit within 200 by 180 points while keeping its aspect
                        // ratio.
                        image.ScaleToFit(200f, 180f);
                        image.Alignment = IText.Image.ALIGN_CENTER;
                        iTextSharp.text.pdf.PdfPCell logoCell = new iTextSharp.text.pdf.PdfPCell(image);
                        logoCell.BackgroundColor = IText.BaseColor.White;
                        logoCell.Colspan = 2;
                        logoCell.UseVariableBorders = true;
                        logoCell.BorderColor = IText.BaseColor.White;
                        // 2 is iText's right alignment, which pushes the logo to the right edge of
                        // its two columns.
                        logoCell.HorizontalAlignment = 2;
                        mainTable.AddCell(logoCell);
                    }

                    // Add table to pdf document
                    mainTable.SpacingAfter = 15f;
                    // The title row is added first so that the rules and subtitle that follow
                    // render below it.
                    document.Add(mainTable);

                    // Add a line

                    IText.Chunk thickLine = new IText.Chunk(new IText.pdf.draw.LineSeparator(3f, 100f, blackColor, IText.Element.ALIGN_LEFT, 0f));
                    document.Add(thickLine);

                    // Add heading

                    var paragraph = new iTextSharp.text.Paragraph(PDFResources.Subtitle, helvetica14);
                    paragraph.Alignment = IText.Element.ALIGN_CENTER;
                    // The negative spacing pulls the thin rule that follows up toward the
                    // subtitle.
                    paragraph.SpacingAfter = -10f;
                    document.Add(paragraph);

                    // Add line

                    IText.Chunk thinLine = new IText.Chunk(new IText.pdf.draw.LineSeparator(1f, 100f, blackColor, IText.Element.ALIGN_LEFT, 0f));
                    document.Add(thinLine);

                    // Main Table: User, Customer and Additional Info

                    iTextSharp.text.pdf.PdfPTable userCustomerTable = new iTextSharp.text.pdf.PdfPTable(2);
                    // Two columns: one holds the nested user block and the other holds the
                    // customer block.
                    userCustomerTable.WidthPercentage = 100;
                    userCustomerTable.DefaultCell.Border = 0;

                    // User info

                    if (user is not null)
                    {
                        // Each row has a label in the first column and a value spanning the other
                        // two, except the zip code and place row, which uses one column for each.
                        iTextSharp.text.pdf.PdfPTable userInfo = new iTextSharp.text.pdf.PdfPTable(3);
                        userInfo.WidthPercentage = 40;

                        iTextSharp.text.pdf.PdfPCell headerCel = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(PDFResources.Prepared_By, helveticaWhite));
                        headerCel.BackgroundColor = blackColor;
                        headerCel.Colspan = 3;
                        // 1 is iText's centred alignment.
                        headerCel.HorizontalAlignment = 1;
                        userInfo.AddCell(headerCel);

                        userInfo.AddCell(new iTextSharp.text.Phrase(PDFResources.CompanyName, helvetica));
                        userInfo.AddCell(new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(user.Company, helvetica)) { Colspan = 2 });

                        userInfo.AddCell(new iTextSharp.text.Phrase(PDFResources.ContactPerson, helvetica));
                        userInfo.AddCell(new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(user.ContactPerson, helvetica)) { Colspan = 2 });

                        userInfo.AddCell(new iTextSharp.text.Phrase(PDFResources.Address, helvetica));
                        userInfo.AddCell(new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(user.Address, helvetica)) { Colspan = 2 });

                        userInfo.AddCell(new iTextSharp.text.Phrase(PDFResources.ZipcodePlace, helvetica));
                        // Zip code and place take one column each, so together with the label they
                        // fill the three-column row.
                        userInfo.AddCell(new iTextSharp.text.Phrase(user.ZipCode, helvetica));
                        userInfo.AddCell(new iTextSharp.text.Phrase(user.Place, helvetica));

                        userInfo.AddCell(new iTextSharp.text.Phrase(PDFResources.Phone, helvetica));
                        userInfo.AddCell(new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(user.Phone, helvetica)) { Colspan = 2 });

                        userInfo.AddCell(new iTextSharp.text.Phrase(PDFResources.Email, helvetica));
                        userInfo.AddCell(new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(user.Email, helvetica)) { Colspan = 2 });

                        // Add to table to main table

                        userInfo.SpacingAfter = 10f;
                        userInfo.SpacingBefore = 10f;
                        // The user and customer tables share one two-column row. If only one of
                        // them is present, the row is completed before the table is added, since
                        // iTextSharp leaves out incomplete rows when it renders.
                        userCustomerTable.AddCell(userInfo);
                    }

                    // Customer Info

                    if (customer != null)
                    {
                        iTextSharp.text.pdf.PdfPTable customerInfo = new iTextSharp.text.pdf.PdfPTable(3);
                        customerInfo.WidthPercentage = 70;

                        iTextSharp.text.pdf.PdfPCell headerCel = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(PDFResources.CustomerClient, helveticaWhite));
                        headerCel.BackgroundColor = blackColor;
                        headerCel.Colspan = 3;
                        headerCel.HorizontalAlignment = 1;
                        customerInfo.AddCell(headerCel);

                        customerInfo.AddCell(new iTextSharp.text.Phrase(PDFResources.CompanyName, helvetica));
                        customerInfo.AddCell(new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(customer.Company, helvetica)) { Colspan = 2 });

                        customerInfo.AddCell(new iTextSharp.text.Phrase(PDFResources.ContactPerson, helvetica));
                        customerInfo.AddCell(new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(customer.ContactPerson, helvetica)) { Colspan = 2 });

                        customerInfo.AddCell(new iTextSharp.text.Phrase(PDFResources.Address, helvetica));
                        customerInfo.AddCell(new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(customer.Address, helvetica)) { Colspan = 2 });

                        customerInfo.AddCell(new iTextSharp.text.Phrase(PDFResources.ZipcodePlace, helvetica));
                        customerInfo.AddCell(new iTextSharp.text.Phrase(customer.ZipCode, helvetica));
                        customerInfo.AddCell(new iTextSharp.text.Phrase(customer.Place, helvetica));

                        customerInfo.AddCell(new iTextSharp.text.Phrase(PDFResources.Phone, helvetica));
                        customerInfo.AddCell(new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(customer.Phone, helvetica)) { Colspan = 2 });

                        customerInfo.AddCell(new iTextSharp.text.Phrase(PDFResources.Email, helvetica));
                        customerInfo.AddCell(new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(customer.Email, helvetica)) { Colspan = 2 });

                        // Add to table to main table

                        customerInfo.SpacingAfter = 10f;
                        customerInfo.SpacingBefore = 10f;
                        userCustomerTable.AddCell(customerInfo);
                    }

                    // Add table to pdf document
                    userCustomerTable.CompleteRow();
                    document.Add(userCustomerTable);

                    // Test data table

                    if (user is not null)
                    {
                        // Six columns hold three label-and-value pairs (test person, test date and
                        // signature) in a single row, under a header that spans all six.
                        iTextSharp.text.pdf.PdfPTable testDataTable = new iTextSharp.text.pdf.PdfPTable(6);
                        testDataTable.WidthPercentage = 100;

                        iTextSharp.text.pdf.PdfPCell headerCel = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(PDFResources.Tested_By, helveticaWhite));
                        headerCel.BackgroundColor = blackColor;
                        headerCel.Colspan = 6;
                        headerCel.HorizontalAlignment = 1;
                        testDataTable.AddCell(headerCel);

                        testDataTable.AddCell(new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(PDFResources.TestPersonWithDots, helvetica)) { BackgroundColor = grayColor });
                        testDataTable.AddCell(new iTextSharp.text.Phrase(user.TestPerson, helvetica));
                        testDataTable.AddCell(new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(PDFResources.TestDateWithDots, helvetica)) { BackgroundColor = grayColor });
                        testDataTable.AddCell(new iTextSharp.text.Phrase(date, helvetica));
                        testDataTable.AddCell(new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(PDFResources.SignatureWithDots, helvetica)) { BackgroundColor = grayColor });
                        // The signature value is an empty cell, so the box is printed blank.
                        testDataTable.AddCell(new iTextSharp.text.Phrase("", helvetica));

                        // Add to table to main table

                        testDataTable.SpacingAfter = 10f;
                        testDataTable.SpacingBefore = 10f;

                        // Added straight to the document rather than to the side-by-side table, so
                        // it spans the full width below both blocks.
                        document.Add(testDataTable);
                    }

                    // Measuring Data table

                    if (nodes is not null && nodes.Count > 0)
                    {
                        // Three columns: path and file name, function, and measuring results.
                        iTextSharp.text.pdf.PdfPTable dataTable = new iTextSharp.text.pdf.PdfPTable(3);
                        dataTable.WidthPercentage = 100;

                        iTextSharp.text.pdf.PdfPCell headerCel = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(PDFResources.MesuringData, helveticaWhite));
                        headerCel.BackgroundColor = blackColor;
                        headerCel.Colspan = 3;
                        headerCel.HorizontalAlignment = 1;
                        dataTable.AddCell(headerCel);

                        // These column headings pass no font, so they use iText's default rather
                        // than the helvetica field.
                        dataTable.AddCell(new IText.Phrase(PDFResources.FileName));
                        dataTable.AddCell(new IText.Phrase(PDFResources.Function));
                        dataTable.AddCell(new IText.Phrase(PDFResources.MeasuringResults));

                        // Folder nodes are skipped; if every node is a folder, the table shows
                        // only its header and the column headings.
                        IEnumerable<RootNodeListItem> fileNodes = from i in nodes
                                                                 where i.IsFolder == false
                                                                 select i;

                        foreach (var node in fileNodes)
                        {
                            var fileName = node.Name;
                            var path = node.Path;

                            // Path and name share one cell on two lines, and trailing underscores
                            // are trimmed from the name, so a name of run__ prints as run.
                            dataTable.AddCell(new IText.Phrase(path + "\n" + fileName.TrimEnd('_'), helvetica));

                            // Details are split on CRLF, and lines starting with the file name or
                            // function prefixes are dropped because those values have their own
                            // columns; for example, three lines Filename : a, Function : b and
                            // Value 3 leave only Value 3.
                            var detailList = from x in node.FileDetails.Split(new[] { "\r\n" }, StringSplitOptions.None).ToList()
                                             where !x.StartsWith("Filename :") && !x.StartsWith("Function :")
                                             select x;
                            // The remaining lines are joined with a single newline so they stack
                            // inside one cell.
                            var details = String.Join('\n', detailList);
                            // A missing function name prints as a dash.
                            dataTable.AddCell(new IText.Phrase(node.FunctionName ?? "-", helvetica));
                            // If nothing is left after filtering, or only whitespace, the
                            // localized not-available text is shown instead.
                            dataTable.AddCell(new IText.Phrase(String.IsNullOrWhiteSpace(details) ? AppResources.NA : details, helvetica));
                        }

                        // Add to table to main table
                        dataTable.SpacingAfter = 10f;
                        dataTable.SpacingBefore = 20f;
                        document.Add(dataTable);
                    }

                    // Comment Data table

                    if (!string.IsNullOrWhiteSpace(comment))
                    {
                        // A single-column table holding a header followed by the comment text; it
                        // is built only when the comment has visible characters.
                        iTextSharp.text.pdf.PdfPTable commentTable = new iTextSharp.text.pdf.PdfPTable(1);
                        commentTable.WidthPercentage = 100;

                        var headerCell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(PDFResources.CommentsTitle, helveticaWhite));
                        headerCell.BackgroundColor = blackColor;
                        headerCell.HorizontalAlignment = 1;
                        commentTable.AddCell(headerCell);
                        commentTable.AddCell(new iTextSharp.text.Phrase(comment, helvetica));

                        document.Add(commentTable);
                    }

                    // close the document writer
                    document.Close();

                    // document.Close above writes the rest of the PDF structure into output, so
                    // the bytes are read only after both closes to get a complete file;
                    // MemoryStream.ToArray still returns the contents after the stream has been
                    // closed.
                    writer.Close();

                    // return the pdf file in byte array
                    return output.ToArray();
                }
            }
        }
        catch (Exception ex)
        {
            // The error is sent to App Center Crashes, and the bare throw passes the original
            // exception and stack trace on to the caller.
            Crashes.TrackError(ex);
            throw;
        }
    }

    /// <summary>
    /// Copies whatever remains of the input stream, from its current position to the end, into a
    /// new byte array; the input is not disposed here, so the caller keeps ownership of it.
    /// </summary>
    public static byte[] ReadFully(Stream input)
    {
        using MemoryStream ms = new MemoryStream();
        input.CopyTo(ms);
        return ms.ToArray();
    }
}

#endregion
