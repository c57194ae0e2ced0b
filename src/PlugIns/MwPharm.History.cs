/*
 * Part of the MwPharm plug-in: the History screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using Sysatro.Dorvoza.MatLib;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.PluLib;

namespace Sysatro.Dorvoza.PlugIns
{
    public partial class MwPharm : PlugInGear
    {
        #region HISTORY
        /// <summary>
        /// rngHisData is the data block of the history table; its columns in order are Date, Time,
        /// Roas, Eval, Unit, Nevt, Tint, Tdur, Conc, Weight, Creat, Liver, Note. rngHisDaTi spans
        /// Date:Time, rngHisEvt the dose-event columns Roas:Tdur, rngHisObs the observation columns
        /// Conc:Liver. adrHisData and adrHisObs keep the addresses of rngHisData and rngHisObs.
        /// </summary>
        private void HistoryInit()
        {
            rngHisData = wsHistory.Range["rngHisData"];
            rngHisDaTi = wsHistory.Range["rngHisDaTi"];
            rngHisEvt = wsHistory.Range["rngHisEvt"];
            rngHisObs = wsHistory.Range["rngHisObs"];
            rngHisDate = wsHistory.Range["rngHisDate"];
            rngHisTime = wsHistory.Range["rngHisTime"];
            rngHisRoas = wsHistory.Range["rngHisRoas"];
            rngHisEval = wsHistory.Range["rngHisEval"];
            rngHisUnit = wsHistory.Range["rngHisUnit"];
            rngHisNevt = wsHistory.Range["rngHisNevt"];
            rngHisTint = wsHistory.Range["rngHisTint"];
            rngHisTdur = wsHistory.Range["rngHisTdur"];
            rngHisConc = wsHistory.Range["rngHisConc"];
            rngHisWeight = wsHistory.Range["rngHisWeight"];
            rngHisCreat = wsHistory.Range["rngHisCreat"];
            rngHisLiver = wsHistory.Range["rngHisLiver"];
            rngHisNote = wsHistory.Range["rngHisNote"];
            adrHisData = rngHisData.Address;
            adrHisObs = rngHisObs.Address;
            butHisImport = wsHistory.Shapes["butHisImport"];
            butHisStore = wsHistory.Shapes["butHisStore"];
        }

        /// <summary>The case's sheets (UpdateCaseGUI); the routes as the Route cells' list, the observations' units above them.</summary>
        private bool HistoryUpdate()
        {
            UpdateCaseGUI(); UpdateWindow(wsHistory);
            if (ActiveState.caseID == 0) return true;
            string[] roas = model.Objects.Values.Where(o => o.EvtConstants.Count > 0).Select(o => o.Name).ToArray();
            for (int r = 0; r < rngHisRoas.RowCount; r++) rngHisRoas[r, 0].AddListbox(roas);
            TVariable[] vars = ObsVariables();
            for (int k = 0; k < vars.Length; k++) if (vars[k] != null) rngHisObs.Offset(-1, 0)[0, k].Value = vars[k].Unit.Name;
            return true;
        }
        private void HistoryAction(IShape shape)
        {
            switch (shape.Name)
            {
                case "butHisStore": UpdateCase(ActiveState.caseID); break;
                case "butHisImport": ImportHistory(); break;
            }
        }
        /// <summary>
        /// Rows from a workbook file: below its first sheet's header row, the History columns in order,
        /// added after the rows with data; each imported dose's unit follows its route.
        /// </summary>
        private void ImportHistory()
        {
            string file = "";
            if (!Sysatro.Dialogs.FileBox.OpenFile(ref file, DocPath, "xls", "Excel XLS? File (*.xls?)|*.xls?")) return;
            IWorksheet ws = Factory.GetWorkbookSet().Workbooks.Open(file).Worksheets[0];
            SortHistory();
            int n = Enumerable.Range(0, rngHisData.RowCount).Count(RowHasData);
            for (int r = 1; r < ws.UsedRange.Row + ws.UsedRange.RowCount && n < rngHisData.RowCount; r++, n++)
            {
                for (int c = 0; c < rngHisData.ColumnCount; c++) if (c != rngHisUnit.Column - rngHisData.Column) rngHisData[n, c].Value = ws.Cells[r, c].Value;
                HistoryChange(rngHisRoas[n, 0]);
            }
            SortHistory();
        }
        /// <summary>A dose's unit follows its route.</summary>
        private void HistoryChange(IRange range)
        {
            int row = range.Row - rngHisData.Row;
            if (range.Column != rngHisRoas.Column || row < 0) return;
            TObject obj;
            rngHisUnit[row, 0].Value = model.Objects.TryGetValue(range.Text, out obj) && obj.EvtConstants.Count > 0 ? EvtSymbol(obj).Unit.Name : null;
        }

        private TSymbol EvtSymbol(TObject obj) => obj.EvtConstants.Values.First(c => !c.Hidden);
        /// <summary>The observation columns' variables: concentration (the first observed), weight, creatinine, liver.</summary>
        private TVariable[] ObsVariables()
        {
            TVariable v; Func<string, TVariable> find = n => model.Variables.TryGetValue(n, out v) ? v : null;
            return new[] { model.Variables.Values.FirstOrDefault(x => x.Observed), find("P.Bw"), find("P.Ccr"), find("P.LF") };
        }
        private IEnumerable<IRange> HisCells(int row) => Enumerable.Range(0, rngHisData.ColumnCount).Select(c => rngHisData[row, c]);
        private IRange HisRow(int row) => rngHisData.Cells[row, 0, row, rngHisData.ColumnCount - 1];
        private void SetDateTime(int row, DateTime t) { rngHisDate[row, 0].Value = t.Date; rngHisTime[row, 0].Value = t.TimeOfDay.TotalHours / 24; }

        /// <summary>The case's dose events and observations as rows, in time order.</summary>
        private void WriteHistory()
        {
            ClearRange(rngHisData); SetRowsStyle(0, rngHisData.RowCount, InExStyle(true));
            if (mwp?.Patient == null) return;
            int n = 0;
            var at = new Dictionary<double, int>();
            foreach (TObject obj in model.Objects.Values.Where(o => o.EvtConstants.Count > 0))
                foreach (TEvent ev in obj.Events)
                {
                    TSymbol s = EvtSymbol(obj);
                    SetDateTime(n, mwp.Patient.HsdAddHours(ev.Tnul));
                    rngHisRoas[n, 0].Value = obj.Name; rngHisEval[n, 0].Value = s.UsrUnitValue(ev.Eval);
                    rngHisUnit[n, 0].Value = s.Unit.Name; rngHisNevt[n, 0].Value = ev.Nevt;
                    rngHisTint[n, 0].Value = ev.Tint; rngHisTdur[n, 0].Value = ev.Tdur;
                    if (ev.Exclude) SetRowColor(rngHisEvt, n, InExStyle(false));
                    at[ev.Tnul] = n++;
                }
            TVariable[] vars = ObsVariables();
            for (int k = 0; k < vars.Length; k++)
                foreach (TObservation ob in vars[k]?.Observations ?? new List<TObservation>())
                {
                    int row;
                    if (!at.TryGetValue(ob.Tobs, out row) || rngHisObs[row, k].Value != null) { SetDateTime(row = n++, mwp.Patient.HsdAddHours(ob.Tobs)); at[ob.Tobs] = row; }
                    rngHisObs[row, k].Value = ob.UnitValue;
                    if (ob.Exclude) rngHisObs[row, k].Style = InExStyle(false);
                }
            SortHistory();
        }

        /// <summary>The rows back into the model's dose events and observations; the first row's time is the history start.</summary>
        private void His2Eds()
        {
            if (ActiveState.caseID == 0 || mwp?.Patient == null) return;
            TVariable[] vars = ObsVariables();
            foreach (TObject obj in model.Objects.Values.Where(o => o.EvtConstants.Count > 0)) obj.Events.Clear();
            foreach (TVariable v in vars) v?.Observations.Clear();
            int[] dated = Enumerable.Range(0, rngHisData.RowCount).Where(r => rngHisDate[r, 0].Value is double).ToArray();
            if (dated.Length > 0) mwp.Patient.Hsd = dated.Min(r => GetDateTime(r));
            foreach (int r in dated)
            {
                double t = mwp.Patient.DifHours(mwp.Patient.Hsd, GetDateTime(r));
                TObject obj;
                if (model.Objects.TryGetValue(rngHisRoas[r, 0].Text, out obj) && obj.EvtConstants.Count > 0 && rngHisEval[r, 0].Value is double)
                    obj.AddEvent(EvtSymbol(obj).Unit.Factor * (double)rngHisEval[r, 0].Value, t, rngHisTdur[r, 0].Value.Convert(0.0),
                                 rngHisTint[r, 0].Value.Convert(0.0), (int)rngHisNevt[r, 0].Value.Convert(1.0), 0).Exclude = !CheckRowColor(rngHisEvt, r, InExStyle(true));
                for (int k = 0; k < vars.Length; k++)
                    if (vars[k] != null && rngHisObs[r, k].Value is double)
                        vars[k].AddObservation(t, (double)rngHisObs[r, k].Value, true).Exclude = rngHisObs[r, k].Style.Name != InExStyle(true).Name;
            }
        }

        /// <summary>The rows with data in date and time order (undated last), empty rows removed.</summary>
        private void SortHistory()
        {
            var rows = Enumerable.Range(0, rngHisData.RowCount).Where(RowHasData)
                .Select(r => new { t = rngHisDate[r, 0].Value is double ? GetDateTime(r) : DateTime.MaxValue,
                                   v = HisCells(r).Select(c => c.Value).ToArray(), s = HisCells(r).Select(c => c.Style).ToArray() })
                .OrderBy(x => x.t).ToList();
            ClearRange(rngHisData); SetRowsStyle(0, rngHisData.RowCount, InExStyle(true));
            for (int r = 0; r < rows.Count; r++)
                for (int c = 0; c < rows[r].v.Length; c++) { rngHisData[r, c].Value = rows[r].v[c]; if (Styled(c)) rngHisData[r, c].Style = rows[r].s[c]; }
        }
        /// <summary>Columns that show in or out by their style: not the date, time (their formats) and unit (locked).</summary>
        private bool Styled(int c) => c >= rngHisDaTi.ColumnCount && rngHisData[0, c].Column != rngHisUnit.Column;
        private void SetRowsStyle(int row, int count, IStyle style)
        {
            for (int r = row; r < row + count; r++) { SetRowColor(rngHisEvt, r, style); SetRowColor(rngHisObs, r, style); rngHisNote[r, 0].Style = style; }
        }

        private bool RowHasData(int row) => HisCells(row).Any(c => c.Value != null && c.Text != "");
        private IStyle InExStyle(bool include) => wbPlugin.Styles[include ? "mwpInput" : "mwpExclude"];
        /// <summary>Every cell of the row of range (the unit column aside) has the style.</summary>
        private bool CheckRowColor(IRange range, int row, IStyle style)
        {
            for (int c = 0; c < range.ColumnCount; c++) if (range[row, c].Column != rngHisUnit.Column && range[row, c].Style.Name != style.Name) return false;
            return true;
        }
        /// <summary>The row of range (the unit column aside, it stays locked) takes the style.</summary>
        private void SetRowColor(IRange range, int row, IStyle style)
        {
            for (int c = 0; c < range.ColumnCount; c++) if (range[row, c].Column != rngHisUnit.Column) range[row, c].Style = style;
        }

        /// <summary>The last date above the cell's row; today when none.</summary>
        private DateTime FindLastDate(IRange cell)
        {
            for (int r = cell.Row - rngHisData.Row - 1; r >= 0; r--) if (rngHisDate[r, 0].Value is double) return DateTime.FromOADate((double)rngHisDate[r, 0].Value);
            return DateTime.Now.Date;
        }
        /// <summary>The last time (day fraction) above the cell's row; 0 when none.</summary>
        private double FindLastTime(IRange cell)
        {
            for (int r = cell.Row - rngHisData.Row - 1; r >= 0; r--) if (rngHisTime[r, 0].Value is double) return (double)rngHisTime[r, 0].Value;
            return 0.0;
        }
        private int FindPrevDoseRow(int row)
        {
            for (int r = Math.Min(row, rngHisData.RowCount - 1); r >= 0; r--) if (rngHisRoas[r, 0].Text != "") return r;
            return -1;
        }
        private int FindNextDoseRow(int row)
        {
            for (int r = Math.Max(row, 0); r < rngHisData.RowCount; r++) if (rngHisRoas[r, 0].Text != "") return r;
            return -1;
        }
        private DateTime GetDateTime(int row) => DateTime.FromOADate(rngHisDate[row, 0].Value.Convert(0.0) + rngHisTime[row, 0].Value.Convert(0.0));

        /// <summary>An empty row at row; the rows below move down (the last is lost).</summary>
        private void InsertRow(int row)
        {
            for (int r = rngHisData.RowCount - 1; r > row; r--) MoveRow(r - 1, r);
            ClearRange(HisRow(row)); SetRowsStyle(row, 1, InExStyle(true));
        }
        /// <summary>The row removed; the rows below move up.</summary>
        private void DeleteRow(int row)
        {
            for (int r = row; r < rngHisData.RowCount - 1; r++) MoveRow(r + 1, r);
            ClearRange(HisRow(rngHisData.RowCount - 1)); SetRowsStyle(rngHisData.RowCount - 1, 1, InExStyle(true));
        }
        private void MoveRow(int from, int to)
        {
            for (int c = 0; c < rngHisData.ColumnCount; c++) { rngHisData[to, c].Value = rngHisData[from, c].Value; if (Styled(c)) rngHisData[to, c].Style = rngHisData[from, c].Style; }
        }

        /// <summary>The first row without data.</summary>
        private int FirstEmptyRow() { int r = 0; while (r < rngHisData.RowCount - 1 && RowHasData(r)) r++; return r; }

        /// <summary>
        /// F3/F4: the regimen of the last dose row (F3: of the first) once more, from the end of the last
        /// dose row's doses; its amount selected.
        /// </summary>
        private void InsertDose(bool first)
        {
            int last = FindPrevDoseRow(rngHisData.RowCount - 1), from = first ? FindNextDoseRow(0) : last;
            if (last < 0) return;
            int row = FirstEmptyRow();
            for (int c = rngHisDaTi.ColumnCount; c < rngHisDaTi.ColumnCount + rngHisEvt.ColumnCount; c++) rngHisData[row, c].Value = rngHisData[from, c].Value;
            SetDateTime(row, mwp.Patient.AddHours(GetDateTime(last), rngHisNevt[last, 0].Value.Convert(1.0) * rngHisTint[last, 0].Value.Convert(0.0)));
            isDoseInserted = true;
            SortHistory(); rngHisEval[FindPrevDoseRow(rngHisData.RowCount - 1), 0].Select();
        }

        /// <summary>
        /// F12 (boost) / F11: the amount of the dose row at or above the active cell one practical dose
        /// step (the drug's first dose unit, else a tenth of the amount) up or down, not below zero.
        /// </summary>
        private void BoostDose(bool boost)
        {
            int row = FindPrevDoseRow(view.ActiveCell.Row - rngHisData.Row);
            if (row < 0 || !(rngHisEval[row, 0].Value is double)) return;
            double dose = (double)rngHisEval[row, 0].Value, step = mwp.Drug.DoseUnits.Count > 0 ? mwp.Drug.DoseUnits[0] : dose / 10;
            rngHisEval[row, 0].Value = Math.Max(0, dose + (boost ? step : -step));
        }

        /// <summary>F5: the Status sheet's weight, creatinine and liver function as a new row at the present time.</summary>
        private void InsertStatus()
        {
            if (ActiveState.caseID == 0) return;
            XPatient pat = new XPatient(); pat.SetUnits(set);
            var cov = Covariates(pat);
            IRange[] fields = { null, txtPatBw, txtPatCcr1, txtPatLF };
            TVariable[] vars = ObsVariables();
            int row = FirstEmptyRow();
            SetDateTime(row, DateTime.Now);
            for (int k = 1; k < vars.Length; k++)
                if (vars[k] != null && fields[k].Value is double) { cov[fields[k]].UnitValue = (double)fields[k].Value; rngHisObs[row, k].Value = vars[k].UsrUnitValue(cov[fields[k]].Value); }
            SortHistory();
        }

        /// <summary>F6: the dose events (History), F7: the patient (Status), F8: the kinetics (Fitting), F9: the dosing; a case's sheets need an active case.</summary>
        private void F6_KinDataEV() { if (ActiveState.caseID != 0) wsHistory.Select(); }
        private void F7_PatientData() { if (ActiveState.patID != 0) wsStatus.Select(); }
        private void F8_KinData() { if (ActiveState.caseID != 0) wsFitting.Select(); }
        private void F9_DoseData() { if (ActiveState.caseID != 0) wsDosing.Select(); }
        #endregion
    }
}
