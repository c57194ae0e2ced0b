/*
 * Drives the Simulation chart's view: it fills the 14 user curve slots from the model, pages the X
 * axis, moves the cursor index, applies page size, span and Y scale, and saves or loads curves,
 * including an xlsx export. The paging state is shared by several methods: pnum is the current
 * page, psize is the page width in x-axis units, index is the cursor row in output, and xMin and
 * xMax bound the data. SetPage computes psize and calls ChangePage, which sets the axis bounds and
 * calls ChangeIndex, which calls Track. SetSpan moves the cursor to the end of the span and shifts
 * the page if the cursor falls outside it. UserZoom works out a page from the markers or the axis,
 * then goes through SetSpan and SetPage.
 */
using System;
using System.IO;
using System.Drawing;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Collections.Generic;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Windows.Forms;
using Sysatro.Dialogs;
using Sysatro.Spreadsheet;
using Sysatro.Dorvoza.PluLib;
using Sysatro.Dorvoza.DatLib;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.ModObj;
using Sysatro.Dorvoza.ModWrk;
using Sysatro.Dorvoza.ModSim;
using Sysatro.Dorvoza.OutSsg;
using Sysatro.Dorvoza.MwpLib;
using TargetORD = Sysatro.Dorvoza.ModObj.MwpDrug.TargetORD;
using TargetCMT = Sysatro.Dorvoza.ModObj.MwpDrug.TargetCMT;
using TargetREF = Sysatro.Dorvoza.ModObj.MwpDrug.TargetREF;
using TargetAUC = Sysatro.Dorvoza.ModObj.MwpDrug.TargetAUC;
using TargetAUC24 = Sysatro.Dorvoza.ModObj.MwpDrug.TargetAUC24;

using Sysatro.Dorvoza.MatLib;
using Sysatro.Dorvoza.NumLib;
using System.IO.Compression;
using SpreadsheetGear.Drawing;
using Color = SpreadsheetGear.Color;

namespace Sysatro.Dorvoza.PlugIns {
    //=============================================================================================
    // Simulation
    //---------------------------------------------------------------------------------------------
    public partial class MwPharm : PlugInGear {

        #region Simulation

        //-----------------------------------------------------------------------------------------
        // DefaultViewSetting
        //-----------------------------------------------------------------------------------------
        private bool DefaultViewSettings() {
            // The confidence-interval row uses red with its brightness changed by
            // PlotSet.CIBrightness, so it can be told apart from the concentration red.
            var black = Colors.Black; var red = Colors.Red;
            var ci = SsgOutput.ChangeColorBrightness(red, model.PlotSet.CIBrightness);
            var silver = Colors.Silver;

            // noObs is true when the model has no C01.C or C01.C is not observed; only the
            // concentration row gets this flag, and the other fixed rows get true.
            var conc = model.FindSymbol<TVariable>("C01.C", true);
            bool noObs = conc == null || !conc.Observed;

            PreSet(null, noObs, red, txtSimConc);
            PreSet(null, true, ci, txtSimCI);
            PreSet(null, true, red, txtSimPOP);
            PreSet(null, true, red, txtSimSD);
            PreSet(null, true, black, txtSimProf);

            PreSet(null, true, red, txtSimMIC);
            PreSet(null, true, silver, txtSimAUCC);
            // The gridline checkbox sits two columns left of the date row and mirrors
            // PlotSet.Xgrid; ShowExplorer updates the same cell after the chart dialog.
            SpecialCells.SetCheckBox(model.PlotSet.Xgrid, txtSimDate.Offset(0, -2));
            SpecialCells.RemoveSpecialCell(txtSimPOP, txtSimPOP.Offset(0, -3));
            SpecialCells.RemoveSpecialCell(txtSimPOP, txtSimCI.Offset(0, -3));
            SpecialCells.RemoveSpecialCell(txtSimPOP, txtSimSD.Offset(0, -3));
            SpecialCells.RemoveSpecialCell(txtSimPOP, txtSimDate.Offset(0, -3));

            var vars = ListSimVars();
            // Every user slot is reset to the msgSelect placeholder, black, with a fresh listbox
            // of ListSimVars, so slots not filled below keep the placeholder.
            for (int i = 0; i < 14; i++) {
                txtSimUserV01.Offset(i, 0).Value = Msg("msgSelect");
                PreSet(null, true, Colors.Black, txtSimUser01.Offset(i, 0));
                SpecialCells.AddListbox(txtSimUserV01.Offset(i, 0), vars, "$F$1");
            }

            int idx = 0;
            // The label is compared in upper case, so a label such as "lab1" also matches; C01.C
            // and TIntVariable instances are left out.
            var pVars = model.Variables.Values
                .Where(v => v.Label.ToUpper().StartsWith("LAB") && v.FullName != "C01.C" && !(v is TIntVariable))
                .Select(v => v.FullName).ToList();

            var selReferences = model.Objects.Values
                .Where(obj => obj is TReference)
                .Select(obj => obj as TReference)
                .ToList();

            // Each reference's M variable is added unless it is C01.C or already listed, so no
            // name appears twice.
            foreach (var sel in selReferences) {
                string name = sel.M.FullName;
                if (name != "C01.C" && !pVars.Contains(name)) {
                    pVars.Add(name);
                }
            }

            if (pVars.Count > 0) {
                // Sorting only changes the order of the pVars slots; the reference Min/Max pairs
                // below keep the model's object order.
                pVars.Sort();

                foreach (string name in pVars) {
                    var pVar = GetSimVar(name);
                    // A non-empty alias is shown instead of the full name; idx moves on by one
                    // slot per variable.
                    txtSimUserV01.Offset(idx, 0).Value =
                        (pVar.Alias != "") ? pVar.Alias : pVar.FullName;
                    PreSet(null, !pVar.Observed, Colors.Blue, txtSimUser01.Offset(idx++, 0));
                }
            }

            // Pairs are written only when there are two or more references, after one empty slot:
            // with 3 pVars and 2 references, slots 0–2 hold pVars, slot 3 keeps the placeholder,
            // and slots 4–7 hold Min and Max for each reference.
            if (selReferences.Count > 1) {
                idx++;
                foreach (var sel in selReferences) {
                    // A pair is red when its reference tracks C01.C and blue otherwise; the flag
                    // comes from each bound's own Observed.
                    var color = (sel.M.FullName == "C01.C") ? Colors.Red : Colors.Blue;

                    txtSimUserV01.Offset(idx, 0).Value =
                        (sel.Min.Alias != "") ? sel.Min.Alias : sel.Min.FullName;
                    PreSet(null, !sel.Min.Observed, color, txtSimUser01.Offset(idx++, 0));

                    txtSimUserV01.Offset(idx, 0).Value =
                        (sel.Max.Alias != "") ? sel.Max.Alias : sel.Max.FullName;
                    PreSet(null, !sel.Max.Observed, color, txtSimUser01.Offset(idx++, 0));
                }
            }

            var integrator = model.FindObject<TIntegrator>();
            var cmt = model.FindObject<TObject>("C01", false);

            // Slot 13, the last one, is overwritten with AUC24 only when the integrator's M
            // belongs to compartment C01, whatever was placed there before.
            if (integrator != null && cmt != null && integrator.M.Object == cmt) {
                txtSimUserV01.Offset(13, 0).Value =
                        (integrator.AUC24.Alias != "") ? integrator.AUC24.Alias : integrator.AUC24.FullName;
                PreSet(null, true, silver, txtSimUser01.Offset(13, 0));
            }

            // Returns true only when there are no LAB variables or extra references, at most one
            // reference, and the drug view list is empty.
            return pVars.Count <= 0 && selReferences.Count <= 1 && mwp.Drug.View.Count <= 0;
        }

        //-----------------------------------------------------------------------------------------
        // RefreshVarList
        //-----------------------------------------------------------------------------------------
        private void RefreshVarList() {
            // Keeps slots whose text is still in the variable list; any other slot is put back to
            // the placeholder with no colour, no check and no comment.
            var vars = ListSimVars();
            for (int i = 0; i < 14; i++) {
                if (!vars.Contains(txtSimUserV01.Offset(i, 0).Text)) {
                    txtSimUserV01.Offset(i, 0).Value = Msg("msgSelect");
                    // For each user slot, the colour picker is two columns left and the checkbox
                    // one column left.
                    SpecialCells.AddColorPicker(txtSimUserV01.Offset(i, 0).Offset(0, -2), 0, true);
                    SpecialCells.AddCheckBox(txtSimUserV01.Offset(i, 0).Offset(0, -1), false, true);
                    txtSimUserV01.Offset(i, 0).ClearComments();
                }
                // Every slot gets the listbox again, kept or reset, so its choices follow the
                // current variable list.
                SpecialCells.AddListbox(txtSimUserV01.Offset(i, 0), vars, "$F$1");
            }
        }

        //-----------------------------------------------------------------------------------------
        // OldViewSettings
        //-----------------------------------------------------------------------------------------
        private void OldViewSettings() {
            // A fixed layout of slots 0–13 from patient P, compartment C01, the body and the
            // integrator; LoadCurve runs it with Shift held.
            for (int i = 0; i < 14; i++) {
                txtSimUserV01.Offset(i, 0).Value = Msg("msgSelect");
            }

            var pat = model.FindObject<TPatient>("P", false);
            var cmt = model.FindObject<TCompartment>("C01", false);
            var body = model.FindObject<TBody>();
            var inte = model.FindObject<TIntegrator>();

            // Writes the alias, or the full name when the alias is empty, into a slot and applies
            // a preset with the given colour and true.
            void Slot(int slot, TSymbol symbol, Color color) {
                txtSimUserV01.Offset(slot, 0).Value =
                    (symbol.Alias != "") ? symbol.Alias : symbol.FullName;
                PreSet(null, true, color, txtSimUser01.Offset(slot, 0));
            }

            // Each slot is filled only if its object exists; otherwise it keeps the placeholder
            // set above.
            if (cmt != null) Slot(0, cmt.Cu, Color.FromArgb(0, 0, 255));
            if (body != null) Slot(1, body.A, Color.FromArgb(0, 0, 0));
            if (body != null) Slot(2, body.Anorm, Color.FromArgb(0, 0, 0));

            if (pat != null) Slot(3, pat.Bw, Color.FromArgb(192, 192, 192));
            if (pat != null) Slot(4, pat.Lbmc, Color.FromArgb(150, 150, 150));
            if (pat != null) Slot(5, pat.Ffm, Color.FromArgb(100, 100, 100));
            if (pat != null) Slot(6, pat.Bmi, Color.FromArgb(70, 70, 70));
            if (pat != null) Slot(7, pat.Bsa, Color.FromArgb(128, 128, 128));

            if (pat != null) Slot(8, pat.Ccy, Color.FromArgb(0, 255, 0));
            if (pat != null) Slot(9, pat.Ccr, Color.FromArgb(0, 255, 0));
            if (pat != null) Slot(10, pat.CLcr, Color.FromArgb(153, 204, 0));
            if (pat != null) Slot(11, pat.CLcrN, Color.FromArgb(204, 255, 204));

            if (inte != null) Slot(12, inte.AUC, Color.FromArgb(0, 255, 255));
            if (inte != null) Slot(13, inte.AUC24, Color.FromArgb(255, 204, 0));

            // The fixed rows keep their colour pickers three columns left of the value cell.
            var rngPick = txtSimConc.Offset(0, -3);
            SpecialCells.SetColorPicker(Color.FromArgb(255, 0, 0).ToArgb(), rngPick);
            rngPick = txtSimAUCC.Offset(0, -3);
            SpecialCells.SetColorPicker(Color.FromArgb(255, 0, 255).ToArgb(), rngPick);
            rngPick = txtSimMIC.Offset(0, -3);
            SpecialCells.SetColorPicker(Color.FromArgb(0, 0, 255).ToArgb(), rngPick);
            rngPick = txtSimProf.Offset(0, -3);
            SpecialCells.SetColorPicker(Color.FromArgb(0, 0, 0).ToArgb(), rngPick);

            // The chart is rebuilt before ReadViewSettings runs on the changed slots.
            Simulate("Simulation.chtSim");
            ReadViewSettings();
        }

        //-----------------------------------------------------------------------------------------
        // ClearViewSettings
        //-----------------------------------------------------------------------------------------
        private void ClearViewSettings() {
            // Puts every user slot back to the placeholder and rebuilds the chart; LoadCurve runs
            // it with Ctrl held.
            for (int i = 0; i < 14; i++) {
                txtSimUserV01.Offset(i, 0).Value = Msg("msgSelect");
            }
            Simulate("Simulation.chtSim");
            ReadViewSettings();
        }


        //-----------------------------------------------------------------------------------------
        // ShowExplorer
        //-----------------------------------------------------------------------------------------
        private void ShowExplorer() {
            // activate ChartView anyway
            view.Enabled = true;

            // workaround to force special preview
            if (wsSimulation.WindowInfo.ShapeSelection == null) {
                // With no shape selected on the sheet, the chart shape is selected and the chart
                // dialog opens for it.
                shpSim.Select(true);

                var explorer = new ChartExplorer(view.ActiveWorkbookSet, ChartExplorerCategoryFlags.All);
                // The X bounds are saved before the dialog so a change made in it can be detected
                // afterwards.
                var xMin = axisX.MinimumScale;
                var xMax = axisX.MaximumScale;

                explorer.ShowDialog(form);

                // Gridline settings made in the dialog are copied back to PlotSet and to the sheet
                // checkbox.
                model.PlotSet.Xgrid = axisX.HasMajorGridlines;
                model.PlotSet.Ygrid = axisY.HasMajorGridlines;
                SpecialCells.SetCheckBox(model.PlotSet.Xgrid, txtSimDate.Offset(0, -2));

                // Gridlines left on are set to the sparse dotted dash style.
                if (axisX.HasMajorGridlines)
                    axisX.MajorGridlines.Format.Line.DashStyle = LineDashStyle.DotSparse;
                if (axisY.HasMajorGridlines)
                    axisY.MajorGridlines.Format.Line.DashStyle = LineDashStyle.DotSparse;

                // Changed X bounds are taken as a user zoom, so paging continues from the range
                // chosen in the dialog.
                if (xMin != axisX.MinimumScale || xMax != axisX.MaximumScale)
                    UserZoom(false);
            }
            else {
                // A selected shape gets the shape dialog, limited to the fill, 3-D, size, line,
                // position and shadow pages.
                var explorer = new ShapeExplorer(view.ActiveWorkbookSet, ShapeExplorerCategoryFlags.Fill|
                    ShapeExplorerCategoryFlags.ThreeD|ShapeExplorerCategoryFlags.Height|
                    ShapeExplorerCategoryFlags.Line|ShapeExplorerCategoryFlags.Position|
                    ShapeExplorerCategoryFlags.Shadow|ShapeExplorerCategoryFlags.Width);
                explorer.ShowDialog(form);
            }
        }

        //-----------------------------------------------------------------------------------------
        // UserZoom
        //-----------------------------------------------------------------------------------------
        private void UserZoom(bool fromCursor = true)
        {
            // With Shift held the zoom is undone: the page goes back to Full, and a refresh runs
            // only when xMin > 0 and the major unit is fixed.
            if (Keyboard.IsKeyDown(Keys.ShiftKey))
            {
                txtSimPage.Value = PageSize[EPageSize.Full];
                SetPage();
                if (xMin > 0d && !axisX.MajorUnitIsAuto)
                    SimulationUpdate();
                return;
            }

            double tmin, tmax;
            // The range comes from the two cursor markers, clipped to [xMin, xMax], or from the
            // current axis bounds when called from ShowExplorer.
            if (fromCursor)
            {
                tmin = Math.Max(xMin, (double)txtMarkerX0.Value);
                tmax = Math.Min(xMax, (double)txtMarkerX.Value);
            }
            else
            {
                tmin = axisX.MinimumScale;
                tmax = axisX.MaximumScale;
            }

            // Markers set right to left are swapped so that tmin ≤ tmax.
            if (tmax < tmin)
                MathExt.Swap(ref tmin, ref tmax);

            // A range of zero width, or one ending at xMin, leaves the page unchanged.
            if (tmax == xMin || tmax == tmin)
                return;

            tmin = Math.Round(tmin, 1);
            tmax = Math.Round(tmax, 1);
            psize = tmax - tmin;

            // The page start is aligned to a multiple of psize: 10..14 gives psize 4 and tmin 8
            // (page 8..12); 3..10 gives psize 7, which is more than 3, so psize becomes 3 (page
            // 3..6).
            if (tmin > 0d)
            {
                if (psize > tmin)
                    psize = tmin;
                else
                    tmin = psize * Math.Floor(tmin / psize);
            }

            tmax = tmin + psize;
            // After the alignment, (tmin - xMin) / psize is a whole page index when xMin is 0, as
            // in the examples above.
            pnum = (int)((tmin - xMin) / psize);

            // With xMin > 0, psize is multiplied by 24 here; SetPage has no User case and divides
            // by 24 when xMin > 0, which brings it back. The span is set in hours.
            if (xMin > 0d)
            {
                psize *= 24.0;
                txtSimSpan.Value = (tmax - xMin) * 24d;
            }
            else
            {
                txtSimSpan.Value = tmax * factorX;
            }

            // The span puts the cursor at the end of the zoomed page before the page size becomes
            // User.
            SetSpan();
            txtSimPage.Value = PageSize[EPageSize.User];
            SetPage();

            // The chosen page number and size are kept in userPageNum and userPageSize.
            userPageNum = pnum; userPageSize = psize;
        }

        //-----------------------------------------------------------------------------------------
        // StoreXLS
        //-----------------------------------------------------------------------------------------
        private void StoreXLS(string file)
        {
            // Only Simulation and Source survive the export; trim and split are used to parse
            // series formulas and names.
            string[] keepSheets = new[] { "Simulation", "Source" };
            char[] trim = new char[] { '=', '{', '}' };
            char[] split = new char[] { '(', ')', '[', ']' };

            // The live workbook is saved first and then reopened in its own workbook set, so the
            // edits below do not touch the screen's workbook.
            view.ActiveWorkbook.SaveAs(file, FileFormat.OpenXMLWorkbook);
            var export = Factory.GetWorkbookSet().Workbooks.Open(file);

            // Selecting row 3 before freezing panes keeps the two header rows of Source in view.
            var wsSource = export.Worksheets.Add();
            wsSource.Name = "Source";
            wsSource.Range["A3"].EntireRow.Select();
            wsSource.WindowInfo.FreezePanes = true;
            wsSource.Range["A3"].Select();

            // The exported chart is enlarged to 1.5 times its width and 1.25 times its height.
            var shp = export.Worksheets["Simulation"].Shapes["chtSim"];
            var cht = shp.Chart;
            shp.Width *= 1.5;
            shp.Height *= 1.25;

            for (int idx = 0; idx < cht.SeriesCollection.Count; idx++)
            {
                var ser = cht.SeriesCollection[idx];
                // Each series gets three columns on Source, starting at A3: time, value and an
                // empty gap.
                var range = wsSource.Range["A3"].Offset(0, idx * 3);
                // The name is split on brackets: "Conc [mg/L] _up" gives the name "Conc_up" and
                // the unit "[mg/L]".
                var s = ser.Name.Split(split, StringSplitOptions.RemoveEmptyEntries);
                string name = s[0].Trim(), unit = "";

                if (s.Length > 1) unit = "[" + s[1].Trim() + "]";
                if (s.Length > 2) name += s[2].Trim();

                // Rows 1–2 hold the bold headers Time/name and h/unit.
                range.Offset(-2, 0).Value = "Time";
                range.Offset(-2, 1).Value = name;
                range.Offset(-1, 0).Value = "h";
                range.Offset(-1, 1).Value = unit;
                range.Range[-2, 0, -1, 1].Font.Bold = true;

                int n = ser.Points.Count;
                // A formula starting with "={" holds literal arrays, which are parsed from comma
                // lists and written as n rows; otherwise the formula is a Sheet!Range reference
                // and the cells are copied.
                if (ser.Values.ToString().StartsWith("={"))
                {
                    var x = ser.XValues.ToString().Trim(trim)
                        .Split(',').Select(r => Convert.ToDouble(r)).ToArray();

                    var y = ser.Values.ToString().Trim(trim)
                        .Split(',').Select(r => Convert.ToDouble(r)).ToArray();

                    var data = new object[n, 2];
                    for (int k = 0; k < n; k++)
                    {
                        data[k, 0] = x[k];
                        data[k, 1] = y[k];
                    }
                    range.Range[0, 0, n - 1, 1].Value = data;
                }
                else
                {
                    s = ser.XValues.ToString().Trim(trim).Split('!');
                    var wsSim = export.Worksheets[s[0]];
                    wsSim.Range[s[1]].Copy(range);
                    s = ser.Values.ToString().Trim(trim).Split('!');
                    wsSim.Range[s[1]].Copy(range.Offset(0, 1));
                }

                // Empty series and cursor or marker series have all three columns hidden; the
                // others are autofit.
                if (n == 0 || name.Contains("Cursor") || name.Contains("Marker"))
                    range.EntireColumn.Hidden = range.Offset(0, 1).EntireColumn.Hidden = range.Offset(0, 2).EntireColumn.Hidden = true;
                else
                {
                    range.EntireColumn.AutoFit();
                    range.Offset(0, 1).EntireColumn.AutoFit();
                }

                if (n > 0)
                {
                    // The series is pointed at its Source cells, so the chart keeps its data when
                    // other sheets are deleted and Simulation's values are cleared.
                    ser.XValues = range.Range[0, 0, n - 1, 0];
                    ser.Values = range.Range[0, 1, n - 1, 1];

                    // An "_up" series is taken to follow a base series and a lower series: the
                    // series two places back gets custom Y error bars, with plus values from this
                    // one and minus values from the one before.
                    if (name.EndsWith("_up"))
                    {
                        var last = cht.SeriesCollection[idx - 2];
                        string minusValues = cht.SeriesCollection[idx - 1].Values.ToString();
                        string plusValues = ser.Values.ToString();
                        last.ErrorBar(ErrorBarDirection.Y, ErrorBarInclude.Both, ErrorBarType.Custom,
                            plusValues, minusValues);
                    }
                }
            }

            // The loop runs backwards so that deleting a series does not shift the indexes still
            // to be visited.
            for (int idx = cht.SeriesCollection.Count - 1; idx >= 0; idx--)
            {
                var ser = cht.SeriesCollection[idx];
                string name = ser.Name;
                if (ser.Points.Count == 0 || name.Contains("Cursor") || name.Contains("Marker"))
                    ser.Delete();
            }

            // The sheet loop also runs backwards for the same reason; the kept sheets are
            // unprotected with an empty password and shown with headings, gridlines and scroll
            // bars.
            for (int idx = export.Worksheets.Count - 1; idx >= 0; idx--)
            {
                var wsp = export.Worksheets[idx];
                if (!keepSheets.Contains(wsp.Name))
                    wsp.Delete();
                else
                {
                    wsp.Unprotect("");
                    wsp.Visible = SheetVisibility.Visible;
                    wsp.Select();
                    wsp.WindowInfo.DisplayHeadings = true;
                    wsp.WindowInfo.DisplayGridlines = true;
                    export.WindowInfo.DisplayHorizontalScrollBar = true;
                    export.WindowInfo.DisplayVerticalScrollBar = true;

                    if (wsp.Name == "Simulation")
                    {
                        // Simulation keeps its chart but gets Normal style, empty cells and no
                        // page buttons.
                        wsp.UsedRange.Style= export.Styles["Normal"];

                        wsp.UsedRange.Value = null;
                        wsp.Shapes["butSimL0"].Delete();
                        wsp.Shapes["butSimR0"].Delete();
                    }

                }

            }

            // The cleaned workbook overwrites the file saved at the start.
            export.SaveAs(file, FileFormat.OpenXMLWorkbook);
        }

        //-----------------------------------------------------------------------------------------
        // SaveCurve
        //-----------------------------------------------------------------------------------------
        private void SaveCurve()
        {
            // The dialog opens in DocPath's Curves folder with ecx as the default extension.
            string name = ""; string curves = Path.Combine(DocPath, "Curves");
            string filter = "Dorvoza ECX File (*.ecx)|*.ecx|Excel CSV File (*.csv)|*.csv|Excel Workbook (*.xlsx)|*.xlsx|R Script (*.R)|*.R";

            if (FileBox.SaveFile(ref name, curves, "ecx", filter, false))
            {
                var sel = new List<ISeries>(); string clab = "", cunit = "";
                // The extension is compared in lower case; only ECX and CSV ask which series to
                // save, along with a label and unit, and R and xlsx export without that step.
                var ext = Path.GetExtension(name).ToLower();

                if (ext == ".ecx" || ext == ".csv")
                    sel = SeriesSelect.SelectSeries(chtSim, out clab, out cunit);

                // Any other extension is ignored without a message.
                if (ext == ".ecx") sgAdapter.StoreECX(name, sel, clab, cunit);
                else if (ext == ".csv") sgAdapter.StoreCSV(name, sel, clab, cunit);
                else if (ext == ".r") sgAdapter.StoreR(name);
                else if (ext == ".xlsx") StoreXLS(name);
            }
        }

        //-----------------------------------------------------------------------------------------
        // LoadCurve
        //-----------------------------------------------------------------------------------------
        private void LoadCurve()
        {
            // Modifier keys take priority over the dialog: Shift is checked first, so Shift+Ctrl
            // loads the old layout.
            if (Keyboard.IsKeyDown(Keys.ShiftKey))
            {
                OldViewSettings(); return;
            }

            if (Keyboard.IsKeyDown(Keys.ControlKey))
            {
                ClearViewSettings(); return;
            }

            string name = ""; string curves = Path.Combine(DocPath, "Curves");
            string filter = "Dorvoza ECX File (*.ecx)|*.ecx|Excel CSV File (*.csv)|*.csv|MwPharm EXP File (*.exp)|*.exp";

            // ECX, CSV and EXP each have their own loader; any other extension does nothing.
            if (FileBox.OpenFile(ref name, curves, "ecx", filter))
            {
                var ext = Path.GetExtension(name).ToLower();

                if (ext == ".ecx") sgAdapter.LoadECX(name, false);
                else if (ext == ".csv") sgAdapter.LoadCSV(name);
                else if (ext == ".exp") sgAdapter.LoadEXP(name);
            }
        }

        //-----------------------------------------------------------------------------------------
        // ChangeIndex
        //-----------------------------------------------------------------------------------------
        private void ChangeIndex(int delta)
        {
            // The cursor index is clamped to [0, indexMax] before tracking.
            index = Math.Max(0, Math.Min(index + delta, indexMax));
            Track(false);

            // When the cursor time leaves the visible page in the direction of travel, one page is
            // turned; ChangePage calls back with delta 0, which never turns another page.
            double t = (double)output.Offset(index, 0).Value;
            if (t > axisX.MaximumScale && delta > 0) ChangePage(1);
            else if (t < axisX.MinimumScale && delta < 0) ChangePage(-1);

            // Recalculation refreshes the cells that depend on the cursor.
            wsSimulation.WorkbookSet.Calculate();
        }

        private void ChangeIndex(int delta, KeyEventArgs e)
        {
            ChangeIndex(delta);
            // Marking the key handled and suppressing KeyPress keeps the control from acting on
            // the same key as well.
            e.Handled = e.SuppressKeyPress = true;
            return;
        }

        //-----------------------------------------------------------------------------------------
        // ChangePage
        //-----------------------------------------------------------------------------------------
        private void ChangePage(int delta) {
            // The page number is clamped: below 0 becomes 0, and a page starting at or beyond xMax
            // steps back one. With xMin 0, psize 24 and xMax 72, pnum 3 becomes 2.
            pnum += delta;

            if (pnum < 0) pnum = 0;
            else if (xMin + pnum * psize >= xMax)
                pnum--;

            // The last page can be shorter because its end is clipped to xMax.
            axisX.MinimumScale = Math.Max(xMin, xMin + pnum * psize);
            axisX.MaximumScale = Math.Min(xMax, xMin + (pnum + 1) * psize);
            // On a date axis the page start is floored to a whole day.
            if (EScaleX.date == ScaleX.Key(txtSimScaleX.Text))
                axisX.MinimumScale = Math.Floor(axisX.MinimumScale);

            // Turning forward puts the cursor at the page start and turning back puts it at the
            // page end; delta 0 keeps it.
            if (delta > 0) index = FindIndex(axisX.MinimumScale);
            else if (delta < 0) index = FindIndex(axisX.MaximumScale);
            ChangeIndex(0);

            // Time labels exist only on the date axis and are redrawn for the new bounds.
            if (EScaleX.date == ScaleX.Key(txtSimScaleX.Text))
            {
                var time = GetSeries("TimeLabels");
                if (time != null) UpdateTimeLabels(time);
            }
        }

        //-----------------------------------------------------------------------------------------
        // SetPage
        //-----------------------------------------------------------------------------------------
        private void SetPage()
        {
            // Page sizes are in hours divided by factorX; with factorX 1, Day1 gives 24 and Week1
            // gives 168. User has no case here, so psize keeps its value.
            switch (PageSize.Key(txtSimPage.Text))
            {
                case EPageSize.Full: psize = xMax - xMin; break;
                case EPageSize.Week8: psize = 8.0 * 7 * 24.0 / factorX; break;
                case EPageSize.Week7: psize = 7.0 * 7 * 24.0 / factorX; break;
                case EPageSize.Week6: psize = 6.0 * 7 * 24.0 / factorX; break;
                case EPageSize.Week5: psize = 5.0 * 7 * 24.0 / factorX; break;
                case EPageSize.Week4: psize = 4.0 * 7 * 24.0 / factorX; break;
                case EPageSize.Week3: psize = 3.0 * 7 * 24.0 / factorX; break;
                case EPageSize.Week2: psize = 2.0 * 7 * 24.0 / factorX; break;
                case EPageSize.Week1: psize = 1.0 * 7 * 24.0 / factorX; break;
                case EPageSize.Day4: psize = 4.0 * 24.0 / factorX; break;
                case EPageSize.Day2: psize = 2.0 * 24.0 / factorX; break;
                case EPageSize.Day1: psize = 24.0 / factorX; break;
                case EPageSize.Hour12: psize = 12.0 / factorX; break;
                case EPageSize.Hour8: psize = 8.0 / factorX; break;
            }

            // Full restarts at page 0; on a date axis (xMin > 0) the width is turned into days.
            if (EPageSize.Full == PageSize.Key(txtSimPage.Text)) pnum = 0;
            else if (xMin > 0d) psize /= 24d;
            // ChangePage(0) reapplies the bounds for the current pnum before the span places the
            // cursor.
            ChangePage(0);
            SetSpan();
        }

        //-----------------------------------------------------------------------------------------
        // SetSpan
        //-----------------------------------------------------------------------------------------
        private void SetSpan()
        {
            // The span is entered in hours and converted to x units the same way as page sizes.
            double t = (double)txtSimSpan.Value / factorX;
            if (xMin > 0d) t /= 24.0;
            // The cursor moves to the output row nearest the end of the span.
            index = FindIndex(xMin + t);

            double s = (double)output.Offset(index, 0).Value;
            if (s < axisX.MinimumScale || s > axisX.MaximumScale)
            {
                // A cursor outside the page moves the page to contain it: xMin 0, psize 24 and
                // time 50 give pnum 2 (48..72).
                pnum = (int)((s - xMin) / psize);
                ChangePage(0);
            }

            Track(false);
        }

        //-----------------------------------------------------------------------------------------
        // SetScaleX
        //-----------------------------------------------------------------------------------------
        private void SetScaleX()
        {
            // A User page was worked out in the units of the previous X scale, so it falls back to
            // Full before the chart is rebuilt.
            if (PageSize.Key(txtSimPage.Text) == EPageSize.User)
                txtSimPage.Value = PageSize[EPageSize.Full];
            Simulate("Simulation.chtSim");
        }

        //-----------------------------------------------------------------------------------------
        // SetScaleY
        //-----------------------------------------------------------------------------------------
        private void SetScaleY() {
            int idx = 0;
            // For the log choices idx is the number of decades shown, so Log3 with a maximum of 50
            // gives a minimum of 0.05.
            switch (ScaleY.Key(txtSimScaleY.Text)) {
                case EScaleY.Lin: idx = 0; break;
                case EScaleY.Log1: idx = 1; break;
                case EScaleY.Log2: idx = 2; break;
                case EScaleY.Log3: idx = 3; break;
                case EScaleY.Log4: idx = 4; break;
                case EScaleY.Log5: idx = 5; break;
                case EScaleY.Log6: idx = 6; break;
                case EScaleY.Log7: idx = 7; break;
            }

            // Auto scaling is turned on first so the maximum is recalculated; a non-zero Gmax
            // replaces it with Gmax in C01.C's user unit.
            axisY.MinimumScaleIsAuto = true;
            axisY.MaximumScaleIsAuto = true;
            if (mwp.Drug.Gmax != 0d)
                axisY.MaximumScale = TSymbol.UsrUnitValue(model.Symbols["C01.C"], mwp.Drug.Gmax);

            if (idx == 0) axisY.ScaleType = ScaleType.Linear;
            else {
                axisY.ScaleType = ScaleType.Logarithmic;
                axisY.MinimumScale = axisY.MaximumScale / Math.Pow(10.0, (double)idx);
            }
            // Auto scaling is turned off so the computed bounds stay fixed, and Gmax is applied
            // again.
            axisY.MinimumScaleIsAuto = false;
            axisY.MaximumScaleIsAuto = false;
            if (mwp.Drug.Gmax != 0d)
                axisY.MaximumScale = TSymbol.UsrUnitValue(model.Symbols["C01.C"], mwp.Drug.Gmax);

            // A linear scale always starts at 0.
            if (EScaleY.Lin == ScaleY.Key(txtSimScaleY.Text))
                axisY.MinimumScale = 0d;

            // The X axis crosses at the bottom of the Y range, and the cursor's two Y cells take
            // the same bounds.
            axisY.CrossesAt = axisY.MinimumScale;
            rngCursorY.Cells[0, 0].Value = axisY.MinimumScale;
            rngCursorY.Cells[1, 0].Value = axisY.MaximumScale;
            // The title uses compartment C01's substance name on the clone when one is set,
            // otherwise the drug name, followed by C01.C's unit in brackets.
            var cmt = clone.Objects["C01"]; var units = clone.Variables["C01.C"].Unit.Name;
            if (cmt.Substance != null && cmt.Substance != TSubstance.None)
                axisY.AxisTitle.Text = cmt.Substance.Name + " [" + units + "]\n";
            else
                axisY.AxisTitle.Text = mwp.Drug.Name + " [" + units + "]\n";
        }


        #endregion
    }
}
