using System;
using System.Drawing;
using System.Windows.Forms;

namespace JalroZo
{
    /// <summary>
    /// Asks the range of creation dates to synchronise. Sync sets initProcess and closes the dialog;
    /// the caller then shows the same form again, with hideSync, as its progress window.
    /// </summary>
    public class frmSync : Form
    {
        public DateTime dtFrom = DateTime.Today;
        public DateTime dtTo = DateTime.Today;
        public bool initProcess = false;
        private Panel pnlSync = new Panel { Dock = DockStyle.Fill };
        private DateTimePicker dtpFrom = new DateTimePicker { Location = new Point(60, 12), Format = DateTimePickerFormat.Short };
        private DateTimePicker dtpTo = new DateTimePicker { Location = new Point(60, 42), Format = DateTimePickerFormat.Short };
        private ProgressBar progressBar = new ProgressBar { Location = new Point(12, 12), Size = new Size(276, 23), Visible = false };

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
            Controls.Add(progressBar);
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

        /// <summary>
        /// The owner is Excel's main window. Mono's Form.Show needs a WinForms control as owner, so
        /// any other window shows the form without one.
        /// </summary>
        public new void Show(IWin32Window owner)
        {
            if (Control.FromHandle(owner.Handle) != null) base.Show(owner);
            else base.Show();
        }

        public void hideSync()
        {
            pnlSync.Visible = false;
            progressBar.Visible = true;
            ClientSize = new Size(300, 47);
        }

        public void showProgress(float percent)
        {
            progressBar.Value = (int)percent;
            progressBar.Refresh();
        }
    }
}
