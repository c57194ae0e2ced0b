/*
 * Part of the MwPharm plug-in: the Fitting screen.
 */
using System;
using System.Linq;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using Sysatro.Dorvoza.DatLib;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.ModObj;
using Sysatro.Dorvoza.ModSim;
using Sysatro.Dorvoza.ModWrk;
using Sysatro.Dorvoza.OutSsg;
using Sysatro.Dorvoza.PluLib;

namespace Sysatro.Dorvoza.PlugIns
{
    public partial class MwPharm : PlugInGear
    {
        #region FITTING
        /// <summary>
        /// Binds the Fitting sheet's named cells, chart and shapes to fields. The update, action
        /// and fit methods below write through these fields, so this must run first. Each
        /// parameter-table row gets a dropdown of the EFitType names, the same names WriteParms
        /// writes into column 2 and parses back.
        /// </summary>
        private void FittingInit()
        {
            chtFit = wsFitting.Shapes["chtFit"].Chart;
            txtFitAlgo = wsFitting.Range["txtFitAlgo"];
            txtFitWeight = wsFitting.Range["txtFitWeight"];
            txtFitAssayDist = wsFitting.Range["txtFitAssayDist"];
            txtFitAssaySd = wsFitting.Range["txtFitAssaySd"];
            txtFitNitr = wsFitting.Range["txtFitNitr"];
            txtFitWSS = wsFitting.Range["txtFitWSS"];
            txtFitRMS = wsFitting.Range["txtFitRMS"];
            txtFitR2 = wsFitting.Range["txtFitR2"];
            txtFitMDPE = wsFitting.Range["txtFitMDPE"];
            txtFitMDAPE = wsFitting.Range["txtFitMDAPE"];
            txtFitAssayVar = wsFitting.Range["txtFitAssayVar"];
            rngFitStats = wsFitting.Range["rngFitStats"];
            tabFitParms = wsFitting.Range["tabFitParms"];
            butFitCaseStore = wsFitting.Shapes["butFitCaseStore"];
            butFitDrugStore = wsFitting.Shapes["butFitDrugStore"];
            chxFitBayes = new ShapeCheckBox(wsFitting.Shapes["chxFitBayes"]);
            chxFitFilter = new ShapeCheckBox(wsFitting.Shapes["chxFitFilter"]);
            chxComFilter = new ShapeCheckBox(wsFitting.Shapes["chxComFilter"]);
            PatchCheckbox(wsFitting);
            for (int i = 0; i < tabFitParms.RowCount; i++) tabFitParms[i, 2].AddListbox(Enum.GetNames(typeof(EFitType)));
        }

        /// <summary>A copy of the case's model with the parameters of the last fit.</summary>
        TWorkModel fit;

        /// <summary>The case's History rows into its model, then the fit; false (Error sheet) without an observation.</summary>
        private bool FittingUpdate()
        {
            // The order matters here. The History rows are sorted and carried into the patient and
            // its dose events before the model is rebuilt, and WriteFitSettings then counts
            // observations in the rebuilt model.
            UpdateWindow(wsFitting);
            // The button that writes fitted values into the drug's model shows only at access
            // level 2 or higher.
            butFitDrugStore.Visible = ActiveState.accessLevel >= 2;
            SortHistory();
            His2Pat();
            Mwp2Eds(mwp.Patient.Hsd);
            pman.DoBuild(ref model);
            WriteFitSettings(null);
            // With no non-excluded observation there is nothing to fit. A status message is shown,
            // Fit is skipped, and fit keeps its previous result.
            if (nFitObs == 0)
            {
                pman.DoStatus(Msg("msgFitNoObs"));
                return false;
            }
            Fit();
            return true;
        }

        private void FittingAction(IShape shape)
        {
            switch (shape.Name)
            {
                // Toggling Bayes changes the fitter's settings, so it refits. The two filters only
                // change which parameters the table lists, so they just rewrite it.
                case "chxFitBayes": WriteFitSettings(shape.Name); Fit(); break;
                case "chxFitFilter":
                case "chxComFilter": WriteParms(shape.Name); break;
                case "butFitCaseStore":
                    // Each fitted parameter of the case's model takes the value of its namesake,
                    // matched by FullName, in the last fit. The case is then saved and the table
                    // redrawn.
                    foreach (TParameter p in model.Parameters.Values.Where(p => p.Fitted)) p.Value = fit.Parameters[p.FullName].Value;
                    UpdateCase(ActiveState.caseID);
                    WriteParms(null);
                    break;
                case "butFitDrugStore": StoreFitDrug(); break;
            }
        }

        /// <summary>A fit type typed in the parameter table: the model's parameter follows, then the fit.</summary>
        private void FittingChange(IRange range)
        {
            if (range.Intersect(tabFitParms) == null) return;
            // Fit types are read into the parameters first; then the model is validated and the
            // observation count refreshed, so Fit runs with the new flags.
            WriteParms("tabFitParms");
            ValidateFitModel(model);
            WriteFitSettings(null);
            Fit();
        }

        /// <summary>
        /// The parameter table: the model's parameters (Parms; only the fitted ones with chxFitFilter, only the
        /// compartments' with chxComFilter) with unit, fit type, population, case and fitted value. The trigger
        /// "tabFitParms" first reads the table's fit types into the parameters (a row without one keeps its own).
        /// </summary>
        private void WriteParms(string trigger)
        {
            if (trigger == "tabFitParms")
            {
                // Row i is read into Parms[i], the array the table was last written from. Text
                // that is not an EFitType name leaves the parameter unchanged. fix clears Fitted,
                // std sets Fitted without Bayes, and bay sets both.
                for (int i = 0; i < Parms.Length; i++)
                {
                    EFitType type;
                    if (!Enum.TryParse(tabFitParms[i, 2].Text, out type)) continue;
                    Parms[i].Fitted = type != EFitType.fix;
                    Parms[i].Bayes = type == EFitType.bay;
                }
            }
            // The shown list is rebuilt after the flags change, so with chxFitFilter a parameter
            // just set to fix drops out at once. The list is cut at the table's row count.
            Parms = model.Parameters.Values.Where(p => !p.Hidden && (!chxFitFilter.Checked || p.Fitted)
                                                  && (!chxComFilter.Checked || p.Object is TCompartment)).Take(tabFitParms.RowCount).ToArray();
            // Both counts cover every parameter of the model, including those the filters or the
            // row limit keep out of the table.
            nFitPar = model.Parameters.Values.Count(p => p.Fitted);
            nFitBay = model.Parameters.Values.Count(p => p.Fitted && p.Bayes);
            ClearRange(tabFitParms);
            for (int i = 0; i < Parms.Length; i++)
            {
                TParameter p = Parms[i];
                tabFitParms[i, 0].Value = p.FullName;
                tabFitParms[i, 1].Value = p.Unit.Name;
                tabFitParms[i, 2].Value = (p.Fitted ? p.Bayes ? EFitType.bay : EFitType.std : EFitType.fix).ToString();
                tabFitParms[i, 3].Value = p.UnitPopValue;
                tabFitParms[i, 4].Value = p.UnitValue;
                // The fitted-value column stays empty until a fit exists, and also when the fit
                // has no parameter of that FullName.
                if (fit != null && fit.Parameters.TryGetValue(p.FullName, out TParameter f)) tabFitParms[i, 5].Value = f.UnitValue;
            }
        }

        /// <summary>The fit settings (trigger "chxFitBayes": the check box into the model first) and the observed variable.</summary>
        private void WriteFitSettings(string trigger)
        {
            if (trigger == "chxFitBayes")
            {
                model.Fitter.Settings.Bayes = chxFitBayes.Checked;
                ValidateFitModel(model);
            }
            AssVar = model.FindSymbol<TVariable>("C01.C");
            // The observed variable is taken as C01.C. A model without it gives nFitObs 0, which
            // stops FittingUpdate before fitting.
            nFitObs = AssVar == null ? 0 : AssVar.Observations.Count(o => !o.Exclude);
            txtFitAlgo.Value = "Nelder-Mead";
            txtFitWeight.Value = "1/SD²";
            txtFitAssayDist.Value = "normal";
            // The assay SD is shown as ErrA in the variable's display unit (divided by
            // Unit.Factor) plus ErrB times the concentration.
            txtFitAssaySd.Value = AssVar == null ? null : string.Format(cult, "{0:G4} + {1:G4} × C", AssVar.ErrA / AssVar.Unit.Factor, AssVar.ErrB);
            txtFitAssayVar.Value = AssVar == null ? null : AssVar.FullName + " (" + AssVar.Unit.Name + ")";
            chxFitBayes.Checked = model.Fitter.Settings.Bayes;
        }

        /// <summary>Fits a copy of the case's model to its observations: statistics, parameters and the fitted curve.</summary>
        private void Fit()
        {
            isFitting = true;
            // The fit runs on a copy rebuilt from the model's XML. The case's own values change
            // only when butFitCaseStore copies them back.
            fit = TWorkModel.CreateFromXMLString(model.GetXML(false));
            fit.Fitter.Run();
            txtFitNitr.Value = fit.Fitter.Nitr;
            double[] stats = { fit.Fitter.WSS, fit.Fitter.RMS, fit.Fitter.R2, fit.Fitter.MDPE, fit.Fitter.MDAPE };
            IRange[] cells = { txtFitWSS, txtFitRMS, txtFitR2, txtFitMDPE, txtFitMDAPE };
            // A statistic the fitter leaves as NaN shows as an empty cell.
            for (int i = 0; i < cells.Length; i++) cells[i].Value = double.IsNaN(stats[i]) ? null : (object)stats[i];
            WriteParms(null);
            // The copy's Tend is set to 0 and SmartXend is called with the settings' decay factor.
            // The curve is then drawn into the chtFit chart in population mode.
            fit.Sys.Tend.UnitValue = 0;
            fit.Simulator.SmartXend(set.DecayFactor);
            new SsgOutput(fit, view, "Fitting.chtFit").Run(SimMode.Pop);
            isFitting = false;
        }

        /// <summary>The fitted values become the population values of the drug's model (PopulationXML).</summary>
        private void StoreFitDrug()
        {
            TRecord rec = dbMwPharm.Select("Model", new TRecord { { "ModelID", ActiveState.modID } });
            TWorkModel pop = TWorkModel.CreateFromXMLString(rec["PopulationXML"].ToString());
            // Only fitted parameters that also exist in the population model are written, each
            // into both Value and PopValue.
            foreach (TParameter p in fit.Parameters.Values.Where(p => p.Fitted && pop.Parameters.ContainsKey(p.FullName)))
                pop.Parameters[p.FullName].Value = pop.Parameters[p.FullName].PopValue = p.Value;
            // UpdateOnly writes into the existing Model record only. A null result reports a
            // database error instead of the update message.
            rec = dbMwPharm.Store("Model", new TRecord { { "ModelID", ActiveState.modID }, { "PopulationXML", pop.GetXML(false) } },
                                  mode: EStoreMode.UpdateOnly);
            if (rec != null) DBUpdateInsertMessage("Model", rec["ModelName"], null); else DBErrorMessage();
        }
        #endregion
    }
}
