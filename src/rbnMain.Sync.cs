/*
 * Checks the payment status of unpaid invoices listed on the workbook's second worksheet against a
 * remote gateway and writes the results back into that sheet. The handler asks frmSync for a date
 * range, then reuses the same form as a progress display. A first pass over the rows from rowData
 * builds a comma list of UNPAID invoice IDs. After one gateway call, a second pass over the same
 * rows writes dates and new statuses for the invoices that match. The ribbon fields
 * activeWorkbook, activeWorksheet, rowData, the column indices and NewStatusRow are shared with
 * the rest of the partial class.
 */
namespace JalroZo
{
    using System;
    using System.Configuration;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Forms;
    using Microsoft.Office.Tools.Ribbon;

    public partial class rbnMain : RibbonBase
    {
        /// <summary>
        /// Button sync click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSync_Click(object sender, RibbonControlEventArgs e)
        {
            // An unauthenticated click does nothing, because all the work is in the else branch.
            if (!isAuthenticated())
            {
            }
            else
            {
                // This return comes before the sheet is unprotected, so there is no protection
                // state to restore.
                if (!WorksheetInvoicesSent)
                {
                    return;
                }

                // row is a cursor that starts at the first data row, and each pass moves it down
                // until its stop condition holds.
                int row = rowData;

                // Sheets is a 1-based COM collection, so index 2 is the second sheet. It must be
                // unprotected before any cell is written, and every exit path below after this
                // point re-protects it.
                this.activeWorksheet = this.activeWorkbook.Sheets[2];
                this.SheetUnProtect(this.activeWorksheet);

                DateTime dtFrom = DateTime.Now;
                DateTime dtTo = DateTime.Now;
                double fromOADate;
                // createDate is reassigned only when a created-on cell has a value, so an empty
                // cell keeps the previous row's date.
                DateTime createDate = DateTime.Now;

                frmSync syncForm = null;

                // Wrapping Excel's main window handle lets the form be owned by Excel.
                // ReleaseHandle is called on each exit path that follows.
                System.Windows.Forms.NativeWindow win = new System.Windows.Forms.NativeWindow();
                win.AssignHandle(Process.GetCurrentProcess().MainWindowHandle);

                int invoiceCount = 0;

                try
                {
                    Globals.ThisAddIn.Application.StatusBar = "Syncing Invoices...";

                    syncForm = new frmSync();
                    // ShowDialog blocks until the user closes the form. Its dtFrom, dtTo and
                    // initProcess values are read afterwards.
                    syncForm.ShowDialog(win);

                    dtFrom = syncForm.dtFrom;
                    dtTo = syncForm.dtTo;

                    // A cancelled or closed dialog ends the sync here after the form is disposed,
                    // the handle is released and the sheet is re-protected.
                    if (syncForm.IsDisposed || syncForm.initProcess == false)
                    {
                        Globals.ThisAddIn.Application.StatusBar = "Ready";

                        syncForm.Dispose();
                        win.ReleaseHandle();
                        this.SheetProtect(this.activeWorksheet);
                        return;
                    }

                    // The same form is shown again without blocking, and showProgress calls below
                    // update it while the loops run.
                    syncForm.Show(win);
                    syncForm.StartPosition = FormStartPosition.CenterScreen;
                    syncForm.FormBorderStyle = FormBorderStyle.None;
                    syncForm.hideSync();

                    Microsoft.Office.Interop.Excel.Range statusRange = this.activeWorksheet.Cells[row, colStatus] as Microsoft.Office.Interop.Excel.Range;
                    Microsoft.Office.Interop.Excel.Range createDateRange = this.activeWorksheet.Cells[row, colCreatedOn] as Microsoft.Office.Interop.Excel.Range;

                    // Value2 of a date cell is an OLE Automation serial number. FromOADate
                    // converts it, and the short-date round trip drops the time, so 45000.75 loses
                    // its 18:00. The date can then be compared with the inclusive range
                    // dtFrom.Date to dtTo.Date.
                    if (Convert.ToString(createDateRange.Value2) != null)
                    {
                        fromOADate = double.Parse(Convert.ToString(createDateRange.Value2));
                        createDate = DateTime.Parse(DateTime.FromOADate(fromOADate).ToShortDateString() + " 12:00:00 AM");
                    }

                    invoiceCount = 0;
                    string invoiceList = string.Empty;

                    // The scan stops at the first empty status or at the first row dated outside
                    // the range, so only one unbroken run of rows from rowData is read.
                    while (statusRange.Value2 != null && statusRange.Value2 != "" && (createDate >= dtFrom.Date && createDate <= dtTo.Date))
                    {
                        if (statusRange.Value2 == "UNPAID")
                        {
                            Microsoft.Office.Interop.Excel.Range invoiceRange = this.activeWorksheet.Cells[row, colInvoiceID] as Microsoft.Office.Interop.Excel.Range;
                            // The list keeps a trailing comma, for example "A1,B2,".
                            invoiceList += invoiceRange.Value2 + ",";
                            invoiceCount++;
                        }

                        row++;
                        statusRange = this.activeWorksheet.Cells[row, colStatus] as Microsoft.Office.Interop.Excel.Range;
                        createDateRange = this.activeWorksheet.Cells[row, colCreatedOn] as Microsoft.Office.Interop.Excel.Range;

                        if (Convert.ToString(createDateRange.Value2) != null)
                        {
                            fromOADate = double.Parse(Convert.ToString(createDateRange.Value2));
                            createDate = DateTime.Parse(DateTime.FromOADate(fromOADate).ToShortDateString() + " 12:00:00 AM");
                        }
                    }

                    syncForm.showProgress(10);
                    // DoEvents lets the progress form repaint, since all this work runs on the UI
                    // thread.
                    System.Windows.Forms.Application.DoEvents();

                    // The gateway is called only when at least one UNPAID invoice was found.
                    if (invoiceList != string.Empty && invoiceCount > 0)
                    {
                        // A missing gwurl or enc_key setting makes ToString throw, and the catch
                        // block below reports it.
                        clsGateway objGateway = new clsGateway(ConfigurationManager.AppSettings["gwurl"].ToString());
                        objGateway.Enc_Key = ConfigurationManager.AppSettings["enc_key"].ToString();

                        System.Windows.Forms.Application.DoEvents();
                        clsInvoiceDetails.RootObject oInvoiceList = objGateway.getInvoiceDetails(invoiceList);

                        syncForm.showProgress(40);
                        System.Windows.Forms.Application.DoEvents();

                        if (oInvoiceList.message == "SUCCESS")
                        {
                            // The second pass restarts at rowData and recomputes createDate, so it
                            // walks the same rows as the first pass.
                            row = rowData;

                            statusRange = this.activeWorksheet.Cells[row, colStatus] as Microsoft.Office.Interop.Excel.Range;
                            createDateRange = this.activeWorksheet.Cells[row, colCreatedOn] as Microsoft.Office.Interop.Excel.Range;

                            if (Convert.ToString(createDateRange.Value2) != null)
                            {
                                fromOADate = double.Parse(Convert.ToString(createDateRange.Value2));
                                createDate = DateTime.Parse(DateTime.FromOADate(fromOADate).ToShortDateString() + " 12:00:00 AM");
                            }

                            // The count is reset so the final message reports only matched
                            // invoices.
                            invoiceCount = 0;

                            int i = 0;
                            // Screen updating is turned off while cells are written. It is turned
                            // back on after the loop and again at the end, in case an exception
                            // skipped that.
                            Globals.ThisAddIn.Application.ScreenUpdating = false;

                            while (statusRange.Value2 != null && statusRange.Value2 != "" && (createDate >= dtFrom.Date && createDate <= dtTo.Date))
                            {
                                Microsoft.Office.Interop.Excel.Range invoiceRange = this.activeWorksheet.Cells[row, colInvoiceID] as Microsoft.Office.Interop.Excel.Range;

                                if (statusRange.Value2 == "UNPAID")
                                {
                                    bool invoiceMatch = false;
                                    // o starts as the first result and is replaced during the
                                    // search, but it is only used when a match was found.
                                    clsInvoiceDetails.Result o = oInvoiceList.result.ElementAt(0);

                                    i = 0;

                                    // A linear search with trimmed invoice numbers, where the
                                    // first match wins.
                                    while (i < oInvoiceList.result.Count() && invoiceMatch == false)
                                    {
                                        o = oInvoiceList.result.ElementAt(i);
                                        if (Convert.ToString(invoiceRange.Value2).Trim() == o.invoiceSearchResponse.invoiceNumber.Trim())
                                        {
                                            invoiceMatch = true;
                                        }

                                        i++;
                                    }

                                    if (invoiceMatch)
                                    {
                                        this.activeWorksheet.Cells[row, colCreatedOn] = o.invoiceSearchResponse.addedOn;
                                        this.activeWorksheet.Cells[row, colExpiresOn] = o.invoiceSearchResponse.expiryDate;

                                        // The expiry date must match this exact invariant format.
                                        // Any other format throws, which ends the whole sync and
                                        // leaves the later rows untouched.
                                        DateTime expiresOn = DateTime.ParseExact(o.invoiceSearchResponse.expiryDate, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                                        float paidAmount = float.Parse(o.amountCollected, CultureInfo.InvariantCulture);

                                        // Any positive collected amount marks the row PAID in
                                        // green. A zero amount that has not expired leaves the
                                        // status as UNPAID, but the row is still counted.
                                        if (paidAmount > 0)
                                        {
                                            this.activeWorksheet.Cells[row, colStatus] = "PAID";
                                            this.activeWorksheet.Cells[row, colStatus].Interior.Color = ColorTranslator.ToOle(Color.FromArgb(51, 204, 0));
                                        }
                                        else
                                        {
                                            // Only an expiry before today's midnight counts as
                                            // expired. An expiry at 10:00 today compares as not
                                            // earlier, so the row stays UNPAID.
                                            if (expiresOn.CompareTo(DateTime.Today) < 0)
                                            {
                                                this.activeWorksheet.Cells[row, colStatus] = "UNPAID AND EXPIRED";
                                                this.activeWorksheet.Cells[row, colStatus].Interior.Color = ColorTranslator.ToOle(Color.FromArgb(255, 0, 0));
                                            }
                                        }

                                        invoiceCount++;
                                    }
                                }

                                row++;
                                statusRange = this.activeWorksheet.Cells[row, colStatus] as Microsoft.Office.Interop.Excel.Range;
                                createDateRange = this.activeWorksheet.Cells[row, colCreatedOn] as Microsoft.Office.Interop.Excel.Range;

                                if (Convert.ToString(createDateRange.Value2) != null)
                                {
                                    fromOADate = double.Parse(Convert.ToString(createDateRange.Value2));
                                    createDate = DateTime.Parse(DateTime.FromOADate(fromOADate).ToShortDateString() + " 12:00:00 AM");
                                }

                                // Progress is row divided by NewStatusRow; for example, row 50 of
                                // 200 shows 25.
                                syncForm.showProgress((Convert.ToSingle(row) / Convert.ToSingle(NewStatusRow)) * 100);
                            }

                            Globals.ThisAddIn.Application.ScreenUpdating = true;
                        }

                        syncForm.showProgress(100);
                    }

                    // After this cleanup, the message below reports how many invoices were
                    // matched.
                    if (syncForm != null)
                    {
                        syncForm.Dispose();
                        win.ReleaseHandle();
                    }

                    MessageBox.Show(invoiceCount + " Invoice(s) synced. Check status for each invoice.");
                }
                catch (Exception ex)
                {
                    // On failure, the progress form is closed and the exception message is shown.
                    // Execution then continues to re-protect the sheet.
                    if (syncForm != null)
                    {
                        syncForm.Dispose();
                        win.ReleaseHandle();
                    }

                    MessageBox.Show(ex.Message);
                }

                // The sheet is re-protected and Excel's status bar and screen updating are reset,
                // whether the sync succeeded or failed.
                if (WorksheetInvoicesSent)
                {
                    this.SheetProtect(this.activeWorksheet);
                }

                Globals.ThisAddIn.Application.ScreenUpdating = true;
                Globals.ThisAddIn.Application.StatusBar = "Ready";

                System.Windows.Forms.Application.DoEvents();
                // Activate brings the synced sheet to the front once Excel has processed pending
                // messages.
                this.activeWorksheet.Activate();
            }
        }
    }
}
