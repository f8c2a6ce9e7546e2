/*
 * Drives the invoicing ribbon in Excel. A workbook is marked as an invoicing workbook by a number
 * in the last cell of column A on its first sheet, and the same cell on its second sheet holds a
 * next-row counter. New Invoice builds a two-sheet workbook, renders both templates and writes the
 * counter and the marker, then enables Send only if isAuthenticated reports a registration.
 * Register runs email, signup and one-time-code dialogs against a gateway, then saves the returned
 * key into app settings. The Load handler and New Invoice read the marker through
 * WorksheetForInvoicing, and the buttons' Enabled flags carry state from one click to the next.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.Office.Interop.Excel;
using System.Configuration;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Diagnostics;

namespace JalroZo
{
    public partial class rbnMain
    {
        /// <summary>
        /// Column numbers, 1-based as Excel's Cells indexer expects.
        /// </summary>
        private const int colName = 1;
        private const int colEmail = 2;
        private const int colMobile = 3;
        private const int colDesc = 4;
        private const int colTotal = 5;
        private const int colExpiry = 6;
        private const int colError = 7;

        /// <summary>
        /// The numbers 6 and 7 here repeat those of colExpiry and colError, so changing one group
        /// does not move the other.
        /// </summary>
        private const int colStatus = 6;
        private const int colLink = 7;
        private const int colInvoiceID = 8;
        private const int colCreatedOn = 9;
        private const int colExpiresOn = 10;
        /// <summary>
        /// First data row. NewStatusRow never returns a row above it and ignores writes below it.
        /// </summary>
        private const int rowData = 5;

        /// <summary>
        /// Set by New Invoice and null until then; Register uses null to tell that New Invoice has
        /// not run in this session.
        /// </summary>
        public Microsoft.Office.Interop.Excel.Workbook activeWorkbook;
        /// <summary>
        /// Repointed to each sheet in turn while New Invoice sets up the workbook.
        /// </summary>
        public Microsoft.Office.Interop.Excel.Worksheet activeWorksheet;

        /// <summary>
        /// True when the marker in sheet 1, cell (1048576, 1) is 1 or higher, so a value of 2 also
        /// counts as an invoicing workbook.
        /// </summary>
        public bool WorksheetForInvoicing
        {
            get
            {
                int sheettype = 0;
                bool retval = true;
                try
                {
                    Microsoft.Office.Interop.Excel.Workbook workbook = Globals.ThisAddIn.Application.ActiveWorkbook;
                    Microsoft.Office.Interop.Excel.Worksheet sheet = workbook.Sheets[1] as Microsoft.Office.Interop.Excel.Worksheet;
                    Microsoft.Office.Interop.Excel.Range range = sheet.Cells[1048576, 1] as Microsoft.Office.Interop.Excel.Range;
                    // An empty cell gives null, and Convert.ToInt16 turns it into 0, which reads
                    // as false. Text that is not a number, or a value above 32767, throws and also
                    // ends as false.
                    sheettype = Convert.ToInt16(range.Value2);
                    if (sheettype < 1)
                    {
                        retval = false;
                    }
                }
                catch (System.Exception)
                {
                    // This also covers having no active workbook, for example while the ribbon
                    // loads with no workbook open.
                    retval = false;
                }
                return retval;
            }
            set
            {
                try
                {
                    Microsoft.Office.Interop.Excel.Workbook workbook = Globals.ThisAddIn.Application.ActiveWorkbook;
                    Microsoft.Office.Interop.Excel.Worksheet sheet = workbook.Sheets[1] as Microsoft.Office.Interop.Excel.Worksheet;
                    // Only true writes anything. Setting false leaves the marker as it is, so the
                    // marker can only be raised.
                    if (value)
                    {
                        sheet.Cells[1048576, 1] = "1";
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }


        /// <summary>
        /// Same marker cell as WorksheetForInvoicing with a higher threshold: true only for 2 or
        /// more. Setting it true writes 2, which also keeps WorksheetForInvoicing true.
        /// </summary>
        public bool WorksheetInvoicesSent
        {
            get
            {
                int sheettype = 0;
                bool retval = true;
                try
                {
                    Microsoft.Office.Interop.Excel.Workbook workbook = Globals.ThisAddIn.Application.ActiveWorkbook;
                    Microsoft.Office.Interop.Excel.Worksheet sheet = workbook.Sheets[1] as Microsoft.Office.Interop.Excel.Worksheet;
                    Microsoft.Office.Interop.Excel.Range range = sheet.Cells[1048576, 1] as Microsoft.Office.Interop.Excel.Range;
                    sheettype = Convert.ToInt16(range.Value2);
                    if (sheettype < 2)
                    {
                        retval = false;
                    }
                }
                catch (System.Exception)
                {
                    retval = false;
                }
                return retval;
            }
            set
            {
                try
                {
                    Microsoft.Office.Interop.Excel.Workbook workbook = Globals.ThisAddIn.Application.ActiveWorkbook;
                    Microsoft.Office.Interop.Excel.Worksheet sheet = workbook.Sheets[1] as Microsoft.Office.Interop.Excel.Worksheet;
                    if (value)
                    {
                        sheet.Cells[1048576, 1] = "2";
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }


        /// <summary>
        /// Next free row on sheet 2, kept in that sheet's cell (1048576, 1). An empty cell reads as
        /// 0 and is raised to rowData, so it gives 5. A failure, such as having no second sheet,
        /// gives 0, which callers must treat as no row.
        /// </summary>
        public int NewStatusRow
        {
            get
            {
                int row = 0;
                try
                {
                    Microsoft.Office.Interop.Excel.Workbook workbook = Globals.ThisAddIn.Application.ActiveWorkbook;
                    Microsoft.Office.Interop.Excel.Worksheet sheet = workbook.Sheets[2] as Microsoft.Office.Interop.Excel.Worksheet;
                    Microsoft.Office.Interop.Excel.Range range = sheet.Cells[1048576, 1] as Microsoft.Office.Interop.Excel.Range;
                    row = Convert.ToInt16(range.Value2);
                    if (row < rowData)
                        row = rowData;
                }
                catch (System.Exception)
                {
                    row = 0;
                }
                return row;
            }
            set
            {
                try
                {
                    Microsoft.Office.Interop.Excel.Workbook workbook = Globals.ThisAddIn.Application.ActiveWorkbook;
                    Microsoft.Office.Interop.Excel.Worksheet sheet = workbook.Sheets[2] as Microsoft.Office.Interop.Excel.Worksheet;
                    // Values below rowData are dropped without notice. Writing 3 leaves the stored
                    // row as it was.
                    if (value >= rowData)
                    {
                        sheet.Cells[1048576, 1] = value;
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }

        /// <summary>
        /// On an already marked workbook, New Invoice is disabled so the sheets are not built a
        /// second time.
        /// </summary>
        private void rbnMain_Load(object sender, RibbonUIEventArgs e)
        {
            if (WorksheetForInvoicing)
                btnNewInv.Enabled = false;
        }

        private void btnRegister_Click(object sender, RibbonControlEventArgs e)
        {
            // An empty or null key means this installation has not registered. With any other
            // value the click does nothing.
            string enc_key = ConfigurationManager.AppSettings["enc_key"].ToString();
            if (enc_key == "" || enc_key == null)
            {
                string cname = "";
                string cemail = "";
                string cmobile = "";
                string cotp = "";
                bool uexist = false;
                // Borrows Excel's main window handle so the dialogs open as modal children of
                // Excel; the finally block detaches it again.
                NativeWindow win = new NativeWindow();
                try
                {
                    win.AssignHandle(Process.GetCurrentProcess().MainWindowHandle);
                    frmMid f = new frmMid();
                    f.ShowDialog(win);
                    cemail = f.email;
                    f.Dispose();
                    // An empty email means the dialog was dismissed. The finally block still runs,
                    // so the handle is released.
                    if (cemail == "") { return; }
                    Globals.ThisAddIn.Application.StatusBar = "Connecting... Please wait...";
                    Globals.ThisAddIn.Application.Cursor = XlMousePointer.xlWait;
                    // Pumps pending messages so the status text and wait cursor show before the
                    // gateway call blocks.
                    System.Windows.Forms.Application.DoEvents();
                    clsGateway gw = new clsGateway(ConfigurationManager.AppSettings["gwurl"].ToString());
                    // An existing merchant goes straight to sign-in with cmobile still empty. A
                    // new one must first give a name and a mobile number.
                    uexist = gw.isMerchantExist(cemail);
                    if (uexist)
                    {
                        Globals.ThisAddIn.Application.StatusBar = "Signing In... Please wait...";
                        if (gw.SendOTP(cemail, cmobile, uexist))
                        {
                            Globals.ThisAddIn.Application.StatusBar = "OTP sent to your registered mobile and email...";
                        }
                        else
                        {
                            Globals.ThisAddIn.Application.StatusBar = "Failed to send OTP... Try Again...";
                            Globals.ThisAddIn.Application.Cursor = XlMousePointer.xlDefault;
                            return;
                        }
                    }
                    else
                    {
                        Globals.ThisAddIn.Application.StatusBar = "Signing Up... Please wait...";
                        Globals.ThisAddIn.Application.Cursor = XlMousePointer.xlDefault;
                        frmMid1 f1 = new frmMid1();
                        f1.ShowDialog(win);
                        cname = f1.name;
                        cmobile = f1.mobile;
                        f1.Dispose();
                        // Either field left blank ends the signup before any OTP is requested.
                        if (cname == "") { return; }
                        if (cmobile == "") { return; }
                        if (gw.SendOTP(cemail, cmobile, uexist))
                        {
                            Globals.ThisAddIn.Application.StatusBar = "OTP sent to your mobile and email...";
                        }
                        else
                        {
                            Globals.ThisAddIn.Application.StatusBar = "Failed to send OTP... Try Again...";
                            Globals.ThisAddIn.Application.Cursor = XlMousePointer.xlDefault;
                            return;
                        }
                    }
                    // Both branches reach this point only after SendOTP returned true.
                    frmOtp t = new frmOtp();
                    t.ShowDialog(win);
                    cotp = t.otp;
                    t.Dispose();
                    if (cotp == "") { return; }
                    Globals.ThisAddIn.Application.StatusBar = "Registering... Please wait...";
                    Globals.ThisAddIn.Application.Cursor = XlMousePointer.xlWait;
                    // uexist is passed on so the gateway knows whether this is a sign-in or a
                    // signup. An empty or null result is caught by the check after the finally
                    // block.
                    enc_key = gw.VerifyOTPGetKey(cemail, cmobile, cname, cotp, uexist);
                    Globals.ThisAddIn.Application.StatusBar = "Ready";
                    Globals.ThisAddIn.Application.Cursor = XlMousePointer.xlDefault;

                }
                catch (System.Exception ex)
                {
                    // Any failure in the dialog and gateway sequence lands here; enc_key then
                    // usually stays empty and the failure message below follows.
                    Globals.ThisAddIn.Application.StatusBar = "Registration process failed with error...\n[" + ex.Message + "]";
                    Globals.ThisAddIn.Application.Cursor = XlMousePointer.xlDefault;
                }
                finally
                {
                    win.ReleaseHandle();
                }
                if (enc_key == "" || enc_key == null)
                {
                    System.Windows.Forms.MessageBox.Show("SolroVia registration failed...Please contact merchantcare@invoicing.example");
                    return;
                }

                //Add/modify the AppSetting object Value: key  
                try
                {
                    // Writes to the file that OpenExeConfiguration(None) resolves for this
                    // process. The enc_key entry must already exist there, and only
                    // ConfigurationErrorsException is handled.
                    System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
                    System.Configuration.KeyValueConfigurationCollection settings = config.AppSettings.Settings;
                    settings["enc_key"].Value = enc_key;
                    config.Save(System.Configuration.ConfigurationSaveMode.Modified);
                    // Without the refresh, ConfigurationManager.AppSettings would still return the
                    // cached empty key, and the next click would start registration again.
                    System.Configuration.ConfigurationManager.RefreshSection(config.AppSettings.SectionInformation.Name);
                }
                catch (System.Configuration.ConfigurationErrorsException)
                {
                    System.Windows.Forms.MessageBox.Show("SolroVia registration failed...Error writing app settings");
                    return;
                }
                System.Windows.Forms.MessageBox.Show("SelmeVel Excel Invoicing registration successfully done.\nPlease use 'Add Invoice' sheet to add customer data and request payments.");

                // A null activeWorkbook means New Invoice has not been used in this session.
                if (activeWorkbook == null)
                {
                    btnNewInv.Enabled = true;
                    btnRegister.Enabled = false;
                }
                else
                {
                    // A workbook already built by New Invoice gets its entry sheet back in front
                    // and Send enabled, without another New Invoice click.
                    activeWorksheet = activeWorkbook.Sheets[1] as Microsoft.Office.Interop.Excel.Worksheet;
                    activeWorksheet.Activate();
                    btnSend.Enabled = true;

                }
            }
        }


        private void btnNewInv_Click(object sender, RibbonControlEventArgs e)
        {
            // Sheets are built only when the active workbook lacks the marker. A click on a marked
            // workbook takes that workbook as it is and skips to the registration check.
            bool isInvoicingWorkbook = WorksheetForInvoicing;

            // Builds a fresh workbook. The xlWBATWorksheet template starts it with exactly one
            // sheet, so the added sheet becomes Sheets[2].
            if (!isInvoicingWorkbook)
            {
                activeWorkbook = Globals.ThisAddIn.Application.Workbooks.Add(XlWBATemplate.xlWBATWorksheet);
                activeWorksheet = (Worksheet)activeWorkbook.ActiveSheet;
                activeWorksheet.Name = "Add New Invoice";
                activeWorkbook.Sheets.Add(After: activeWorkbook.Sheets[activeWorkbook.Sheets.Count]);
                activeWorksheet = (Worksheet)activeWorkbook.Sheets[2];
                activeWorksheet.Name = "Invoice Status";
                renderStatusTemplate();
                // Must run after sheet 2 exists, because the setter looks up Sheets[2] in the
                // active workbook. It stores 5 as the first status row.
                NewStatusRow = rowData;

                activeWorksheet = (Worksheet)activeWorkbook.Sheets[1];
                activeWorksheet.Activate();
                renderNewInvoiceTemplate();
                // Marker is written last, so an exception while rendering leaves the workbook
                // unmarked and a later click can build it again.
                WorksheetForInvoicing = true;
            }
            else
                activeWorkbook = Globals.ThisAddIn.Application.ActiveWorkbook;

            // Disabled on both paths: one workbook per session goes through setup.
            btnNewInv.Enabled = false;
            // Without registration, the send-related buttons are turned off and Register is turned
            // on instead; btnRegister_Click re-enables Send after a successful registration.
            if (!isAuthenticated())
            {
                MessageBox.Show("You need to Register to SolroVia for Invoicing...\nPlease use Register button.");
                btnSend.Enabled = false;
                btnSync.Enabled = false;
                btnResend.Enabled = false;
                btnRegister.Enabled = true;
            }
            else
                btnSend.Enabled = true;

        }

    }
}
