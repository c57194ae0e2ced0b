/*
 * Part of the MwPharm plug-in: the Dosing screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Shapes;
using Sysatro.Dorvoza.DosLib;
using Sysatro.Dorvoza.MatLib;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.ModObj;
using Sysatro.Dorvoza.MwpLib;
using Sysatro.Dorvoza.PluLib;

namespace Sysatro.Dorvoza.PlugIns
{
    public partial class MwPharm : PlugInGear
    {
        #region DOSING
        /// <summary>
        /// Binds the Dosing screen: all on wsDosing except the unit lists DoseUnits and TimeUnits
        /// (data sheet Bar) and Output (data sheet Line).
        /// </summary>
        private void DosingInit()
        {
            // Each named range and shape is looked up on wsDosing once, and the fields hold those
            // handles, so later code reads and writes the sheet's cells through them instead of by
            // name.
            chtBar = wsDosing.Shapes["chtBar"].Chart;
            chtLine = wsDosing.Shapes["chtLine"].Chart;
            txtInput = wsDosing.Range["txtInput"];
            txtTdur = wsDosing.Range["txtTdur"];
            txtRef = wsDosing.Range["txtRef"];
            txtVar = wsDosing.Range["txtVar"];
            txtLoad = wsDosing.Range["txtLoad"];
            txtDose = wsDosing.Range["txtDose"];
            txtTint = wsDosing.Range["txtTint"];
            txtNdos = wsDosing.Range["txtNdos"];
            txtpSS = wsDosing.Range["txtpSS"];
            txtTmin = wsDosing.Range["txtTmin"];
            txtTmax = wsDosing.Range["txtTmax"];
            labAuc = wsDosing.Range["labAuc"];
            labTmin = wsDosing.Range["labTmin"];
            labTmax = wsDosing.Range["labTmax"];
            labMin = wsDosing.Range["labMin"];
            labMax = wsDosing.Range["labMax"];
            txtMin = wsDosing.Range["txtMin"];
            txtMax = wsDosing.Range["txtMax"];
            txtAve = wsDosing.Range["txtAve"];
            txtVmin = wsDosing.Range["txtVmin"];
            txtVmax = wsDosing.Range["txtVmax"];
            txtVave = wsDosing.Range["txtVave"];
            txtVauc = wsDosing.Range["txtVauc"];
            txtAuc = wsDosing.Range["txtAuc"];
            txtFTint = wsDosing.Range["txtFTint"];
            txtLTarget = wsDosing.Range["txtLTarget"];
            txtLTargetD = wsDosing.Range["txtLTargetD"];
            txtMTarget = wsDosing.Range["txtMTarget"];
            txtMTargetD = wsDosing.Range["txtMTargetD"];
            txtProfErr = wsDosing.Range["txtProfErr"];
            txtAlgo = wsDosing.Range["txtAlgo"];
            txtSpeed = wsDosing.Range["txtSpeed"];
            txtpSST = wsDosing.Range["txtpSST"];
            txtTinf = wsDosing.Range["txtTinf"];
            txtTtop = wsDosing.Range["txtTtop"];
            txtTdal = wsDosing.Range["txtTdal"];
            txtTimeOut = wsDosing.Range["txtTimeOut"];
            txtTintMax = wsDosing.Range["txtTintMax"];
            txtEps = wsDosing.Range["txtEps"];
            txtNmax = wsDosing.Range["txtNmax"];
            txtOmax = wsDosing.Range["txtOmax"];
            txtITmax = wsDosing.Range["txtITmax"];
            txtPmode = wsDosing.Range["txtPmode"];
            txtPunit = wsDosing.Range["txtPunit"];
            rngRegimen = wsDosing.Range["rngRegimen"];
            rngDuration = wsDosing.Range["rngDuration"];
            txtDosHelp1 = wsDosing.Range["txtDosHelp1"];
            txtDosHelp2 = wsDosing.Range["txtDosHelp2"];
            DoseUnits = wsBar.Range["DoseUnits"];
            TimeUnits = wsBar.Range["TimeUnits"];
            Output = wsLine.Range["Output"];
            // Each check box shape is wrapped in a ShapeCheckBox, and the other methods read its
            // Checked to pick which regimens, levels and modes are used.
            chxUser = new ShapeCheckBox(wsDosing.Shapes["chxUser"]);
            chxExact = new ShapeCheckBox(wsDosing.Shapes["chxExact"]);
            chxP1 = new ShapeCheckBox(wsDosing.Shapes["chxP1"]);
            chxP2 = new ShapeCheckBox(wsDosing.Shapes["chxP2"]);
            chxP3 = new ShapeCheckBox(wsDosing.Shapes["chxP3"]);
            chxP4 = new ShapeCheckBox(wsDosing.Shapes["chxP4"]);
            chxR1 = new ShapeCheckBox(wsDosing.Shapes["chxR1"]);
            chxR2 = new ShapeCheckBox(wsDosing.Shapes["chxR2"]);
            chxR3 = new ShapeCheckBox(wsDosing.Shapes["chxR3"]);
            chxR4 = new ShapeCheckBox(wsDosing.Shapes["chxR4"]);
            chxMin = new ShapeCheckBox(wsDosing.Shapes["chxMin"]);
            chxMax = new ShapeCheckBox(wsDosing.Shapes["chxMax"]);
            chxAve = new ShapeCheckBox(wsDosing.Shapes["chxAve"]);
            chxAut = new ShapeCheckBox(wsDosing.Shapes["chxAut"]);
            chxSS = new ShapeCheckBox(wsDosing.Shapes["chxSS"]);
            chxTmax = new ShapeCheckBox(wsDosing.Shapes["chxTmax"]);
            chxTmin = new ShapeCheckBox(wsDosing.Shapes["chxTmin"]);
            chxAuc = new ShapeCheckBox(wsDosing.Shapes["chxAuc"]);
            chxSingle = new ShapeCheckBox(wsDosing.Shapes["chxSingle"]);
            chxSingle2 = new ShapeCheckBox(wsDosing.Shapes["chxSingle2"]);
            chxForced = new ShapeCheckBox(wsDosing.Shapes["chxForced"]);
            chxLog = new ShapeCheckBox(wsDosing.Shapes["chxLog"]);
            chxLock = new ShapeCheckBox(wsDosing.Shapes["chxLock"]);
            chxEVTmax = new ShapeCheckBox(wsDosing.Shapes["chxEVTmax"]);
            // The titles, buttons and help pictures stay plain shapes, and DosingAction picks its
            // action from names such as these.
            txtLineTitle = wsDosing.Shapes["txtLineTitle"];
            txtBarTitle = wsDosing.Shapes["txtBarTitle"];
            butInsertDose = wsDosing.Shapes["butInsertDose"];
            butUser = wsDosing.Shapes["butUser"];
            butP1 = wsDosing.Shapes["butP1"];
            butP2 = wsDosing.Shapes["butP2"];
            butP3 = wsDosing.Shapes["butP3"];
            butP4 = wsDosing.Shapes["butP4"];
            butCopyP1 = wsDosing.Shapes["butCopyP1"];
            butCopyP2 = wsDosing.Shapes["butCopyP2"];
            butCopyP3 = wsDosing.Shapes["butCopyP3"];
            butCopyP4 = wsDosing.Shapes["butCopyP4"];
            picDosHelp1 = wsDosing.Shapes["picDosHelp1"];
            picDosHelp2 = wsDosing.Shapes["picDosHelp2"];
            PatchCheckbox(wsDosing);
        }

        /// <summary>The case's reference (the drug's Ref), its variable M and the dose input (of the last dose, else the first).</summary>
        private bool DosingObjects()
        {
            // The null-conditional chain leaves robj, input and myvar null when there is no model
            // or no mwp, so the method returns false instead of throwing.
            robj = model?.FindObject<TReference>(mwp?.Drug.Ref, true);
            // Peritoneal dialysis inputs (TIPeriDialysis) are never taken as the dose input.
            var inputs = model?.Objects.Values.OfType<TInput>().Where(o => !(o is TIPeriDialysis)).ToList();
            // The last input with events wins. For inputs A (2 events), B (none) and C (1 event),
            // C is picked; when none has events, A is picked.
            input = inputs?.LastOrDefault(o => o.Events.Count > 0) ?? inputs?.FirstOrDefault();
            myvar = robj?.M;
            // True only when both the variable and the input were found, and callers stop early on
            // false.
            return myvar != null && input != null;
        }

        /// <summary>Regimens for the reference's targets (CalcRegimens), shown on the charts.</summary>
        private bool DosingUpdate()
        {
            // The window is updated before the case check, so the sheet refreshes even when no
            // case is active (caseID 0) and nothing is computed.
            UpdateWindow(wsDosing);
            if (ActiveState.caseID == 0) return true;
            if (!DosingObjects()) { pman.DoStatus(Msg("msgErrorModel")); return false; }
            txtRef.Value = robj.Name + (robj.Notes == null ? "" : ": " + robj.Notes);
            txtVar.Value = myvar.FullName + " (" + myvar.Unit.Name + ")";
            txtInput.Value = input.Name;
            // The flag is set when chxSingle is clicked, and the backup regimens are cleared
            // before the settings are checked and the regimens are computed again.
            if (resetUserRegimen) ClearBackupRegs();
            CheckSettings();
            CalcRegimens();
            return true;
        }

        private void DosingAction(IShape shape)
        {
            switch (shape.Name)
            {
                case "chxR1": RefRegimenClicked(chxR1, 0); break;
                case "chxR2": RefRegimenClicked(chxR2, 1); break;
                case "chxR3": RefRegimenClicked(chxR3, 2); break;
                case "chxR4": RefRegimenClicked(chxR4, 3); break;
                case "butUser": ConvertRegimen(0); break;
                // Character 4 of "butP1" is its digit, so butP1 gives '1' - '0' + 1 = 2, which
                // matches the column numbers 2 to 5 of the practical regimens in ReadReg and
                // DisplayReg.
                case "butP1": case "butP2": case "butP3": case "butP4": ConvertRegimen(shape.Name[4] - '0' + 1); break;
                // In "butCopyP1" the digit is character 8, so butCopyP3 gives 4.
                case "butCopyP1": case "butCopyP2": case "butCopyP3": case "butCopyP4": CopyRegimen(shape.Name[8] - '0' + 1); break;
                case "butInsertDose": InsertRegimen(); break;
                // The settings are written without a reset, because the switch between single and
                // multiple dosing changes which norm (Cnorm or Inorm) and which maintenance target
                // apply.
                case "chxSingle": WriteDoseSettings(false); CheckSettings(); resetUserRegimen = true; CalcRegimens(); break;
                case "chxForced": CalcRegimens(); break;
                // These two only change a state that is read later: chxLock in ReadReg, chxExact
                // elsewhere.
                case "chxLock": case "chxExact": break;
                // Any other shape, such as the chart check boxes, only redraws the charts.
                default: SimReg(); break;
            }
        }

        /// <summary>The user column recomputes the user regimen, a practical column its regimen, the profile error the profiles, other settings all regimens.</summary>
        private void DosingChange(IRange range)
        {
            // txtLoad is the top left cell of the regimen table. Its five input rows are load,
            // dose, interval, number of doses and infusion time, and each regimen takes two
            // columns. An edit at txtLoad's row + 2 in its column gives row 2, col 0 (the user's
            // interval).
            int row = range.Row - txtLoad.Row, col = range.Column - txtLoad.Column;
            // Column offsets 4 to 11 cover the four practical regimens (2 × 2 to 2 × 5 plus their
            // second columns). The theoretical columns 1 to 3 match none of these first two
            // branches.
            if (row >= 0 && row < 5 && col == 0) UpdateRegimen(range.LocalName());
            else if (row >= 0 && row < 5 && col >= 4 && col < 12) UpdateRefRegimen(range);
            else if (range.Address == txtProfErr.Address) { ReProfile(); SimReg(); }
            else if (range.Row >= txtLTarget.Row || range.Column >= txtAlgo.Column)
            {
                // This is the inverse of WriteDoseSettings and ReadDoseSettings, which set the
                // AUC24 to average × 24. For example, an AUC24 of 480 gives an average of 20.
                if (range.Address == txtVauc.Address) txtVave.Value = txtVauc.Value.Convert(0.0) / 24; // an AUC24 target is an average one
                // Any cell from the loading target row down, or from the algorithm column right,
                // counts as a setting, and every regimen is computed again.
                CalcRegimens();
            }
        }

        /// <summary>The sheet's targets and settings from the reference and the drug; reset: the user regimen starts anew.</summary>
        private void WriteDoseSettings(bool reset)
        {
            // Without the reference, variable and input, nothing is written and the sheet keeps
            // its old values.
            if (!DosingObjects()) return;
            // Read once here, it chooses at the end whether Cnorm or Inorm gives the profile unit.
            bool single = chxSingle.Checked;
            txtVmin.Value = robj.Min.UnitValue; txtVmax.Value = robj.Max.UnitValue; txtVave.Value = robj.Ave.UnitValue;
            // An average of 15 gives an AUC24 of 360.
            txtVauc.Value = robj.Ave.UnitValue * 24;
            txtFTint.Value = robj.Tint.Value;
            // The reference's duration is used when it is positive, else the input's default
            // duration.
            txtTinf.Value = robj.Tdur.Value > 0 ? robj.Tdur.Value : input.Tdef.Value;
            // The list shows the enum names, and ReadDoseSettings turns the chosen name back with
            // Enum.Parse, which throws on text that is no ELTarget name.
            txtLTarget.AddListbox(Enum.GetNames(typeof(ELTarget)));
            txtLTarget.Value = ((ELTarget)robj.LTarget.Value).ToString();
            txtMTarget.AddListbox(new[] { "VTmin", "VTmax", "VTave" });
            // Both maintenance target cells get the same value. ReadDoseSettings reads txtMTarget
            // when single dosing is checked, else txtMTargetD.
            txtMTarget.Value = txtMTargetD.Value = DMTarget[(EMTarget)robj.MTarget.Value];
            txtProfErr.AddListbox(ProfErr.VList);
            // The chosen profile error is kept unless it is a reset or the cell is empty, in which
            // case ProfErr's first entry is used.
            if (reset || txtProfErr.Text == "") txtProfErr.Value = ProfErr[0];
            // pSS is kept as a fraction and shown as a percentage: 0.95 shows as 95.
            txtpSS.Value = mwp.Drug.pSS * 100;
            txtTtop.Value = mwp.Drug.Ttop; txtTdal.Value = mwp.Drug.Tdal;
            txtTimeOut.Value = mwp.Drug.TimeOut; txtTintMax.Value = mwp.Drug.TintMax; txtEps.Value = mwp.Drug.Eps;
            txtNmax.Value = mwp.Drug.Nmax; txtOmax.Value = mwp.Drug.Omax; txtITmax.Value = mwp.Drug.ITmax;
            txtPmode.Value = robj.Pmode.Value;
            txtPunit.AddListbox(Enum.GetNames(typeof(EProfDoseUnit)));
            txtPunit.Value = ((EProfDoseUnit)(single ? robj.Cnorm.Value : robj.Inorm.Value)).ToString();
            // The lists are cleared first so that a shorter list leaves no old entries below it.
            // Entries beyond the range's rows are not shown.
            DoseUnits.Value = null; TimeUnits.Value = null;
            for (int i = 0; i < mwp.Drug.DoseUnits.Count && i < DoseUnits.RowCount; i++) DoseUnits[i, 0].Value = mwp.Drug.DoseUnits[i];
            for (int i = 0; i < mwp.Drug.TimeUnits.Count && i < TimeUnits.RowCount; i++) TimeUnits[i, 0].Value = mwp.Drug.TimeUnits[i];
            // A reset empties rows 0 to 11 of the user column except row 5, the gap between the
            // inputs and the levels (see DisplayReg).
            if (reset) { for (int i = 0; i < 12; i++) if (i != 5) txtLoad.Offset(i, 0).Value = null; ClearBackupRegs(); }
        }

        /// <summary>The targets and settings back into the reference and the drug; Pmode and Punit.</summary>
        private void ReadDoseSettings()
        {
            robj.Min.UnitValue = txtVmin.Value.Convert(0.0); robj.Max.UnitValue = txtVmax.Value.Convert(0.0);
            robj.Ave.UnitValue = txtVave.Value.Convert(0.0);
            // The AUC24 cell is set from the stored average, so it stays average × 24 even after
            // an edit of another cell.
            txtVauc.Value = robj.Ave.UnitValue * 24;
            robj.Tint.Value = txtFTint.Value.Convert(0.0);
            robj.Tdur.Value = txtTinf.Value.Convert(0.0);
            robj.LTarget.Value = (int)Enum.Parse(typeof(ELTarget), txtLTarget.Text);
            // The maintenance target comes from the cell that matches the dosing mode, the same
            // choice ShowImageHelp makes.
            robj.MTarget.Value = (int)DMTarget.Key(chxSingle.Checked ? txtMTarget.Text : txtMTargetD.Text);
            // The percentage goes back to a fraction, with 95 as the fallback given to Convert: 95
            // → 0.95.
            mwp.Drug.pSS = txtpSS.Value.Convert(95.0) / 100;
            mwp.Drug.Ttop = txtTtop.Value.Convert(0.0); mwp.Drug.Tdal = txtTdal.Value.Convert(0.0);
            mwp.Drug.TimeOut = txtTimeOut.Value.Convert(0); mwp.Drug.TintMax = txtTintMax.Value.Convert(0.0); mwp.Drug.Eps = txtEps.Value.Convert(0.0);
            mwp.Drug.Nmax = txtNmax.Value.Convert(0); mwp.Drug.Omax = txtOmax.Value.Convert(0); mwp.Drug.ITmax = txtITmax.Value.Convert(0);
            // Only cells that hold numbers are kept, so empty or text cells drop out. A list of
            // 250, (empty), 500 becomes [250, 500].
            mwp.Drug.DoseUnits = Enumerable.Range(0, DoseUnits.RowCount).Select(i => DoseUnits[i, 0].Value).OfType<double>().ToList();
            mwp.Drug.TimeUnits = Enumerable.Range(0, TimeUnits.RowCount).Select(i => TimeUnits[i, 0].Value).OfType<double>().ToList();
            robj.Pmode.Value = Pmode = txtPmode.Value.Convert(0);
            Punit = (EProfDoseUnit)Enum.Parse(typeof(EProfDoseUnit), txtPunit.Text);
            // The same choice of Cnorm or Inorm as in WriteDoseSettings.
            if (chxSingle.Checked) robj.Cnorm.Value = (int)Punit; else robj.Inorm.Value = (int)Punit;
            // The changed drug settings are handed back to the host under "MwPharm", as Mwp2Eds
            // does.
            pman.SetData<MwpData>("MwPharm", mwp);
        }

        /// <summary>Column j of the regimen table (0 user, 1 theoretical, 2-5 practical): load, dose, interval, doses, infusion time.</summary>
        private void ReadReg(Regimen regimen, int column)
        {
            // Regimen j starts 2 × j columns right of txtLoad. For example, practical regimen 3 (j
            // = 4) starts 8 columns right.
            IRange c = txtLoad.Offset(0, column * 2);
            regimen.Load = c.Value.Convert(0.0); regimen.Dose = c.Offset(1, 0).Value.Convert(0.0);
            regimen.Tint = c.Offset(2, 0).Value.Convert(0.0); regimen.Ndos = c.Offset(3, 0).Value.Convert(0);
            regimen.Tdur = c.Offset(4, 0).Value.Convert(0.0);
        }

        /// <summary>The user regimen (its rate follows it unless locked), with references the practical ones too.</summary>
        private void ReadReg(bool references)
        {
            ReadReg(reg.User, 0);
            // The rate follows dose / interval unless chxLock is checked. An interval of 0 skips
            // the division. A dose of 500 every 12 h gives a rate of about 41.67.
            if (!chxLock.Checked && reg.User.Tint > 0) reg.User.Rate = reg.User.Dose / reg.User.Tint;
            // Only non-null practical regimens are read, into columns 2 to 5.
            for (int i = 0; references && reg.Practical != null && i < 4; i++) if (reg.Practical[i] != null) ReadReg(reg.Practical[i], i + 2);
        }

        private void DisplayReg()
        {
            DisplayReg(reg.User, 0);
            // reg itself carries the theoretical regimen, shown in column 1.
            DisplayReg(reg, 1);
            // Without practical regimens, DisplayReg gets null and empties columns 2 to 5.
            for (int i = 0; i < 4; i++) DisplayReg(reg.Practical?[i], i + 2);
            txtAlgo.Value = reg.Algo;
            // The user regimen's total span: 6 doses every 12 h gives 72.
            txtpSST.Value = reg.User == null ? 0 : reg.User.Ndos * reg.User.Tint;
        }

        /// <summary>A regimen and its profile's levels into column j; empty without a regimen.</summary>
        private void DisplayReg(Regimen regimen, int column)
        {
            Regimen r = regimen;
            // Twelve slots: rows 0 to 4 are the inputs, row 5 is skipped, rows 6 to 11 are the
            // profile's levels and times. A null regimen gives twelve nulls, which empties the
            // column.
            object[] v = r == null ? new object[12] : new object[] { r.Load, r.Dose, r.Tint, (double)r.Ndos, r.Tdur, null, r.Min, r.Max, r.Ave, r.Auc, r.Tmin, r.Tmax };
            for (int i = 0; i < 12; i++) if (i != 5) txtLoad.Offset(i, column * 2).Value = v[i];
        }

        /// <summary>
        /// The charts: the bars of the levels checked (minimum, maximum, average; with chxAut the AUC24) and the
        /// curves of the user (chxUser), theoretical and practical (chxP1-4) regimens with the minimum and maximum targets.
        /// </summary>
        private void SimReg()
        {
            // The series follow this order: user (when checked), theoretical, then the checked
            // practical regimens.
            var shown = new List<Regimen>();
            if (chxUser.Checked) shown.Add(reg.User);
            shown.Add(reg);
            ShapeCheckBox[] chx = { chxP1, chxP2, chxP3, chxP4 };
            for (int i = 0; i < 4; i++) if (chx[i].Checked && reg.Practical?[i] != null) shown.Add(reg.Practical[i]);
            // Regimens without a computed profile (ProfC null) are left off both charts.
            shown.RemoveAll(r => r == null || r.ProfC == null);
            // All old series are deleted first, so repeated calls don't stack curves.
            foreach (IChart c in new[] { chtBar, chtLine }) while (c.SeriesCollection.Count > 0) c.SeriesCollection[0].Delete();
            var bars = new List<KeyValuePair<string, Func<Regimen, double>>>();
            // The AUC24 bars replace the minimum, maximum and average bars rather than adding to
            // them.
            if (chxAut.Checked) bars.Add(new KeyValuePair<string, Func<Regimen, double>>(Msg("msgAUC24"), r => r.Auc));
            else
            {
                if (chxMin.Checked) bars.Add(new KeyValuePair<string, Func<Regimen, double>>(labMin.Text, r => r.Min));
                if (chxMax.Checked) bars.Add(new KeyValuePair<string, Func<Regimen, double>>(labMax.Text, r => r.Max));
                if (chxAve.Checked) bars.Add(new KeyValuePair<string, Func<Regimen, double>>("Average", r => r.Ave));
            }
            // Each bar series holds one value per shown regimen, in the order of shown.
            foreach (var b in bars) AddSeries(chtBar, b.Key, shown.Select(b.Value).ToArray(), null);
            double tend = 0;
            // tend ends as the latest profile time over the shown regimens, which sets the length
            // of the target lines. All practical curves share the name "Practical".
            foreach (Regimen r in shown) { AddSeries(chtLine, r == reg ? "Theoretical" : r == reg.User ? "User" : "Practical", r.ProfC, r.ProfT); tend = Math.Max(tend, r.ProfT.Last()); }
            // A target is drawn as a flat two-point line from time 0 to tend.
            if (chxMin.Checked) AddSeries(chtLine, labMin.Text, new[] { reg.VTmin, reg.VTmin }, new[] { 0, tend });
            if (chxMax.Checked) AddSeries(chtLine, labMax.Text, new[] { reg.VTmax, reg.VTmax }, new[] { 0, tend });
            UpdateChartScaling();
        }

        private void AddSeries(IChart chart, string name, double[] values, double[] x)
        {
            ISeries s = chart.SeriesCollection.Add();
            s.Name = name; s.Values = values;
            // Without x values, as for the bars, the chart uses its default categories.
            if (x != null) s.XValues = x;
        }

        /// <summary>The user regimen as dose rows of the history after the last dose (loading dose, then the other doses); the History sheet.</summary>
        private void InsertRegimen()
        {
            Regimen r = reg?.User;
            if (r == null) return;
            // The search for the previous dose starts at the last row of the table, and new rows
            // go from the first empty row.
            int last = FindPrevDoseRow(rngHisData.RowCount - 1), row = FirstEmptyRow();
            // The next dose comes after the last dose row's events end, with 1 event assumed when
            // the cell is empty. A last dose at 08:00 with 3 events every 12 h gives 20:00 the
            // next day. With no dose row the time is now.
            DateTime t = last < 0 ? DateTime.Now : mwp.Patient.AddHours(GetDateTime(last), rngHisNevt[last, 0].Value.Convert(1.0) * rngHisTint[last, 0].Value.Convert(0.0));
            // The loading dose goes in once and the rest as Ndos − 1 maintenance events. Ndos 5
            // gives 4 events, and Ndos 0 or 1 gives none, so that row is skipped.
            double[] eval = { r.Load, r.Dose }, nevt = { 1, Math.Max(1, r.Ndos) - 1 };
            for (int k = 0; k < 2; k++, row++)
            {
                // Undoing the loop's row++ means a skipped dose leaves no empty row.
                if (eval[k] <= 0 || nevt[k] <= 0) { row--; continue; }
                // The maintenance row always starts one interval after t, even when no loading
                // dose was written.
                SetDateTime(row, k == 0 ? t : mwp.Patient.AddHours(t, r.Tint));
                // The route is set first and handled as an edit by HistoryChange before the dose
                // cells are filled.
                rngHisRoas[row, 0].Value = input.Name; HistoryChange(rngHisRoas[row, 0]);
                rngHisEval[row, 0].Value = eval[k]; rngHisNevt[row, 0].Value = nevt[k];
                rngHisTint[row, 0].Value = r.Tint; rngHisTdur[row, 0].Value = r.Tdur;
            }
            // The rows are sorted into the history's order before the History sheet is shown.
            SortHistory();
            wsHistory.Select();
        }

        /// <summary>Start (true): the tick count and clock; end: the progress off, the time taken (ms) in txtSpeed.</summary>
        private void Tick(bool start)
        {
            // Tick(true) must come before Tick(false), since the elapsed time is measured from
            // tickStart.
            if (start) { ticks = 0; tickStart = DateTime.Now; return; }
            pman.DoProgress(0);
            txtSpeed.Value = Math.Round((DateTime.Now - tickStart).TotalMilliseconds);
        }
        DateTime tickStart;

        /// <summary>Practical regimens from the reference changed: kept in the reference, profiled and shown.</summary>
        private void RefMode(bool on)
        {
            // With on, the order matters: the regimens are stored into the reference, loaded back,
            // and profiled before display. Without it, only the display and charts are refreshed.
            if (on) { StoreRefRegimen(); LoadRefRegimen(); ProfRefRegimen(); }
            DisplayReg();
            SimReg();
        }

        /// <summary>The style and lock of a cell; its number format stays.</summary>
        private void FormatRange(IRange range, IStyle style, bool locked)
        {
            // Applying a style would replace the cell's number format with the style's, so the
            // format is saved and put back.
            string format = range.NumberFormat;
            range.Style = style;
            range.Locked = locked;
            range.NumberFormat = format;
        }

        /// <summary>Over the loading or maintenance target the help picture and text of that target show, elsewhere they hide.</summary>
        private IRange ShowImageHelp(IRange range)
        {
            // A cell counts as over a target when it is on that target's row and no further right
            // than its second cell (txtLTargetD or txtMTargetD).
            bool load = range.Row == txtLTarget.Row && range.Column <= txtLTargetD.Column;
            bool maint = range.Row == txtMTarget.Row && range.Column <= txtMTargetD.Column;
            picDosHelp1.Visible = load; picDosHelp2.Visible = maint;
            // The help text is the row's label in column B followed by the chosen target.
            txtDosHelp1.Value = load ? range.Worksheet.Cells[range.Row, 1].Text + ": " + txtLTarget.Text : null;
            // The maintenance help uses the same cell as ReadDoseSettings for the current dosing
            // mode.
            txtDosHelp2.Value = maint ? range.Worksheet.Cells[range.Row, 1].Text + ": " + (chxSingle.Checked ? txtMTarget.Text : txtMTargetD.Text) : null;
            return range;
        }
        #endregion
    }
}
