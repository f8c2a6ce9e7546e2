using System;
using Office = Microsoft.Office.Core;

namespace JalroZo
{
    public partial class ThisAddIn
    {
        private Office.CommandBarButton resendMenuItem;

        /// <summary>
        /// Adds "Resend Invoice" to the worksheet cell's right-click menu; it re-sends the invoices
        /// of the selected rows.
        /// </summary>
        private void ThisAddIn_Startup(object sender, System.EventArgs e)
        {
            Office.CommandBar cellMenu = this.Application.CommandBars["Cell"];
            resendMenuItem = (Office.CommandBarButton)cellMenu.Controls.Add(Office.MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
            resendMenuItem.Caption = "Resend Invoice";
            resendMenuItem.Click += new Office._CommandBarButtonEvents_ClickEventHandler(resendMenuItem_Click);
        }

        private void resendMenuItem_Click(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            Globals.Ribbons.rbnMain.eventResend_Click();
        }

        private void ThisAddIn_Shutdown(object sender, System.EventArgs e)
        {
            resendMenuItem.Delete();
        }

        #region VSTO generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }

        #endregion
    }
}
