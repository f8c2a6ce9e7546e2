/*
 * Dialog that collects a new merchant's name and mobile number. frmPrompt builds the two fields
 * and the buttons, and the Accept override copies both boxes, trimmed, into name and mobile, which
 * stay "" until it runs.
 */
using System.Windows.Forms;

namespace JalroZo
{
    /// <summary>
    /// Asks a new merchant's name and mobile number.
    /// </summary>
    public class frmMid1 : frmPrompt
    {
        public string name = "";
        public string mobile = "";
        private TextBox txtName;
        private TextBox txtMobile;

        public frmMid1() : base("SolroVia Sign Up")
        {
            txtName = AddField("Merchant name");
            txtMobile = AddField("Mobile number");
            AddButtons();
        }

        protected override void Accept()
        {
            name = txtName.Text.Trim();
            mobile = txtMobile.Text.Trim();
        }
    }
}
