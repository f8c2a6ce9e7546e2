/*
 * Extracts embedded bitmap resources to temporary files, marks or clears validation errors on the
 * active worksheet, and switches sheet protection on and off. Error marking uses the class's
 * activeWorksheet, colError and colExpiry. setError writes a header in row 4 of the error column,
 * adds messages for each row and highlights the bad cell; removeErrorMsg and removeErrorCol clear
 * that output. Image files returned by the two resource getters stay on disk until their path is
 * passed to removeTempLogoFile.
 */
using System;
using Microsoft.Office.Tools.Ribbon;
using System.Windows.Forms;
using System.Configuration;
using Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;
using System.IO;
using System.Drawing;
using System.Threading;
using System.Reflection;

namespace JalroZo
{
    public partial class rbnMain
    {
        /// <summary>
        /// Loads the "secby" bitmap from the assembly's Properties.Resources, saves it over a new
        /// temp file from Path.GetTempFileName and returns that path; the caller owns the file and
        /// should delete it with removeTempLogoFile.
        /// </summary>
        public string getTempLogoFile()
        {
            System.Reflection.Assembly myAssembly = System.Reflection.Assembly.GetExecutingAssembly();

            string resourceName = myAssembly.GetName().Name + ".Properties.Resources";

            System.Resources.ResourceManager rm = new System.Resources.ResourceManager(resourceName, myAssembly);

            System.Drawing.Bitmap myObj = (System.Drawing.Bitmap)rm.GetObject("secby");

            string filename = Path.GetTempFileName();
            myObj.Save(filename);
            myObj.Dispose();

            return filename;
        }

        /// <summary>
        /// Same steps as getTempLogoFile, but for the "status" bitmap.
        /// </summary>
        public string getStatusLegend()
        {
            System.Reflection.Assembly myAssembly = System.Reflection.Assembly.GetExecutingAssembly();

            string resourceName = myAssembly.GetName().Name + ".Properties.Resources";

            System.Resources.ResourceManager rm = new System.Resources.ResourceManager(resourceName, myAssembly);

            System.Drawing.Bitmap myObj = (System.Drawing.Bitmap)rm.GetObject("status");

            string filename = Path.GetTempFileName();
            myObj.Save(filename);
            myObj.Dispose();

            return filename;
        }
        /// <summary>
        /// Deletes only if the file exists, so a repeated call or an unknown path does nothing.
        /// </summary>
        public void removeTempLogoFile(string filename)
        {
            if (File.Exists(filename))
                File.Delete(filename);
        }
        /// <summary>
        /// A non-empty errorText turns the cell at row and col red and bold with a thick red
        /// border, and records the message in that row of the error column. An empty errorText
        /// resets the cell's formatting but leaves the message, which removeErrorMsg clears.
        /// </summary>
        public void setError(int row, int col, string errorText)
        {
            if (errorText != "")
            {
                Range rgHeader = activeWorksheet.Cells[4, colError] as Range;

                // The header is styled only the first time, when row 4 of the error column does
                // not yet read Error.
                if (Convert.ToString(rgHeader.Value2) != "Error")
                {
                    activeWorksheet.Cells[4, colError] = "Error";
                    rgHeader.Interior.Color = ColorTranslator.ToOle(Color.FromArgb(141, 180, 247));
                    rgHeader.Font.Name = "Calibri";
                    rgHeader.Font.Size = 11;
                    rgHeader.Font.Bold = true;
                    rgHeader.VerticalAlignment = XlVAlign.xlVAlignCenter;
                    rgHeader.HorizontalAlignment = XlHAlign.xlHAlignCenter;
                }

                Range rg = activeWorksheet.Cells[row, colError] as Range;
                rg.Font.Name = "Calibri";
                rg.Font.Size = 11;
                rg.Font.Bold = true;
                rg.Font.Color = ColorTranslator.ToOle(Color.FromArgb(255, 0, 0));
                rg.Columns.AutoFit();

                // ";" only highlights the cell without adding a message. Messages accumulate with
                // "; ", e.g. "Invalid email address." then "Invalid mobile number." gives
                // "Invalid email address.; Invalid mobile number.".
                if ( errorText != ";" )
                {
                    string text = Convert.ToString( rg.Value2 );

                    if (text == null) text = "";

                    if (text == "") text = errorText;
                    else text += "; " + errorText;

                    activeWorksheet.Cells[row, colError] = text;
                }

                Range rgdata = activeWorksheet.Cells[row, col] as Range;

                rgdata.Font.Color = ColorTranslator.ToOle(Color.FromArgb(255, 0, 0));
                rgdata.Font.Bold = true;
                rgdata.BorderAround(XlLineStyle.xlContinuous, XlBorderWeight.xlThick, XlColorIndex.xlColorIndexAutomatic, Type.Missing);
                rgdata.Borders.Color = ColorTranslator.ToOle(Color.FromArgb(255, 0, 0));
            }
            else
            {                
                Range rgdata = activeWorksheet.Cells[row, col] as Range;
                
                rgdata.Font.ColorIndex = 0;
                rgdata.Font.Bold = false;
                rgdata.Borders.ColorIndex = 0;
                rgdata.Borders.LineStyle = XlLineStyle.xlLineStyleNone;
                // For the expiry column, the thin black right edge down F3:F303 is drawn again
                // after the cell's borders are cleared.
                if (col == colExpiry)
                {
                    Range range = activeWorksheet.get_Range("f3", "f303");
                    range.Borders[XlBordersIndex.xlEdgeRight].LineStyle = XlLineStyle.xlContinuous;
                    range.Borders[XlBordersIndex.xlEdgeRight].Weight = XlBorderWeight.xlThin;
                    range.Borders[XlBordersIndex.xlEdgeRight].Color = ColorTranslator.ToOle(Color.FromArgb(0, 0, 0));
                }
            }
        }
        public void removeErrorMsg(int row)
        {
            activeWorksheet.Cells[row, colError] = "";
        }

        /// <summary>
        /// Deletes all of column G, shifting later columns left, then releases the COM range.
        /// </summary>
        public void removeErrorCol()
        {
            Range r = activeWorksheet.get_Range("G1", Missing.Value);

            r.EntireColumn.Delete(Missing.Value);
            if (Marshal.IsComObject(r))
                Marshal.ReleaseComObject(r);
        }

        /// <summary>
        /// Any non-empty enc_key setting counts as authenticated; otherwise the Register button is
        /// enabled.
        /// </summary>
        public bool isAuthenticated()
        {
            string enc_key = ConfigurationManager.AppSettings["enc_key"].ToString();
            if (enc_key != "")
            {
                return true;
            }
            else
            {
                btnRegister.Enabled = true;                
                return false;
            }
        }
        /// <summary>
        /// Processes pending Windows messages and waits one second before protecting.
        /// UserInterfaceOnly is true, so code can still edit the sheet while users cannot, and
        /// filtering stays allowed. Any exception is swallowed, so a failure gives no sign.
        /// </summary>
        public void SheetProtect(Worksheet ws)
        {
            try
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(1000);
                ws.Protect("<sheet-password>", true, true, true, true, false, false, false, false, false, false, false, false, false, true, false);
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Uses the same wait as SheetProtect before unprotecting with the same password;
        /// exceptions are swallowed.
        /// </summary>
        public void SheetUnProtect(Worksheet ws)
        {
            try
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(1000);
                ws.Unprotect("<sheet-password>");
            }
            catch (Exception ex) { }
        }
        private void btnHelp_Click(object sender, RibbonControlEventArgs e)
        {
            // Opens the configured help setting with the shell's default handler, for example a
            // browser for a web address.
            System.Diagnostics.Process.Start(ConfigurationManager.AppSettings["help"].ToString());
        }
    }
}
