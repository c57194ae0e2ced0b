// Stand-in for SpreadsheetGear's workbook files: a plain text workbook format of this stand-in's own,
// read by Workbooks.Open and WorkbookView.WorkbookSetState and written by Save/SaveAs and
// WorkbookSetState (get).
//
// One item a line; '#' at the start of a line is a comment; blank lines are skipped. Tokens are split
// on blanks; "double quotes" group a token ("" is a quote); 'single quotes' (sheet names in
// references) are kept inside the token. In free texts \n is a line break and \\ a backslash.
// Positions and sizes of shapes are in points; row heights in points; column widths in characters.
//
//   workbook [name]
//   style <name> [opts]                      a named style (opts below); "Normal" is the default style
//   name <Name> <ref>                        workbook-scoped defined name; a bare A1 ref means the current sheet
//   sheet <name> [hidden|veryhidden] [protected[=pw]] [active] [zoom=N] [nogrid] [noheadings]
//         [freeze=rows,cols] [width=chars] [height=points]
//   local <Name> <ref>                       sheet-scoped defined name on the current sheet
//   <A1> = text                              string (rest of the line)
//   <A1> # 1.5                               number (invariant culture)
//   <A1> ? true|false                        boolean
//   <A1> @ 2024-01-31[T12:00]                date/time, kept as an OLE date number
//   format <A1[:B2]> [style=<name>] [opts]   per-cell format (style= first resets the cells to that style)
//   col <A[:C]> [width=chars] [hidden]       column widths / hidden columns
//   row <1[:3]> [height=points] [hidden]     row heights / hidden rows
//   merge <A1:C1>
//   list <A1[:A9]> <a,b,c | =ref>            list validation
//   input <A1[:A9]> <text>                   validation input message
//   comment <A1> <text>
//   link <A1> <address> [subaddress] [text]  hyperlink
//   shape <kind> <name> <at> <width> <height> [text]
//         kind: button checkbox optionbutton listbox dropdown label editbox groupbox textbox rect picture chart
//         at: a cell address (its top-left corner) or x,y in points
//   items <shape> <a|b|c>                    list box / drop-down items
//   value <shape> <n>                        check box value (1 checked) or list index (0-based, -1 none)
//   hide <shape>                             the shape is not visible
//   series <chart> <name> <values> [<xvalues>] [color=#RRGGBB] [marker=<MarkerStyle>] [size=N] [weight=N]
//         [dash=<LineDashStyle>] [noline] [secondary]      values: a range ref or {1,2,3}
//   axis <chart> <category|value> [secondary] [min=N] [max=N] [unit=N] [log] [grid] [nogrid] [numfmt=F]
//         [title=T] [hidden]
//   title <chart> <text>
//
//   opts: font=<name> size=N bold[=0] italic[=0] underline[=0] color=#RRGGBB|name fill=#RRGGBB|name|none
//         numfmt=<format> locked[=0] unlocked wrap[=0] align=general|left|center|right valign=top|center|bottom
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Shapes;

namespace SpreadsheetGear
{
    internal static class TextFormat
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        internal static void Read(Workbook wb, string text)
        {
            Worksheet ws = null, active = null;
            int lineNo = 0;
            foreach (string raw in text.Replace("\r\n", "\n").Split('\n')) {
                lineNo++;
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                try {
                    var t = Tokens(line);
                    string kw = t[0];
                    if (t.Count >= 2 && (t[1] == "=" || t[1] == "#" || t[1] == "?" || t[1] == "@") && SpreadsheetGear.Address.TryParse(kw, out int r, out int c, out _, out _)) {
                        string rest = Rest(line, 2);
                        object v = t[1] == "=" ? Unescape(rest) : t[1] == "#" ? double.Parse(rest, Inv)
                            : t[1] == "?" ? (object)bool.Parse(rest) : DateTime.Parse(rest, Inv).ToOADate();
                        Need(ws).GetCell(r, c, true).Value = CellRange.Normalize(v);
                        continue;
                    }
                    switch (kw) {
                        case "workbook": if (t.Count > 1) wb.name = t[1]; break;
                        case "style": {
                                var st = wb.FindStyle(t[1]);
                                if (st == null) { st = new Style(wb, t[1]); wb.styles.Add(st); }
                                Opts(st.fmt, t.Skip(2), wb);
                                break;
                            }
                        case "name": {
                                string rf = t[2];
                                if (!rf.Contains("!") && ws != null && SpreadsheetGear.Address.TryParse(rf, out _, out _, out _, out _)) rf = CellRange.SheetRef(ws) + "!" + rf;
                                DefinedName.Add(wb.names, wb, null, t[1], rf);
                                break;
                            }
                        case "local": DefinedName.Add(Need(ws).names, wb, ws, t[1], t[2]); break;
                        case "sheet": {
                                ws = wb.Sheet(t[1]) ?? wb.AddSheet(t[1]);
                                foreach (string o in t.Skip(2)) {
                                    string k = Key(o), v = Val(o);
                                    switch (k) {
                                        case "hidden": ws.visible = SheetVisibility.Hidden; break;
                                        case "veryhidden": ws.visible = SheetVisibility.VeryHidden; break;
                                        case "protected": ws.isProtected = true; ws.password = v ?? ""; break;
                                        case "active": active = ws; break;
                                        case "zoom": ws.Zoom = int.Parse(v, Inv); break;
                                        case "nogrid": ws.DisplayGridlines = false; break;
                                        case "noheadings": ws.DisplayHeadings = false; break;
                                        case "freeze": { var p = v.Split(','); ws.SplitRows = int.Parse(p[0], Inv); ws.SplitColumns = p.Length > 1 ? int.Parse(p[1], Inv) : 0; ws.FreezePanes = true; break; }
                                        case "width": ws.standardWidth = double.Parse(v, Inv); break;
                                        case "height": ws.standardHeight = double.Parse(v, Inv); break;
                                        default: throw new FormatException("unknown sheet option " + o);
                                    }
                                }
                                break;
                            }
                        case "format": {
                                var rg = Rg(wb, ws, t[1]);
                                var opts = t.Skip(2).ToList();
                                if (opts.Count > 0 && Key(opts[0]) == "style") {
                                    rg.Style = wb.FindStyle(Val(opts[0])) ?? throw new FormatException("no style " + Val(opts[0]));
                                    opts.RemoveAt(0);
                                }
                                if (opts.Count > 0) rg.ForEach((rr, cc) => { var cell = rg.sheet.GetCell(rr, cc, true); if (cell.Fmt == null) cell.Fmt = new Format(); Opts(cell.Fmt, opts, wb); });
                                break;
                            }
                        case "col":
                        case "row": {
                                var rg = Rg(wb, ws, kw == "row" && !t[1].Contains(":") ? t[1] + ":" + t[1] : t[1]);
                                rg = kw == "col" ? (CellRange)rg.EntireColumn : (CellRange)rg.EntireRow;
                                foreach (string o in t.Skip(2)) {
                                    if (o == "hidden") rg.Hidden = true;
                                    else if (Key(o) == "width") rg.ColumnWidth = double.Parse(Val(o), Inv);
                                    else if (Key(o) == "height") rg.RowHeight = double.Parse(Val(o), Inv);
                                    else throw new FormatException("unknown option " + o);
                                }
                                break;
                            }
                        case "merge": Rg(wb, ws, t[1]).Merge(); break;
                        case "list": Rg(wb, ws, t[1]).Validation.Add(ValidationType.List, ValidationAlertStyle.Stop, ValidationOperator.Between, Rest(line, 2), null); break;
                        case "input": Rg(wb, ws, t[1]).Validation.InputMessage = Unescape(Rest(line, 2)); break;
                        case "comment": Rg(wb, ws, t[1]).AddComment(Unescape(Rest(line, 2))); break;
                        case "link": Need(ws).Hyperlinks.Add(Rg(wb, ws, t[1]), t.Count > 2 ? t[2] : "", t.Count > 3 ? t[3] : "", "", t.Count > 4 ? t[4] : ""); break;
                        case "shape": {
                                Need(ws);
                                double x, y;
                                if (t[3].Contains(",")) { var p = t[3].Split(','); x = double.Parse(p[0], Inv); y = double.Parse(p[1], Inv); }
                                else { var a = Rg(wb, ws, t[3]); x = a.Left; y = a.Top; }
                                double w = double.Parse(t[4], Inv), h = double.Parse(t[5], Inv);
                                Shape s;
                                switch (t[1]) {
                                    case "chart": s = (Shape)ws.shapes.AddChart(x, y, w, h); break;
                                    case "picture": s = (Shape)ws.shapes.AddPicture("", x, y, w, h); break;
                                    case "textbox": s = (Shape)ws.shapes.AddTextBox(x, y, w, h); break;
                                    case "rect": s = ws.shapes.Add(ShapeType.AutoShape, FormControlType.Label, x, y, w, h, "Rectangle"); break;
                                    default: s = (Shape)ws.shapes.AddFormControl(ControlKind(t[1]), x, y, w, h); break;
                                }
                                s.name = t[2];
                                string txt = Unescape(Rest(line, 6));
                                if (t[1] == "picture") s.picture = txt; else s.text = txt;
                                break;
                            }
                        case "items": Shp(ws, t[1]).listItems.AddRange(Unescape(Rest(line, 2)).Split('|')); break;
                        case "value": ((IControlFormat)Shp(ws, t[1])).Value = int.Parse(t[2], Inv); break;
                        case "hide": Shp(ws, t[1]).Visible = false; break;
                        case "title": { var ch = Cht(ws, t[1]); ch.HasTitle = true; ch.title.Text = Unescape(Rest(line, 2)); break; }
                        case "series": {
                                var ch = Cht(ws, t[1]);
                                var s = (Series)ch.Add();
                                s.name = t[2];
                                s.Values = t[3];
                                int i = 4;
                                if (t.Count > 4 && !t[4].Contains("=")) { s.XValues = t[4]; i = 5; }
                                foreach (string o in t.Skip(i)) {
                                    string v = Val(o);
                                    switch (Key(o)) {
                                        case "color": s.format.line.fore.RGB = s.markerFore = s.markerBack = Color.Parse(v); break;
                                        case "marker": s.MarkerStyle = (MarkerStyle)Enum.Parse(typeof(MarkerStyle), v, true); break;
                                        case "size": s.MarkerSize = int.Parse(v, Inv); break;
                                        case "weight": s.format.line.Weight = double.Parse(v, Inv); break;
                                        case "dash": s.format.line.DashStyle = (LineDashStyle)Enum.Parse(typeof(LineDashStyle), v, true); break;
                                        case "noline": s.format.line.Visible = false; break;
                                        case "secondary": s.AxisGroup = AxisGroup.Secondary; break;
                                        default: throw new FormatException("unknown series option " + o);
                                    }
                                }
                                break;
                            }
                        case "axis": {
                                var ch = Cht(ws, t[1]);
                                var type = t[2] == "category" ? AxisType.Category : t[2] == "value" ? AxisType.Value : throw new FormatException("axis type " + t[2]);
                                var opts = t.Skip(3).ToList();
                                var group = opts.Remove("secondary") ? AxisGroup.Secondary : AxisGroup.Primary;
                                var ax = ch.GetAxis(type, group);
                                ((IHasAxis)ch)[type, group] = true;
                                foreach (string o in opts) {
                                    string v = Val(o);
                                    switch (Key(o)) {
                                        case "min": ax.MinimumScale = double.Parse(v, Inv); break;
                                        case "max": ax.MaximumScale = double.Parse(v, Inv); break;
                                        case "unit": ax.MajorUnit = double.Parse(v, Inv); break;
                                        case "log": ax.ScaleType = ScaleType.Logarithmic; break;
                                        case "grid": ax.HasMajorGridlines = true; break;
                                        case "nogrid": ax.HasMajorGridlines = false; break;
                                        case "numfmt": ax.TickLabels.NumberFormat = v; break;
                                        case "title": ax.AxisTitle.Text = Unescape(v); break;
                                        case "hidden": ((IHasAxis)ch)[type, group] = false; break;
                                        default: throw new FormatException("unknown axis option " + o);
                                    }
                                }
                                break;
                            }
                        default: throw new FormatException("unknown item '" + kw + "'");
                    }
                }
                catch (Exception ex) when (!(ex is WorkbookFormatException)) {
                    throw new WorkbookFormatException("Workbook text, line " + lineNo + ": " + ex.Message + " [" + line + "]", ex);
                }
            }
            if (wb.sheets.Count == 0) wb.AddSheet("Sheet1");
            wb.active = active ?? wb.sheets.FirstOrDefault(s => s.visible == SheetVisibility.Visible) ?? wb.sheets[0];
        }

        private static Worksheet Need(Worksheet ws) { return ws ?? throw new FormatException("no sheet line before this item"); }
        private static CellRange Rg(Workbook wb, Worksheet ws, string rf) { return wb.Resolve(rf, Need(ws)); }
        private static Shape Shp(Worksheet ws, string name) { return Need(ws).shapes.Find(name) ?? throw new FormatException("no shape " + name); }
        private static Chart Cht(Worksheet ws, string name) { return Shp(ws, name).chart ?? throw new FormatException(name + " is not a chart"); }
        private static FormControlType ControlKind(string k)
        {
            switch (k) {
                case "button": return FormControlType.Button;
                case "checkbox": return FormControlType.CheckBox;
                case "optionbutton": return FormControlType.OptionButton;
                case "listbox": return FormControlType.ListBox;
                case "dropdown": return FormControlType.DropDown;
                case "label": return FormControlType.Label;
                case "editbox": return FormControlType.EditBox;
                case "groupbox": return FormControlType.GroupBox;
                default: throw new FormatException("unknown shape kind " + k);
            }
        }

        private static string Key(string o) { int i = o.IndexOf('='); return i < 0 ? o : o.Substring(0, i); }
        private static string Val(string o) { int i = o.IndexOf('='); return i < 0 ? null : o.Substring(i + 1); }

        private static void Opts(Format f, IEnumerable<string> opts, Workbook wb)
        {
            foreach (string o in opts) {
                string k = Key(o), v = Val(o);
                bool on = v == null || v == "1" || v == "true";
                switch (k) {
                    case "font": f.FontName = v; break;
                    case "size": f.FontSize = double.Parse(v, Inv); break;
                    case "bold": f.Bold = on; break;
                    case "italic": f.Italic = on; break;
                    case "underline": f.Underline = on ? UnderlineStyle.Single : UnderlineStyle.None; break;
                    case "color": f.FontColor = Color.Parse(v); break;
                    case "fill": f.Fill = v == "none" ? (Color?)null : Color.Parse(v); break;
                    case "numfmt": f.NumberFormat = v; break;
                    case "locked": f.Locked = on; break;
                    case "unlocked": f.Locked = false; break;
                    case "wrap": f.Wrap = on; break;
                    case "align": f.HAlign = (HAlign)Enum.Parse(typeof(HAlign), v, true); break;
                    case "valign": f.VAlign = (VAlign)Enum.Parse(typeof(VAlign), v, true); break;
                    default: throw new FormatException("unknown format option " + o);
                }
            }
        }

        /// <summary>Splits a line into tokens (see the grammar above).</summary>
        private static List<string> Tokens(string line)
        {
            var list = new List<string>();
            var sb = new StringBuilder();
            bool dq = false, sq = false, any = false;
            for (int i = 0; i < line.Length; i++) {
                char ch = line[i];
                if (dq) {
                    if (ch == '"') { if (i + 1 < line.Length && line[i + 1] == '"') { sb.Append('"'); i++; } else dq = false; }
                    else sb.Append(ch);
                }
                else if (ch == '"') { dq = true; any = true; }
                else if (ch == '\'') { sq = !sq; sb.Append(ch); any = true; }
                else if (char.IsWhiteSpace(ch) && !sq) { if (any) list.Add(sb.ToString()); sb.Clear(); any = false; }
                else { sb.Append(ch); any = true; }
            }
            if (any) list.Add(sb.ToString());
            return list;
        }

        /// <summary>The raw rest of a line after n tokens (for free texts).</summary>
        private static string Rest(string line, int n)
        {
            int i = 0;
            for (int k = 0; k < n; k++) {
                while (i < line.Length && char.IsWhiteSpace(line[i])) i++;
                bool dq = false, sq = false;
                while (i < line.Length && (dq || sq || !char.IsWhiteSpace(line[i]))) {
                    if (line[i] == '"' && !sq) dq = !dq;
                    else if (line[i] == '\'' && !dq) sq = !sq;
                    i++;
                }
            }
            string r = line.Substring(Math.Min(i, line.Length)).Trim();
            if (r.Length >= 2 && r.StartsWith("\"") && r.EndsWith("\"")) r = r.Substring(1, r.Length - 2).Replace("\"\"", "\"");
            return r;
        }

        private static string Unescape(string s) { return s.Replace("\\\\", "\u0001").Replace("\\n", "\n").Replace("\u0001", "\\"); }
        private static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\r\n", "\\n").Replace("\n", "\\n"); }
        private static string Q(string s)
        {
            if (s.Length > 0 && !s.Any(ch => char.IsWhiteSpace(ch) || ch == '"') && !s.StartsWith("'")) return s;
            return "\"" + s.Replace("\"", "\"\"") + "\"";
        }
        private static string N(double d) { return d.ToString("R", Inv); }
        private static string C(Color c) { return "#" + (c.ToArgb() & 0xFFFFFF).ToString("X6"); }

        private static string OptText(Format f)
        {
            var o = new List<string>();
            if (f.FontName != null) o.Add("font=" + Q(f.FontName));
            if (f.FontSize != null) o.Add("size=" + N(f.FontSize.Value));
            if (f.Bold != null) o.Add(f.Bold.Value ? "bold" : "bold=0");
            if (f.Italic != null) o.Add(f.Italic.Value ? "italic" : "italic=0");
            if (f.Underline != null) o.Add(f.Underline.Value != UnderlineStyle.None ? "underline" : "underline=0");
            if (f.FontColor != null) o.Add("color=" + C(f.FontColor.Value));
            if (f.Fill != null) o.Add("fill=" + C(f.Fill.Value));
            if (f.NumberFormat != null) o.Add(Q("numfmt=" + f.NumberFormat));
            if (f.Locked != null) o.Add(f.Locked.Value ? "locked" : "unlocked");
            if (f.Wrap != null) o.Add(f.Wrap.Value ? "wrap" : "wrap=0");
            if (f.HAlign != null) o.Add("align=" + f.HAlign.Value.ToString().ToLowerInvariant());
            if (f.VAlign != null) o.Add("valign=" + f.VAlign.Value.ToString().ToLowerInvariant());
            return string.Join(" ", o);
        }

        internal static string Write(Workbook wb)
        {
            var sb = new StringBuilder();
            Action<string> L = s => sb.Append(s.TrimEnd()).Append('\n');
            L("workbook " + Q(wb.name));
            foreach (var st in wb.styles) L("style " + Q(st.name) + " " + OptText(st.fmt));
            foreach (var ws in wb.sheets) {
                var o = new List<string> { "sheet", Q(ws.name) };
                if (ws.visible == SheetVisibility.Hidden) o.Add("hidden");
                if (ws.visible == SheetVisibility.VeryHidden) o.Add("veryhidden");
                if (ws.isProtected) o.Add(ws.password.Length == 0 ? "protected" : Q("protected=" + ws.password));
                if (wb.active == ws) o.Add("active");
                if (ws.Zoom != 100) o.Add("zoom=" + ws.Zoom);
                if (!ws.DisplayGridlines) o.Add("nogrid");
                if (!ws.DisplayHeadings) o.Add("noheadings");
                if (ws.FreezePanes) o.Add("freeze=" + ws.SplitRows + "," + ws.SplitColumns);
                if (ws.standardWidth != 8.43) o.Add("width=" + N(ws.standardWidth));
                if (ws.standardHeight != 15) o.Add("height=" + N(ws.standardHeight));
                L(string.Join(" ", o));
                foreach (var nm in ws.names) L("local " + Q(nm.name) + " " + Q(nm.refersTo));
                foreach (var kv in ws.colWidths.OrderBy(k => k.Key)) L("col " + Address.Column(kv.Key) + " width=" + N(kv.Value));
                foreach (int c in ws.hiddenCols.OrderBy(k => k)) L("col " + Address.Column(c) + " hidden");
                foreach (var kv in ws.rowHeights.OrderBy(k => k.Key)) L("row " + (kv.Key + 1) + " height=" + N(kv.Value));
                foreach (int r in ws.hiddenRows.OrderBy(k => k)) L("row " + (r + 1) + " hidden");
                foreach (var m in ws.merges) L("merge " + new CellRange(ws, m[0], m[1], m[2], m[3]).GetAddress(false, false, ReferenceStyle.A1, false, null));
                foreach (var kv in ws.cells.OrderBy(k => k.Key)) {
                    string a = Address.Cell((int)(kv.Key / Worksheet.MaxCols), (int)(kv.Key % Worksheet.MaxCols), false);
                    var cell = kv.Value;
                    switch (cell.Value) {
                        case string s: L(a + " = " + Escape(s)); break;
                        case double d: L(a + " # " + N(d)); break;
                        case bool b: L(a + " ? " + (b ? "true" : "false")); break;
                    }
                    if (cell.Style != null && cell.Style != wb.NormalStyle || cell.Fmt != null)
                        L("format " + a + (cell.Style != null ? " style=" + Q(cell.Style.name) : "") + (cell.Fmt != null ? " " + OptText(cell.Fmt) : ""));
                    if (cell.Validation != null) {
                        if (cell.Validation.type == ValidationType.List) L("list " + a + " " + cell.Validation.formula1);
                        if (cell.Validation.inputMessage.Length > 0) L("input " + a + " " + Escape(cell.Validation.inputMessage));
                    }
                    if (cell.Comment != null) L("comment " + a + " " + Escape(cell.Comment.text));
                }
                foreach (var h in ws.links) L("link " + Address.Cell(h.row, h.col, false) + " " + Q(h.Address ?? "") + " " + Q(h.SubAddress ?? "") + " " + Q(h.TextToDisplay ?? ""));
                foreach (var s in ws.shapes.items) {
                    string kind = s.chart != null ? "chart" : s.type == ShapeType.Picture ? "picture" : s.type == ShapeType.TextBox ? "textbox"
                        : s.type == ShapeType.AutoShape ? "rect" : s.fct.ToString().ToLowerInvariant();
                    L("shape " + kind + " " + Q(s.name) + " " + N(s.Left) + "," + N(s.Top) + " " + N(s.Width) + " " + N(s.Height) + " " + Escape(s.picture ?? s.text));
                    if (s.listItems.Count > 0) L("items " + Q(s.name) + " " + Escape(string.Join("|", s.listItems)));
                    if (s.type == ShapeType.FormControl && ((IControlFormat)s).Value != (s.fct == FormControlType.CheckBox || s.fct == FormControlType.OptionButton ? 0 : -1))
                        L("value " + Q(s.name) + " " + ((IControlFormat)s).Value);
                    if (!s.Visible) L("hide " + Q(s.name));
                    if (s.chart == null) continue;
                    if (s.chart.HasTitle) L("title " + Q(s.name) + " " + Escape(s.chart.title.Text));
                    foreach (var ax in s.chart.axes.Values) {
                        var ao = new List<string> { "axis", Q(s.name), ax.Type == AxisType.Category ? "category" : "value" };
                        if (ax.AxisGroup == AxisGroup.Secondary) ao.Add("secondary");
                        if (!ax.MinimumScaleIsAuto) ao.Add("min=" + N(ax.min));
                        if (!ax.MaximumScaleIsAuto) ao.Add("max=" + N(ax.max));
                        if (!ax.MajorUnitIsAuto) ao.Add("unit=" + N(ax.unit));
                        if (ax.ScaleType == ScaleType.Logarithmic) ao.Add("log");
                        if (ax.HasMajorGridlines) ao.Add("grid");
                        if (ax.labels.NumberFormat != "General") ao.Add(Q("numfmt=" + ax.labels.NumberFormat));
                        if (ax.HasTitle) ao.Add(Q("title=" + Escape(ax.title.Text)));
                        if (!s.chart.shown.Contains((ax.Type, ax.AxisGroup))) ao.Add("hidden");
                        L(string.Join(" ", ao));
                    }
                    foreach (var se in s.chart.series) {
                        string v = ((string)se.Values).TrimStart('='), x = ((string)se.XValues).TrimStart('=');
                        var so = new List<string> { "series", Q(s.name), Q(se.name), v.Length > 0 ? Q(v) : "{}" };
                        if (x.Length > 0) so.Add(Q(x));
                        so.Add("color=" + C(se.format.line.fore.RGB));
                        if (se.MarkerStyle != MarkerStyle.None) so.Add("marker=" + se.MarkerStyle);
                        if (se.MarkerSize != 5) so.Add("size=" + se.MarkerSize);
                        if (se.format.line.Weight != 1.5) so.Add("weight=" + N(se.format.line.Weight));
                        if (se.format.line.DashStyle != LineDashStyle.Solid) so.Add("dash=" + se.format.line.DashStyle);
                        if (!se.format.line.Visible) so.Add("noline");
                        if (se.AxisGroup == AxisGroup.Secondary) so.Add("secondary");
                        L(string.Join(" ", so));
                    }
                }
            }
            foreach (var nm in wb.names) L("name " + Q(nm.name) + " " + Q(nm.refersTo));
            return sb.ToString();
        }
    }

    internal class WorkbookFormatException : FormatException
    {
        public WorkbookFormatException(string message, Exception inner) : base(message, inner) { }
    }
}
