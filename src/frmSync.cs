/*
 * Date-range dialog that turns into its own progress window. The constructor puts the From and To
 * pickers and the Sync and Cancel buttons on a panel, while the progress bar inherited from
 * frmProgress stays hidden. Sync copies the pickers into dtFrom and dtTo, sets initProcess and
 * closes the form. Cancel only closes through its DialogResult and leaves initProcess false, so
 * callers test that flag. hideSync then swaps the panel for the bar and restores frmProgress's
 * 300x47 client size before the form is shown again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace JalroZo
{
    /// <summary>
    /// Asks the range of creation dates to synchronise. Sync sets initProcess and closes the dialog;
    /// the caller then shows the same form again, with hideSync, as its progress window.
    /// </summary>
    public class frmSync : frmProgress
    {
        /// <summary>
        /// Both dates default to today, which is what a caller reads if Sync was never pressed.
        /// </summary>
        public DateTime dtFrom = DateTime.Today;
        public DateTime dtTo = DateTime.Today;
        public bool initProcess = false;
        private Panel pnlSync = new Panel { Dock = DockStyle.Fill };
        private DateTimePicker dtpFrom = new DateTimePicker { Location = new Point(60, 12), Format = DateTimePickerFormat.Short };
        private DateTimePicker dtpTo = new DateTimePicker { Location = new Point(60, 42), Format = DateTimePickerFormat.Short };

        public frmSync()
        {
            Text = "Synchronize Invoices";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(300, 110);
            Button sync = new Button { Text = "Sync", Location = new Point(132, 75) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(213, 75) };
            sync.Click += btnSync_Click;
            pnlSync.Controls.Add(new Label { Text = "From", Location = new Point(12, 15), AutoSize = true });
            pnlSync.Controls.Add(dtpFrom);
            pnlSync.Controls.Add(new Label { Text = "To", Location = new Point(12, 45), AutoSize = true });
            pnlSync.Controls.Add(dtpTo);
            pnlSync.Controls.Add(sync);
            pnlSync.Controls.Add(cancel);
            Controls.Add(pnlSync);
            progressBar.Visible = false;
            AcceptButton = sync;
            CancelButton = cancel;
        }

        private void btnSync_Click(object sender, EventArgs e)
        {
            dtFrom = dtpFrom.Value;
            dtTo = dtpTo.Value;
            initProcess = true;
            Close();
        }

        public void hideSync()
        {
            pnlSync.Visible = false;
            progressBar.Visible = true;
            ClientSize = new Size(300, 47);
        }
    }
}
