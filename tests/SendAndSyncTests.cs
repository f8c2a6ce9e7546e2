/*
 * Exercises Send Invoice and Synchronize against the entry sheet (sheet 1, data from row 5) and
 * the status sheet (sheet 2). Sent rows leave sheet 1 and land on sheet 2 with status, payment
 * link, invoice id and dates in columns 6 to 10, checked against the gateway store. A rule break
 * or more than 300 rows refuses the whole batch and writes errors into column 7 of sheet 1.
 * Synchronize asks for a date range, then updates status text and fill from the gateway, including
 * expiry.
 */
using System;
using System.Linq;
using System.Net;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;
using static JalroZo.Tests.Session;

namespace JalroZo.Tests
{
    public class SendAndSyncTests
    {
        [Fact]
        public void Send_moves_each_sent_row_to_the_status_sheet_as_unpaid()
        {
            // Invoices added by this test are the ones past this count in the store, in send
            // order.
            int before = Store.Invoices.Count;
            // Sending under fr-FR, whose decimal separator is a comma, checks that the typed
            // amount 250.5 is still read as 250.5.
            Ui ui = InCulture("fr-FR", SendThreeInvoices);

            Assert.Contains("3 Invoice(s) processed", ui.Messages.Single());
            var sent = Store.Invoices.Skip(before).ToList();
            // Meena's row has no email, so the store's null is mapped to empty for the comparison.
            Assert.Equal(new[] { "ravi@cust.com", "", "arun@cust.in" }, sent.Select(i => i.CustomerEmail ?? ""));
            Assert.Equal(250.5m, sent[1].Amount);
            // Meena's row gave tomorrow as its expiry in the sixth entry column.
            Assert.Equal(DateTime.Today.AddDays(1), sent[1].ExpiresOn.Date);
            for (int row = 5; row <= 7; row++)
            {
                Excel.Worksheet status = Sheet(2);
                Assert.Equal("UNPAID", Text(status, row, 6));
                Assert.Equal("fdc75b", Fill(status, row, 6));
                Assert.Equal(sent[row - 5].Link, Text(status, row, 7));
                Assert.Equal(sent[row - 5].Id, Text(status, row, 8));
                // Column 9 holds the creation time formatted dd-MM-yyyy HH:mm:ss.
                Assert.Equal(sent[row - 5].CreatedOn.ToString("dd-MM-yyyy HH:mm:ss"), Text(status, row, 9));
            }
            Assert.Equal("Meena", Text(Sheet(2), 6, 1));
            Assert.Equal("9876543210", Text(Sheet(2), 6, 3));
            // Three invoices filled status rows 5 to 7, so the next free row is 8.
            Assert.Equal(8, Ribbon.NewStatusRow);
            Assert.Equal("", Text(Sheet(1), 5, 1));
            Assert.Equal(2.0, ((Excel.Range)Sheet(1).Cells[1048576, 1]).Value2);
            Assert.True(Ribbon.btnSync.Enabled);
            Assert.True(Ribbon.btnResend.Enabled);
        }

        [Fact]
        public void Send_takes_an_invoicing_workbook_that_New_Invoice_finds_already_marked()
        {
            NewRegisteredWorkbook();
            // As in a new session that opens the saved invoicing workbook after Excel started.
            Ribbon.activeWorkbook = null;
            Ribbon.btnNewInv.Enabled = true;
            Click("New Invoice");
            TypeRows(new[] { "Ravi Kumar", "ravi@cust.com", "", "Website design", "1500" });

            Ui ui = Click("Send Invoice");

            Assert.Contains("1 Invoice(s) processed", ui.Messages.Single());
            Assert.Equal("UNPAID", Text(Sheet(2), 5, 6));
        }

        [Fact]
        public void Synchronize_marks_a_paid_invoice_and_leaves_the_others_unpaid()
        {
            SendThreeInvoices();
            // Requesting row 6's payment link pays that invoice on the gateway.
            new WebClient().DownloadString(Text(Sheet(2), 6, 7));

            // Cancelling the date dialog leaves the statuses untouched and the sheet still
            // protected.
            Ui ui = Click("Synchronize", Ui.Cancel);
            Assert.Equal("UNPAID", Text(Sheet(2), 6, 6));
            Assert.Empty(ui.Messages);
            Assert.True(Sheet(2).ProtectContents);

            // The range from yesterday to today covers all three new invoices, and is picked under
            // fr-FR.
            ui = InCulture("fr-FR", () => Click("Synchronize", Ui.Fill(DateTime.Today.AddDays(-1), DateTime.Today)));
            Assert.Contains("3 Invoice(s) synced", ui.Messages.Single());
            Assert.Equal(new[] { "UNPAID", "PAID", "UNPAID" }, new[] { 5, 6, 7 }.Select(r => Text(Sheet(2), r, 6)));
            Assert.Equal("33cc00", Fill(Sheet(2), 6, 6));
        }

        [Fact]
        public void Synchronize_marks_an_unpaid_invoice_past_its_expiry()
        {
            SendThreeInvoices();
            Gateway.Invoice expired = Store.Invoices.Single(i => i.Id == Text(Sheet(2), 7, 8));
            // The invoice is edited under Store.Sync because the gateway server reads the same
            // invoices while serving the add-in.
            lock (Store.Sync) expired.ExpiresOn = DateTime.Today.AddDays(-1);

            Click("Synchronize", Ui.Fill(DateTime.Today, DateTime.Today));

            Assert.Equal("UNPAID AND EXPIRED", Text(Sheet(2), 7, 6));
            Assert.Equal("ff0000", Fill(Sheet(2), 7, 6));
            // Column 10 then shows the expiry time.
            Assert.Equal(DateTime.Today.AddDays(-1).ToString("dd-MM-yyyy HH:mm:ss"), Text(Sheet(2), 7, 10));
            Assert.Equal("UNPAID", Text(Sheet(2), 6, 6));
        }

        [Fact]
        public void Send_refuses_the_batch_when_a_row_breaks_a_rule()
        {
            NewRegisteredWorkbook();
            int before = Store.Invoices.Count;
            // Each row breaks a different rule, except the sixth, which gets an empty error cell.
            // The last row collects several errors joined by "; ".
            TypeRows(new[] { "Ravi Kumar", "ravi@cust", "", "Website design", "1500" },
                     new[] { "Meena", "meena@cust.com", "", "", "250" },
                     new[] { "Arun", "arun@cust.in", "", "Item #1", "99" },
                     new[] { "Asha", "asha@cust.in", "", "Hosting", "99", DateTime.Today.ToString("dd-MM-yyyy") },
                     new[] { "Nobody", "", "", "Hosting", "99" },
                     new[] { "Ravi Second", "ravi@cust.com", "", "Hosting", "99" },
                     new[] { "Bad Phone 2", "", "5876543210", "A description longer than forty characters", "" });

            Ui ui = Click("Send Invoice");

            Assert.Contains("No invoice(s) created or error(s)", ui.Messages.Single());
            Assert.Equal(before, Store.Invoices.Count);
            // The entry sheet gets the heading Error in row 4 of column 7 and one message per data
            // row below it.
            Assert.Equal("Error", Text(Sheet(1), 4, 7));
            Assert.Equal(new[]
            {
                "Invalid email address.",
                "Description cannot be blank and cannot contain special characters except comma, spaces and '.'",
                "Description cannot contain special characters except comma, spaces and '.'",
                "Expiry date must be a future date from today",
                "Email address or Mobile number is required.",
                "",
                "Invalid Customer Name.; Invalid mobile number.; Description should not be more than 40 characters; Total Amount must be numeric.",
            }, Enumerable.Range(5, 7).Select(r => Text(Sheet(1), r, 7)));
            // The offending cell's font is checked as red; Excel reports colours as OLE integers,
            // hence the conversion.
            Assert.Equal(System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.Red), (int)((Excel.Range)Sheet(1).Cells[5, 2]).Font.Color);
            Assert.Equal("Ravi Kumar", Text(Sheet(1), 5, 1));
        }

        [Fact]
        public void Send_refuses_more_than_300_rows()
        {
            NewRegisteredWorkbook();
            int before = Store.Invoices.Count;
            // 301 rows is one past the limit, and all of them stay on the entry sheet, the last at
            // row 305 (5 + 300).
            TypeRows(Enumerable.Range(1, 301).Select(i => new[] { "Ravi", "ravi@cust.com", "", "Item " + i, "10" }).ToArray());

            Ui ui = Click("Send Invoice");

            Assert.Contains("301 Invoices detected", ui.Messages.Single());
            Assert.Equal(before, Store.Invoices.Count);
            Assert.Equal("Item 301", Text(Sheet(1), 305, 4));
        }

        [Fact]
        public void Send_records_the_gateway_refusal_of_a_row()
        {
            NewRegisteredWorkbook();
            // An amount of -5 passes the add-in's checks but the gateway rejects it. That row is
            // recorded with the gateway's message and no id, while the second row is sent
            // normally.
            TypeRows(new[] { "Ravi Kumar", "ravi@cust.com", "", "Website design", "-5" },
                     new[] { "Meena", "", "9876543210", "Logo work", "250.5" });

            Ui ui = Click("Send Invoice");

            Assert.Contains("ended with server errors", ui.Messages.Single());
            Assert.Equal("SUCCESS - Amount must be greater than zero", Text(Sheet(2), 5, 6));
            Assert.Equal("none", Fill(Sheet(2), 5, 6));
            Assert.Equal("", Text(Sheet(2), 5, 8));
            Assert.Equal("UNPAID", Text(Sheet(2), 6, 6));
        }
    }
}
