/*
 * Lays out the invoice sheets on activeWorksheet. Both templates go through renderHeader, which
 * writes the titles into row 4 from column A, styles that row, draws borders down to row 303 and
 * places the logo at the top left. The status template also adds the legend picture to the right
 * of the logo. Each picture comes from a temporary file that is removed once AddPicture has run.
 */
using System.Drawing;
using Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;

namespace JalroZo
{
    public partial class rbnMain
    {
        /// <summary>
        /// Entry sheet: the logo and the header row 4 over the columns btnSend_Click reads.
        /// </summary>
        public void renderNewInvoiceTemplate()
        {
            renderHeader(new string[] { "Customer Name", "Email", "Mobile No", "Description", "Total Amount", "Expiry Date (DD-MM-YYYY)" });
        }

        /// <summary>
        /// Status sheet: the same five columns, then what the gateway returns, and the colour legend.
        /// </summary>
        public void renderStatusTemplate()
        {
            renderHeader(new string[] { "Customer Name", "Email", "Mobile No", "Description", "Total Amount", "Status", "Payment Link", "Invoice ID", "Created On", "Expires On" });
            string legend = getStatusLegend();
            activeWorksheet.Shapes.AddPicture(legend, Office.MsoTriState.msoFalse, Office.MsoTriState.msoCTrue, 400, 5, 300, 40);
            removeTempLogoFile(legend);
        }

        private void renderHeader(string[] headers)
        {
            // Makes a single-letter column from the count: 6 headers give F and 10 give J, which
            // holds only up to 26 headers.
            string lastCol = ((char)('A' + headers.Length - 1)).ToString();
            for (int col = 1; col <= headers.Length; col++)
                activeWorksheet.Cells[4, col] = headers[col - 1];
            Range header = activeWorksheet.Range["A4", lastCol + "4"];
            header.Interior.Color = ColorTranslator.ToOle(Color.FromArgb(141, 180, 247));
            header.Font.Name = "Calibri";
            header.Font.Size = 11;
            header.Font.Bold = true;
            header.HorizontalAlignment = XlHAlign.xlHAlignCenter;
            header.ColumnWidth = 22;
            // The grid covers the header row and the 299 rows below it.
            activeWorksheet.Range["A4", lastCol + "303"].Borders.LineStyle = XlLineStyle.xlContinuous;
            string logo = getTempLogoFile();
            activeWorksheet.Shapes.AddPicture(logo, Office.MsoTriState.msoFalse, Office.MsoTriState.msoCTrue, 5, 5, 120, 40);
            removeTempLogoFile(logo);
        }
    }
}
