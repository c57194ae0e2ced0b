// Stand-in for SpreadsheetGear's workbook files: a plain text workbook format of this stand-in's own,
// read by Workbooks.Open and WorkbookView.WorkbookSetState.
//
// One item a line; a line starting with '#' is a comment. Tokens are split on blanks; "double quotes"
// group a token ("" is a quote); 'single quotes' (sheet names in references) stay in the token. In free
// texts \n is a line break and \\ a backslash. Shape positions and sizes, row heights are in points;
// column widths in characters.
//
//   workbook [name]
//   style <name> [opts]                      a named style; "Normal" is the default style
//   name <Name> <ref>                        defined name; a bare A1 ref means the current sheet
//   sheet <name> [hidden|veryhidden] [protected[=pw]] [active] [zoom=N] [nogrid] [noheadings] [freeze=rows,cols]
//   <A1> = text | <A1> # 1.5 | <A1> ? true   string (rest of the line), number (invariant), boolean
//   <A1> ~ <ref>                             the value of the cell ref (a formula =ref)
//   format <A1[:B2]> [style=<name>] [opts]   per-cell format (style= first resets the cells to that style)
//   col <A[:C]> [width=chars] [hidden]       also: row <1[:3]> [height=points] [hidden]
//   merge <A1:C1>
//   list <A1[:A9]> <a,b,c | =ref>            list validation; also: input <A1[:A9]> <text> (input message)
//   comment <A1> <text>
//   link <A1> <address> [subaddress] [text]  hyperlink
//   shape <kind> <name> <at> <width> <height> [text]   at: a cell (its top-left corner) or x,y
//         kind: button checkbox listbox dropdown label textbox picture chart (a picture's text is its file)
//   items <shape> <a|b|c>                    list box / drop-down items
//   value <shape> <n>                        check box value (1 checked) or list index (0-based, -1 none)
//   hide <shape>                             the shape is not visible
//   series <chart> <name> <values> [<xvalues>] [color=#RRGGBB] [marker=<MarkerStyle>] [size=N] [weight=N]
//         [dash=<LineDashStyle>] [noline] [secondary]      values: a range ref or {1,2,3}
//   axis <chart> <category|value> [secondary] [min=N] [max=N] [unit=N] [log] [grid] [nogrid] [numfmt=F]
//         [title=T] [hidden]
//
//   opts: font=<name> size=N bold[=0] color=#RRGGBB|name fill=#RRGGBB|name|none numfmt=<format>
//         locked[=0] unlocked wrap[=0] align=general|left|center|right valign=top|center|bottom
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Shapes;

namespace SpreadsheetGear
{
    /// <summary>
    /// Parses the text workbook format line by line into a Workbook. Each line is split into
    /// tokens. A line whose first token is an A1 address and whose second is ~, =, # or ? sets a
    /// cell's link or value. Any other line is dispatched on its keyword, and a sheet line sets the
    /// current sheet that later items need. Any exception raised while handling a line is rethrown
    /// as a FormatException carrying the line number and the line's text. After the last line, a
    /// workbook with no sheets gets a Sheet1, and the active sheet becomes the one marked active,
    /// else the first visible sheet, else the first sheet.
    /// </summary>
    internal static class TextFormat
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static double D(string s) => double.Parse(s, Inv);
        private static int I(string s) => int.Parse(s, Inv);
        private static T E<T>(string s) => (T)Enum.Parse(typeof(T), s, true);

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
                    Func<CellRange> rg = () => wb.Resolve(t[1], Need(ws));
                    Func<Shape> shp = () => Need(ws).FindShape(t[1]) ?? throw new FormatException("no shape " + t[1]);
                    Func<Chart> cht = () => shp().chart ?? throw new FormatException(t[1] + " is not a chart");
                    string rest = Rest(line, 2);
                    if (t.Count >= 3 && t[1] == "~" && Address.TryParse(kw, out int lr, out int lc, out _, out _)) {
                        var from = Need(ws);
                        from.GetCell(lr, lc, true).Link = () => wb.Resolve(rest, from).Value;
                        continue;
                    }
                    if (t.Count >= 2 && t[1].Length == 1 && "=#?".Contains(t[1]) && Address.TryParse(kw, out int r, out int c, out _, out _)) {
                        object v = t[1] == "=" ? Unescape(rest) : t[1] == "#" ? D(rest) : (object)bool.Parse(rest);
                        Need(ws).GetCell(r, c, true).Value = CellRange.Normalize(v);
                        continue;
                    }
                    switch (kw) {
                        case "workbook": if (t.Count > 1) wb.name = t[1]; break;
                        case "style": {
                                var st = wb.FindStyle(t[1]);
                                if (st == null) wb.styles.Add(st = new Style(t[1]));
                                Opts(st.fmt, t.Skip(2));
                                break;
                            }
                        case "name": {
                                string rf = t[2];
                                if (!rf.Contains("!") && ws != null && Address.TryParse(rf, out _, out _, out _, out _)) rf = CellRange.SheetRef(ws) + "!" + rf;
                                wb.names.RemoveAll(x => string.Equals(x.name, t[1], StringComparison.OrdinalIgnoreCase));
                                wb.names.Add(new DefinedName { book = wb, name = t[1], refersTo = rf.TrimStart('=') });
                                break;
                            }
                        case "sheet":
                            ws = wb.Sheet(t[1]) ?? wb.AddSheet(t[1]);
                            foreach (string o in t.Skip(2)) {
                                string v = Val(o);
                                switch (Key(o)) {
                                    case "hidden": ws.visible = SheetVisibility.Hidden; break;
                                    case "veryhidden": ws.visible = SheetVisibility.VeryHidden; break;
                                    case "protected": ws.isProtected = true; ws.password = v ?? ""; break;
                                    case "active": active = ws; break;
                                    case "zoom": ws.Zoom = I(v); break;
                                    case "nogrid": ws.DisplayGridlines = false; break;
                                    case "noheadings": ws.DisplayHeadings = false; break;
                                    case "freeze": { var p = v.Split(','); ws.SplitRows = I(p[0]); ws.SplitColumns = p.Length > 1 ? I(p[1]) : 0; ws.FreezePanes = true; break; }
                                    default: throw new FormatException("unknown sheet option " + o);
                                }
                            }
                            break;
                        case "format": {
                                var a = rg();
                                var opts = t.Skip(2).ToList();
                                if (opts.Count > 0 && Key(opts[0]) == "style") {
                                    a.Style = wb.FindStyle(Val(opts[0])) ?? throw new FormatException("no style " + Val(opts[0]));
                                    opts.RemoveAt(0);
                                }
                                if (opts.Count > 0) a.ForEach((rr, cc) => { var cell = a.sheet.GetCell(rr, cc, true); Opts(cell.Fmt = cell.Fmt ?? new Format(), opts); });
                                break;
                            }
                        case "col":
                        case "row": {
                                bool col = kw == "col";
                                if (!t[1].Contains(":")) t[1] += ":" + t[1];
                                var a = rg();
                                var sizes = col ? a.sheet.colWidths : a.sheet.rowHeights;
                                foreach (string o in t.Skip(2)) {
                                    if (o == "hidden") (col ? a.EntireColumn : a.EntireRow).Hidden = true;
                                    else if (Key(o) == (col ? "width" : "height")) for (int i = col ? a.c1 : a.r1; i <= (col ? a.c2 : a.r2); i++) sizes[i] = D(Val(o));
                                    else throw new FormatException("unknown option " + o);
                                }
                                break;
                            }
                        case "merge": rg().Merge(); break;
                        case "list": rg().Validation.Add(ValidationType.List, ValidationAlertStyle.Stop, ValidationOperator.Between, rest, null); break;
                        case "input": rg().Validation.InputMessage = Unescape(rest); break;
                        case "comment": { var a = rg(); a.sheet.GetCell(a.r1, a.c1, true).Comment = new Comment { text = Unescape(rest) }; break; }
                        case "link": Need(ws).Hyperlinks.Add(rg(), t.Count > 2 ? t[2] : "", t.Count > 3 ? t[3] : "", "", t.Count > 4 ? t[4] : ""); break;
                        case "shape": {
                                double x, y;
                                Need(ws);
                                if (t[3].Contains(",")) { var p = t[3].Split(','); x = D(p[0]); y = D(p[1]); }
                                else { var a = wb.Resolve(t[3], ws); x = ws.ColLeft(a.c1); y = ws.RowTop(a.r1); }
                                var s = new Shape(ws) { name = t[2], Left = x, Top = y, Width = D(t[4]), Height = D(t[5]) };
                                string txt = Unescape(Rest(line, 6));
                                if (t[1] == "chart") s.chart = new Chart(s);
                                else if (t[1] == "picture") s.picture = txt;
                                else if (t[1] != "textbox") s.fct = E<FormControlType>(t[1]);
                                if (t[1] != "picture") s.text = txt;
                                ws.shapes.Add(s);
                                break;
                            }
                        case "items": shp().listItems.AddRange(Unescape(rest).Split('|')); break;
                        case "value": shp().Value = I(t[2]); break;
                        case "hide": shp().Visible = false; break;
                        case "series": {
                                var s = (Series)cht().Add();
                                s.name = t[2];
                                s.Values = t[3];
                                int i = 4;
                                if (t.Count > 4 && !t[4].Contains("=")) s.XValues = t[i++];
                                var ln = s.format.line;
                                foreach (string o in t.Skip(i)) {
                                    string v = Val(o);
                                    switch (Key(o)) {
                                        case "color": ln.fore.RGB = s.markerFore = s.markerBack = Color.Parse(v); break;
                                        case "marker": s.MarkerStyle = E<MarkerStyle>(v); break;
                                        case "size": s.MarkerSize = I(v); break;
                                        case "weight": ln.Weight = D(v); break;
                                        case "dash": ln.DashStyle = E<LineDashStyle>(v); break;
                                        case "noline": ln.Visible = false; break;
                                        case "secondary": s.AxisGroup = AxisGroup.Secondary; break;
                                        default: throw new FormatException("unknown series option " + o);
                                    }
                                }
                                break;
                            }
                        case "axis": {
                                var ch = cht();
                                var type = t[2] == "category" ? AxisType.Category : t[2] == "value" ? AxisType.Value : throw new FormatException("axis type " + t[2]);
                                var opts = t.Skip(3).ToList();
                                var group = opts.Remove("secondary") ? AxisGroup.Secondary : AxisGroup.Primary;
                                var ax = ch.GetAxis(type, group);
                                ch[type, group] = true;
                                foreach (string o in opts) {
                                    string v = Val(o);
                                    switch (Key(o)) {
                                        case "min": ax.MinimumScale = D(v); break;
                                        case "max": ax.MaximumScale = D(v); break;
                                        case "unit": ax.MajorUnit = D(v); break;
                                        case "log": ax.ScaleType = ScaleType.Logarithmic; break;
                                        case "grid": ax.HasMajorGridlines = true; break;
                                        case "nogrid": ax.HasMajorGridlines = false; break;
                                        case "numfmt": ax.NumberFormat = v; break;
                                        case "title": ax.AxisTitle.Text = Unescape(v); break;
                                        case "hidden": ch[type, group] = false; break;
                                        default: throw new FormatException("unknown axis option " + o);
                                    }
                                }
                                break;
                            }
                        default: throw new FormatException("unknown item '" + kw + "'");
                    }
                }
                catch (Exception ex) {
                    throw new FormatException("Workbook text, line " + lineNo + ": " + ex.Message + " [" + line + "]", ex);
                }
            }
            if (wb.sheets.Count == 0) wb.AddSheet("Sheet1");
            wb.active = active ?? wb.sheets.FirstOrDefault(s => s.visible == SheetVisibility.Visible) ?? wb.sheets[0];
        }

        private static Worksheet Need(Worksheet ws) => ws ?? throw new FormatException("no sheet line before this item");
        private static string Key(string o) { int i = o.IndexOf('='); return i < 0 ? o : o.Substring(0, i); }
        private static string Val(string o) { int i = o.IndexOf('='); return i < 0 ? null : o.Substring(i + 1); }

        private static void Opts(Format f, IEnumerable<string> opts)
        {
            foreach (string o in opts) {
                string v = Val(o);
                bool on = v == null || v == "1" || v == "true";
                switch (Key(o)) {
                    case "font": f.FontName = v; break;
                    case "size": f.FontSize = D(v); break;
                    case "bold": f.Bold = on; break;
                    case "color": f.FontColor = Color.Parse(v); break;
                    case "fill": f.Fill = v == "none" ? (Color?)null : Color.Parse(v); break;
                    case "numfmt": f.NumberFormat = v; break;
                    case "locked": f.Locked = on; break;
                    case "unlocked": f.Locked = false; break;
                    case "wrap": f.Wrap = on; break;
                    case "align": f.HAlign = E<HAlign>(v); break;
                    case "valign": f.VAlign = E<VAlign>(v); break;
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

        private static string Unescape(string s) => s.Replace("\\\\", "\u0001").Replace("\\n", "\n").Replace("\u0001", "\\");
    }
}
