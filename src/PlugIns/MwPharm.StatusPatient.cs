/*
 * Part of the MwPharm plug-in: the Status screen's members. The covariates of the active patient
 * (its Patient record, see His2Pat) give the values XPatient derives (CalcStatus); the renal function
 * estimates offered depend on the age, and the settings may fix one per age category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SpreadsheetGear;
using Sysatro.Dorvoza.DatLib;
using Sysatro.Dorvoza.MatLib;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.ModObj;
using Sysatro.Dorvoza.PluLib;
using Patient = Sysatro.Dorvoza.PatLib.Patient;

namespace Sysatro.Dorvoza.PlugIns
{
    public partial class MwPharm : PlugInGear
    {
        #region STATUS
        /// <summary>The covariate input fields of the Status sheet with their symbols of pat.</summary>
        private Dictionary<IRange, XPatient.Symbol> Covariates(XPatient pat) => new Dictionary<IRange, XPatient.Symbol> {
            { txtPatBw, pat.Bw }, { txtPatBh, pat.Bh }, { txtPatTerm, pat.Term }, { txtPatKChild, pat.KChild }, { txtPatCcr1, pat.Ccr },
            { txtPatCcr0, pat.Ccr0 }, { txtPatDt, pat.dt }, { txtPatCcy, pat.Ccy }, { txtPatLF, pat.LF } };
        /// <summary>The derived output fields with their symbols of pat.</summary>
        private Dictionary<IRange, XPatient.Symbol> Derived(XPatient pat) => new Dictionary<IRange, XPatient.Symbol> {
            { txtPatPma, pat.Pma }, { txtPatBsa, pat.Bsa }, { txtPatBmi, pat.Bmi }, { txtPatLbm, pat.Lbm }, { txtPatLbmc, pat.Lbmc },
            { txtPatFfm, pat.Ffm }, { txtPatCLcr, pat.CLcr }, { txtPatCLcrN, pat.CLcrN } };

        /// <summary>Age (years) of the active patient at dom (default: the reference date txtPatDom, else today); the population's age without a birth date.</summary>
        private double CalcAge(DateTime dom = default(DateTime))
        {
            DateTime dob = (ActiveState.patREC?["PatDob"]).FromISO(true);
            if (dob == default(DateTime)) return new XPatient().Age.PopValue;
            if (dom == default(DateTime)) dom = txtPatDom.Value.FromISO(true);
            if (dom == default(DateTime)) dom = DateTime.Today;
            return Patient.CalcAge(dob, dom, DateExt.EDateDiffUnit.Year);
        }
        /// <summary>The renal function estimates for the patient's age: measured CLcr, below 18 years Schwartz, else the adult ones.</summary>
        private Dictionary<Patient.ERFunc, string> RFuncAge()
        {
            bool adult = CalcAge() >= 18;
            return RFunc.Where(r => r.Key == Patient.ERFunc.CLcr || (r.Key == Patient.ERFunc.Schwartz) != adult).ToDictionary(r => r.Key, r => r.Value);
        }
        /// <summary>The reference date of the age: the case's history start when a case is active and the settings take the case date, else today.</summary>
        private void UpdateDom()
        {
            txtPatDom.Value = ActiveState.caseID != 0 && set.MedDate == "Case" ? mwp.Patient.Hsd : DateTime.Today;
        }
        /// <summary>The pharmacogenetic phenotypes of the model (txtPatPGx1/2): this engine's models name none, so there is nothing to list.</summary>
        private void UpdatePGxLists(bool? reset = null) { }
        /// <summary>The dose fraction of the chosen phenotypes: 1, as no model names any (UpdatePGxLists).</summary>
        private double ReadFd() => 1;

        /// <summary>The renal function list for the age; the settings' fixed choice, or the first when the current one is not for this age.</summary>
        private void UpdateRFuncList()
        {
            var list = RFuncAge();
            txtPatRFunc.AddListbox(list.Values);
            if (set.RFuncFixed) WriteRFuncSettings(RFunc.Key(txtPatRFunc.Text));
            if (!list.ContainsValue(txtPatRFunc.Text)) txtPatRFunc.Value = list.Values.First();
            UpdateRFuncFields();
        }
        /// <summary>The inputs the renal function uses are input fields, the others output: the weight (Cockcroft-Gault), k (Schwartz), the previous creatinine and its time (Jelliffe), CLcr (measured).</summary>
        private void UpdateRFuncFields()
        {
            var rf = RFunc.Key(txtPatRFunc.Text);
            var used = new Dictionary<IRange, bool> {
                { txtPatRFuncW, rf == Patient.ERFunc.CockcroftGault }, { txtPatKChild, rf == Patient.ERFunc.Schwartz },
                { txtPatCcr0, rf == Patient.ERFunc.Jelliffe }, { txtPatDt, rf == Patient.ERFunc.Jelliffe },
                { txtPatCLcr, rf == Patient.ERFunc.CLcr }, { txtPatCLcrN, rf == Patient.ERFunc.CLcr } };
            foreach (var u in used) u.Key.Style = wbPlugin.Styles[u.Value ? "mwpInput" : "mwpOutput"];
        }

        /// <summary>The values of pat in the user's units with their units, the age with its category.</summary>
        private void WriteStatus(XPatient pat)
        {
            txtPatAge2.Value = pat.Age.Value;
            txtPatAge2.Offset(0, 1).Value = AgeCat(pat.Age.Value);
            foreach (var d in Derived(pat))
            {
                d.Key.Value = d.Value.UnitValue; d.Key.NumberFormat = "0.0#";
                d.Key.Offset(0, 1).Value = d.Value.Unit;
            }
            foreach (var c in Covariates(pat)) if (c.Value.Unit != "") c.Key.Offset(0, 1).Value = c.Value.Unit;
        }
        /// <summary>The reference plot (rngRefPlot, the Status chart): weight, height, BSA, BMI, CLcr and liver function in % of the population's.</summary>
        private void XPlotReferences(XPatient pat)
        {
            var values = new[] { pat.Bw, pat.Bh, pat.Bsa, pat.Bmi, pat.CLcr, pat.LF };
            for (int i = 0; i < values.Length; i++) rngRefPlot[i, 1].Value = 100 * values[i].Value / values[i].PopValue;
        }
        /// <summary>The summary: patient; age category, sex, race; body size; renal and liver function.</summary>
        private void WritePatientBox()
        {
            Func<IRange, string> unit = f => (f.Text + " " + f.Offset(0, 1).Text).Trim();
            Func<string[], string> line = parts => string.Join(", ", parts.Where(p => p.Trim() != ""));
            string[] lines = {
                txtPatHeader.Text,
                line(new[] { txtPatAge2.Offset(0, 1).Text, txtPatSex2.Text, txtPatRace.Text }),
                line(new[] { unit(txtPatBw), unit(txtPatBh), unit(txtPatBsa) }),
                line(new[] { txtPatRFunc.Text, unit(txtPatCLcr) }),
                txtPatLFunc.Text };
            ClearRange(rngPatBox);
            for (int i = 0; i < lines.Length; i++) rngPatBox[i, 0].Value = lines[i];
            // the loaded case (drug and date, model) and its central compartment's kinetics
            TRecord rec = ActiveState.caseID == 0 ? null : ActiveState.caseREC;
            TCompartment c01 = rec == null ? null : model.FindObject<TCompartment>("C01");
            txtPatCase.Value = rec == null ? null : rec["DrugName"] + "  " + rec["CaseDate"].FromISO(true).ToString("g");
            txtPatModel.Value = rec?["ModelName"];
            txtPatCL.Value = c01?.CL.Value; txtPatV.Value = txtPatV1.Value = c01?.V.Value;
            txtPatThalf.Value = c01 == null || c01.CL.Value <= 0 ? (double?)null : c01.HalfLife;
        }

        /// <summary>Empty covariates take the population values (user's units), empty lists their first item.</summary>
        private void PatDefs()
        {
            XPatient pop = new XPatient(); pop.SetUnits(set);
            foreach (var c in Covariates(pop)) if (c.Key.Text == "") c.Key.Value = c.Value.UnitPopValue;
            if (txtPatRace.Text == "") txtPatRace.Value = Race.Values.First();
            if (txtPatRFuncW.Text == "") txtPatRFuncW.Value = RFuncW.Values.First();
            if (txtPatLFunc.Text == "") SyncLFunc(txtPatLF);
        }
        /// <summary>The covariates back to the population values, unmarked.</summary>
        private void ResetToPopulation()
        {
            foreach (IRange field in Covariates(new XPatient()).Keys) { field.Value = null; MarkField(field, true); }
            txtPatRace.Value = txtPatRFuncW.Value = txtPatLFunc.Value = txtPatCLcr.Value = null;
            PatDefs(); UpdateRFuncFields(); CalcStatus();
        }
        /// <summary>
        /// The active patient's covariates (its Patient record, standard units) into the Status sheet,
        /// unmarked; with a case loaded, the last weight, creatinine and liver function in the History
        /// rows (marked in) take the place of the record's. A value typed and not stored yet (marked) is kept
        /// unless keepTyped is false.
        /// </summary>
        private void His2Pat(bool keepTyped = true)
        {
            TRecord rec = ActiveState.patREC;
            XPatient pat = new XPatient(); pat.SetUnits(set);
            var symbols = Covariates(pat);
            txtPatSex2.Value = Sex[(ESex)rec["PatSex"].Convert(0)];
            txtPatRace.Value = Race[(ERace)rec["Race"].Convert(0)];
            foreach (var c in PatCovariates)
            {
                if (keepTyped && c.Value.Style.Name == "mwpHighlight") continue;
                XPatient.Symbol s = symbols[c.Value];
                s.Value = rec[c.Key].Convert(s.PopValue);
                c.Value.Value = s.UnitValue; MarkField(c.Value, true);
            }
            TVariable[] vars = ActiveState.caseID == 0 ? new TVariable[0] : ObsVariables();
            for (int k = 1; k < vars.Length; k++)
            {
                int r = rngHisData.RowCount - 1;
                while (r >= 0 && !(vars[k] != null && rngHisObs[r, k].Value is double && rngHisObs[r, k].Style.Name == InExStyle(true).Name)) r--;
                if (r < 0) continue;
                IRange field = PatCovariates[new[] { null, "Bw", "Ccr", "LF" }[k]];
                XPatient.Symbol s = symbols[field];
                s.Value = (double)rngHisObs[r, k].Value * vars[k].Unit.Factor;
                field.Value = s.UnitValue;
            }
            SyncLFunc(txtPatLF); PatDefs();
        }
        #endregion
    }
}
