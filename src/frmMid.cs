using System.Windows.Forms;

namespace JalroZo
{
    /// <summary>
    /// Asks the merchant's email, the first step of registration.
    /// </summary>
    public class frmMid : frmPrompt
    {
        public string email = "";
        private TextBox txtEmail;

        public frmMid() : base("SolroVia Registration")
        {
            txtEmail = AddField("Registered or new email address");
            AddButtons();
        }

        protected override void Accept()
        {
            email = txtEmail.Text.Trim();
        }
    }
}
