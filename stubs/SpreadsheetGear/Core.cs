// Stand-in for SpreadsheetGear's core: Color, Colors, the enums the callers name, Factory and the
// in-memory workbook set with its workbooks, worksheets, defined names and styles.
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
        public static Color FromArgb(int argb) => new Color(argb);
        public static Color FromArgb(int r, int g, int b) => new Color(unchecked((int)0xFF000000) | (r & 255) << 16 | (g & 255) << 8 | (b & 255));
        public int ToArgb() => argb;
        public override string ToString() => "#" + ((uint)argb).ToString("X8");
        internal System.Drawing.Color ToDrawing() => System.Drawing.Color.FromArgb(argb);
        internal static Color Parse(string s)
        {
            s = s.Trim();
            if (!s.StartsWith("#")) return new Color(System.Drawing.Color.FromName(s).ToArgb());
            uint v = uint.Parse(s.Substring(1), NumberStyles.HexNumber);
            return new Color((int)(s.Length <= 7 ? v | 0xFF000000 : v));
        }
    }

    public static class Colors
    {
        public static Color Black => Color.FromArgb(0, 0, 0);
        public static Color White => Color.FromArgb(255, 255, 255);
        public static Color Red => Color.FromArgb(255, 0, 0);
        public static Color Blue => Color.FromArgb(0, 0, 255);
        public static Color Silver => Color.FromArgb(192, 192, 192);
    }

    public enum SheetVisibility { Visible = -1, Hidden = 0, VeryHidden = 2 }
    public enum NumberFormatType { General, Number, Date, Time, DateTime }
    public enum PageOrientation { Portrait = 1, Landscape = 2 }
    public enum FileFormat { OpenXMLWorkbook = 51 }
    public enum ValidationType { InputOnly = 0, List = 3 }
    public enum ValidationAlertStyle { Stop = 1 }
    public enum ValidationOperator { Between = 1 }
    internal enum HAlign { General, Left, Center, Right }
    internal enum VAlign { Top, Center, Bottom }

    public static class Factory
    {
        public static IWorkbookSet GetWorkbookSet() => new WorkbookSet();
    }

    public interface IWorkbookSet { IWorkbooks Workbooks { get; } void Calculate(); }

    public interface IWorkbooks { IWorkbook Open(string file); }

    public interface IWorkbook
    {
        IWorksheets Worksheets { get; }
        IWorksheet ActiveWorksheet { get; }
        IStyles Styles { get; }
        INames Names { get; }
        IWorkbookWindowInfo WindowInfo { get; }
        void SaveAs(string file, FileFormat format);
        void Close();
    }

    public interface IWorksheets : IEnumerable<IWorksheet>
    {
        int Count { get; }
        IWorksheet this[int index] { get; }
        IWorksheet this[string name] { get; }
        IWorksheet Add();
    }

    public interface INames { IName this[string name] { get; } }

    public interface IName { string Name { get; } IRange RefersToRange { get; } }

    public interface IStyles { IStyle this[string name] { get; } }
    public interface IStyle { string Name { get; } }

    public interface IWorkbookWindowInfo { bool DisplayHorizontalScrollBar { get; set; } bool DisplayVerticalScrollBar { get; set; } }

    internal class WorkbookSet : IWorkbookSet, IWorkbooks
    {
        internal readonly List<Workbook> books = new List<Workbook>();
        internal readonly CultureInfo culture = CultureInfo.CurrentCulture;
        internal Workbook active;
        public IWorkbooks Workbooks => this;
        /// <summary>
        /// Calculate has an empty body in this stub, so no value is ever recomputed;
        /// SpreadsheetGear recalculates the formulas of the set's workbooks.
        /// </summary>
        public void Calculate() { }
        internal Workbook Add(Workbook wb) { books.Add(wb); return active = wb; }
        internal Workbook Add() { var wb = new Workbook(this, "Book" + (books.Count + 1)); wb.AddSheet("Sheet1"); return Add(wb); }
        public IWorkbook Open(string file)
        {
            var wb = new Workbook(this, Path.GetFileName(file));
            if (Path.GetExtension(file).ToLowerInvariant() == ".xlsx") Xlsx.Open(wb, file);
            else TextFormat.Read(wb, File.ReadAllText(file));
            return Add(wb);
        }
    }

    internal class Workbook : IWorkbook, IWorksheets, INames, IStyles, IWorkbookWindowInfo
    {
        internal readonly WorkbookSet set;
        internal readonly List<Worksheet> sheets = new List<Worksheet>();
        internal readonly List<DefinedName> names = new List<DefinedName>();
        internal readonly List<Style> styles = new List<Style> { new Style("Normal") };
        internal Worksheet active;
        internal string name;

        public Workbook(WorkbookSet set, string name) { this.set = set; this.name = name; }

        internal Worksheet AddSheet(string sheetName)
        {
            var ws = new Worksheet(this, sheetName);
            sheets.Add(ws);
            if (active == null) active = ws;
            return ws;
        }

        internal Style NormalStyle => styles[0];
        private static bool Is(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        internal Worksheet Sheet(string n) { return sheets.FirstOrDefault(s => Is(s.name, n)); }
        internal Style FindStyle(string n) { return styles.FirstOrDefault(x => Is(x.name, n)); }
        internal DefinedName FindName(string n) { return names.FirstOrDefault(x => Is(x.name, n)); }

        public IWorksheets Worksheets => this;
        public IWorksheet ActiveWorksheet => active;
        public IStyles Styles => this;
        public INames Names => this;
        public IWorkbookWindowInfo WindowInfo => this;
        public bool DisplayHorizontalScrollBar { get; set; } = true;
        public bool DisplayVerticalScrollBar { get; set; } = true;
        /// <summary>
        /// The format argument is ignored in this stub, and every file is written through
        /// Xlsx.Save; SpreadsheetGear writes the workbook in the file format passed.
        /// </summary>
        public void SaveAs(string file, FileFormat format) => Xlsx.Save(this, file);
        public void Close() { set.books.Remove(this); if (set.active == this) set.active = set.books.LastOrDefault(); }

        public int Count => sheets.Count;
        public IWorksheet this[int index] => sheets[index];
        IWorksheet IWorksheets.this[string n] => Sheet(n);
        public IWorksheet Add()
        {
            int n = sheets.Count + 1;
            while (Sheet("Sheet" + n) != null) n++;
            return AddSheet("Sheet" + n);
        }
        public IEnumerator<IWorksheet> GetEnumerator() => sheets.Cast<IWorksheet>().GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

        IName INames.this[string n] => FindName(n);
        IStyle IStyles.this[string n] => FindStyle(n);

        /// <summary>Resolves an address or defined name (a sheet's own "Sheet!name" first), relative to a sheet (null: active sheet).</summary>
        internal CellRange Resolve(string reference, Worksheet ws)
        {
            string r = reference.Trim().TrimStart('=');
            int bang = r.LastIndexOf('!');
            if (bang > 0) {
                string sn = r.Substring(0, bang).Trim('\'');
                ws = Sheet(sn) ?? throw new ArgumentException("No sheet '" + sn + "' in " + reference);
                r = r.Substring(bang + 1);
            }
            ws = ws ?? active;
            if (Address.TryParse(r, out int r1, out int c1, out int r2, out int c2)) return new CellRange(ws, r1, c1, r2, c2);
            var nm = (ws != null ? FindName(CellRange.SheetRef(ws) + "!" + r) : null) ?? FindName(r) ?? throw new ArgumentException("Invalid reference or name '" + reference + "'" + (ws != null ? " on sheet '" + ws.name + "'" : ""));
            return Resolve(nm.refersTo, ws);
        }
    }

    internal class DefinedName : IName
    {
        internal string name, refersTo;
        internal Workbook book;
        public string Name => name;
        public IRange RefersToRange => book.Resolve(refersTo, null);
    }

    internal class Style : IStyle
    {
        internal readonly string name;
        internal readonly Format fmt = new Format();
        public Style(string name) { this.name = name; }
        public string Name => name;
    }
}
