/*
 * Re-sends unpaid invoices listed on the workbook's second sheet through a gateway client, and
 * adds new status rows to that sheet. The button handler walks down the status column from the row
 * in rowData until it meets an empty cell. For each UNPAID row that has a link, it calls the
 * gateway and recolours the status cell by the reply. createNewInvoiceStatusRow copies customer
 * fields from the first sheet into the row at NewStatusRow and then advances that counter, which
 * the handler also uses to scale its progress bar.
 */
using System;
using System.Windows.Forms;
using JalroZo;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.Office.Interop.Excel;
using System.Drawing;
using System.Configuration;

namespace JalroZo
{
    public partial class rbnMain
    {
        private void btnResend_Click(object sender, RibbonControlEventArgs e)
        {
            if (!isAuthenticated()) return;

            frmProgress progressForm = null;
            // Wraps Excel's main window handle so the progress form can be shown with Excel as its
            // owner; the handle is released before the handler finishes.
            NativeWindow wnd = new NativeWindow();
            wnd.AssignHandle(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);
            // Works on a local copy, so advancing through rows leaves the rowData field unchanged.
            int activeRow = rowData;
            DialogResult result = MessageBox.Show(
                "Do you want to re-send all the unpaid invoices in the sheet?",
                "Re-send All Unpaid Invoices", MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button1);
            if (result == DialogResult.No) { wnd.ReleaseHandle(); return; }

            // Sheet 2 holds the status rows; it is unprotected so cell fills can be changed.
            activeWorksheet = activeWorkbook.Sheets[2];
            SheetUnProtect(activeWorksheet);
            try
            {
                // When WorksheetInvoicesSent is false the handler returns here, skipping the
                // progress form and the status bar reset at the end.
                if (!WorksheetInvoicesSent) { wnd.ReleaseHandle(); return; }
                Globals.ThisAddIn.Application.StatusBar = "Re-sending Invoices...Please wait...";
                progressForm = new frmProgress();
                progressForm.StartPosition = FormStartPosition.CenterScreen;
                progressForm.Show(wnd);
                progressForm.FormBorderStyle = FormBorderStyle.None;
                progressForm.showProgress(10);

                int successfulResends = 0;

                Range cell = this.activeWorksheet.Cells[activeRow, colStatus] as Range;
                Globals.ThisAddIn.Application.ScreenUpdating = false;
                // The scan stops at the first empty status cell, so a blank row in that column
                // ends the run.
                while (cell.Value2 != null && cell.Value2 != "")
                {
                    Range InvoiceReference = this.activeWorksheet.Cells[activeRow, colLink] as Range;
                    Range InvoiceEmailID = this.activeWorksheet.Cells[activeRow, colEmail] as Range;
                    Range InvoiceMobileNo = this.activeWorksheet.Cells[activeRow, colMobile] as Range;
                    string invoiceMobileNo = Convert.ToString(InvoiceMobileNo.Value2) ?? "";
                    string invoiceReference = Convert.ToString(InvoiceReference.Value2) ?? "";
                    string invoiceEmailId = Convert.ToString(InvoiceEmailID.Value2) ?? "";

                    // Rows with any other status, or with no link, are skipped but still move the
                    // progress bar.
                    if (cell.Value2 == "UNPAID" && invoiceReference != "")
                    {
                        clsGateway g = new clsGateway(ConfigurationManager.AppSettings["gwurl"].ToString());
                        g.Enc_Key = ConfigurationManager.AppSettings["enc_key"].ToString();
                        // Lets the progress form repaint before the gateway call blocks the UI
                        // thread.
                        System.Windows.Forms.Application.DoEvents();
                        var resendResult = g.resendInvoice(invoiceReference, invoiceEmailId, invoiceMobileNo);

                        String resendInvoiceStatus = resendResult.result.status;
                        // Failed resends turn the cell red; successful ones get the same orange
                        // that createNewInvoiceStatusRow gives new UNPAID rows.
                        if (resendInvoiceStatus != "SUCCESS")
                            cell.Interior.Color = ColorTranslator.ToOle(Color.FromArgb(255, 0, 0));
                        else
                            cell.Interior.Color = ColorTranslator.ToOle(Color.FromArgb(253, 199, 91));
                        // Counts every attempted resend, failures included, so the final message
                        // reports attempts.
                        successfulResends++;
                    }
                    // Percentage of rows passed; for example, row 5 with NewStatusRow 11 gives 5 /
                    // 10 * 100 = 50.
                    progressForm.showProgress((float)activeRow / (NewStatusRow - 1) * 100);
                    System.Windows.Forms.Application.DoEvents();
                    activeRow++;
                    cell = this.activeWorksheet.Cells[activeRow, colStatus] as Range;
                }
                Globals.ThisAddIn.Application.ScreenUpdating = true;
                MessageBox.Show(successfulResends.ToString() + " Invoice(s) re-sent. Check status for each invoice.");
                progressForm.showProgress(100);
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
            // The form exists only if the try block got past its early return; the window handle
            // is released here on that path.
            if (progressForm != null)
            {
                progressForm.Dispose();
                wnd.ReleaseHandle();
            }
            // Reselects the status sheet and reprotects it only when the flag is set.
            this.activeWorksheet = activeWorkbook.Sheets[2];
            activeWorksheet.Activate();
            if (WorksheetInvoicesSent)
                SheetProtect(this.activeWorksheet);
            // Restores screen updating in case an exception skipped the reset inside the loop.
            Globals.ThisAddIn.Application.ScreenUpdating = true;
            Globals.ThisAddIn.Application.StatusBar = "Ready";
        }

        /// <summary>
        /// Copies name, email, mobile, description and total from sourceRow of sheet 1 into row
        /// NewStatusRow of sheet 2. It then writes the status and any non-empty invoice id, link
        /// and dates, and returns true.
        /// </summary>
        private bool createNewInvoiceStatusRow(int sourceRow, string status, string invoiceid, string invoicelink, string createdon, string expireson)
        {
            Workbook xlWorkbook = Globals.ThisAddIn.Application.ActiveWorkbook;
            Worksheet inputSheet = xlWorkbook.Sheets[1];
            Worksheet outputSheet = xlWorkbook.Sheets[2];
            Range source_cell1 = inputSheet.Cells[sourceRow, colName] as Range; // Customer Name
            Range source_cell2 = inputSheet.Cells[sourceRow, colEmail] as Range; // Email
            Range source_cell3 = inputSheet.Cells[sourceRow, colMobile] as Range; // Mobile No
            Range source_cell4 = inputSheet.Cells[sourceRow, colDesc] as Range; // Description
            Range source_cell5 = inputSheet.Cells[sourceRow, colTotal] as Range; // Total Amount
            outputSheet.Cells[NewStatusRow, colName] = source_cell1.Value2;//Customer Name
            outputSheet.Cells[NewStatusRow, colEmail] = source_cell2.Value2;//Email
            outputSheet.Cells[NewStatusRow, colMobile] = source_cell3.Value2;//Mobile No
            outputSheet.Cells[NewStatusRow, colDesc] = source_cell4.Value2;//Description
            outputSheet.Cells[NewStatusRow, colTotal] = source_cell5.Value2;//Total Amount
            outputSheet.Cells[NewStatusRow, colStatus] = status;//status
            Range destination_cell = outputSheet.Cells[NewStatusRow, colStatus] as Range;
            // Resets the fill index, so an UNPAID row is orange and any other status has no orange
            // fill.
            destination_cell.Interior.ColorIndex = 0;
            if (status == "UNPAID")
                destination_cell.Interior.Color = ColorTranslator.ToOle(Color.FromArgb(253, 199, 91));
            // Empty strings skip these writes and leave those cells as they were.
            if (invoiceid != "")
                outputSheet.Cells[NewStatusRow, colInvoiceID] = invoiceid;//invoice id
            if (invoicelink != "")
                outputSheet.Cells[NewStatusRow, colLink] = invoicelink;//inv link
            if (createdon != "")
                outputSheet.Cells[NewStatusRow, colCreatedOn] = createdon;//created on
            if (expireson != "")//expires on
                outputSheet.Cells[NewStatusRow, colExpiresOn] = expireson;//expires on

            // Moves to the next free row, so the next call appends below this one.
            NewStatusRow++;
            return true;
        }
    }
}
