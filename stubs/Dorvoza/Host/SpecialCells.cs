// Stand-in for the host's cell helpers (Sysatro.Dorvoza.PluLib): SpecialCells keeps a control's state in
// its cell (check box "☑"/"☐", colour picker "■" in its font colour, list box: a list validation);
// Navigation, SheetEx (sheet IDs), RangeEx (cell names, values set as a user's edit).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using SpreadsheetGear;
using SpreadsheetGear.Windows.Forms;

namespace Sysatro.Dorvoza.PluLib
{
    public static class SpecialCells
    {
        private const string Checked = "☑", Unchecked = "☐", Swatch = "■";

        // Colours a click on a colour picker steps through.
        private static readonly int[] Palette = new[] { 0xFF0000, 0x0000FF, 0x008000, 0xFF00FF, 0xFFCC00, 0x00FFFF, 0x99CC00, 0x808080, 0xC0C0C0, 0 }
            .Select(rgb => unchecked((int)0xFF000000) | rgb).ToArray();

        private static IRange Cell(IRange range) { return range?[0, 0]; }

        private static string Text(IRange cell) { return cell?.Value as string; }

        // Makes the cell a check box in state check; populated false leaves it empty.
        public static void AddCheckBox(IRange range, bool check, bool populated = true)
        {
            IRange cell = Cell(range);
            if (cell == null) return;
            cell.Value = populated ? (check ? Checked : Unchecked) : null;
        }

        public static void SetCheckBox(bool check, IRange range) { AddCheckBox(range, check, true); }

        public static bool GetCheckBox(this IRange range) { return Text(Cell(range)) == Checked; }

        public static bool IsCheckBox(IRange range)
        {
            string text = Text(Cell(range));
            return text == Checked || text == Unchecked;
        }

        // Makes the cell a colour picker of colour argb; populated false leaves it empty.
        public static void AddColorPicker(IRange range, int argb, bool populated = true)
        {
            IRange cell = Cell(range);
            if (cell == null) return;
            cell.Value = populated ? Swatch : null;
            cell.Font.Color = Color.FromArgb(argb);
        }

        public static void SetColorPicker(int argb, IRange range) { AddColorPicker(range, argb, true); }

        // The colour (ARGB) of a colour picker; black for another cell.
        public static int GetColorPicker(this IRange range)
        {
            IRange cell = Cell(range);
            return IsColorPicker(cell) ? cell.Font.Color.ToArgb() : Color.FromArgb(0, 0, 0).ToArgb();
        }

        private static bool IsColorPicker(IRange range) { return Text(Cell(range)) == Swatch; }

        // Makes the cell a list box of items. With listAddress (a cell of the same sheet) the
        // items are written down from there and the list refers to them.
        public static void AddListbox(this IRange range, IEnumerable<string> items, string listAddress = null)
        {
            IRange cell = Cell(range);
            if (cell == null) return;
            var list = (items ?? Enumerable.Empty<string>()).Where(i => !string.IsNullOrEmpty(i)).ToList();
            string formula;
            if (!string.IsNullOrEmpty(listAddress))
            {
                IRange first = cell.Worksheet.Range[listAddress][0, 0];
                for (int i = 0; i < Math.Max(list.Count, 1); i++) first.Offset(i, 0).Value = i < list.Count ? list[i] : null;
                formula = "=" + first.Worksheet.Cells[first.Row, first.Column, first.Row + Math.Max(list.Count, 1) - 1, first.Column]
                                      .GetAddress(true, true, ReferenceStyle.A1, false, null);
            }
            else
            {
                formula = string.Join(",", list.Select(i => i.Replace(",", " ")));
            }
            cell.Validation.Delete();
            cell.Validation.Add(ValidationType.List, ValidationAlertStyle.Stop, ValidationOperator.Between, formula, null);
            cell.Validation.IgnoreBlank = true;
        }

        public static bool IsListBox(IRange range)
        {
            IRange cell = Cell(range);
            return cell != null && cell.HasValidation && cell.Validation.Type == ValidationType.List;
        }

        // The items of a list box: the list itself, or the texts of the range or name it refers to.
        private static List<string> ListItems(IRange cell)
        {
            var items = new List<string>();
            if (!IsListBox(cell)) return items;
            string formula = cell.Validation.Formula1.Trim();
            if (!formula.StartsWith("=")) return formula.Split(',').Select(i => i.Trim()).Where(i => i != "").ToList();
            string where = formula.Substring(1).Trim();
            IRange list = null;
            try { list = cell.Worksheet.Range[where]; } catch (Exception) { }
            try { list = list ?? cell.Worksheet.Workbook.Names[where]?.RefersToRange; } catch (Exception) { }
            if (list != null) items.AddRange(RangeEx.Each(list).Select(c => c.Text).Where(t => t != ""));
            return items;
        }

        // The item after the cell's value in its list (wrapping round); null for an empty list.
        public static object CycleListBox(IRange range)
        {
            IRange cell = Cell(range);
            List<string> items = ListItems(cell);
            if (items.Count == 0) return null;
            int i = items.IndexOf(cell.Text);
            return items[(i + 1) % items.Count];
        }

        // Sets the list box to the first item starting with entry (any case), as a user's edit
        // does; false when there is none.
        public static bool AutoListBox(WorkbookView view, IRange range, string entry)
        {
            IRange cell = Cell(range);
            if (cell == null || string.IsNullOrEmpty(entry)) return false;
            string item = ListItems(cell).FirstOrDefault(i => i.StartsWith(entry, StringComparison.OrdinalIgnoreCase));
            if (item == null) return false;
            cell.UndoValue(view, item);
            return true;
        }

        public static bool IsSpecialCell(IRange range) { return IsCheckBox(range) || IsColorPicker(range); }

        // A click: a check box toggles, a colour picker takes the next palette colour.
        public static void Click(IRange range)
        {
            IRange cell = Cell(range);
            if (cell == null) return;
            if (IsCheckBox(cell)) cell.Value = GetCheckBox(cell) ? Unchecked : Checked;
            else if (IsColorPicker(cell))
            {
                int i = Array.IndexOf(Palette, GetColorPicker(cell));
                cell.Font.Color = Color.FromArgb(Palette[(i + 1) % Palette.Length]);
            }
            else return;
            PlugInGear.Find(null, cell.Worksheet.Workbook)?.RangeChanged(cell);
        }

        // Takes the control off cell: emptied, with template's font colour.
        public static void RemoveSpecialCell(IRange template, IRange range)
        {
            IRange cell = Cell(range);
            if (cell == null) return;
            if (IsSpecialCell(cell)) cell.Value = null;
            if (template != null) cell.Font.Color = Cell(template).Font.Color;
        }

        // Empties every check box and colour picker of range (a single cell: from A1 to it).
        public static void RemoveSpecialCells(IRange range)
        {
            if (range == null) return;
            foreach (IRange cell in RangeEx.Each(range.CellCount == 1 ? range.Worksheet.Cells[0, 0, range.Row, range.Column] : range))
            {
                if (IsSpecialCell(cell)) cell.Value = null;
            }
        }
    }

    public static class Navigation
    {
        // Shows the next (step +1) or previous (-1) visible sheet of the view (sender, else the
        // plug-in's), wrapping round; the key counts as handled.
        public static void NavigateSheet(object sender, KeyEventArgs e, int step)
        {
            WorkbookView view = sender as WorkbookView ?? PlugInGear.Find(null)?.view;
            if (view == null) return;
            var sheets = new List<IWorksheet>();
            foreach (IWorksheet sheet in view.ActiveWorkbook.Worksheets)
            {
                if (sheet.Visible == SheetVisibility.Visible) sheets.Add(sheet);
            }
            if (e != null) { e.Handled = true; e.SuppressKeyPress = true; }
            if (sheets.Count == 0) return;
            int i = sheets.IndexOf(view.ActiveWorksheet);
            int next = i < 0 ? 0 : ((i + step) % sheets.Count + sheets.Count) % sheets.Count;
            sheets[next].Select();
        }

        // Cancels a new selection of only locked cells, unless it overlaps allowed.
        public static void ValidateRangeChange(object sender, RangeSelectionChangingEventArgs e, IRange allowed)
        {
            IRange target = e?.RangeSelection;
            if (target == null || allowed != null && Overlap(target, allowed)) return;
            if (RangeEx.Each(target).All(c => c.Locked)) e.Cancel = true;
        }

        private static bool Overlap(IRange a, IRange b)
        {
            return a.Worksheet == b.Worksheet
                && a.Row < b.Row + b.RowCount && b.Row < a.Row + a.RowCount
                && a.Column < b.Column + b.ColumnCount && b.Column < a.Column + a.ColumnCount;
        }
    }

    // Sheet IDs: a name for code that the user's renaming does not change.
    public static class SheetEx
    {
        private static readonly ConditionalWeakTable<ISheet, string> ids = new ConditionalWeakTable<ISheet, string>();

        public static void SetID(ISheet sheet, string id)
        {
            ids.Remove(sheet);
            ids.Add(sheet, id);
        }

        // The sheet's ID; its trimmed name when it has none.
        public static string ID(this ISheet sheet)
        {
            if (sheet == null) return null;
            return ids.TryGetValue(sheet, out string id) ? id : sheet.Name.Trim();
        }
    }

    public static class RangeEx
    {
        // The name of the cell without its sheet ("txtDrugName"); "" when it has none.
        public static string LocalName(this IRange range)
        {
            string name = range?.Name?.Name;
            if (string.IsNullOrEmpty(name)) return "";
            int bang = name.LastIndexOf('!');
            return bang >= 0 ? name.Substring(bang + 1) : name;
        }

        // Sets the cell's value as a user's edit in view does.
        public static void UndoValue(this IRange range, WorkbookView view, object value)
        {
            range.Value = value;
            PlugInGear.Find(view)?.RangeChanged(range);
        }

        // The cells of range, row by row.
        internal static IEnumerable<IRange> Each(IRange range)
        {
            for (int r = 0; r < range.RowCount; r++)
            {
                for (int c = 0; c < range.ColumnCount; c++) yield return range[r, c];
            }
        }
    }
}
