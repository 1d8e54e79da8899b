// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel): Excel can't run here and no
// registry serves its assemblies. Workbooks, sheets, cells, names, validation, selection and add-ins
// are kept in memory so a run can read back what the add-in did; formulas are stored, not calculated.
namespace Microsoft.Office.Interop.Excel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using Microsoft.Vbe.Interop;

    public enum XlSheetVisibility { xlSheetHidden = 0, xlSheetVisible = -1 }
    public enum XlDVType { xlValidateList = 3 }
    public enum XlDVAlertStyle { xlValidAlertStop = 1 }
    public enum XlReferenceStyle { xlA1 = 1 }
    public enum XlFindLookIn { xlValues = -4163 }
    public enum XlLookAt { xlPart = 2 }
    public enum XlSearchOrder { xlByRows = 1 }
    public enum XlSearchDirection { xlNext = 1 }

    public class Application
    {
        public Workbook ActiveWorkbook { get; set; }
        public Worksheet ActiveSheet => ActiveWorkbook.ActiveSheet;
        public Range Selection { get; set; }
        public bool ScreenUpdating { get; set; } = true;
        public bool DisplayAlerts { get; set; } = true;
        public AddIns AddIns { get; } = new AddIns();

        // Runs the two macros of the .xla the way it would: only once an installed add-in holds them.
        public dynamic Run(object macro, params object[] args)
        {
            if (!AddIns.Any(a => a.Installed))
                throw new COMException($"Cannot run the macro '{macro}'.");
            switch ((string)macro)
            {
                case "Sheet1.CreateCombobox":
                    if (!ActiveSheet.Comboboxes.Contains((string)args[0])) ActiveSheet.Comboboxes.Add((string)args[0]);
                    return null;
                case "returnSheetCodeName":
                    return ActiveSheet.CodeName;
            }
            throw new COMException($"Cannot run the macro '{macro}'.");
        }
    }

    public class AddIn
    {
        public string FullName;
        public bool Installed { get; set; }
    }

    public class AddIns : List<AddIn>
    {
        public AddIn Add(string fileName, object copyFile)
        {
            if (!File.Exists(fileName)) throw new COMException($"Add method of AddIns class failed: {fileName}");
            var addIn = this.FirstOrDefault(a => a.FullName == fileName);
            if (addIn == null) base.Add(addIn = new AddIn { FullName = fileName });
            return addIn;
        }
    }

    public class Workbook
    {
        public Application Application { get; }
        public Sheets Worksheets { get; }
        public Sheets Sheets => Worksheets;
        public Names Names { get; }
        public VBProject VBProject { get; } = new VBProject();
        public Worksheet ActiveSheet { get; internal set; }
        internal int sheetsMade;

        public Workbook(Application application)
        {
            Application = application;
            Worksheets = new Sheets(this);
            Names = new Names(this, null);
            VBProject.VBComponents.Add(new VBComponent { Name = "ThisWorkbook" });
        }
    }

    public class Sheets : IEnumerable<Worksheet>
    {
        readonly Workbook book;
        internal readonly List<Worksheet> list = new List<Worksheet>();
        internal Sheets(Workbook book) { this.book = book; }

        public int Count => list.Count;
        public Worksheet this[object index] => index is int i ? list[i - 1]
            : list.FirstOrDefault(s => s.Name.Equals((string)index, StringComparison.OrdinalIgnoreCase))
              ?? throw new COMException($"Subscript out of range: {index}");

        // A new sheet goes before the active one and becomes active, with its own code module.
        public Worksheet Add()
        {
            var sheet = new Worksheet(book, "Sheet" + ++book.sheetsMade);
            list.Insert(book.ActiveSheet == null ? list.Count : list.IndexOf(book.ActiveSheet), sheet);
            book.VBProject.VBComponents.Add(new VBComponent { Name = sheet.CodeName });
            book.ActiveSheet = sheet;
            return sheet;
        }

        public IEnumerator<Worksheet> GetEnumerator() => list.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Worksheet
    {
        public Workbook Parent { get; }
        public Application Application => Parent.Application;
        public string Name { get; set; }
        public string CodeName { get; }
        public XlSheetVisibility Visible { get; set; } = XlSheetVisibility.xlSheetVisible;
        public List<string> Comboboxes { get; } = new List<string>();
        internal readonly Dictionary<Tuple<int, int>, Cell> cells = new Dictionary<Tuple<int, int>, Cell>();

        internal Worksheet(Workbook book, string name) { Parent = book; Name = CodeName = name; }

        public Names Names => new Names(Parent, this);
        public Range Cells => new Range(this, 1, 1, 1048576, 16384);
        public Range Range => Cells;
        public void Activate() => Parent.ActiveSheet = this;

        public void Delete()
        {
            Parent.Worksheets.list.Remove(this);
            // Deletion here never prompts or fails, and it keeps workbook-level names that point
            // at the sheet. Excel prompts unless DisplayAlerts is off, refuses to delete the last
            // visible sheet, and turns such names into #REF!.
            Parent.Names.list.RemoveAll(n => n.Name.StartsWith(Name + "!"));
            Parent.VBProject.VBComponents.RemoveAll(c => c.Name == CodeName);
            if (Parent.ActiveSheet == this) Parent.ActiveSheet = Parent.Worksheets.list.FirstOrDefault();
        }
    }

    internal class Cell
    {
        public object Value2;
        public string Formula;
        public Validation Validation = new Validation();
    }

    public class Validation
    {
        /// <summary>
        /// A cell with no validation reports Type -1 here, while Excel raises an error when Type is
        /// read on such a cell.
        /// </summary>
        public int Type { get; private set; } = -1;
        public object Formula1 { get; private set; }

        public void Add(XlDVType type, XlDVAlertStyle alertStyle, object op, object formula1, object formula2)
        {
            if (Type != -1) throw new COMException("Application-defined or object-defined error");
            Type = (int)type;
            Formula1 = formula1;
        }

        public void Delete() { Type = -1; Formula1 = null; }
    }

    public class Range : IEnumerable
    {
        public Worksheet Worksheet { get; }
        public int Row { get; }
        public int Column { get; }
        readonly int lastRow, lastColumn;
        static string findText;
        static bool findCase;

        internal Range(Worksheet sheet, int row, int column, int lastRow, int lastColumn)
        {
            Worksheet = sheet; Row = row; Column = column; this.lastRow = lastRow; this.lastColumn = lastColumn;
        }

        // An address ("B2", "$A$1:$A$5"), a row and column inside this range, or two corner cells.
        public Range this[object first, object second = null]
        {
            get
            {
                if (first is string address)
                {
                    // Only cell addresses and two-cell spans parse here. Excel's Range also takes
                    // defined names, whole rows or columns and unions, which all throw in this
                    // stub.
                    var corners = address.Split(':').Select(ParseCell).ToArray();
                    var last = corners[corners.Length - 1];
                    return new Range(Worksheet, corners[0].Item1, corners[0].Item2, last.Item1, last.Item2);
                }
                if (first is Range a && second is Range b)
                    return new Range(Worksheet, a.Row, a.Column, b.lastRow, b.lastColumn);
                int r = Row + Convert.ToInt32(first) - 1, c = Column + Convert.ToInt32(second) - 1;
                return new Range(Worksheet, r, c, r, c);
            }
        }

        static Tuple<int, int> ParseCell(string cell)
        {
            var m = Regex.Match(cell, @"^\$?([A-Za-z]{1,3})\$?(\d+)$");
            if (!m.Success) throw new COMException($"Method 'Range' of object '_Worksheet' failed: {cell}");
            int column = m.Groups[1].Value.ToUpper().Aggregate(0, (n, ch) => n * 26 + ch - 'A' + 1);
            return Tuple.Create(int.Parse(m.Groups[2].Value), column);
        }

        public static string ColumnName(int column) =>
            column == 0 ? "" : ColumnName((column - 1) / 26) + (char)('A' + (column - 1) % 26);

        Cell Cell
        {
            get
            {
                var key = Tuple.Create(Row, Column);
                if (!Worksheet.cells.TryGetValue(key, out var cell)) Worksheet.cells[key] = cell = new Cell();
                return cell;
            }
        }

        /// <summary>
        /// Value2, Formula and Validation touch only the top-left cell here. For a multi-cell
        /// range, Excel reads a 2-D array and writes or validates every cell.
        /// </summary>
        public object Value2 { get => Cell.Value2; set { Cell.Value2 = value; Cell.Formula = null; } }
        public string Formula { get => Cell.Formula ?? Convert.ToString(Cell.Value2); set { Cell.Formula = value; Cell.Value2 = null; } }
        public Validation Validation => Cell.Validation;
        public int Count => (lastRow - Row + 1) * (lastColumn - Column + 1);
        public Range Rows => new Range(Worksheet, Row, 1, lastRow, 1);
        public Range Columns => new Range(Worksheet, 1, Column, 1, lastColumn);
        public Range Cells => this;

        public string get_Address(object rowAbsolute = null, object columnAbsolute = null,
            XlReferenceStyle referenceStyle = XlReferenceStyle.xlA1, object external = null, object relativeTo = null)
        {
            string first = $"${ColumnName(Column)}${Row}";
            // All arguments are ignored and the result is always absolute A1, whereas Excel
            // honours the absolute flags, the reference style and external.
            return Count == 1 ? first : $"{first}:${ColumnName(lastColumn)}${lastRow}";
        }

        public IEnumerator GetEnumerator()
        {
            for (int r = Row; r <= lastRow; r++)
                for (int c = Column; c <= lastColumn; c++)
                    yield return new Range(Worksheet, r, c, r, c);
        }

        public Range Find(object what, object after, XlFindLookIn lookIn, XlLookAt lookAt, XlSearchOrder searchOrder,
            XlSearchDirection searchDirection, bool matchCase, bool matchByte, object searchFormat = null)
        {
            // The after, lookIn, lookAt, order and direction arguments are ignored, and the first
            // partial match by rows is returned. That includes the top-left cell, which Excel
            // searches last.
            findText = Convert.ToString(what);
            findCase = matchCase;
            return Matches().FirstOrDefault();
        }

        public Range FindNext(Range after)
        {
            var matches = Matches().ToList();
            return matches.FirstOrDefault(m => m.Row > after.Row || m.Row == after.Row && m.Column > after.Column)
                ?? matches.FirstOrDefault();
        }

        IEnumerable<Range> Matches() => Worksheet.cells
            .Where(kv => kv.Key.Item1 >= Row && kv.Key.Item1 <= lastRow && kv.Key.Item2 >= Column && kv.Key.Item2 <= lastColumn
                && (Convert.ToString(kv.Value.Value2) ?? "").IndexOf(findText,
                    findCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) >= 0)
            .OrderBy(kv => kv.Key.Item1).ThenBy(kv => kv.Key.Item2)
            .Select(kv => new Range(Worksheet, kv.Key.Item1, kv.Key.Item2, kv.Key.Item1, kv.Key.Item2));
    }

    public interface Name
    {
        string Name { get; }
        string RefersTo { get; }
        Range RefersToRange { get; }
    }

    class DefinedName : Name
    {
        readonly Workbook book;
        internal DefinedName(Workbook book, string name, string refersTo) { this.book = book; Name = name; RefersTo = refersTo; }

        public string Name { get; }
        public string RefersTo { get; }

        // Resolves "=Sheet!$A$1:$A$5"; a formula that is no plain reference has no range.
        public Range RefersToRange
        {
            get
            {
                var m = Regex.Match(RefersTo, @"^='?([^'!]+)'?!(\$?[A-Z]+\$?\d+(:\$?[A-Z]+\$?\d+)?)$");
                if (!m.Success) throw new COMException("Application-defined or object-defined error");
                return book.Worksheets[m.Groups[1].Value].Range[m.Groups[2].Value];
            }
        }
    }

    // The workbook's names; a sheet's view adds names scoped to it as "Sheet!Name".
    public class Names : IEnumerable<Name>
    {
        readonly Workbook book;
        readonly Worksheet sheet;
        internal List<Name> list = new List<Name>();
        internal Names(Workbook book, Worksheet sheet) { this.book = book; this.sheet = sheet; }

        /// <summary>
        /// A sheet's Names here counts and lists every workbook name, while Excel's Worksheet.Names
        /// holds only the names scoped to that sheet.
        /// </summary>
        public int Count => book.Names.list.Count;

        public Name Item(string name) => book.Names.list.FirstOrDefault(n => n.Name == name)
            ?? throw new COMException($"Name not found: {name}");

        public Name Add(string name, object refersTo)
        {
            string fullName = sheet == null ? name : sheet.Name + "!" + name;
            book.Names.list.RemoveAll(n => n.Name == fullName);
            var added = new DefinedName(book, fullName, (string)refersTo);
            book.Names.list.Add(added);
            return added;
        }

        public IEnumerator<Name> GetEnumerator() => book.Names.list.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
