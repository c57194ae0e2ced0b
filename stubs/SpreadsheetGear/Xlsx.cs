// Stand-in for SpreadsheetGear's xlsx files (FileFormat.OpenXMLWorkbook): the cell values go through
// ClosedXML; the shapes and charts of a workbook saved here ride along as lines of the text format
// (TextFormat.cs) in column A of a very hidden sheet "_Shapes", which Open reads back.
using System;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Shapes;

namespace SpreadsheetGear
{
    internal static class Xlsx
    {
        const string Shapes = "_Shapes";
        static string Q(string s) => "\"" + s.Replace("\"", "\"\"") + "\"";

        /// <summary>
        /// Only cell values and hidden columns reach the cells here, with any formula, number
        /// format or column width left out; SpreadsheetGear itself keeps these in an xlsx, and
        /// stores shapes and charts as drawing parts of their own sheets.
        /// </summary>
        internal static void Save(Workbook wb, string file)
        {
            using (var x = new XLWorkbook())
            {
                var lines = new List<string>();
                foreach (Worksheet ws in wb.sheets)
                {
                    IXLWorksheet xs = x.AddWorksheet(ws.name);
                    foreach (var kv in ws.cells)
                    {
                        IXLCell xc = xs.Cell((int)(kv.Key / Worksheet.MaxCols) + 1, (int)(kv.Key % Worksheet.MaxCols) + 1);
                        object v = kv.Value.Value;
                        if (v is double d) xc.Value = d; else if (v is bool b) xc.Value = b; else if (v != null) xc.Value = v.ToString();
                    }
                    foreach (int c in ws.hiddenCols) xs.Column(c + 1).Hide();
                    lines.Add("sheet " + Q(ws.name));
                    foreach (Shape s in ws.shapes)
                    {
                        string kind = s.chart != null ? "chart" : s.picture != null ? "picture" : s.fct == null ? "textbox" : s.fct.ToString().ToLowerInvariant();
                        string text = (s.picture ?? s.text).Replace("\\", "\\\\").Replace("\n", "\\n");
                        lines.Add(FormattableString.Invariant($"shape {kind} {Q(s.name)} {s.Left:R},{s.Top:R} {s.Width:R} {s.Height:R} {text}").TrimEnd());
                        if (s.chart == null) continue;
                        foreach (Series r in s.chart.series)
                            lines.Add($"series {Q(s.name)} {Q(r.name)} {Q(((string)r.Values).TrimStart('='))} {Q(((string)r.XValues).TrimStart('='))} color={r.format.line.fore.RGB}".Replace(" \"\"", "")
                                + (r.format.line.Visible ? "" : " noline") + (r.MarkerStyle == MarkerStyle.None ? "" : " marker=" + r.MarkerStyle)
                                + (r.AxisGroup == AxisGroup.Secondary ? " secondary" : ""));
                    }
                }
                IXLWorksheet sh = x.AddWorksheet(Shapes);
                for (int i = 0; i < lines.Count; i++) sh.Cell(i + 1, 1).Value = lines[i];
                sh.Visibility = XLWorksheetVisibility.VeryHidden;
                x.SaveAs(file);
            }
        }

        internal static void Open(Workbook wb, string file)
        {
            string shapes = null;
            using (var x = new XLWorkbook(file))
            {
                foreach (IXLWorksheet xs in x.Worksheets)
                {
                    // The "_Shapes" sheet is read as shape text and never added as a worksheet,
                    // while SpreadsheetGear would open a sheet of that name like any other.
                    if (xs.Name == Shapes) { shapes = string.Join("\n", xs.Column(1).CellsUsed().Select(c => c.GetString())); continue; }
                    Worksheet ws = wb.AddSheet(xs.Name);
                    foreach (IXLCell c in xs.CellsUsed())
                    {
                        XLCellValue v = c.Value;
                        object o = v.IsNumber ? v.GetNumber() : v.IsBoolean ? v.GetBoolean() : v.IsDateTime ? v.GetDateTime().ToOADate() : (object)c.GetString();
                        ws.GetCell(c.Address.RowNumber - 1, c.Address.ColumnNumber - 1, true).Value = CellRange.Normalize(o);
                    }
                    foreach (IXLColumn col in xs.ColumnsUsed(XLCellsUsedOptions.All).Where(col => col.IsHidden)) ws.hiddenCols.Add(col.ColumnNumber() - 1);
                }
            }
            if (shapes != null) TextFormat.Read(wb, shapes);
        }
    }
}
