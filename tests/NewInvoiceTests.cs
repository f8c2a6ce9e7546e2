using System.Linq;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;
using static JalroZo.Tests.Session;

namespace JalroZo.Tests
{
    public class NewInvoiceTests
    {
        [Fact]
        public void Load_leaves_New_Invoice_disabled_on_a_workbook_already_marked()
        {
            Excel.Workbook book = Host.Application.Workbooks.Add();
            Do("set A1048576 1");
            Ribbon.btnNewInv.Enabled = true;
            Ribbon.PerformLoad();
            // Enabled was forced true just above, so false here shows Load itself disabled it.
            Assert.False(Ribbon.btnNewInv.Enabled);

            Host.Application.Workbooks.Add();
            Ribbon.btnNewInv.Enabled = true;
            Ribbon.PerformLoad();
            Assert.True(Ribbon.btnNewInv.Enabled);
        }

        [Fact]
        public void New_Invoice_builds_the_two_sheets_and_asks_an_unregistered_user_to_register()
        {
            Key = "";
            Host.Application.Workbooks.Add();
            Ribbon.btnNewInv.Enabled = true;
            Ribbon.btnRegister.Enabled = false;
            Ui ui = Click("New Invoice");

            Excel.Workbook book = Host.Application.ActiveWorkbook;
            Assert.Equal(2, book.Sheets.Count);
            Assert.Equal("Add New Invoice", Sheet(1).Name);
            Assert.Equal("Invoice Status", Sheet(2).Name);
            Assert.Equal(new[] { "Customer Name", "Email", "Mobile No", "Description", "Total Amount" }, Enumerable.Range(1, 5).Select(c => Text(Sheet(1), 4, c)));
            Assert.StartsWith("Expiry Date", Text(Sheet(1), 4, 6));
            Assert.Equal(new[] { "Status", "Payment Link", "Invoice ID", "Created On", "Expires On" }, Enumerable.Range(6, 5).Select(c => Text(Sheet(2), 4, c)));
            Assert.Equal(1, Sheet(1).Shapes.Count);
            Assert.Equal(2, Sheet(2).Shapes.Count);
            // The click writes the same mark the first test plants by hand.
            Assert.Equal(1.0, ((Excel.Range)Sheet(1).Cells[1048576, 1]).Value2);
            Assert.Equal(5, Ribbon.NewStatusRow);
            Assert.Same(Sheet(1), book.ActiveSheet);
            Assert.Contains("You need to Register", ui.Messages.Single());
            Assert.False(Ribbon.btnNewInv.Enabled);
            Assert.True(Ribbon.btnRegister.Enabled);
            Assert.False(Ribbon.btnSend.Enabled);
        }
    }
}
