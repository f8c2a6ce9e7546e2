// Excel's part on this machine: a console host that loads the add-in the way Excel and the VSTO
// runtime do, on the in-memory Excel of stubs/Office, and takes a user's actions one command a line.
// Dialogs and message boxes are real WinForms windows.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelStandIn
{
    /// <summary>
    /// Drives the add-in as Excel would: Start loads it onto a new in-memory Excel.Application,
    /// Execute runs one command line against the active workbook, and Stop shuts the add-in down.
    /// Start must run first, because Execute and Stop use Application, Ribbon and addIn, which stay
    /// null until then.
    /// </summary>
    public class ExcelHost
    {
        /// <summary>
        /// Printed for any command word not listed here, including "help".
        /// </summary>
        public const string Help =
            "set CELL TEXT     type TEXT into CELL (A1 address) of the active sheet\n" +
            "sheet N           activate sheet N of the active workbook\n" +
            "select RANGE      select cells of the active sheet (A5:A6,A8)\n" +
            "click BUTTON      click a ribbon button by name or label (btnSend, \"Send Invoice\")\n" +
            "menu CAPTION      click an entry of the cell's right-click menu\n" +
            "print [N]         print sheet N (default: the active one): values, fills, pictures\n" +
            "ribbon            print the ribbon's buttons\n" +
            "quit              close Excel";

        private readonly TextWriter output;
        private IAddInEntryPoint addIn;

        public ExcelHost(TextWriter output)
        {
            this.output = output;
        }

        public Excel.Application Application { get; private set; }
        public RibbonBase Ribbon { get; private set; }

        /// <summary>Starts Excel with its empty first workbook, loads the add-in and shows its ribbon.</summary>
        public void Start()
        {
            Application = new Excel.Application();
            // Each status-bar text the add-in sets is echoed to the output, so its progress
            // messages show up on the console.
            Application.StatusBarChanged += text => output.WriteLine("[status bar] " + text);
            // Takes the first type deriving from AddInBase in the add-in assembly; First throws if
            // there is none, so Start fails before any add-in code runs.
            Type addInType = Assembly.Load("JalroZo").GetTypes().First(t => typeof(AddInBase).IsAssignableFrom(t));
            addIn = (IAddInEntryPoint)Activator.CreateInstance(addInType, new Microsoft.Office.Tools.Excel.ApplicationFactory(Application), null);
            // Initialize comes first: it sets the add-in's Application, which its startup code,
            // run from FinishInitialization, needs in order to reach the Cell command bar.
            addIn.Initialize();
            addIn.FinishInitialization();
            // Only the first ribbon the add-in creates is kept, and the click and ribbon commands
            // search that ribbon alone.
            Ribbon = addIn.CreateRibbonObjects().First();
            Ribbon.PerformLoad();
        }

        public void Stop()
        {
            addIn.OnShutdown();
        }

        /// <summary>Runs one command line; false on quit.</summary>
        public bool Execute(string line)
        {
            // The line splits into at most three parts, so "set A1 hello world" gives set, A1 and
            // "hello world", and cell text keeps its inner spaces.
            string[] parts = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return true;
            // Everything after the command word. For click "Send Invoice", arg keeps the quotes,
            // which are trimmed later where labels and captions are compared.
            string arg = line.Trim().Substring(parts[0].Length).Trim();
            // Read before the switch, so after "sheet 2" the new sheet is the target from the next
            // line on.
            Excel.Worksheet sheet = Application.ActiveWorkbook.ActiveSheet;
            try
            {
                switch (parts[0].ToLowerInvariant())
                {
                    case "set":
                        if (sheet.ProtectContents) { output.WriteLine("The cell is on a protected sheet."); break; }
                        // With only an address ("set B3") the cell gets an empty string. With no
                        // address, parts[1] throws and the catch reports it.
                        sheet.Range[parts[1]].Value2 = parts.Length > 2 ? parts[2] : "";
                        break;
                    case "sheet":
                        ((Excel.Worksheet)Application.ActiveWorkbook.Sheets[int.Parse(arg)]).Activate();
                        break;
                    case "select":
                        sheet.Range[arg].Select();
                        break;
                    case "click":
                        // Tries FindButton with arg as typed first. Failing that, it searches
                        // every tab and group by label with the surrounding quotes trimmed, and
                        // the first match wins.
                        RibbonButton button = Ribbon.FindButton(arg) ?? Ribbon.Tabs.SelectMany(t => t.Groups).SelectMany(g => g.Items)
                            .OfType<RibbonButton>().FirstOrDefault(b => b.Label == arg.Trim('"'));
                        if (button == null) { output.WriteLine("No such button: " + arg); break; }
                        DropConfigCache();
                        button.PerformClick();
                        break;
                    case "menu":
                        foreach (Microsoft.Office.Core.CommandBarControl control in Application.CommandBars["Cell"].Controls)
                        {
                            // There is no break, so every button with this caption runs, and an
                            // unknown caption does nothing and prints nothing.
                            if (control.Caption == arg.Trim('"') && control is Microsoft.Office.Core.CommandBarButton)
                            {
                                DropConfigCache();
                                ((Microsoft.Office.Core.CommandBarButton)control).Execute();
                            }
                        }
                        break;
                    case "print":
                        // With no argument the active sheet is printed. Otherwise arg must parse
                        // as a sheet index, and a non-number throws into the catch.
                        Print(arg == "" ? sheet : (Excel.Worksheet)Application.ActiveWorkbook.Sheets[int.Parse(arg)]);
                        break;
                    case "ribbon":
                        PrintRibbon();
                        break;
                    case "quit":
                        return false;
                    default:
                        output.WriteLine(Help);
                        break;
                }
            }
            catch (Exception ex)
            {
                // A failing command prints one line, and the loop goes on because true is still
                // returned.
                output.WriteLine("Error: " + ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Mono's ConfigurationManager keeps the settings it read, even after RefreshSection; the .NET
        /// Framework under Excel re-reads them. Dropping Mono's cache before each click lets the
        /// add-in see at once a setting it saved, as under Excel.
        /// </summary>
        public static void DropConfigCache()
        {
            object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            if (system != null) system.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(system, null);
        }

        private void Print(Excel.Worksheet sheet)
        {
            output.WriteLine("Sheet " + sheet.Index + " \"" + sheet.Name + "\"" + (sheet.ProtectContents ? " (protected)" : ""));
            foreach (Excel.Shape shape in sheet.Shapes)
                output.WriteLine("  picture " + shape.Name + " at " + shape.Left + "," + shape.Top + " size " + shape.Width + "x" + shape.Height);
            // GroupBy keeps the order in which UsedCells first yields each row. Each line lists
            // cells like "A=Customer Name [fill #8DB4F7]".
            foreach (var row in sheet.UsedCells().GroupBy(c => c.Row))
            {
                output.WriteLine("  " + row.Key + ": " + string.Join(" | ", row.Select(c =>
                    ColumnName(c.Column) + "=" + c.Text + (c.Interior.HasFill ? " [fill " + Rgb(c.Interior.Color) + "]" : ""))));
            }
        }

        private void PrintRibbon()
        {
            foreach (RibbonTab tab in Ribbon.Tabs)
            {
                output.WriteLine("Tab \"" + tab.Label + "\"");
                foreach (RibbonGroup group in tab.Groups)
                    output.WriteLine("  " + group.Label + ": " + string.Join(", ", group.Items.Select(b =>
                        b.Label + " (" + b.Name + ", " + (b.Enabled ? "enabled" : "disabled") + ")")));
            }
        }

        private static string ColumnName(int column)
        {
            string name = "";
            // Subtracting 1 before each step makes 26 give Z rather than a two-letter name. 28
            // yields B and leaves 1, which yields A, so the result is "AB"; zero or less gives "".
            for (; column > 0; column = (column - 1) / 26)
                name = (char)('A' + (column - 1) % 26) + name;
            return name;
        }

        private static string Rgb(object oleColor)
        {
            // OLE colours keep red in the low byte, so FromOle is needed to separate R, G and B.
            // The header fill 141,180,247 prints as #8DB4F7.
            System.Drawing.Color color = System.Drawing.ColorTranslator.FromOle(Convert.ToInt32(oleColor));
            return "#" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
        }
    }

    public static class Program
    {
        /// <summary>
        /// WinForms windows the add-in opens need a single-threaded apartment thread.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            ExcelHost host = new ExcelHost(Console.Out);
            host.Start();
            Console.WriteLine("Excel stand-in started with the add-in loaded. Type 'help' for the commands.");
            string line;
            // Ends on quit or at the end of input, such as a piped script running out, and Stop
            // runs in both cases.
            while ((line = Console.ReadLine()) != null && host.Execute(line))
            {
                // Lets the windows that a command closed go away while the next line is awaited.
                System.Windows.Forms.Application.DoEvents();
            }
            host.Stop();
        }
    }
}
