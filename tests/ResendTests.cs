/*
 * Covers re-sending invoices already sent and listed on the status sheet (sheet 2, rows 5 to 7),
 * through the Resend Invoice button and the cell menu, and also the ReadMe button. Each resend
 * test first sends three invoices and then acts. It then reads each row's resend count from the
 * gateway store, matched by the invoice id in column 8, along with the fill of the status cell in
 * column 6.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;
using static JalroZo.Tests.Session;

namespace JalroZo.Tests
{
    public class ResendTests
    {
        /// <summary>
        /// For status rows 5 to 7, finds the gateway invoice whose id matches column 8 and returns
        /// its resend count in row order.
        /// </summary>
        private static int[] Resends()
        {
            return new[] { 5, 6, 7 }.Select(r => Store.Invoices.Single(i => i.Id == Text(Sheet(2), r, 8)).ResendCount).ToArray();
        }

        [Fact]
        public void Resend_all_re_sends_every_unpaid_invoice_after_a_yes()
        {
            SendThreeInvoices();

            Ui no = new Ui { MessageButton = "No" };
            // Answering No to the confirmation resends nothing; disposing the Ui after the click
            // stops its timer answering later boxes.
            using (no) Do("click Resend Invoice");
            Assert.Equal(new[] { 0, 0, 0 }, Resends());

            Ui yes = new Ui { MessageButton = "Yes" };
            using (yes) Do("click Resend Invoice");
            Assert.Equal(new[] { 1, 1, 1 }, Resends());
            Assert.Contains("3 Invoice(s) re-sent", yes.Messages.Last());
            Assert.Equal(new[] { "fdc75b", "fdc75b", "fdc75b" }, new[] { 5, 6, 7 }.Select(r => Fill(Sheet(2), r, 6)));
        }

        [Fact]
        public void Resend_marks_red_an_invoice_the_gateway_refuses()
        {
            SendThreeInvoices();
            // Requesting row 6's payment link from column 7 pays that invoice on the gateway, as
            // the Synchronize test shows, so its resend is refused and stays at zero.
            new WebClient().DownloadString(Text(Sheet(2), 6, 7));

            using (new Ui { MessageButton = "Yes" }) Do("click Resend Invoice");

            Assert.Equal(new[] { 1, 0, 1 }, Resends());
            Assert.Equal(new[] { "fdc75b", "ff0000", "fdc75b" }, new[] { 5, 6, 7 }.Select(r => Fill(Sheet(2), r, 6)));
        }

        [Fact]
        public void The_cell_menu_re_sends_the_selected_rows_only()
        {
            SendThreeInvoices();
            Do("sheet 2");

            Ui ui = new Ui();
            // The selection B5:C5 plus D7 touches rows 5 and 7 only, so row 6 stays at zero and
            // the single message counts two.
            using (ui) Do("select B5:C5,D7", "menu Resend Invoice");

            Assert.Equal(new[] { 1, 0, 1 }, Resends());
            Assert.Contains("2 Invoice(s) re-sent", ui.Messages.Single());
        }

        [Fact]
        public void ReadMe_hands_the_README_to_the_system_opener()
        {
            // Walks up from the test binaries to the folder holding the solution file, against
            // which README.md is resolved.
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "JalroZo.slnx"))) root = Path.GetDirectoryName(root);
            // Builds a throwaway folder with an xdg-open script that writes its first argument to
            // a file named opened, then puts the folder first on PATH so that script is what gets
            // run.
            string opener = Path.Combine(Path.GetTempPath(), "opener" + DateTime.Now.Ticks);
            Directory.CreateDirectory(opener);
            File.WriteAllText(Path.Combine(opener, "xdg-open"), "#!/bin/sh\necho \"$1\" > \"$(dirname \"$0\")/opened\"\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(opener, "xdg-open")).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH"), cwd = Environment.CurrentDirectory;
            Environment.SetEnvironmentVariable("PATH", opener + ":" + path);
            // The working directory is set to the root because the opened path may be relative;
            // the assertion resolves it against the root.
            Environment.CurrentDirectory = root;
            try
            {
                Do("click ReadMe");
                // The script runs as a separate process, so this polls up to 50 times at 100 ms,
                // about five seconds, for its output file.
                for (int i = 0; i < 50 && !File.Exists(Path.Combine(opener, "opened")); i++) System.Threading.Thread.Sleep(100);
            }
            finally
            {
                // PATH and the working directory are restored even on failure so later tests run
                // in the usual environment.
                Environment.SetEnvironmentVariable("PATH", path);
                Environment.CurrentDirectory = cwd;
            }

            string opened = File.ReadAllText(Path.Combine(opener, "opened")).Trim();
            Assert.Equal(Path.GetFullPath(Path.Combine(root, "README.md")), Path.GetFullPath(Path.Combine(root, opened)));
        }
    }
}
