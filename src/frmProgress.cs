using System.Drawing;
using System.Windows.Forms;

namespace JalroZo
{
    /// <summary>
    /// Shows the progress of a long gateway operation, from 0 to 100.
    /// </summary>
    public class frmProgress : Form
    {
        protected ProgressBar progressBar = new ProgressBar { Location = new Point(12, 12), Size = new Size(276, 23) };

        public frmProgress()
        {
            Text = "SolroVia Invoicing";
            ClientSize = new Size(300, 47);
            Controls.Add(progressBar);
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

        public void showProgress(float percent)
        {
            progressBar.Value = (int)percent;
            progressBar.Refresh();
        }
    }
}
