// Stand-in for the host's cell helpers (Sysatro.Dorvoza.PluLib): SpecialCells makes cells act as
// controls, keeping their state plainly in the cell: a check box is the text "☑" (checked) or "☐",
// a colour picker is the text "■" in its colour (font colour), a list box is a cell with a list
// validation (its items). A click toggles a check box or steps a colour picker through a palette, and
// the plug-in that shows the cell hears of it as of a user's edit (OnRangeChanged). Navigation moves
// between the visible sheets and keeps the selection off locked cells; SheetEx gives sheets an ID;
// RangeEx names cells and sets values the way a user's edit does.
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
        public const string Checked = "☑";
        public const string Unchecked = "☐";
        public const string Swatch = "■";

        /// <summary>Colours a click on a colour picker steps through (ARGB).</summary>
        public static readonly int[] Palette = {
            Color.FromArgb(255, 0, 0).ToArgb(), Color.FromArgb(0, 0, 255).ToArgb(), Color.FromArgb(0, 128, 0).ToArgb(),
            Color.FromArgb(255, 0, 255).ToArgb(), Color.FromArgb(255, 204, 0).ToArgb(), Color.FromArgb(0, 255, 255).ToArgb(),
            Color.FromArgb(153, 204, 0).ToArgb(), Color.FromArgb(128, 128, 128).ToArgb(), Color.FromArgb(192, 192, 192).ToArgb(),
            Color.FromArgb(0, 0, 0).ToArgb()
        };

        private static IRange Cell(IRange range) { return range?[0, 0]; }

        private static string Text(IRange cell) { return cell?.Value as string; }

        #region check boxes

        /// <summary>Makes the cell a check box in state check; populated false leaves it empty (no box)
        /// until SetCheckBox.</summary>
        public static void AddCheckBox(IRange range, bool check, bool populated = true)
        {
            IRange cell = Cell(range);
            if (cell == null) return;
            cell.Value = populated ? (check ? Checked : Unchecked) : null;
        }

        /// <summary>Makes the cell a check box in state check.</summary>
        public static void SetCheckBox(bool check, IRange range)
        {
            AddCheckBox(range, check, true);
        }

        /// <summary>True when the cell is a checked check box.</summary>
        public static bool GetCheckBox(this IRange range)
        {
            return Text(Cell(range)) == Checked;
        }

        public static bool IsCheckBox(IRange range)
        {
            string text = Text(Cell(range));
            return text == Checked || text == Unchecked;
        }
        #endregion
        #region colour pickers

        /// <summary>Makes the cell a colour picker of colour argb; populated false leaves it empty.</summary>
        public static void AddColorPicker(IRange range, int argb, bool populated = true)
        {
            IRange cell = Cell(range);
            if (cell == null) return;
            cell.Value = populated ? Swatch : null;
            cell.Font.Color = Color.FromArgb(argb);
        }

        /// <summary>Makes the cell a colour picker of colour argb.</summary>
        public static void SetColorPicker(int argb, IRange range)
        {
            AddColorPicker(range, argb, true);
        }

        /// <summary>The colour (ARGB) of a colour picker; black for another cell.</summary>
        public static int GetColorPicker(this IRange range)
        {
            IRange cell = Cell(range);
            return IsColorPicker(cell) ? cell.Font.Color.ToArgb() : Color.FromArgb(0, 0, 0).ToArgb();
        }

        public static bool IsColorPicker(IRange range)
        {
            return Text(Cell(range)) == Swatch;
        }
        #endregion
        #region list boxes

        /// <summary>Makes the cell a list box of items (a list validation; empty allowed). With listAddress
        /// (a cell of the same sheet, e.g. "$F$1") the items are written down from there and the list
        /// refers to them; without it the list holds them itself.</summary>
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

        /// <summary>The items of a list box.</summary>
        public static List<string> ListItems(IRange range)
        {
            IRange cell = Cell(range);
            var items = new List<string>();
            if (!IsListBox(cell)) return items;
            string formula = cell.Validation.Formula1.Trim();
            if (!formula.StartsWith("=")) return formula.Split(',').Select(i => i.Trim()).Where(i => i != "").ToList();
            string where = formula.Substring(1).Trim();
            IRange list = null;
            try { list = cell.Worksheet.Range[where]; }
            catch (Exception) { }
            if (list == null)
            {
                try { list = cell.Worksheet.Workbook.Names[where]?.RefersToRange; }
                catch (Exception) { }
            }
            if (list == null) return items;
            for (int r = 0; r < list.RowCount; r++)
            {
                for (int c = 0; c < list.ColumnCount; c++)
                {
                    string text = list[r, c].Text;
                    if (text != "") items.Add(text);
                }
            }
            return items;
        }

        /// <summary>The item after the cell's value in its list (the first after the last or an unknown value); null for an empty list.</summary>
        public static object CycleListBox(IRange range)
        {
            IRange cell = Cell(range);
            List<string> items = ListItems(cell);
            if (items.Count == 0) return null;
            int i = items.IndexOf(cell.Text);
            return items[(i + 1) % items.Count];
        }

        /// <summary>Sets the list box to the first item starting with entry (any case), as a user's edit
        /// does; false when none does.</summary>
        public static bool AutoListBox(WorkbookView view, IRange range, string entry)
        {
            IRange cell = Cell(range);
            if (cell == null || string.IsNullOrEmpty(entry)) return false;
            string item = ListItems(cell).FirstOrDefault(i => i.StartsWith(entry, StringComparison.OrdinalIgnoreCase));
            if (item == null) return false;
            cell.UndoValue(view, item);
            return true;
        }
        #endregion
        #region all kinds

        /// <summary>True when the cell is a check box or a colour picker.</summary>
        public static bool IsSpecialCell(IRange range)
        {
            return IsCheckBox(range) || IsColorPicker(range);
        }

        /// <summary>A click on the cell: a check box toggles, a colour picker takes the next palette colour,
        /// a list box the next item; the plug-in showing the cell hears of it (OnRangeChanged).</summary>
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
            else if (IsListBox(cell)) cell.Value = CycleListBox(cell);
            else return;
            PlugInGear.Find(null, cell.Worksheet.Workbook)?.RangeChanged(cell);
        }

        /// <summary>Takes the control off cell: its value is emptied and it gets template's font colour.</summary>
        public static void RemoveSpecialCell(IRange template, IRange range)
        {
            IRange cell = Cell(range);
            if (cell == null) return;
            if (IsSpecialCell(cell)) cell.Value = null;
            if (template != null) cell.Font.Color = Cell(template).Font.Color;
        }

        /// <summary>Empties every check box and colour picker of range; a single cell stands for the area
        /// from A1 to it.</summary>
        public static void RemoveSpecialCells(IRange range)
        {
            if (range == null) return;
            IRange area = range.CellCount == 1 ? range.Worksheet.Cells[0, 0, range.Row, range.Column] : range;
            for (int r = 0; r < area.RowCount; r++)
            {
                for (int c = 0; c < area.ColumnCount; c++)
                {
                    IRange cell = area[r, c];
                    if (cell.Value is string && IsSpecialCell(cell)) cell.Value = null;
                }
            }
        }
        #endregion
    }

    public static class Navigation
    {
        /// <summary>Shows the next (step +1) or previous (-1) visible worksheet of the view (sender, else
        /// the view of the plug-in), wrapping round; the key counts as handled.</summary>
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

        /// <summary>Keeps the selection off locked cells: a new selection of only locked cells is cancelled,
        /// unless it lies in allowed.</summary>
        public static void ValidateRangeChange(object sender, RangeSelectionChangingEventArgs e, IRange allowed)
        {
            IRange target = e?.RangeSelection;
            if (target == null) return;
            if (allowed != null && Overlap(target, allowed)) return;
            for (int r = 0; r < target.RowCount; r++)
            {
                for (int c = 0; c < target.ColumnCount; c++)
                {
                    if (!target[r, c].Locked) return;
                }
            }
            e.Cancel = true;
        }

        private static bool Overlap(IRange a, IRange b)
        {
            return a.Worksheet == b.Worksheet
                && a.Row < b.Row + b.RowCount && b.Row < a.Row + a.RowCount
                && a.Column < b.Column + b.ColumnCount && b.Column < a.Column + a.ColumnCount;
        }
    }

    /// <summary>Sheet IDs: a name for code that the user's renaming does not change.</summary>
    public static class SheetEx
    {
        private static readonly ConditionalWeakTable<ISheet, string> ids = new ConditionalWeakTable<ISheet, string>();

        public static void SetID(ISheet sheet, string id)
        {
            ids.Remove(sheet);
            ids.Add(sheet, id);
        }

        /// <summary>The sheet's ID; its trimmed name when it has none.</summary>
        public static string ID(this ISheet sheet)
        {
            if (sheet == null) return null;
            string id;
            return ids.TryGetValue(sheet, out id) ? id : sheet.Name.Trim();
        }
    }

    public static class RangeEx
    {
        /// <summary>The name of the cell without its sheet ("txtDrugName"); "" when it has none.</summary>
        public static string LocalName(this IRange range)
        {
            string name = range?.Name?.Name;
            if (string.IsNullOrEmpty(name)) return "";
            int bang = name.LastIndexOf('!');
            return bang >= 0 ? name.Substring(bang + 1) : name;
        }

        /// <summary>Sets the cell's value as a user's edit in view does: the plug-in shown in view hears of
        /// it (OnRangeChanged).</summary>
        public static void UndoValue(this IRange range, WorkbookView view, object value)
        {
            range.Value = value;
            PlugInGear.Find(view)?.RangeChanged(range);
        }
    }
}
