/*
 * Validates the customer rows on the first worksheet and sends them to a payment gateway as one
 * bulk invoice request, then records each result on the second worksheet. A first pass reads rows
 * downward from rowData until the first fully blank row, checks each field and flags bad cells
 * through setError. If every row passed, there is at least one row and there are no more than 300,
 * a second pass re-reads the same rows and builds the request JSON by string concatenation. The
 * gateway's per-invoice results are written by position to the status sheet, and sent rows are
 * removed from the first sheet. The progress form, screen updating and status bar are restored on
 * every path at the end.
 */
using System;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;
using Microsoft.Office.Tools.Ribbon;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Diagnostics;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace JalroZo
{
    public partial class rbnMain
    {
        private void btnSend_Click(object sender, RibbonControlEventArgs e)
        {
            if (!isAuthenticated())
            {
            }
            else
            {
                bool _next = true;
                bool _reachedEnd = false;
                bool _error = false;
                // Scanning starts at the shared first data row; the column fields col* give each
                // field's position in that row.
                int rowIndex = rowData;
                int validRowCount = 0;
                frmProgress oProgress = null;
                //Create iWin32Window object
                NativeWindow iWin32Window = new NativeWindow();
                // Wraps Excel's main window handle so the progress form can be shown owned by
                // Excel; the handle is released wherever the form is disposed.
                iWin32Window.AssignHandle(Process.GetCurrentProcess().MainWindowHandle);

                try
                {
                    //Get the reference of the current worksheet 
                    activeWorksheet = activeWorkbook.Sheets[1];
                    Globals.ThisAddIn.Application.StatusBar = "Creating Invoices... Please wait...";
                    oProgress = new frmProgress();
                    oProgress.StartPosition = FormStartPosition.CenterScreen;
                    oProgress.Show(iWin32Window);
                    oProgress.FormBorderStyle = FormBorderStyle.None;
                    oProgress.showProgress(10);
                    // Screen updating stays off during the scan so the per-cell activation and
                    // error marking do not redraw; it is switched back on after the loop or in the
                    // catch.
                    Globals.ThisAddIn.Application.ScreenUpdating = false;

                    while (_next)
                    {
                        //Read all the user row data now into variables
                        Excel.Range custName = activeWorksheet.Cells[rowIndex, colName] as Excel.Range;
                        Excel.Range custEmail = activeWorksheet.Cells[rowIndex, colEmail] as Excel.Range;
                        Excel.Range custMobileNo = activeWorksheet.Cells[rowIndex, colMobile] as Excel.Range;
                        Excel.Range custDescription = activeWorksheet.Cells[rowIndex, colDesc] as Excel.Range;
                        Excel.Range totalAmount = activeWorksheet.Cells[rowIndex, colTotal] as Excel.Range;
                        Excel.Range custExpDate = activeWorksheet.Cells[rowIndex, colExpiry] as Excel.Range;
                        string cn = Convert.ToString(custName.Value2);
                        if (cn == null) cn = "";
                        else cn = cn.Trim();
                        string ce = Convert.ToString(custEmail.Value2);
                        if (ce == null) ce = "";
                        else ce = ce.Trim();
                        // A mobile number read as a number may carry a fraction, so everything
                        // from the first '.' is dropped, e.g. "9876543210.5" becomes "9876543210".
                        string cm = Convert.ToString(custMobileNo.Value2);
                        if (cm != null)
                        {
                            if (cm.Length > 0 && cm.Contains('.')) cm = cm.Substring(0, cm.IndexOf('.'));
                            cm = cm.Trim();
                        }
                        else cm = "";
                        string cd = Convert.ToString(custDescription.Value2);
                        if (cd == null) cd = "";
                        else cd = cd.Trim();
                        double ta = 0;
                        // Text that does not parse leaves the amount at 0, which the amount check
                        // below treats the same as a zero amount.
                        if (!double.TryParse(Convert.ToString(totalAmount.Value2), out ta)) ta = 0;

                        //set this row as active row
                        custName.Activate();

                        //check for row blank
                        if (cn == "" && ce == "" && cm == "" && cd == "" && ta == 0)
                        {
                            // The first fully blank row ends the scan. _reachedEnd is set only if
                            // at least one row was read before it, and every later branch
                            // requires it before sending.
                            _next = false;
                            if (validRowCount > 0)
                                _reachedEnd = true;
                        }
                        else
                        {
                            // Stale error marks on this row are cleared only while no earlier row
                            // has failed.
                            if (!_error) removeErrorMsg(rowIndex);

                            //Validate Customer Name
                            if (cn != "")
                            {
                                // Names may hold only letters, whitespace and dots, e.g. "J.
                                // Smith" passes and "Smith2" fails; an empty name is allowed.
                                var regex = new Regex("^[A-Za-z\\s\\.]+$");
                                var match = regex.Match(cn);
                                if (!match.Success)
                                {
                                    _next = false;
                                    setError(rowIndex, colName, "Invalid Customer Name.");
                                }
                                else
                                    setError(rowIndex, colName, "");
                            }
                            else
                                setError(rowIndex, colName, "");

                            custEmail.Activate();
                            //Validate email address 
                            setError(rowIndex, colEmail, "");
                            setError(rowIndex, colMobile, "");
                            // At least one contact is required; either one alone is enough, but
                            // any value that is given must also be valid.
                            if (ce == "" && cm == "")
                            {
                                _next = false;
                                setError(rowIndex, colEmail, "Email address or Mobile number is required.");
                                setError(rowIndex, colMobile, ";");
                            }
                            else
                            {
                                if (ce != "")
                                {
                                    var regex = new Regex("^([\\w\\.\\-]+)@([\\w\\-]+)((\\.(\\w){2,3})+)$");
                                    var match = regex.Match(ce);
                                    if (!match.Success)
                                    {
                                        _next = false;
                                        setError(rowIndex, colEmail, "Invalid email address.");
                                    }
                                    else
                                    {
                                        setError(rowIndex, colEmail, "");
                                    }
                                }
                                //User Mobile Number instead
                                custMobileNo.Activate();
                                if (cm != "")
                                {
                                    // Ten digits starting with 6–9, e.g. "9876543210" passes and
                                    // "5876543210" fails.
                                    var regex = new Regex("^([6-9])([0-9]{9})$");
                                    if (!regex.IsMatch(cm))
                                    {
                                        _next = false;
                                        setError(rowIndex, colMobile, "Invalid mobile number.");
                                    }
                                }
                                else
                                {
                                    setError(rowIndex, colMobile, "");
                                }
                            }
                            //Validate Description
                            custDescription.Activate();
                            if (cd == "")
                            {
                                _next = false;
                                setError(rowIndex, colDesc, "Description cannot be blank and cannot contain special characters except comma, spaces and '.'");
                            }
                            else if (cd != "")
                            {

                                // Only letters, digits, whitespace, dots and commas are allowed,
                                // and at most 40 characters.
                                var regex = new Regex("^[A-Za-z0-9\\s\\.\\,]+$");
                                var match = regex.Match(cd);
                                if (!match.Success)
                                {
                                    _next = false;
                                    setError(rowIndex, colDesc, "Description cannot contain special characters except comma, spaces and '.'");
                                }
                                else if (cd.Length > 40)
                                {
                                    _next = false;
                                    setError(rowIndex, colDesc, "Description should not be more than 40 characters");
                                }
                                else
                                    setError(rowIndex, colDesc, "");
                            }

                            //validate amount
                            totalAmount.Activate();
                            // Both a zero amount and a non-numeric one end here, since TryParse
                            // failure also left ta at 0.
                            if (ta == 0)
                            {
                                setError(rowIndex, colTotal, "Total Amount must be numeric.");
                                _next = false;
                            }
                            else
                                setError(rowIndex, colTotal, "");

                            //validate date
                            custExpDate.Activate();
                            string cXpDt = Convert.ToString(custExpDate.Value2);
                            if (cXpDt == null) cXpDt = "";
                            setError(rowIndex, colExpiry, "");
                            if (cXpDt != "")
                            {
                                try
                                {
                                    // A date cell's Value2 is an OLE Automation serial number;
                                    // text that is not a number throws and is reported as a format
                                    // error.
                                    double dblDate = double.Parse(cXpDt);
                                    DateTime dat = DateTime.FromOADate(dblDate);
                                    TimeSpan ts = dat.Subtract(DateTime.Today);
                                    // The date must be at least one day after today, e.g. tomorrow
                                    // gives Days = 1 and passes, today gives 0 and fails.
                                    if (ts.Days <= 0)
                                    {
                                        _next = false;
                                        setError(rowIndex, colExpiry, "Expiry date must be a future date from today");
                                    }
                                }
                                catch (Exception err)
                                {
                                    _next = false;
                                    setError(rowIndex, colExpiry, "Incorrect Expiry Date. Please provide in DD-MM-YYYY format only.");
                                }
                            }
                            // Once any row fails, _error stays true for the rest of the scan,
                            // which blocks sending.
                            if (!_next) _error = true;
                            if (!_error) removeErrorMsg(rowIndex);

                            //Increment records counter
                            validRowCount++;
                            // Resetting _next keeps the scan going after an invalid row, so every
                            // row gets its error marks; only a blank row ends the loop, and
                            // invalid rows are counted too.
                            _next = true;

                            //increment Row index
                            rowIndex++;
                        }

                    }
                    Globals.ThisAddIn.Application.ScreenUpdating = true;
                }
                catch (Exception err)
                {
                    // Any exception while reading or validating disposes the progress form and
                    // marks an error, so nothing is sent.
                    if (oProgress != null)
                    {
                        oProgress.Dispose();
                        iWin32Window.ReleaseHandle();
                    }
                    _error = true;
                    Globals.ThisAddIn.Application.ScreenUpdating = true;
                }
                if (oProgress != null) oProgress.showProgress(50);

                // Covers a blank first row (nothing to send) and any validation or read failure.
                if ((!_next && validRowCount == 0) || _error == true)
                {
                    MessageBox.Show("No invoice(s) created or error(s) in invoice record(s)...");
                    if (oProgress != null)
                    {
                        oProgress.Dispose();
                        iWin32Window.ReleaseHandle();
                    }

                    Globals.ThisAddIn.Application.ScreenUpdating = true;
                    Globals.ThisAddIn.Application.StatusBar = "Ready";
                    activeWorksheet = activeWorkbook.Sheets[1];
                    activeWorksheet.Activate();
                }
                // Setting _error here keeps the send block below from running when more than 300
                // rows were found.
                if (!_error && _reachedEnd == true && validRowCount > 300)
                {
                    MessageBox.Show(validRowCount.ToString() + " Invoices detected.\n It is advisable to create maximum 300 invoices at a time for better performance.");
                    _error = true;
                    if (oProgress != null)
                    {
                        oProgress.Dispose();
                        iWin32Window.ReleaseHandle();
                    }
                    Globals.ThisAddIn.Application.ScreenUpdating = true;
                    Globals.ThisAddIn.Application.StatusBar = "Ready";
                    activeWorksheet = activeWorkbook.Sheets[1];
                    activeWorksheet.Activate();
                }
                if (!_error && _reachedEnd == true && validRowCount > 0)
                {
                    // The second pass starts over at the first data row and re-reads the cells, as
                    // no values were kept from the scan.
                    rowIndex = rowData;
                    _next = true;

                    // Runs only after every row passed validation.
                    removeErrorCol();
                    Globals.ThisAddIn.Application.ScreenUpdating = false;

                    //START SENDING INVOICES

                    _error = false;

                    // The batch id is the millisecond part of the current time, a value from 0 to
                    // 999.
                    string strJSON = "{\"bulkExpiryDate\": \"\",\"batchId\": \"" + DateTime.Now.Millisecond.ToString() + "\",";
                    strJSON += "\"merchantId\": \"\",\"source\" : \"excel_plugin\",";
                    // The signature is taken from the enc_key application setting.
                    strJSON += "\"signature\":\"" + ConfigurationManager.AppSettings["enc_key"].ToString() + "\",";
                    strJSON += "\"bulkInvoiceJson\": [";
                    for (int i = 0; i < validRowCount; i++, rowIndex++)
                    {
                        Excel.Range custName = activeWorksheet.Cells[rowIndex, colName] as Excel.Range;
                        Excel.Range custEmail = activeWorksheet.Cells[rowIndex, colEmail] as Excel.Range;
                        Excel.Range custMobileNo = activeWorksheet.Cells[rowIndex, colMobile] as Excel.Range;
                        Excel.Range custDescription = activeWorksheet.Cells[rowIndex, colDesc] as Excel.Range;
                        Excel.Range totalAmount = activeWorksheet.Cells[rowIndex, colTotal] as Excel.Range;
                        Excel.Range custExpDate = activeWorksheet.Cells[rowIndex, colExpiry] as Excel.Range;
                        string cm = Convert.ToString(custMobileNo.Value2);
                        if (cm == null) cm = "";
                        if (cm.Contains('.')) cm = cm.Substring(0, cm.IndexOf('.'));
                        string ce = Convert.ToString(custEmail.Value2);
                        if (ce == null) ce = "";
                        string cXpDt = Convert.ToString(custExpDate.Value2);
                        if (cXpDt == null) cXpDt = "";
                        if (cXpDt != "")
                        {
                            double dblDate = double.Parse(cXpDt);
                            DateTime dat = DateTime.FromOADate(dblDate);
                            // The expiry is sent as the last second of the chosen day, e.g. a cell
                            // dated 31-12-2026 is sent as "2026-12-31T23:59:59".
                            cXpDt = dat.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + "T23:59:59";
                        }
                        // Each flag is 1 when that contact is present, e.g. email only gives
                        // {"viaSms":0,"viaEmail":1}; the trailing "}}" closes both the channel
                        // object and the invoice object.
                        string channels = "\"channel\" : {\"";

                        if (cm != "")
                            channels += "viaSms\":1,\"";
                        else
                            channels += "viaSms\":0,\"";

                        if (ce != "")
                            channels += "viaEmail\":1}}";
                        else
                            channels += "viaEmail\":0}}";

                        // sequenceId is 1-based from the first data row, e.g. rowData 5 and row 7
                        // give "3"; the amount is rounded to two decimals with invariant
                        // formatting, e.g. 1234.567 becomes 1234.57.
                        string invoiceJSON = "{\"sequenceId\":\"" + (rowIndex - rowData + 1) + "\",\"invoiceDescription\" : \"" + (custDescription.Value2) + "\",\"amount\" : {\"subAmount\" : " + Math.Round(Convert.ToDouble(totalAmount.Value2), 2).ToString(System.Globalization.CultureInfo.InvariantCulture)
                            + "}, \"addedOn\":\"\",\"expiryDate\" : \"" + cXpDt + "\",\"invoiceStatus\" : \"active\",\"maxPaymentsAllowed\" : \"\",\"userDetails\" : {\"name\" : \""
                            + (custName.Value2) + "\",\"phone_number\" : \"" + cm + "\" ,\"alternate_number\" :   \"\",\"email\" : \"" + (ce) + "\"},\"source\" : \"excEl_plugin\","
                            + channels;

                        strJSON += invoiceJSON + ",";
                        // Lets Windows process pending messages between rows so Excel and the
                        // progress form stay responsive.
                        System.Windows.Forms.Application.DoEvents();
                    }
                    // Drops the comma after the last invoice; at least one invoice was appended,
                    // since this block needs validRowCount > 0.
                    strJSON = strJSON.Remove(strJSON.Length - 1);
                    strJSON += "]}";
                    Globals.ThisAddIn.Application.ScreenUpdating = true;
                    //Send Invoice
                    try
                    {
                        clsGateway oGateway = new clsGateway(ConfigurationManager.AppSettings["gwurl"].ToString());
                        // The gateway URL comes from the gwurl setting, and Regex.Unescape turns
                        // backslash escape sequences in the JSON text into the characters they
                        // stand for before the call.
                        var response = oGateway.CreateInvoice(Regex.Unescape(strJSON));
                        string message = "";
                        try
                        {
                            // If the message cannot be read from the response, it stays empty and
                            // the batch is handled as a failure.
                            message = response.message;
                        }
                        catch (Exception ex)
                        {
                            Debug.Write(ex.Message);
                        }

                        // Only the exact text "SUCCESS" leads to per-invoice results being
                        // written; anything else marks the whole send as failed.
                        if (message == "SUCCESS")
                        {
                            // The status sheet is unprotected so result rows can be written, and
                            // it is protected again after the send or in the catch.
                            SheetUnProtect(activeWorkbook.Sheets[2]);
                            rowIndex = rowData;
                            Globals.ThisAddIn.Application.ScreenUpdating = false;

                            for (int i = 0; i < validRowCount; i++, rowIndex++)
                            {

                                // Results are matched to sheet rows by position, so the index
                                // equals i and the response list must follow the request order.
                                var invoice = response.result.bulkInvoiceResponse.ElementAt(rowIndex - rowData);
                                // Code 201 marks a created invoice, recorded as UNPAID with its
                                // data and dates; any other code records the message and error
                                // text and marks the run as having server errors.
                                if (invoice.errorCode == 201)
                                {
                                    createNewInvoiceStatusRow(rowIndex, "UNPAID", invoice.data, invoice.specialMsg, invoice.createdDate, invoice.expiryDate);
                                }
                                else
                                {
                                    createNewInvoiceStatusRow(rowIndex, message + " - " + invoice.errorMsg, "", "", "", "");
                                    _error = true;
                                }
                                // Progress is the share of results written, e.g. 4 rows give 25,
                                // 50, 75, 100.
                                oProgress.showProgress((float)(i + 1) / validRowCount * 100);
                                System.Windows.Forms.Application.DoEvents();
                            }
                            Globals.ThisAddIn.Application.ScreenUpdating = true;
                            WorksheetInvoicesSent = true;
                        }
                        else
                        {
                            WorksheetInvoicesSent = false;
                            _error = true;
                        }
                        if (WorksheetInvoicesSent)
                        {
                            //Delete all the rows of web response for invoices sent from worksheet-1 and remaining rows after RowIndex will be shifted
                            activeWorksheet = activeWorkbook.Sheets[1];
                            // Sent rows are deleted and rows below shift up; e.g. rowData 2 and 3
                            // rows delete A2:A4, then rowIndex is 5 and A5:A7 are inserted, so the
                            // sheet keeps its row count.
                            Excel.Range oRange = activeWorksheet.Range["A" + rowData.ToString(), "A" + (rowData + (validRowCount - 1)).ToString()];
                            oRange.EntireRow.Delete(Excel.XlDirection.xlUp);

                            //Insert the same number of blank rows again @ RowIndex
                            Excel.Range oInsertRange = activeWorksheet.Range["A" + rowIndex.ToString(), "A" + (rowIndex + (validRowCount - 1)).ToString()];
                            oInsertRange.EntireRow.Insert(Excel.XlDirection.xlDown);
                        }
                        SheetProtect(activeWorkbook.Sheets[2]);

                        // The ribbon buttons are re-enabled only when the send attempt finished
                        // without an exception.
                        btnSend.Enabled = true;
                        btnSync.Enabled = true;
                        btnResend.Enabled = true;

                    }
                    catch (Exception ex)
                    {
                        // A failure while building the gateway, sending or writing results
                        // disposes the progress form and reprotects the status sheet.
                        if (oProgress != null)
                        {
                            oProgress.Dispose();
                            iWin32Window.ReleaseHandle();
                        }
                        _error = true;

                        SheetProtect(activeWorkbook.Sheets[2]);

                        Globals.ThisAddIn.Application.ScreenUpdating = true;
                    }
                    // The success message appears only if every invoice came back with code 201.
                    if (_error == false)
                    {
                        System.Windows.Forms.MessageBox.Show("Invoice creation process ended successfully.\n " + validRowCount.ToString() +" Invoice(s) processed.\nCheck status for each invoice in the Invoice Status Sheet.");
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Invoice creation process ended with server errors.\nCheck status for each invoice in the Invoice Status Sheet.");
                    }

                    // After a send, the status sheet becomes the worksheet activated at the end.
                    activeWorksheet = activeWorkbook.Sheets[2];
                }

                // Final cleanup runs on every path, after checks that stopped early as well as
                // after a send.
                if (oProgress != null)
                {
                    oProgress.Dispose();
                    iWin32Window.ReleaseHandle();
                }
                Globals.ThisAddIn.Application.ScreenUpdating = true;
                Globals.ThisAddIn.Application.StatusBar = "Ready";
                System.Windows.Forms.Application.DoEvents();
                activeWorksheet.Activate();
            }
        }

    }
}
