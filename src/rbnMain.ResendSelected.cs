/*
 * Re-sends unpaid invoices for the rows the user has selected on the second worksheet, then
 * colours each row's status cell by the gateway's answer. Rows are gathered from the selection
 * first, then walked in that order. Each walk calls the gateway once per qualifying row. The sheet
 * is unprotected for the run and protected again at the end, and screen updating is turned off
 * during the loop and restored on both the normal and the error path.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Newtonsoft.Json.Linq;
using Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;


namespace JalroZo
{
    public partial class rbnMain : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
       //Resend invoice
        public void eventResend_Click()
        {
            // Unauthenticated users leave here, before the sheet is unprotected, so nothing needs
            // restoring.
            if (!isAuthenticated())
            {
                return;
            }
            // Excel sheet indices are 1-based, so this is the workbook's second sheet.
            activeWorksheet = activeWorkbook.Sheets[2];
            SheetUnProtect(activeWorksheet);

            try
            {
                // Process only if Worksheet Invoices Sent
                if (!WorksheetInvoicesSent)
                    return;

                // The list keeps rows in first-seen order, so invoices are sent top-down within
                // each selected area.
                List<int> RowList = new List<int>();
                Microsoft.Office.Interop.Excel.Range selection = Globals.ThisAddIn.Application.Selection as Microsoft.Office.Interop.Excel.Range;
                // EntireRow widens the selection so any selected cell counts its whole row. A row
                // covered by two overlapping areas is taken once.
                foreach (Microsoft.Office.Interop.Excel.Range area in selection.EntireRow.Areas)
                {
                    foreach (Microsoft.Office.Interop.Excel.Range row in area.Rows)
                    {                        
                        if (!RowList.Contains(row.Row)) RowList.Add(row.Row);
                    }                    
                }

                Globals.ThisAddIn.Application.StatusBar = "Re-sending Selected Invoices...Please wait...";
                int InvoiceCount = 0;
                Globals.ThisAddIn.Application.ScreenUpdating = false;

                foreach (int selectedRow in RowList)
                {
                    // Column 6 holds the status text compared against "UNPAID"; columns 7, 2 and 3
                    // hold the payment link, email and mobile.
                    Range eachRowStatus = activeWorksheet.Cells[selectedRow, colStatus] as Range;

                    // Rows with an empty status are treated as headers or blanks and skipped
                    // without counting.
                    if (eachRowStatus.Value2 != null && eachRowStatus.Value2 != "")
                    {
                        //Process only if a status exists
                        Range eachRowLink = activeWorksheet.Cells[selectedRow, colLink] as Range;
                        Range eachRowEmail = activeWorksheet.Cells[selectedRow, colEmail] as Range;
                        Range eachRowMobileNo = activeWorksheet.Cells[selectedRow, colMobile] as Range;

                        // Empty cells become empty strings, so the gateway always receives
                        // non-null arguments.
                        string MobileNo = Convert.ToString(eachRowMobileNo.Value2) ?? "";
                        string Email = Convert.ToString(eachRowEmail.Value2) ?? "";
                        string PaymentLink = Convert.ToString(eachRowLink.Value2) ?? "";

                        // Any status other than "UNPAID", or a missing link, leaves the row
                        // untouched.
                        if (eachRowStatus.Value2 == "UNPAID" && PaymentLink != "")
                        {
                            // A missing config key makes this throw, which jumps to the catch and
                            // stops the remaining rows.
                            clsGateway gw = new clsGateway(System.Configuration.ConfigurationManager.AppSettings["gwurl"].ToString());
                            gw.Enc_Key = System.Configuration.ConfigurationManager.AppSettings["enc_key"].ToString();

                            // Lets Excel process pending messages before each blocking gateway
                            // call.
                            System.Windows.Forms.Application.DoEvents();
                            clsInvoiceResendResponse.RootObject invoiceResult = gw.resendInvoice(PaymentLink, Email, MobileNo);

                            string InvSendStatus = invoiceResult.result.status;

                            if (InvSendStatus != "SUCCESS")
                                eachRowStatus.Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(255, 0, 0));
                            else
                                eachRowStatus.Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(253, 199, 91));
                            // Counts attempts, not successes: three UNPAID rows with one failure
                            // still report 3.
                            InvoiceCount = InvoiceCount + 1;
                        }
                    }
                }


                Globals.ThisAddIn.Application.ScreenUpdating = true;
                MessageBox.Show(InvoiceCount.ToString() + " Invoice(s) re-sent. Check status for each invoice.");
            }
            catch (Exception ex)
            {
                // Rows handled before the exception keep their new colours.
                Globals.ThisAddIn.Application.ScreenUpdating = true;
                MessageBox.Show(ex.Message);
            }
            // Protection returns only when the sheet is the invoices-sent sheet.
            if (WorksheetInvoicesSent) 
                SheetProtect(activeWorksheet);
            Globals.ThisAddIn.Application.StatusBar = "Ready";
            
        }
    }

}
