using System.Windows.Forms;

namespace JalroZo
{
    /// <summary>
    /// Asks the one-time code sent to the merchant's mobile and email.
    /// </summary>
    public class frmOtp : frmPrompt
    {
        public string otp = "";
        private TextBox txtOtp;

        public frmOtp() : base("SolroVia Verification")
        {
            txtOtp = AddField("One-time code (OTP)");
            AddButtons();
        }

        protected override void Accept()
        {
            otp = txtOtp.Text.Trim();
        }
    }
}
