/*
 * Shares one Excel host with the add-in loaded and one gateway server among the tests, both
 * started on first use of Host. Parallel runs are disabled because the tests change the same
 * workbook, configuration and store. Tests act through Do, which sends command lines to the host,
 * and through Click, which wraps a command in a Ui that answers the dialogs it opens. Key reads
 * and writes the merchant key in the executable's configuration, and SentCode pulls one-time codes
 * from the gateway's outbox text.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Gateway;
using ExcelStandIn;
using Microsoft.Office.Tools.Ribbon;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalroZo.Tests
{
    /// <summary>
    /// One Excel (the host program, with the add-in loaded as Excel loads it) and one gateway
    /// stand-in for the whole run, as a user has them.
    /// </summary>
    static class Session
    {
        /// <summary>
        /// Collects what the host writes to its console; tests search it for error text.
        /// </summary>
        public static readonly StringWriter Console = new StringWriter();
        /// <summary>
        /// Receives what the gateway sends, including one-time codes, which SentCode searches.
        /// </summary>
        public static readonly StringWriter Outbox = new StringWriter();
        private static ExcelHost host;
        private static GatewayServer gateway;

        public static ExcelHost Host
        {
            get
            {
                // Starts the gateway first, on the port of the gwurl setting, so the add-in can
                // reach it once the host loads; TextWriter.Synchronized serializes the server's
                // writes to the outbox.
                if (host == null)
                {
                    gateway = new GatewayServer(new Uri(ConfigurationManager.AppSettings["gwurl"]).Port, TextWriter.Synchronized(Outbox));
                    gateway.Start();
                    host = new ExcelHost(Console);
                    host.Start();
                }
                return host;
            }
        }

        /// <summary>
        /// Reading Host first ensures the gateway exists before its store is returned.
        /// </summary>
        public static Store Store { get { return Host != null ? gateway.Store : null; } }

        public static rbnMain Ribbon { get { return (rbnMain)Host.Ribbon; } }

        public static Excel.Worksheet Sheet(int index)
        {
            return Host.Application.ActiveWorkbook.Sheets[index];
        }

        /// <summary>The user's command line, as typed into the host.</summary>
        public static void Do(params string[] commands)
        {
            foreach (string command in commands) Host.Execute(command);
        }

        /// <summary>The merchant's key as the add-in reads it.</summary>
        public static string Key
        {
            get
            {
                // The cache is dropped before reading so a key the add-in saved is seen instead of
                // a cached value.
                ExcelHost.DropConfigCache();
                return ConfigurationManager.AppSettings["enc_key"];
            }
            set
            {
                // Writes to the running executable's configuration file, where the enc_key setting
                // must already exist, and drops the cache so the add-in reads the new value.
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                config.AppSettings.Settings["enc_key"].Value = value;
                config.Save(ConfigurationSaveMode.Modified);
                ExcelHost.DropConfigCache();
            }
        }

        /// <summary>The last one-time code the gateway sent to that email.</summary>
        public static string SentCode(string email)
        {
            // Takes the last match so a second sign-in with the same email uses the newer code;
            // Last throws if no code was sent.
            return Regex.Matches(Outbox.ToString(), "OTP for " + Regex.Escape(email) + ": (\\d+)").Cast<Match>().Last().Groups[1].Value;
        }

        private static int merchants;

        public static string NewEmail()
        {
            // A counter plus the current ticks makes each email unique, so each call gives a
            // merchant the gateway has not seen.
            return "merchant" + (++merchants) + "." + DateTime.Now.Ticks + "@shop.example";
        }

        /// <summary>A registered merchant on a new invoicing workbook, its entry sheet active.</summary>
        public static void NewRegisteredWorkbook()
        {
            Register(NewEmail());
            NewWorkbook();
        }

        public static void Register(string email)
        {
            // Registration runs on a fresh workbook with the key blanked, so it takes the
            // three-dialog path of a new merchant.
            Host.Application.Workbooks.Add();
            Key = "";
            Ribbon.btnRegister.Enabled = true;
            Click("Register", Ui.Fill(email), Ui.Fill("Asha Traders", "9876543210"), f => Ui.Fill(SentCode(email))(f));
        }

        public static void NewWorkbook()
        {
            Host.Application.Workbooks.Add();
            // Enabling the button first lets the click work whatever state an earlier test left.
            Ribbon.btnNewInv.Enabled = true;
            Click("New Invoice");
        }

        public static readonly string Tomorrow = DateTime.Today.AddDays(1).ToString("dd-MM-yyyy");

        public static Ui Click(string button, params Action<System.Windows.Forms.Form>[] answers)
        {
            Ui ui = new Ui(answers);
            // Disposing stops the timer once the command returns, so a later dialog is not
            // answered by this Ui.
            using (ui)
                Do("click " + button);
            return ui;
        }

        public static Ui SendThreeInvoices()
        {
            NewRegisteredWorkbook();
            TypeRows(new[] { "Ravi Kumar", "ravi@cust.com", "", "Website design", "1500" },
                     new[] { "Meena", "", "9876543210", "Logo work", "250.5", Tomorrow },
                     new[] { "Arun", "arun@cust.in", "9123456780", "Hosting, one year", "99" });
            return Click("Send Invoice");
        }

        /// <summary>Types rows into the entry sheet from row 5, one cell per value.</summary>
        public static void TypeRows(params string[][] rows)
        {
            Do("sheet 1");
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++)
                    Do("set " + (char)('A' + c) + (5 + r) + " " + rows[r][c]);
        }

        /// <summary>Runs a user's action under a regional format, e.g. fr-FR with its decimal comma.</summary>
        public static T InCulture<T>(string culture, Func<T> action)
        {
            System.Globalization.CultureInfo before = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Restored in finally so a failing action does not leave the changed culture for later
            // tests.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture);
            try { return action(); }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = before; }
        }

        public static string Text(Excel.Worksheet sheet, int row, int column)
        {
            return ((Excel.Range)sheet.Cells[row, column]).Text;
        }

        public static string Fill(Excel.Worksheet sheet, int row, int column)
        {
            Excel.Range cell = sheet.Cells[row, column];
            System.Drawing.Color color = System.Drawing.ColorTranslator.FromOle((int)cell.Interior.Color);
            // Returns the interior colour as six lowercase hex digits in red, green, blue order,
            // or none when the cell has no fill; FromOle reads Excel's OLE integer, whose low byte
            // is red.
            return cell.Interior.HasFill ? color.R.ToString("x2") + color.G.ToString("x2") + color.B.ToString("x2") : "none";
        }
    }

    /// <summary>
    /// Answers the dialogs a click opens, in order, as a user would; message boxes are read and
    /// closed (or answered with MessageButton). Anything else left open is cancelled.
    /// </summary>
    class Ui : IDisposable
    {
        private readonly Queue<Action<Form>> dialogs;
        /// <summary>
        /// A Windows Forms timer ticks on the UI thread, so it keeps firing while a modal dialog
        /// runs its own message loop.
        /// </summary>
        private readonly Timer timer = new Timer { Interval = 50 };
        public readonly List<string> Messages = new List<string>();
        public readonly List<string> Dialogs = new List<string>();
        public string MessageButton;

        public Ui(params Action<Form>[] dialogs)
        {
            this.dialogs = new Queue<Action<Form>>(dialogs);
            timer.Tick += delegate { Answer(); };
            timer.Start();
        }

        private void Answer()
        {
            // Open forms are copied to a list first because answering closes forms, which would
            // change the collection during enumeration.
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal).ToList())
            {
                if (form.GetType().Name == "MessageBoxForm")
                {
                    // The message text is read by reflection from the message box form's private
                    // msgbox_text field.
                    Messages.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                    // Ampersands are stripped from captions before matching MessageButton; with no
                    // match, or no MessageButton set, the box is just closed.
                    Button button = Buttons(form).FirstOrDefault(b => b.Text.Replace("&", "") == MessageButton);
                    if (button != null) button.PerformClick(); else form.Close();
                }
                else
                {
                    Dialogs.Add(form.GetType().Name);
                    // Each other dialog takes the next answer in order, and once answers run out
                    // it is closed.
                    if (dialogs.Count > 0) dialogs.Dequeue()(form);
                    else form.Close();
                }
            }
        }

        private static IEnumerable<Control> All(Control parent)
        {
            // Walks the control tree depth first, each control before its children.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        private static IEnumerable<Button> Buttons(Form form)
        {
            return All(form).OfType<Button>();
        }

        /// <summary>Types the texts into the dialog's fields in order, then presses its first button (OK, Sync).</summary>
        public static Action<Form> Fill(params object[] values)
        {
            return form =>
            {
                var textBoxes = All(form).OfType<TextBox>().ToList();
                var pickers = All(form).OfType<DateTimePicker>().ToList();
                for (int i = 0; i < values.Length; i++)
                {
                    // DateTime values go to date pickers and strings to text boxes, both by the
                    // value's own index; Fill(yesterday, today) sets pickers 0 and 1.
                    if (values[i] is DateTime) pickers[i].Value = (DateTime)values[i];
                    else textBoxes[i].Text = (string)values[i];
                }
                // The first button in the depth-first walk is pressed as the confirming one.
                Buttons(form).First().PerformClick();
            };
        }

        /// <summary>
        /// Closes the dialog without pressing any button, which the add-in treats as ending the
        /// flow.
        /// </summary>
        public static readonly Action<Form> Cancel = form => form.Close();

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
