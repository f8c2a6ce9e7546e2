using System.Drawing;
using System.Windows.Forms;

namespace JalroZo
{
    /// <summary>
    /// Shows the progress of a long gateway operation, from 0 to 100.
    /// </summary>
    public class frmProgress : Form
    {
        private ProgressBar progressBar = new ProgressBar { Location = new Point(12, 12), Size = new Size(276, 23) };

        public frmProgress()
        {
            Text = "SolroVia Invoicing";
            ClientSize = new Size(300, 47);
            Controls.Add(progressBar);
        }

        public void showProgress(float percent)
        {
            progressBar.Value = (int)percent;
            progressBar.Refresh();
        }
    }
}
