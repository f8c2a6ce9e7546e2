// Stand-in for Excel's object model (application, workbooks, sheets, ranges, cell formats), written
// so the add-in can run here on Mono without Excel. This is not Microsoft's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Imitates a small part of Excel's object model: an Application owns Workbooks, each Workbook
    /// owns Sheets, and each Worksheet keeps only the cells it has touched in a dictionary keyed by
    /// row and column, plus a map of column widths. A Range is a view of a sheet as one or more
    /// rectangles, and it reads and writes through its Worksheet. Input turns assigned values into
    /// stored ones, and NumFmt turns them back into display text. Interior, Font and Borders format
    /// every cell a range covers, creating cells as needed, and Insert and Delete rebuild the cell
    /// dictionary under shifted keys.
    /// </summary>
    public enum XlMousePointer { xlDefault = -4143, xlNorthwestArrow = 1, xlWait = 2, xlIBeam = 3 }
    public enum XlWBATemplate { xlWBATWorksheet = -4167, xlWBATChart = -4109 }
    public enum XlDirection { xlUp = -4162, xlDown = -4121, xlToLeft = -4159, xlToRight = -4161 }
    public enum XlDeleteShiftDirection { xlShiftUp = -4162, xlShiftToLeft = -4159 }
    public enum XlInsertShiftDirection { xlShiftDown = -4121, xlShiftToRight = -4161 }
    public enum XlInsertFormatOrigin { xlFormatFromLeftOrAbove = 0, xlFormatFromRightOrBelow = 1 }
    public enum XlVAlign { xlVAlignCenter = -4108, xlVAlignTop = -4160, xlVAlignBottom = -4107 }
    public enum XlHAlign { xlHAlignCenter = -4108, xlHAlignLeft = -4131, xlHAlignRight = -4152, xlHAlignGeneral = 1 }
    public enum XlLineStyle { xlContinuous = 1, xlDash = -4115, xlLineStyleNone = -4142 }
    public enum XlBorderWeight { xlHairline = 1, xlThin = 2, xlMedium = -4138, xlThick = 4 }
    public enum XlColorIndex { xlColorIndexAutomatic = -4105, xlColorIndexNone = -4142 }
    public enum XlBordersIndex { xlEdgeLeft = 7, xlEdgeTop = 8, xlEdgeBottom = 9, xlEdgeRight = 10, xlInsideVertical = 11, xlInsideHorizontal = 12 }

    public class Application
    {
        private object statusBar = false;

        /// <summary>
        /// Excel started through automation opens with no workbook, but this stub adds one at once,
        /// and its CommandBars hold only a bar named Cell rather than Excel's full set.
        /// </summary>
        public Application()
        {
            Workbooks = new Workbooks(this);
            CommandBars = new Core.CommandBars("Cell");
            Cursor = XlMousePointer.xlDefault;
            ScreenUpdating = true;
            Workbooks.Add();
        }

        /// <summary>Host-facing: raised with the new value whenever StatusBar is set.</summary>
        public event Action<object> StatusBarChanged;

        public Workbooks Workbooks { get; }
        public Core.CommandBars CommandBars { get; }
        public Workbook ActiveWorkbook { get; internal set; }
        /// <summary>The active sheet's selection (each sheet keeps its own, A1 at first).</summary>
        public object Selection => ActiveWorkbook?.ActiveWorksheet.Selection;
        /// <summary>
        /// Cursor and ScreenUpdating are only stored values in this stub; in Excel they change the
        /// mouse pointer and the redrawing of the screen.
        /// </summary>
        public XlMousePointer Cursor { get; set; }
        public bool ScreenUpdating { get; set; }

        /// <summary>False while Excel shows its own status text, otherwise the text set last.</summary>
        public object StatusBar
        {
            // StatusBar has only a setter in this stub, while Excel's can also be read.
            set
            {
                object v = value;
                statusBar = v == null || v is bool b && !b ? (object)false : Convert.ToString(v, CultureInfo.InvariantCulture);
                StatusBarChanged?.Invoke(statusBar);
            }
        }
    }

    public class Workbooks
    {
        private readonly Application app;

        internal Workbooks(Application app) { this.app = app; }

        /// <summary>A new one-sheet workbook, made the active one.</summary>
        public Workbook Add([Optional] object Template)
        {
            // Excel opens the template file named by the path; this stub throws
            // NotSupportedException instead.
            if (Template is string) throw new NotSupportedException("Workbooks from template files are not supported here.");
            var wb = new Workbook(app);
            wb.Activate();
            return wb;
        }
    }

    public class Workbook
    {
        internal Worksheet ActiveWorksheet;

        internal Workbook(Application app)
        {
            Application = app;
            Sheets = new Sheets(this);
            ActiveWorksheet = Sheets.AddSheet(0);
        }

        public Application Application { get; }
        public Sheets Sheets { get; }
        public dynamic ActiveSheet => ActiveWorksheet;
        public void Activate() => Application.ActiveWorkbook = this;
    }

    public class Sheets
    {
        internal readonly List<Worksheet> list = new List<Worksheet>();
        private int counter;

        internal Sheets(Workbook parent) { Parent = parent; }

        public Workbook Parent { get; }
        public int Count => list.Count;
        public dynamic this[object Index] => Find(Index);

        /// <summary>Inserts sheets before/after the given one (default: before the active sheet); the new one becomes active.</summary>
        public dynamic Add([Optional] object Before, [Optional] object After, [Optional] object Count, [Optional] object Type)
        {
            // Type is ignored, so every new sheet is a worksheet, where Excel would add a chart
            // sheet when Type asks for one.
            int pos = Util.Given(Before) ? Find(Before).Index - 1 : Util.Given(After) ? Find(After).Index : Parent.ActiveWorksheet.Index - 1;
            Worksheet w = null;
            for (int i = 0; i < (Util.Given(Count) ? Util.ToInt(Count) : 1); i++) w = AddSheet(pos + i);
            w.Activate();
            return w;
        }

        internal Worksheet Find(object index)
        {
            if (index is Worksheet w) return w.Parent == Parent ? w : throw Util.BadIndex();
            return (index is string s ? list.Find(x => Util.Same(x.Name, s)) : Util.At(list, index)) ?? throw Util.BadIndex();
        }

        internal Worksheet AddSheet(int pos)
        {
            string name;
            do name = "Sheet" + ++counter; while (list.Exists(s => Util.Same(s.Name, name)));
            var w = new Worksheet(Parent, name);
            list.Insert(pos, w);
            return w;
        }
    }

    public class Worksheet
    {
        internal Dictionary<long, Cell> cells = new Dictionary<long, Cell>();
        internal Dictionary<int, double> widths = new Dictionary<int, double>();
        internal Range selection;
        private string name, password = "";
        private bool isProtected;

        internal Worksheet(Workbook parent, string name)
        {
            Parent = parent;
            this.name = name;
            Range = new RangeIndexer(this);
        }

        public Workbook Parent { get; }
        public int Index => Parent.Sheets.list.IndexOf(this) + 1;
        public RangeIndexer Range { get; }
        public Range get_Range(object Cell1, [Optional] object Cell2) => Range[Cell1, Cell2];
        public Shapes Shapes { get; } = new Shapes();
        public Range Cells => new Range(this, new[] { Rect.Sheet });
        public bool ProtectContents { get; private set; }
        internal Range Selection => selection ?? (selection = Range["A1"]);

        public string Name
        {
            get => name;
            set
            {
                if (string.IsNullOrEmpty(value) || value.Length > 31 || value.IndexOfAny(@":\/?*[]".ToCharArray()) >= 0 || value[0] == '\'' || value.EndsWith("'"))
                    throw new COMException("You typed an invalid name for a sheet or chart.", Util.HResult);
                if (Parent.Sheets.list.Any(s => s != this && Util.Same(s.Name, value)))
                    throw new COMException("That name is already taken. Try a different one.", Util.HResult);
                name = value;
            }
        }

        /// <summary>Host-facing: the single-cell ranges that hold a value, row by row.</summary>
        public IEnumerable<Range> UsedCells() => cells.Where(kv => kv.Value.Value != null).Select(kv => kv.Key).OrderBy(k => k)
            .Select(k => new Range(this, new[] { new Rect(Key.Row(k), Key.Col(k), Key.Row(k), Key.Col(k)) })).ToList();

        public void Activate()
        {
            Parent.ActiveWorksheet = this;
            Parent.Activate();
        }

        /// <summary>
        /// Only Password and Contents are used; the drawing-object, scenario, interface-only and
        /// Allow options that Excel records are ignored.
        /// </summary>
        public void Protect([Optional] object Password, [Optional] object DrawingObjects, [Optional] object Contents, [Optional] object Scenarios,
            [Optional] object UserInterfaceOnly, [Optional] object AllowFormattingCells, [Optional] object AllowFormattingColumns,
            [Optional] object AllowFormattingRows, [Optional] object AllowInsertingColumns, [Optional] object AllowInsertingRows,
            [Optional] object AllowInsertingHyperlinks, [Optional] object AllowDeletingColumns, [Optional] object AllowDeletingRows,
            [Optional] object AllowSorting, [Optional] object AllowFiltering, [Optional] object AllowUsingPivotTables)
        {
            if (!isProtected) password = Util.Given(Password) ? Convert.ToString(Password) : "";
            isProtected = true;
            ProtectContents = !Util.Given(Contents) || Convert.ToBoolean(Contents);
        }

        public void Unprotect([Optional] object Password)
        {
            if (isProtected && password != "" && (Util.Given(Password) ? Convert.ToString(Password) : "") != password)
                throw new COMException("The password you supplied is not correct.", Util.HResult);
            isProtected = ProtectContents = false;
        }

        internal Cell Get(int r, int c) => cells.TryGetValue(Key.Of(r, c), out Cell x) ? x : null;

        internal Cell Touch(int r, int c) => Get(r, c) ?? (cells[Key.Of(r, c)] = new Cell());

        /// <summary>
        /// No protection check is made, so values are written into a protected sheet where Excel
        /// would refuse to change locked cells.
        /// </summary>
        internal void SetValue(int r, int c, object v)
        {
            Cell cell = Get(r, c);
            if (cell == null && Input.IsEmpty(v)) return;
            cell = cell ?? Touch(r, c);
            cell.Value = Input.Parse(v, cell.NumberFormat, out string fmt);
            if (fmt != null) cell.NumberFormat = fmt;
        }

        internal List<KeyValuePair<long, Cell>> StoredIn(Rect a) => cells.Where(kv => a.Contains(Key.Row(kv.Key), Key.Col(kv.Key))).ToList();

        internal bool AnyValue(Func<int, int, bool> where) => cells.Any(kv => kv.Value.Value != null && where(Key.Row(kv.Key), Key.Col(kv.Key)));

        /// <summary>Moves every stored cell to map(row, col); a negative result drops it.</summary>
        private void Remap(Func<int, int, long> map)
        {
            var next = new Dictionary<long, Cell>();
            foreach (var kv in cells)
            {
                long k = map(Key.Row(kv.Key), Key.Col(kv.Key));
                if (k > 0) next[k] = kv.Value;
            }
            cells = next;
        }

        private void RemapWidths(Func<int, int> map)
        {
            var next = new Dictionary<int, double>();
            foreach (var kv in widths) if (map(kv.Key) > 0) next[map(kv.Key)] = kv.Value;
            widths = next;
        }

        /// <summary>Removes block a; cells below (up) or to the right move into its place.</summary>
        internal void DeleteBlock(Rect a, bool up)
        {
            int h = a.Height, w = a.Width;
            if (up) Remap((r, c) => c < a.C1 || c > a.C2 || r < a.R1 ? Key.Of(r, c) : r <= a.R2 ? -1 : Key.Of(r - h, c));
            else Remap((r, c) => r < a.R1 || r > a.R2 || c < a.C1 ? Key.Of(r, c) : c <= a.C2 ? -1 : Key.Of(r, c - w));
            if (!up && a.R1 == 1 && a.R2 == Grid.Rows) RemapWidths(c => c < a.C1 ? c : c <= a.C2 ? -1 : c - w);
        }

        /// <summary>Opens a blank block at a, pushing cells down or right; the new cells take the format beside them.</summary>
        internal void InsertBlock(Rect a, bool down, bool fromBelow)
        {
            int h = a.Height, w = a.Width;
            Rect src;
            if (down)
            {
                Remap((r, c) => c < a.C1 || c > a.C2 || r < a.R1 ? Key.Of(r, c) : r + h > Grid.Rows ? -1 : Key.Of(r + h, c));
                src = fromBelow ? new Rect(a.R2 + 1, a.C1, a.R2 + 1, a.C2) : new Rect(a.R1 - 1, a.C1, a.R1 - 1, a.C2);
            }
            else
            {
                Remap((r, c) => r < a.R1 || r > a.R2 || c < a.C1 ? Key.Of(r, c) : c + w > Grid.Cols ? -1 : Key.Of(r, c + w));
                src = fromBelow ? new Rect(a.R1, a.C2 + 1, a.R2, a.C2 + 1) : new Rect(a.R1, a.C1 - 1, a.R2, a.C1 - 1);
                if (a.R1 == 1 && a.R2 == Grid.Rows)
                {
                    RemapWidths(c => c < a.C1 ? c : c + w > Grid.Cols ? -1 : c + w);
                    if (widths.TryGetValue(src.C1, out double sw)) for (int c = a.C1; c <= a.C2; c++) widths[c] = sw;
                }
            }
            foreach (var kv in StoredIn(src).Where(s => !s.Value.IsPlain()))
                for (int i = 0; i < (down ? h : w); i++)
                    cells[down ? Key.Of(a.R1 + i, Key.Col(kv.Key)) : Key.Of(Key.Row(kv.Key), a.C1 + i)] = kv.Value.CopyFormat();
        }
    }

    /// <summary>What C# code indexes as ws.Range["A1"], ws.Range["A5", "A7"] or ws.Range[cell1, cell2].</summary>
    public class RangeIndexer
    {
        private readonly Worksheet ws;

        internal RangeIndexer(Worksheet ws) { this.ws = ws; }

        /// <summary>Cell1 and Cell2 are A1 references or ranges; with both, the result spans them.</summary>
        public Range this[object Cell1, object Cell2 = null]
        {
            get
            {
                Rect[] a = Areas(Cell1);
                if (!Util.Given(Cell2)) return new Range(ws, a);
                var all = a.Concat(Areas(Cell2)).ToList();
                return new Range(ws, new[] { new Rect(all.Min(x => x.R1), all.Min(x => x.C1), all.Max(x => x.R2), all.Max(x => x.C2)) });
            }
        }

        private Rect[] Areas(object cell)
        {
            if (cell is Range r && r.Worksheet == ws) return r.areas;
            // Only A1 references are accepted; defined names, R1C1 text and sheet-qualified
            // references such as Sheet1!A1, which Excel resolves, throw here.
            return cell is string s ? A1.Parse(s) : throw Util.BadRef();
        }
    }

    internal enum RangeKind { Cells, Rows, Columns }

    public class Range : IEnumerable
    {
        private const long MaxTouched = 2000000;
        internal readonly Worksheet ws;
        internal readonly Rect[] areas;
        private readonly RangeKind kind;

        internal Range(Worksheet ws, Rect[] areas, RangeKind kind = RangeKind.Cells)
        {
            this.ws = ws;
            this.areas = areas;
            this.kind = kind;
        }

        private Rect First => areas[0];
        internal Cell FirstCell => ws.Get(First.R1, First.C1);

        public Worksheet Worksheet => ws;
        public int Row => First.R1;
        public int Column => First.C1;
        /// <summary>As in Excel, Rows and Columns of a multi-area range cover its first area only.</summary>
        public Range Rows => new Range(ws, new[] { First }, RangeKind.Rows);
        public Range Columns => new Range(ws, new[] { First }, RangeKind.Columns);
        public Range EntireRow => new Range(ws, areas.Select(a => new Rect(a.R1, 1, a.R2, Grid.Cols)).ToArray());
        public Range EntireColumn => new Range(ws, areas.Select(a => new Rect(1, a.C1, Grid.Rows, a.C2)).ToArray());
        public Areas Areas => new Areas(areas.Select(a => new Range(ws, new[] { a })).ToArray());
        public Interior Interior => new Interior(this);
        public Font Font => new Font(this);
        public Borders Borders => new Borders(this);

        /// <summary>The cell at (row, column) counted from this range's top-left; one index counts cells row-wise (or rows/columns).</summary>
        public dynamic this[object RowIndex, [Optional] object ColumnIndex]
        {
            get => At(RowIndex, ColumnIndex);
            set => At(RowIndex, ColumnIndex).Value2 = (object)value;
        }

        private Range At(object row, object col)
        {
            Rect f = First;
            int r, c;
            if (!Util.Given(col))
            {
                if (row is string s) return new Range(ws, A1.Parse(s));
                int i = Util.ToInt(row);
                if (i < 1) throw Util.BadRef();
                if (kind == RangeKind.Rows) return Block(new Rect(f.R1 + i - 1, f.C1, f.R1 + i - 1, f.C2));
                if (kind == RangeKind.Columns) return Block(new Rect(f.R1, f.C1 + i - 1, f.R2, f.C1 + i - 1));
                r = f.R1 + (i - 1) / f.Width;
                c = f.C1 + (i - 1) % f.Width;
            }
            else
            {
                r = f.R1 + Util.ToInt(row) - 1;
                c = f.C1 + (col is string s ? A1.ColumnNumber(s) : Util.ToInt(col)) - 1;
            }
            return Block(new Rect(r, c, r, c));
        }

        private Range Block(Rect a) => a.R1 < 1 || a.C1 < 1 || a.R2 > Grid.Rows || a.C2 > Grid.Cols ? throw Util.BadRef() : new Range(ws, new[] { a });

        /// <summary>A single cell gives null, string, double or bool; a block gives a 1-based object[,] of its first area.</summary>
        public dynamic Value2
        {
            get
            {
                Rect f = First;
                if (f.Count == 1) return FirstCell?.Value;
                var arr = (object[,])Array.CreateInstance(typeof(object), new[] { f.Height, f.Width }, new[] { 1, 1 });
                for (int r = f.R1; r <= f.R2; r++)
                    for (int c = f.C1; c <= f.C2; c++) arr[r - f.R1 + 1, c - f.C1 + 1] = ws.Get(r, c)?.Value;
                return arr;
            }
            set
            {
                object v = value;
                // When a 2-D array is smaller than an area, the cells beyond it keep their old
                // values here, whereas Excel fills them with #N/A; a 1-D array is not spread along
                // a row as in Excel but is passed to each cell as a single value.
                if (Input.IsEmpty(v)) ClearContents();
                else if (v is Array arr && arr.Rank == 2)
                    foreach (Rect a in areas)
                        for (int i = 0; i < Math.Min(a.Height, arr.GetLength(0)); i++)
                            for (int j = 0; j < Math.Min(a.Width, arr.GetLength(1)); j++)
                                ws.SetValue(a.R1 + i, a.C1 + j, arr.GetValue(arr.GetLowerBound(0) + i, arr.GetLowerBound(1) + j));
                else EachCoord((r, c) => ws.SetValue(r, c, v));
            }
        }

        /// <summary>The first cell as Excel displays it.</summary>
        public string Text => FirstCell == null ? "" : NumFmt.Render(FirstCell.Value, FirstCell.NumberFormat);

        /// <summary>
        /// Alignment, column width and the font's name, size and bold can only be set in this stub;
        /// Excel's matching properties can also be read.
        /// </summary>
        public dynamic HorizontalAlignment { set => Each(c => c.HAlign = Util.ToInt((object)value)); }
        public dynamic VerticalAlignment { set => Each(c => c.VAlign = Util.ToInt((object)value)); }

        public dynamic ColumnWidth
        {
            set
            {
                double w = Convert.ToDouble((object)value, CultureInfo.InvariantCulture);
                if (w < 0 || w > 255) throw Util.BadRef();
                foreach (Rect a in areas)
                    for (int c = a.C1; c <= a.C2; c++) ws.widths[c] = w;
            }
        }

        /// <summary>Columns.AutoFit sizes each column to the longest text among this range's cells in it.</summary>
        public object AutoFit()
        {
            if (kind == RangeKind.Cells) throw new COMException("AutoFit method of Range class failed", Util.HResult);
            // Widths are estimated from text length, font size and bold instead of being measured
            // from the drawn text as in Excel, and Rows.AutoFit changes nothing, since this stub
            // keeps no row heights.
            if (kind == RangeKind.Columns)
                foreach (var col in ws.StoredIn(First).Where(kv => kv.Value.Value != null).GroupBy(kv => Key.Col(kv.Key)))
                    ws.widths[col.Key] = Math.Min(255, Math.Round(col.Max(kv =>
                        NumFmt.Render(kv.Value.Value, kv.Value.NumberFormat).Length * kv.Value.FontSize / 11 * (kv.Value.Bold ? 1.1 : 1) + 0.71), 2));
            return true;
        }

        public object BorderAround([Optional] object LineStyle, XlBorderWeight Weight = XlBorderWeight.xlThin,
            XlColorIndex ColorIndex = XlColorIndex.xlColorIndexAutomatic, object Color = null)
        {
            int style = Util.Given(LineStyle) ? Util.ToInt(LineStyle) : (int)XlLineStyle.xlContinuous;
            int? color = Util.Given(Color) ? Util.ToInt(Color) : Palette.FromIndex((int)ColorIndex);
            for (int i = 7; i <= 10; i++)
                new Border(this, i).Apply(e => { e.LineStyle = style; e.Weight = (int)Weight; e.Color = color; });
            return true;
        }

        /// <summary>Activates the sheet; the selection becomes this cell unless it already contains it.</summary>
        public object Activate()
        {
            // Excel raises an error when Activate or Select is called on a range whose sheet is
            // not the active one; this stub activates the sheet first instead.
            ws.Activate();
            if (ws.selection == null || !ws.selection.areas.Any(a => a.Contains(Row, Column))) ws.selection = this;
            return true;
        }

        public object Select()
        {
            ws.Activate();
            ws.selection = this;
            return true;
        }

        public object ClearContents()
        {
            foreach (Rect a in areas) foreach (var kv in ws.StoredIn(a)) kv.Value.Value = null;
            return true;
        }

        /// <summary>Whole rows shift up, whole columns left, other blocks as Shift says (default: by shape).</summary>
        public object Delete([Optional] object Shift)
        {
            bool rows = areas.All(a => a.C1 == 1 && a.C2 == Grid.Cols), cols = areas.All(a => a.R1 == 1 && a.R2 == Grid.Rows);
            bool up = rows || !cols && (Util.Given(Shift) ? Util.ToInt(Shift) != (int)XlDeleteShiftDirection.xlShiftToLeft : First.Width >= First.Height);
            foreach (Rect a in Blocks(up, rows || cols)) ws.DeleteBlock(a, up);
            return true;
        }

        /// <summary>Whole rows push down, whole columns right, other blocks as Shift says; refuses to push values off the sheet.</summary>
        public object Insert([Optional] object Shift, [Optional] object CopyOrigin)
        {
            bool rows = areas.All(a => a.C1 == 1 && a.C2 == Grid.Cols), cols = areas.All(a => a.R1 == 1 && a.R2 == Grid.Rows);
            bool down = rows || !cols && (Util.Given(Shift) ? Util.ToInt(Shift) != (int)XlInsertShiftDirection.xlShiftToRight : First.Width >= First.Height);
            bool fromBelow = Util.Given(CopyOrigin) && Util.ToInt(CopyOrigin) == (int)XlInsertFormatOrigin.xlFormatFromRightOrBelow;
            List<Rect> blocks = Blocks(down, rows || cols);
            int total = blocks.Sum(b => down ? b.Height : b.Width), start = blocks.Min(b => down ? b.R1 : b.C1);
            if (ws.AnyValue((r, c) => down
                    ? r >= start && r > Grid.Rows - total && blocks.Any(b => c >= b.C1 && c <= b.C2)
                    : c >= start && c > Grid.Cols - total && blocks.Any(b => r >= b.R1 && r <= b.R2)))
                throw new InvalidOperationException("Microsoft Excel can't insert new cells because it would push non-empty cells off the end of the worksheet.");
            foreach (Rect a in blocks) ws.InsertBlock(a, down, fromBelow);
            return true;
        }

        /// <summary>The areas, last first along the shift axis; overlapping whole rows/columns are merged.</summary>
        private List<Rect> Blocks(bool vertical, bool merge)
        {
            var list = new List<Rect>();
            foreach (Rect a in areas.OrderBy(x => vertical ? x.R1 : x.C1))
            {
                int n = list.Count;
                if (merge && n > 0 && (vertical ? a.R1 <= list[n - 1].R2 : a.C1 <= list[n - 1].C2))
                    list[n - 1] = new Rect(list[n - 1].R1, list[n - 1].C1, Math.Max(a.R2, list[n - 1].R2), Math.Max(a.C2, list[n - 1].C2));
                else list.Add(a);
            }
            list.Reverse();
            return list;
        }

        /// <summary>Single cells row by row; a Rows range yields one range per row, a Columns range one per column.</summary>
        public IEnumerator GetEnumerator()
        {
            foreach (Rect a in areas)
                for (int r = a.R1; r <= (kind == RangeKind.Columns ? a.R1 : a.R2); r++)
                    for (int c = a.C1; c <= (kind == RangeKind.Rows ? a.C1 : a.C2); c++)
                        yield return new Range(ws, new[] { kind == RangeKind.Rows ? new Rect(r, a.C1, r, a.C2)
                            : kind == RangeKind.Columns ? new Rect(a.R1, c, a.R2, c) : new Rect(r, c, r, c) });
        }

        private void EachCoord(Action<int, int> f)
        {
            // The two-million-cell cap is this stub's own limit; Excel fills or formats whole
            // columns or the whole sheet without it.
            if (areas.Sum(a => a.Count) > MaxTouched)
                throw new NotSupportedException("This Excel stand-in cannot fill or format more than " + MaxTouched + " cells at once.");
            foreach (Rect a in areas)
                for (int r = a.R1; r <= a.R2; r++)
                    for (int c = a.C1; c <= a.C2; c++) f(r, c);
        }

        internal void Each(Action<Cell> f) => EachCoord((r, c) => f(ws.Touch(r, c)));
    }

    public class Areas : IEnumerable
    {
        private readonly Range[] items;

        internal Areas(Range[] items) { this.items = items; }

        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    /// <summary>Fill of a range: setting applies to all its cells, reading looks at the first.</summary>
    public class Interior
    {
        private readonly Range range;

        internal Interior(Range range) { this.range = range; }

        private int? Fill => range.FirstCell?.Fill;
        /// <summary>Host-facing: whether the first cell has a fill.</summary>
        public bool HasFill => Fill != null;
        public dynamic Color { get => Fill ?? 16777215; set => range.Each(c => c.Fill = Util.ToInt((object)value)); }
        public dynamic ColorIndex
        {
            set => range.Each(c => c.Fill = Palette.FromIndex(Util.ToInt((object)value)));
        }
    }

    public class Font
    {
        private readonly Range range;

        internal Font(Range range) { this.range = range; }

        private Cell First => range.FirstCell ?? Cell.Default;
        public dynamic Name { set => range.Each(c => c.FontName = Convert.ToString((object)value)); }
        public dynamic Size { set => range.Each(c => c.FontSize = Convert.ToDouble((object)value, CultureInfo.InvariantCulture)); }
        public dynamic Bold { set => range.Each(c => c.Bold = Convert.ToBoolean((object)value)); }
        public dynamic Color { get => First.FontColor ?? 0; set => range.Each(c => c.FontColor = Util.ToInt((object)value)); }
        public dynamic ColorIndex
        {
            set => range.Each(c => c.FontColor = Palette.FromIndex(Util.ToInt((object)value)));
        }
    }

    /// <summary>All borders of a range: setting applies to every edge of every cell, reading looks at the first cell's left edge.</summary>
    public class Borders
    {
        private readonly Range range;

        internal Borders(Range range) { this.range = range; }

        public Border this[XlBordersIndex Index] => new Border(range, (int)Index);
        public dynamic LineStyle { set => All(e => e.LineStyle = Util.ToInt((object)value)); }
        public dynamic Color { set => All(e => e.Show(e.Color = Util.ToInt((object)value))); }
        public dynamic ColorIndex { set => All(e => e.Show(e.Color = Palette.FromIndex(Util.ToInt((object)value)))); }

        private void All(Action<Edge> f) => range.Each(c => { for (int i = 0; i < 4; i++) f(c.Edge(i)); });
    }

    /// <summary>One kind of edge of a range: outer edges touch the boundary cells, inside edges the inner sides.</summary>
    public class Border
    {
        private readonly Range range;
        private readonly int index;

        internal Border(Range range, int index)
        {
            // Diagonal borders, indexes 5 and 6 in Excel, are refused here as a bad index.
            if (index < 7 || index > 12) throw Util.BadIndex();
            this.range = range;
            this.index = index;
        }

        public dynamic LineStyle { set => Apply(e => e.LineStyle = Util.ToInt((object)value)); }
        public dynamic Weight { set => Apply(e => e.Show(e.Weight = Util.ToInt((object)value))); }
        public dynamic Color { set => Apply(e => e.Show(e.Color = Util.ToInt((object)value))); }

        // Sides of a cell: 0 left, 1 top, 2 bottom, 3 right.
        internal void Apply(Action<Edge> f)
        {
            Worksheet ws = range.ws;
            foreach (Rect a in range.areas)
            {
                if (index > 10 && a.Count > 2000000) throw new NotSupportedException("This Excel stand-in cannot format more than 2000000 cells at once.");
                if (index == 7 || index == 10) for (int r = a.R1; r <= a.R2; r++) f(ws.Touch(r, index == 7 ? a.C1 : a.C2).Edge(index - 7));
                if (index == 8 || index == 9) for (int c = a.C1; c <= a.C2; c++) f(ws.Touch(index == 8 ? a.R1 : a.R2, c).Edge(index - 7));
                for (int r = a.R1; r <= a.R2 && index > 10; r++)
                    for (int c = a.C1; c <= a.C2; c++)
                    {
                        if (index == 11 && c < a.C2) { f(ws.Touch(r, c).Edge(3)); f(ws.Touch(r, c + 1).Edge(0)); }
                        if (index == 12 && r < a.R2) { f(ws.Touch(r, c).Edge(2)); f(ws.Touch(r + 1, c).Edge(1)); }
                    }
            }
        }
    }

    public class Shapes : IEnumerable
    {
        private readonly List<Shape> list = new List<Shape>();
        private int counter;

        internal Shapes() { }

        public int Count => list.Count;
        public IEnumerator GetEnumerator() => list.ToList().GetEnumerator();

        /// <summary>Reads the file at once; a width/height below 0 means the picture's own size in points.</summary>
        public Shape AddPicture(string Filename, Core.MsoTriState LinkToFile, Core.MsoTriState SaveWithDocument,
            float Left, float Top, float Width, float Height)
        {
            // LinkToFile and SaveWithDocument are ignored; the stub reads the file only to size
            // the shape and keeps no picture.
            if (!File.Exists(Filename)) throw new FileNotFoundException("The specified file wasn't found.", Filename);
            byte[] bytes = File.ReadAllBytes(Filename);
            int pw = 0, ph = 0;
            float dx = 96, dy = 96;
            try
            {
                using (var ms = new MemoryStream(bytes))
                using (var img = System.Drawing.Image.FromStream(ms))
                {
                    pw = img.Width;
                    ph = img.Height;
                    if (img.HorizontalResolution > 0) dx = img.HorizontalResolution;
                    if (img.VerticalResolution > 0) dy = img.VerticalResolution;
                }
            }
            catch (Exception) { }
            var shape = new Shape("Picture " + ++counter)
            {
                Left = Left, Top = Top, Width = Width < 0 ? pw * 72f / dx : Width, Height = Height < 0 ? ph * 72f / dy : Height,
            };
            list.Add(shape);
            return shape;
        }
    }

    public class Shape
    {
        internal Shape(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public float Left { get; set; }
        public float Top { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
    }

    internal sealed class Cell
    {
        internal static readonly Cell Default = new Cell();

        public object Value;
        public string NumberFormat = "General", FontName = "Calibri";
        public int? Fill, FontColor;
        public double FontSize = 11;
        public bool Bold;
        public int HAlign = (int)XlHAlign.xlHAlignGeneral, VAlign = (int)XlVAlign.xlVAlignBottom;
        public Edge[] Edges = new Edge[4];

        public Edge Edge(int side) => Edges[side] ?? (Edges[side] = new Edge());

        public Cell CopyFormat()
        {
            var c = (Cell)MemberwiseClone();
            c.Value = null;
            c.Edges = Edges.Select(e => e?.Copy()).ToArray();
            return c;
        }

        public bool IsPlain() => NumberFormat == "General" && Fill == null && FontColor == null && FontName == "Calibri" && FontSize == 11 && !Bold
            && HAlign == Default.HAlign && VAlign == Default.VAlign && Edges.All(e => e == null || e.LineStyle == (int)XlLineStyle.xlLineStyleNone);
    }

    internal sealed class Edge
    {
        public int LineStyle = (int)XlLineStyle.xlLineStyleNone, Weight = (int)XlBorderWeight.xlThin;
        public int? Color;

        public Edge Copy() => (Edge)MemberwiseClone();

        /// <summary>Giving an invisible edge a weight or colour draws it, as Excel does (not when the colour is reset).</summary>
        public void Show(object changed)
        {
            if (changed != null && LineStyle == (int)XlLineStyle.xlLineStyleNone) LineStyle = (int)XlLineStyle.xlContinuous;
        }
    }

    internal struct Rect
    {
        public readonly int R1, C1, R2, C2;
        public static readonly Rect Sheet = new Rect(1, 1, Grid.Rows, Grid.Cols);

        public Rect(int r1, int c1, int r2, int c2)
        {
            R1 = Math.Min(r1, r2); R2 = Math.Max(r1, r2);
            C1 = Math.Min(c1, c2); C2 = Math.Max(c1, c2);
        }

        public int Height => R2 - R1 + 1;
        public int Width => C2 - C1 + 1;
        public long Count => (long)Height * Width;
        public bool Contains(int r, int c) => r >= R1 && r <= R2 && c >= C1 && c <= C2;
    }

    internal static class Grid
    {
        public const int Rows = 1048576, Cols = 16384;
    }

    /// <summary>Cell keys: row in the high bits, column (up to 16384) in the low 15.</summary>
    internal static class Key
    {
        public static long Of(int r, int c) => ((long)r << 15) | (long)c;
        public static int Row(long k) => (int)(k >> 15);
        public static int Col(long k) => (int)(k & 0x7FFF);
    }

    /// <summary>A1-style references: "A5", "$A$5:$B$7", "A:C", "5:7", comma-separated areas.</summary>
    internal static class A1
    {
        private static readonly Regex Ref = new Regex(@"^\$?([A-Za-z]{0,3})\$?([0-9]{0,7})$");

        public static Rect[] Parse(string s) => s.Split(',').Select(p => Area(p.Trim())).ToArray();

        private static Rect Area(string part)
        {
            string[] ends = part.Split(':');
            int r2 = 0, c2 = 0;
            if (ends.Length > 2 || !Point(ends[0], out int r1, out int c1) || ends.Length == 2 && !Point(ends[1], out r2, out c2)) throw Util.BadRef();
            if (ends.Length == 1 && r1 > 0 && c1 > 0) return new Rect(r1, c1, r1, c1);
            if (ends.Length == 2 && r1 > 0 && c1 > 0 && r2 > 0 && c2 > 0) return new Rect(r1, c1, r2, c2);
            if (ends.Length == 2 && r1 == 0 && r2 == 0 && c1 > 0 && c2 > 0) return new Rect(1, c1, Grid.Rows, c2);
            if (ends.Length == 2 && c1 == 0 && c2 == 0 && r1 > 0 && r2 > 0) return new Rect(r1, 1, r2, Grid.Cols);
            throw Util.BadRef();
        }

        private static bool Point(string s, out int r, out int c)
        {
            r = c = 0;
            Match m = Ref.Match(s);
            if (!m.Success || m.Groups[1].Length + m.Groups[2].Length == 0) return false;
            if (m.Groups[1].Length > 0) c = ColumnNumber(m.Groups[1].Value);
            if (m.Groups[2].Length > 0) r = int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
            return r <= Grid.Rows && (m.Groups[2].Length == 0 || r > 0);
        }

        public static int ColumnNumber(string letters)
        {
            int n = 0;
            foreach (char ch in letters.ToUpperInvariant())
                n = ch >= 'A' && ch <= 'Z' ? n * 26 + (ch - 'A' + 1) : throw Util.BadRef();
            return n >= 1 && n <= Grid.Cols ? n : throw Util.BadRef();
        }
    }

    /// <summary>How a value put into a cell is stored, the way Excel reads typed input.</summary>
    internal static class Input
    {
        private static readonly string[] DateFormats =
        {
            "d-M-yyyy", "d/M/yyyy", "yyyy-M-d", "yyyy/M/d", "yyyy-M-d H:mm:ss", "yyyy-M-d H:mm", "yyyy-M-dTH:mm:ss",
            "d-M-yyyy H:mm:ss", "d-M-yyyy H:mm", "d/M/yyyy H:mm:ss", "d/M/yyyy H:mm",
        };

        public static bool IsEmpty(object v) => v == null || v is Missing || v is DBNull || v as string == "";

        /// <summary>
        /// Unlike Excel, a string starting with = is kept as text instead of becoming a formula, a
        /// percentage such as 10% stays text, and numbers and day-first dates are read with fixed
        /// invariant rules rather than the user's regional settings.
        /// </summary>
        public static object Parse(object v, string currentFormat, out string newFormat)
        {
            newFormat = null;
            if (IsEmpty(v)) return null;
            if (v is string s)
            {
                if (currentFormat == "@") return s;
                if (s[0] == '\'') return s.Length == 1 ? null : s.Substring(1);
                if (Util.Same(s, "TRUE") || Util.Same(s, "FALSE")) return Util.Same(s, "TRUE");
                if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) && !double.IsNaN(d) && !double.IsInfinity(d))
                    return d;
                if (DateTime.TryParseExact(s, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime t) && t.Year >= 1900)
                    return Date(t, currentFormat, out newFormat);
                return s;
            }
            if (v is bool) return v;
            if (v is DateTime dt) return Date(dt, currentFormat, out newFormat);
            if (v is char) return v.ToString();
            TypeCode code = Convert.GetTypeCode(v);
            return code >= TypeCode.SByte && code <= TypeCode.Decimal ? Convert.ToDouble(v, CultureInfo.InvariantCulture) : (object)Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        // A cell that already has a date format keeps it, as Excel does.
        private static object Date(DateTime t, string currentFormat, out string newFormat)
        {
            newFormat = NumFmt.IsDate(currentFormat) ? null : t.TimeOfDay == TimeSpan.Zero ? "dd-mm-yyyy" : "dd-mm-yyyy hh:mm:ss";
            // ToOADate counts from 30 December 1899, so for 1 January to 28 February 1900 the
            // serial is one higher than Excel's, which counts a 29 February 1900; from 1 March
            // 1900 the two agree.
            return t.ToOADate();
        }
    }

    /// <summary>Renders a cell value through its number format, as Range.Text shows it.</summary>
    internal static class NumFmt
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static readonly Regex Token = new Regex("\"[^\"]*\"|\\\\.|\\[[^\\]]*\\]|AM/PM|A/P|y+|d+|h+|m+|s+|[a-z]", RegexOptions.IgnoreCase);

        public static bool IsDate(string format)
        {
            if (string.IsNullOrEmpty(format) || Util.Same(format, "General")) return false;
            return Token.Matches(format).Cast<Match>().Any(m => "dymhs".IndexOf(char.ToLowerInvariant(m.Value[0])) >= 0 || Regex.IsMatch(m.Value, "^(AM/PM|A/P)$", RegexOptions.IgnoreCase));
        }

        /// <summary>
        /// Range.Text in this stub never shows #### for a narrow column, and for a block it gives
        /// the first cell's text where Excel returns null if the cells differ; non-date formats go
        /// through .NET numeric format strings, whose rules do not always match Excel's codes.
        /// </summary>
        public static string Render(object v, string format)
        {
            if (v == null) return "";
            if (v is bool b) return b ? "TRUE" : "FALSE";
            if (!(v is double d)) return Convert.ToString(v, Inv);
            if (IsDate(format) && d >= 0 && d < 2958466) return Date(DateTime.FromOADate(d), format);
            if (string.IsNullOrEmpty(format) || Util.Same(format, "General") || format == "@") return d.ToString("G15", Inv);
            try { return d.ToString(format, Inv); }
            catch (FormatException) { return d.ToString("G15", Inv); }
        }

        // "m" means minutes right after an hour or right before seconds, months otherwise.
        private static string Date(DateTime t, string f)
        {
            t = new DateTime((t.Ticks + TimeSpan.TicksPerSecond / 2) / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond);
            bool ampm = Regex.IsMatch(f, "AM/PM|A/P", RegexOptions.IgnoreCase);
            var tokens = Token.Matches(f).Cast<Match>().ToList();
            char last = ' ';
            return Token.Replace(f, m =>
            {
                string x = m.Value, lx = x.ToLowerInvariant();
                char kind = lx[0];
                int n = x.Length, i = tokens.FindIndex(k => k.Index == m.Index);
                string next = tokens.Skip(i + 1).Select(k => k.Value.ToLowerInvariant()).FirstOrDefault(k => "ydhms".IndexOf(k[0]) >= 0) ?? "";
                if ("ydhms".IndexOf(kind) >= 0) last = kind == 'm' && n <= 2 && (last == 'h' || next.StartsWith("s")) ? 'n' : kind;
                switch (last == 'n' && kind == 'm' ? 'n' : kind)
                {
                    case '"': return x.Substring(1, n - 2);
                    case '\\': return x.Substring(1);
                    // Bracketed codes are dropped, so an elapsed-time code such as [h] shows
                    // nothing here, where Excel would show the elapsed hours.
                    case '[': return "";
                    case 'y': return n <= 2 ? t.ToString("yy", Inv) : t.ToString("yyyy", Inv);
                    case 'd': return t.ToString(n == 1 ? "%d" : n == 2 ? "dd" : n == 3 ? "ddd" : "dddd", Inv);
                    case 'h': return t.ToString(ampm ? (n == 1 ? "%h" : "hh") : (n == 1 ? "%H" : "HH"), Inv);
                    case 'n': return t.ToString(n == 1 ? "%m" : "mm", Inv);
                    case 'm': return n == 5 ? t.ToString("MMMM", Inv).Substring(0, 1) : t.ToString(n == 1 ? "%M" : new string('M', n), Inv);
                    case 's': return t.ToString(n == 1 ? "%s" : "ss", Inv);
                    case 'a': return lx == "am/pm" ? (t.Hour < 12 ? "AM" : "PM") : lx == "a/p" ? (t.Hour < 12 ? "A" : "P") : x;
                    default: return x;
                }
            });
        }
    }

    /// <summary>Excel's default 56-colour palette (ColorIndex 1..56), as RGB.</summary>
    internal static class Palette
    {
        private static readonly int[] Rgb =
        {
            0x000000, 0xFFFFFF, 0xFF0000, 0x00FF00, 0x0000FF, 0xFFFF00, 0xFF00FF, 0x00FFFF, 0x800000, 0x008000, 0x000080, 0x808000,
            0x800080, 0x008080, 0xC0C0C0, 0x808080, 0x9999FF, 0x993366, 0xFFFFCC, 0xCCFFFF, 0x660066, 0xFF8080, 0x0066CC, 0xCCCCFF,
            0x000080, 0xFF00FF, 0xFFFF00, 0x00FFFF, 0x800080, 0x800000, 0x008080, 0x0000FF, 0x00CCFF, 0xCCFFFF, 0xCCFFCC, 0xFFFF99,
            0x99CCFF, 0xFF99CC, 0xCC99FF, 0xFFCC99, 0x3366FF, 0x33CCCC, 0x99CC00, 0xFFCC00, 0xFF9900, 0xFF6600, 0x666699, 0x969696,
            0x003366, 0x339966, 0x003300, 0x333300, 0x993300, 0x993366, 0x333399, 0x333333,
        };

        /// <summary>The OLE colour (0x00BBGGRR) of a palette index; 0, automatic and none give null (no colour of its own).</summary>
        public static int? FromIndex(int index)
        {
            if (index <= 0) return null;
            int v = index <= Rgb.Length ? Rgb[index - 1] : throw Util.BadIndex();
            return (v >> 16) & 0xFF | v & 0xFF00 | (v & 0xFF) << 16;
        }
    }

    internal static class Util
    {
        public const int HResult = unchecked((int)0x800A03EC);

        public static bool Given(object o) => o != null && !(o is Missing);
        public static int ToInt(object o) => Convert.ToInt32(o, CultureInfo.InvariantCulture);
        public static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        public static T At<T>(List<T> list, object index) where T : class => ToInt(index) is int i && i >= 1 && i <= list.Count ? list[i - 1] : null;
        public static Exception BadIndex() => new COMException("Invalid index. (Exception from HRESULT: 0x8002000B (DISP_E_BADINDEX))", unchecked((int)0x8002000B));
        public static Exception BadRef() => new COMException("Exception from HRESULT: 0x800A03EC", HResult);
    }
}
