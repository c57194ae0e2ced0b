// Stand-in for SpreadsheetGear's core: Color, Colors, the enums the callers name, Factory and the
// in-memory workbook set with its workbooks, worksheet collection, defined names and styles.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SpreadsheetGear
{
    public struct Color
    {
        private readonly int argb;
        private Color(int argb) { this.argb = argb; }
        public static Color FromArgb(int argb) { return new Color(argb); }
        public static Color FromArgb(int r, int g, int b) { return FromArgb(255, r, g, b); }
        public static Color FromArgb(int a, int r, int g, int b) { return new Color((a & 255) << 24 | (r & 255) << 16 | (g & 255) << 8 | (b & 255)); }
        public static Color FromArgb(int a, Color c) { return FromArgb(a, c.R, c.G, c.B); }
        public int ToArgb() { return argb; }
        public byte A { get { return (byte)(argb >> 24); } }
        public byte R { get { return (byte)(argb >> 16); } }
        public byte G { get { return (byte)(argb >> 8); } }
        public byte B { get { return (byte)argb; } }
        public static bool operator ==(Color a, Color b) { return a.argb == b.argb; }
        public static bool operator !=(Color a, Color b) { return a.argb != b.argb; }
        public override bool Equals(object o) { return o is Color c && c.argb == argb; }
        public override int GetHashCode() { return argb; }
        public override string ToString() { return "#" + ((uint)argb).ToString("X8"); }
        internal System.Drawing.Color ToDrawing() { return System.Drawing.Color.FromArgb(argb); }
        internal static Color Parse(string s)
        {
            s = s.Trim();
            if (s.StartsWith("#")) {
                uint v = uint.Parse(s.Substring(1), NumberStyles.HexNumber);
                if (s.Length <= 7) v |= 0xFF000000;
                return new Color((int)v);
            }
            return new Color(System.Drawing.Color.FromName(s).ToArgb());
        }
    }

    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255); } }
        public static Color Red { get { return Color.FromArgb(255, 0, 0); } }
        public static Color Blue { get { return Color.FromArgb(0, 0, 255); } }
        public static Color Silver { get { return Color.FromArgb(192, 192, 192); } }
    }

    public enum SheetVisibility { Visible = -1, Hidden = 0, VeryHidden = 2 }
    public enum NumberFormatType { None, General, Number, Currency, Date, Time, DateTime, Percent, Fraction, Scientific, Text }
    public enum PageOrientation { Portrait = 1, Landscape = 2 }
    public enum FileFormat { Excel8 = 56, OpenXMLWorkbook = 51, CSV = 6, UnicodeText = 42 }
    public enum HAlign { General = 1, Left = -4131, Center = -4108, Right = -4152 }
    public enum VAlign { Top = -4160, Center = -4108, Bottom = -4107 }
    public enum ValidationType { InputOnly = 0, WholeNumber = 1, Decimal = 2, List = 3, Date = 4, Time = 5, TextLength = 6, Custom = 7 }
    public enum ValidationAlertStyle { Stop = 1, Warning = 2, Information = 3 }
    public enum ValidationOperator { Between = 1, NotBetween = 2, Equal = 3, NotEqual = 4, Greater = 5, Less = 6, GreaterEqual = 7, LessEqual = 8 }
    public enum Pattern { None = -4142, Solid = 1 }

    public static class Factory
    {
        public static IWorkbookSet GetWorkbookSet() { return new WorkbookSet(CultureInfo.CurrentCulture); }
        public static IWorkbookSet GetWorkbookSet(CultureInfo culture) { return new WorkbookSet(culture); }
        public static IWorkbook GetWorkbook() { return GetWorkbookSet().Workbooks.Add(); }
        public static IWorkbook GetWorkbook(string file) { return GetWorkbookSet().Workbooks.Open(file); }
    }

    public interface IWorkbookSet
    {
        IWorkbooks Workbooks { get; }
        IWorkbook ActiveWorkbook { get; }
        CultureInfo Culture { get; }
        void GetLock();
        void ReleaseLock();
        void Calculate();
    }

    public interface IWorkbooks : IEnumerable<IWorkbook>
    {
        IWorkbook Add();
        IWorkbook Open(string file);
        IWorkbook OpenFromMemory(byte[] data);
        int Count { get; }
        IWorkbook this[int index] { get; }
        IWorkbook this[string name] { get; }
    }

    public interface IWorkbook
    {
        string Name { get; }
        string FullName { get; }
        IWorkbookSet WorkbookSet { get; }
        IWorksheets Worksheets { get; }
        ISheets Sheets { get; }
        IWorksheet ActiveWorksheet { get; }
        ISheet ActiveSheet { get; }
        IStyles Styles { get; }
        INames Names { get; }
        IWorkbookWindowInfo WindowInfo { get; }
        void Activate();
        void Save();
        void SaveAs(string file, FileFormat format);
        byte[] SaveToMemory(FileFormat format);
        void Close();
    }

    public interface ISheets : IEnumerable<ISheet>
    {
        int Count { get; }
        ISheet this[int index] { get; }
        ISheet this[string name] { get; }
    }

    public interface IWorksheets : IEnumerable<IWorksheet>
    {
        int Count { get; }
        IWorksheet this[int index] { get; }
        IWorksheet this[string name] { get; }
        IWorksheet Add();
    }

    public interface INames : IEnumerable<IName>
    {
        int Count { get; }
        IName this[int index] { get; }
        IName this[string name] { get; }
        IName Add(string name, string refersTo);
    }

    public interface IName
    {
        string Name { get; set; }
        string RefersTo { get; set; }
        IRange RefersToRange { get; }
        bool Visible { get; set; }
        void Delete();
    }

    public interface IStyles : IEnumerable<IStyle>
    {
        int Count { get; }
        IStyle this[int index] { get; }
        IStyle this[string name] { get; }
        IStyle Add(string name);
    }

    public interface IStyle
    {
        string Name { get; }
        IFont Font { get; }
        IInterior Interior { get; }
        string NumberFormat { get; set; }
        bool Locked { get; set; }
        HAlign HorizontalAlignment { get; set; }
        VAlign VerticalAlignment { get; set; }
        bool WrapText { get; set; }
        void Delete();
    }

    public interface IWorkbookWindowInfo
    {
        bool DisplayHorizontalScrollBar { get; set; }
        bool DisplayVerticalScrollBar { get; set; }
        bool DisplayWorkbookTabs { get; set; }
    }

    internal class WorkbookWindowInfo : IWorkbookWindowInfo
    {
        public bool DisplayHorizontalScrollBar { get; set; } = true;
        public bool DisplayVerticalScrollBar { get; set; } = true;
        public bool DisplayWorkbookTabs { get; set; } = true;
    }

    internal class WorkbookSet : IWorkbookSet
    {
        internal readonly List<Workbook> books = new List<Workbook>();
        internal Workbook active;
        private readonly Workbooks workbooks;
        public WorkbookSet(CultureInfo culture) { Culture = culture; workbooks = new Workbooks(this); }
        public IWorkbooks Workbooks { get { return workbooks; } }
        public IWorkbook ActiveWorkbook { get { return active; } }
        public CultureInfo Culture { get; private set; }
        public void GetLock() { }
        public void ReleaseLock() { }
        public void Calculate() { }
    }

    internal class Workbooks : IWorkbooks
    {
        private readonly WorkbookSet set;
        public Workbooks(WorkbookSet set) { this.set = set; }
        public IWorkbook Add()
        {
            var wb = new Workbook(set, "Book" + (set.books.Count + 1));
            wb.AddSheet("Sheet1");
            set.books.Add(wb); set.active = wb;
            return wb;
        }
        public IWorkbook Open(string file)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (ext == ".xlsx") throw new NotImplementedException("gap");
            var wb = new Workbook(set, Path.GetFileName(file)) { fullName = Path.GetFullPath(file) };
            TextFormat.Read(wb, File.ReadAllText(file));
            set.books.Add(wb); set.active = wb;
            return wb;
        }
        public IWorkbook OpenFromMemory(byte[] data)
        {
            var wb = new Workbook(set, "Book" + (set.books.Count + 1));
            TextFormat.Read(wb, System.Text.Encoding.UTF8.GetString(data));
            set.books.Add(wb); set.active = wb;
            return wb;
        }
        public int Count { get { return set.books.Count; } }
        public IWorkbook this[int index] { get { return set.books[index]; } }
        public IWorkbook this[string name] { get { return set.books.FirstOrDefault(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase)); } }
        public IEnumerator<IWorkbook> GetEnumerator() { return set.books.Cast<IWorkbook>().GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    internal class Workbook : IWorkbook, IWorksheets, ISheets, INames, IStyles
    {
        internal readonly WorkbookSet set;
        internal readonly List<Worksheet> sheets = new List<Worksheet>();
        internal readonly List<DefinedName> names = new List<DefinedName>();
        internal readonly List<Style> styles = new List<Style>();
        internal Worksheet active;
        internal string name, fullName;

        public Workbook(WorkbookSet set, string name)
        {
            this.set = set; this.name = name; fullName = name;
            styles.Add(new Style(this, "Normal"));
        }

        internal Worksheet AddSheet(string sheetName)
        {
            var ws = new Worksheet(this, sheetName);
            sheets.Add(ws);
            if (active == null) active = ws;
            return ws;
        }

        internal Style NormalStyle { get { return styles[0]; } }

        public string Name { get { return name; } }
        public string FullName { get { return fullName; } }
        public IWorkbookSet WorkbookSet { get { return set; } }
        public IWorksheets Worksheets { get { return this; } }
        public ISheets Sheets { get { return this; } }
        public IWorksheet ActiveWorksheet { get { return active; } }
        public ISheet ActiveSheet { get { return active; } }
        public IStyles Styles { get { return this; } }
        public INames Names { get { return this; } }
        public IWorkbookWindowInfo WindowInfo { get; } = new WorkbookWindowInfo();
        public void Activate() { set.active = this; }
        public void Save() { SaveAs(fullName, FileFormat.Excel8); }
        public void SaveAs(string file, FileFormat format)
        {
            if (format == FileFormat.OpenXMLWorkbook) throw new NotImplementedException("gap");
            File.WriteAllText(file, TextFormat.Write(this));
            fullName = Path.GetFullPath(file); name = Path.GetFileName(file);
        }
        public byte[] SaveToMemory(FileFormat format)
        {
            if (format == FileFormat.OpenXMLWorkbook) throw new NotImplementedException("gap");
            return System.Text.Encoding.UTF8.GetBytes(TextFormat.Write(this));
        }
        public void Close() { set.books.Remove(this); if (set.active == this) set.active = set.books.LastOrDefault(); }

        // worksheets / sheets
        int IWorksheets.Count { get { return sheets.Count; } }
        int ISheets.Count { get { return sheets.Count; } }
        IWorksheet IWorksheets.this[int index] { get { return sheets[index]; } }
        ISheet ISheets.this[int index] { get { return sheets[index]; } }
        internal Worksheet Sheet(string sheetName) { return sheets.FirstOrDefault(s => string.Equals(s.name, sheetName, StringComparison.OrdinalIgnoreCase)); }
        IWorksheet IWorksheets.this[string sheetName] { get { return Sheet(sheetName); } }
        ISheet ISheets.this[string sheetName] { get { return Sheet(sheetName); } }
        IWorksheet IWorksheets.Add()
        {
            int n = sheets.Count + 1;
            while (Sheet("Sheet" + n) != null) n++;
            return AddSheet("Sheet" + n);
        }
        IEnumerator<IWorksheet> IEnumerable<IWorksheet>.GetEnumerator() { return sheets.Cast<IWorksheet>().GetEnumerator(); }
        IEnumerator<ISheet> IEnumerable<ISheet>.GetEnumerator() { return sheets.Cast<ISheet>().GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return sheets.GetEnumerator(); }

        // names (workbook scope)
        int INames.Count { get { return names.Count; } }
        IName INames.this[int index] { get { return names[index]; } }
        IName INames.this[string n] { get { return names.FirstOrDefault(x => string.Equals(x.name, n, StringComparison.OrdinalIgnoreCase)); } }
        IName INames.Add(string n, string refersTo) { return DefinedName.Add(names, this, null, n, refersTo); }
        IEnumerator<IName> IEnumerable<IName>.GetEnumerator() { return names.Cast<IName>().GetEnumerator(); }

        // styles
        int IStyles.Count { get { return styles.Count; } }
        IStyle IStyles.this[int index] { get { return styles[index]; } }
        IStyle IStyles.this[string n] { get { return FindStyle(n); } }
        internal Style FindStyle(string n) { return styles.FirstOrDefault(x => string.Equals(x.name, n, StringComparison.OrdinalIgnoreCase)); }
        IStyle IStyles.Add(string n)
        {
            if (FindStyle(n) != null) throw new ArgumentException("Style exists: " + n);
            var s = new Style(this, n); styles.Add(s); return s;
        }
        IEnumerator<IStyle> IEnumerable<IStyle>.GetEnumerator() { return styles.Cast<IStyle>().GetEnumerator(); }

        /// <summary>Resolves an address or defined name, relative to a sheet (null: active sheet).</summary>
        internal CellRange Resolve(string reference, Worksheet ws)
        {
            string r = reference.Trim().TrimStart('=');
            if (ws == null) ws = active;
            int bang = r.LastIndexOf('!');
            if (bang > 0) {
                string sn = r.Substring(0, bang).Trim('\'');
                ws = Sheet(sn) ?? throw new ArgumentException("No sheet '" + sn + "' in " + reference);
                r = r.Substring(bang + 1);
            }
            if (Address.TryParse(r, out int r1, out int c1, out int r2, out int c2)) return new CellRange(ws, r1, c1, r2, c2);
            DefinedName nm = null;
            if (bang < 0 && ws != null) nm = ws.names.FirstOrDefault(x => string.Equals(x.name, r, StringComparison.OrdinalIgnoreCase));
            if (nm == null) nm = names.FirstOrDefault(x => string.Equals(x.name, r, StringComparison.OrdinalIgnoreCase));
            if (nm == null && bang < 0) {
                foreach (var s in sheets) {
                    nm = s.names.FirstOrDefault(x => string.Equals(x.name, r, StringComparison.OrdinalIgnoreCase) && s == ws);
                    if (nm != null) break;
                }
            }
            if (nm == null) throw new ArgumentException("Invalid reference or name '" + reference + "'" + (ws != null ? " on sheet '" + ws.name + "'" : ""));
            return Resolve(nm.refersTo, nm.sheet ?? ws);
        }
    }

    internal class DefinedName : IName
    {
        internal string name, refersTo;
        internal readonly Workbook book;
        internal readonly Worksheet sheet;
        private readonly List<DefinedName> owner;
        private DefinedName(List<DefinedName> owner, Workbook book, Worksheet sheet) { this.owner = owner; this.book = book; this.sheet = sheet; }
        internal static DefinedName Add(List<DefinedName> owner, Workbook book, Worksheet sheet, string n, string refersTo)
        {
            owner.RemoveAll(x => string.Equals(x.name, n, StringComparison.OrdinalIgnoreCase));
            var nm = new DefinedName(owner, book, sheet) { name = n, refersTo = refersTo.TrimStart('=') };
            owner.Add(nm);
            return nm;
        }
        public string Name { get { return name; } set { name = value; } }
        public string RefersTo { get { return "=" + refersTo; } set { refersTo = value.TrimStart('='); } }
        public IRange RefersToRange { get { return book.Resolve(refersTo, sheet); } }
        public bool Visible { get; set; } = true;
        public void Delete() { owner.Remove(this); }
    }

    internal class Style : IStyle
    {
        internal readonly Workbook book;
        internal string name;
        internal readonly Format fmt = new Format();
        public Style(Workbook book, string name) { this.book = book; this.name = name; }
        public string Name { get { return name; } }
        public IFont Font { get { return new FontAccess(f => f(fmt), fmt); } }
        public IInterior Interior { get { return new InteriorAccess(f => f(fmt), fmt); } }
        public string NumberFormat { get { return fmt.NumberFormat ?? "General"; } set { fmt.NumberFormat = value; } }
        public bool Locked { get { return fmt.Locked ?? true; } set { fmt.Locked = value; } }
        public HAlign HorizontalAlignment { get { return fmt.HAlign ?? HAlign.General; } set { fmt.HAlign = value; } }
        public VAlign VerticalAlignment { get { return fmt.VAlign ?? VAlign.Bottom; } set { fmt.VAlign = value; } }
        public bool WrapText { get { return fmt.Wrap ?? false; } set { fmt.Wrap = value; } }
        public void Delete() { if (this != book.NormalStyle) book.styles.Remove(this); }
    }
}
