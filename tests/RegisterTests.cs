/*
 * Drives the Register ribbon button from start to finish. Each test clears the saved key and
 * scripts answers to the dialogs the click opens. It then checks the dialog sequence, the message
 * boxes, the gateway's merchant record and the key read back from configuration. A new merchant
 * passes through three dialogs: email, name and mobile, then one-time code. An existing merchant
 * skips the middle dialog, while a wrong code, a gateway error or a cancelled first dialog leaves
 * the key empty.
 */
using System.Linq;
using Xunit;
using static JalroZo.Tests.Session;

namespace JalroZo.Tests
{
    public class RegisterTests
    {
        /// <summary>
        /// Blanks the stored key and re-enables the button before clicking, so each test starts as
        /// an unregistered user whatever an earlier test left; answers are used in the order the
        /// dialogs appear.
        /// </summary>
        private static Ui ClickRegister(params System.Action<System.Windows.Forms.Form>[] answers)
        {
            Key = "";
            Ribbon.btnRegister.Enabled = true;
            return Click("Register", answers);
        }

        [Fact]
        public void A_new_merchant_registers_and_the_saved_key_is_read_back()
        {
            NewWorkbook();
            string email = NewEmail();
            // The code answer is a lambda so SentCode reads the outbox only when the code dialog
            // opens, after the gateway has sent the code; evaluating it here would find no code
            // for this email.
            Ui ui = ClickRegister(Ui.Fill(email), Ui.Fill("Asha Traders", "9876543210"), f => Ui.Fill(SentCode(email))(f));

            Assert.Equal(new[] { "frmMid", "frmMid1", "frmOtp" }, ui.Dialogs);
            Assert.Contains(Key, Store.Merchants.Single(m => m.Email == email).Keys);
            Assert.Equal("9876543210", Store.Merchants.Single(m => m.Email == email).Mobile);
            Assert.Contains("registration successfully done", ui.Messages.Single());
            Assert.True(Ribbon.btnSend.Enabled);
        }

        [Fact]
        public void An_existing_merchant_signs_in_without_name_and_mobile()
        {
            string email = NewEmail();
            Register(email);
            string firstKey = Key;

            Ui ui = ClickRegister(Ui.Fill(email), f => Ui.Fill(SentCode(email))(f));

            Assert.Equal(new[] { "frmMid", "frmOtp" }, ui.Dialogs);
            Assert.NotEqual("", Key);
            // Signing in again yields a fresh key, and the gateway keeps both keys, hence the
            // count of two.
            Assert.NotEqual(firstKey, Key);
            Assert.Equal(2, Store.Merchants.Single(m => m.Email == email).Keys.Count);
        }

        [Fact]
        public void A_wrong_code_saves_no_key()
        {
            string email = NewEmail();
            Ui ui = ClickRegister(Ui.Fill(email), Ui.Fill("Asha Traders", "9876543210"), Ui.Fill("000000x"));

            Assert.Equal("", Key);
            Assert.Contains("registration failed", ui.Messages.Single());
            Assert.Empty(Store.Merchants.Where(m => m.Email == email));
        }

        [Fact]
        public void A_gateway_error_fails_the_registration_and_an_empty_answer_ends_it()
        {
            Ui ui = ClickRegister(Ui.Fill("not an email"));
            Assert.Contains("Registration process failed with error", Console.ToString());
            Assert.Contains("registration failed", ui.Messages.Single());

            // Cancelling the email dialog ends the flow with no further dialog and no message box.
            ui = ClickRegister(Ui.Cancel);
            Assert.Equal(new[] { "frmMid" }, ui.Dialogs);
            Assert.Empty(ui.Messages);
            Assert.Equal("", Key);
        }
    }
}
