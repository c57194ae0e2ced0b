/*
 * Runs a drug-concentration simulation and manages the patient status sheet. Simulate builds the
 * main model from the patient history, copies it into a separate clone through an XML round trip,
 * adjusts the clone's horizon, units and observed variables, and runs it through an SsgOutput
 * adapter that draws into a worksheet chart. Progress receives the simulator's output callbacks to
 * report progress and pass back the abort flag. The status members read the status sheet's input
 * cells into a fresh XPatient, recalculate it, and write results and reference plots back on each
 * edit. StatusInit must run first, because the other status methods use the ranges and shapes it
 * caches.
 */
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Shapes;
using System;
using Sysatro.Dorvoza.DosLib;
using Sysatro.Dorvoza.ImpXls;
using Sysatro.Dorvoza.MatLib;
using Sysatro.Dorvoza.ModFit;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.ModObj;
using Sysatro.Dorvoza.ModSim;
using Sysatro.Dorvoza.ModWrk;
using Sysatro.Dorvoza.MwpLib;
using Sysatro.Dorvoza.OutSsg;
using Sysatro.Dorvoza.PatLib;
using Sysatro.Dorvoza.PluLib;
using Sysatro.Dorvoza.TheLib;
using Patient = Sysatro.Dorvoza.PatLib.Patient;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Sysatro.Dorvoza.PlugIns
{
    public partial class MwPharm : PlugInGear
    {
        #region Simulation

        /// <summary>
        /// Order matters here: the history is sorted and loaded into the patient before the model
        /// is built, and the clone is taken only after the main model's horizon is set. Every later
        /// change goes to the clone, not the model. The one exception is the CI range, which is
        /// copied back to the model.
        /// </summary>
        private void Simulate(string chart = "Simulation.chtSim")
        {
            wsFitting.Visible = SheetVisibility.Hidden; isFitting = false;
            new Thread(new ThreadStart(EscMonitor)) { IsBackground = true }.Start();
            SortHistory();
            His2Pat();
            Mwp2Eds(mwp.Patient.Hsd);
            pman.DoBuild(ref model);
            model.Simulator.SmartXend(set.DecayFactor);
            clone = TWorkModel.CreateFromXMLString(model.GetXML(false));
            AddProfileObs();
            // TermEvent must be set before Build, because Build is what adds the terminators as
            // extra events. The horizon is then zeroed so that SmartXend recomputes it with those
            // events included.
            clone.TermEvent = true;     // terminate infusion events
            clone.Build(); // add infusion terminators as extra events
            clone.Sys.Tend.UnitValue = 0; // reset horizon
            clone.Simulator.SmartXend(set.DecayFactor);
            clone.PlotSet.CIRange = txtSimCI.Value.Convert<double>();
            model.PlotSet.CIRange = clone.PlotSet.CIRange;
            var integrator = clone.FindObject<TIntegrator>("AUC");
            if (integrator != null)  // sync clirun saved AUC with final AUC
            {
                // ReadTauc runs before the copy so that the model's Tauc symbol holds the saved
                // value that is then copied into the clone's integrator.
                ReadTauc();
                integrator.Tauc.UnitValue = model.Symbols[integrator.Tauc.FullName].UnitValue;
            }

            //sanity check for Tend if last event is after Tint
            var last1 = clone.Events.LastOrDefault();
            // This branch is taken only when there are events and none of them has a positive
            // Tint. Xend is only ever raised here, never lowered. For example, with the last event
            // at 48 and an end half-life of 12, Xend becomes at least 48 + 3 × 12 = 84.
            var last2 = clone.Events.LastOrDefault(e => e.Tint > 0);
            if( last1 != null && last2 == null)
            {
                clone.Simulator.Settings.Xend = Math.Max(clone.Simulator.Settings.Xend, last1.Texe + 1);
                //checking Thalf at the end
                var ThalfEnd = CalcEndThalf();
                // CalcEndThalf returns 0 when there is no PK object, which skips the half-life
                // extension and leaves only the +1 margin.
                if (ThalfEnd > 0)
                {
                    clone.Simulator.Settings.Xend = Math.Max(clone.Simulator.Settings.Xend, last1.Texe + 3 * ThalfEnd);
                }
            }

            if (ScaleX.Key(txtSimScaleX.Text) != EScaleX.date)
            {
                // The enum key's name is used to look up the time unit in Tend's quantity. Tend
                // and Tsim both get that unit, and factorX keeps the unit's factor for later
                // scaling. In date mode factorX stays 1, and the chart instead gets the history
                // start date as its offset.
                var unit = clone.Sys.Tend.Quantity.Units[ScaleX.Key(txtSimScaleX.Text).ToString()];
                clone.Sys.Tend.Unit = new TUnit(unit);
                clone.Sys.Tsim.Unit = new TUnit(unit);
                factorX = unit.Factor;
            }
            else
            {
                factorX = 1;
            }
            if( clone.Objects.ContainsKey("HD") )
            {
                // HD.OnOff is plotted only when the HD object has events. HD.OnOff2 is set to 2%
                // of the drug's Max, so a Max of 50 gives 1.
                clone.Variables["HD.OnOff"].Observed = clone.Objects["HD"].Events.Count > 0;
                if (clone.Objects.ContainsKey(mwp.Drug.Ref))
                {
                    clone.Symbols["HD.OnOff2"].UnitValue = clone.Symbols[mwp.Drug.Ref + ".Max"].UnitValue * 0.02;
                }
            }
            Observe();
            ValidateInputs();
            sgAdapter = new SsgOutput(clone, view, chart);
            if (ScaleX.Key(txtSimScaleX.Text) == EScaleX.date)
            {
                sgAdapter.DateOffset = mwp.Patient.Hsd;
            }
            sgAdapter.MsgBox = new MsgBoxProc(MwpMsgBox);
            clone.Simulator.OutputEvent += new SimOutput(Progress);
            try
            {
                var popVars = ListPOPVars(clone);
                var popCurves = new List<Object[,]>();
                // Both check boxes sit two columns to the left of their input cells.
                var useCI = SpecialCells.GetCheckBox(txtSimCI.Offset(0, -2));
                var isPop = SpecialCells.GetCheckBox(txtSimPOP.Offset(0, -2));

                // For a population overlay, the clone first runs with SwapPopParm(false). Each POP
                // variable's curve is captured, and the parameters are swapped back before the
                // main run. The captured curves are pasted with the "_pop" suffix only after the
                // main run has written its output.
                if (isPop)
                {
                    clone.SwapPopParm(false);
                    sgAdapter.Run(SimMode.Pop);
                    // An abort during the population run only posts a status message. The main run
                    // still follows.
                    if (clone.Simulator != null && clone.Simulator.Abort)
                    {
                        pman.DoStatus("Simulation aborted by user.");
                    }
                    foreach (var v in popVars)
                    {
                        popCurves.Add(CopyCurve(v.FullName, true));
                    }
                    clone.SwapPopParm(true);
                }
                if (!useCI)
                {
                    sgAdapter.Run(SimMode.Pop);
                }
                else
                {
                    sgAdapter.Run(SimMode.CI);
                }
                foreach (var x in popCurves)
                {
                    PasteCurve(x, "_pop", true);
                }
                RefreshVarList();
                if (clone.Simulator != null && clone.Simulator.Abort)
                {
                    pman.DoStatus("Simulation aborted by user.");
                }
                Chart();
                Index();
                Track();
                SetPage();
                SetAxis();
                ShowProfileObs();
            }
            catch (Exception x)
            {
                // Any exception aborts the chart, index and axis steps. Its message goes both to
                // the status line and to a dialog.
                pman.DoStatus(x.Message);
                MessageDialog.Display(wbPlugin, x.Message, Msg("msgError"), MessageBoxButtons.OK);
            }
            finally
            {
                // Progress hands abortProc back to the simulator as the abort flag whenever no fit
                // is running. UpdateDom runs whether the simulation succeeded or failed.
                abortProc = true;
                UpdateDom();
            }
        }
        /// <summary>
        /// Works on its own temporary copy of the model, so neither the model nor the clone is
        /// changed. It returns 0 when no object named PK exists or when that object is not a
        /// TPolyMon.
        /// </summary>
        private double CalcEndThalf()
        {
            var tmpClone = TWorkModel.CreateFromXMLString(model.GetXML(false));
            var tmpPatient = tmpClone.FindObject<TPatient>("P", false);
            var tmpPK = tmpClone.Objects.Values.FirstOrDefault(obj => obj.Name == "PK") as TPolyMon;
            if (tmpPK == null)
            {
                return 0;
            }
            // for int var reset scheduled observations to last scheduled observation
            foreach (var v in tmpClone.Variables.Values.Where(s => s is TIntVariable))
            {
                // Each integer variable that has scheduled observations is reset and given the
                // value of its last observation, so the rebuilt copy starts from that final state.
                var intVar = v as TIntVariable;
                if (intVar.IntObservations.Count > 0)
                {
                    intVar.ResetObservations();
                    intVar.UnitValue = intVar.IntObservations.Last().UnitValue;
                }
            }
            // rebuild model
            tmpClone.Build();

            // find last observation and event and get max of two times
            var lastE = 0.0;
            var lastO = 0.0;
            // The end time is the later of the last event and the last observation; either one
            // counts as 0 when its list is empty.
            if (tmpClone.Events.Count > 0) lastE = tmpClone.Events.Last().Texe;
            if (tmpClone.Observations.Count > 0) lastO = tmpClone.Observations.Last().Tobs;
            var tmpTend = Math.Max(lastE, lastO);
            // update model 
            if (tmpPatient != null)
            {
                // Age is advanced from its initial value by tmpTend / 8760, so a tmpTend of 876
                // adds 0.1. FinalObjects then computes Thalf for that aged patient.
                tmpPatient.Age.Value = tmpPatient.Age.Vini + tmpTend / 8760.0;
            }
            tmpClone.FinalObjects();

            // return thalf
            return tmpPK.Thalf[0].Value;
        }

        private void Progress(long index, OutType outType, ref bool abort)
        {
            // Progress is truncated to a whole percent: with Tsim at 36 and Tend at 48, it reports
            // 75.
            int progress = (int)(clone.Sys.Tsim.Value / clone.Sys.Tend.Value * 100);
            if (!isFitting)
            {
                pman.DoProgress(progress);
            }
            if (!isFitting)
            {
                // During fitting, neither progress nor abort is touched, so the abort value passed
                // in is left unchanged.
                abort = abortProc;
            }
        }
        #endregion

        #region Status
        /// <summary>
        /// Caches every named range and shape the status handlers use. All of them come from the
        /// status sheet except rngRefPlot, which comes from the bar sheet. It then fills the
        /// drop-down lists and makes each point of the chart's first series half transparent.
        /// </summary>
        private void StatusInit()
        {
            chtStatus = wsStatus.Shapes["chtStatus"].Chart;
            rngPatCcy = wsStatus.Range["rngPatCcy"];
            rngPatCcr1 = wsStatus.Range["rngPatCcr1"];
            rngPatCcr0 = wsStatus.Range["rngPatCcr0"];
            rngPatCLcr = wsStatus.Range["rngPatCLcr"];
            rngPatBox = wsStatus.Range["rngPatBox"];
            rngRefPlot = wsBar.Range["rngRefPlot"];
            txtPatBw = wsStatus.Range["txtPatBw"];
            txtPatBh = wsStatus.Range["txtPatBh"];
            txtPatTerm = wsStatus.Range["txtPatTerm"];
            txtPatSex2 = wsStatus.Range["txtPatSex2"];
            txtPatRace = wsStatus.Range["txtPatRace"];
            txtPatRFuncW = wsStatus.Range["txtPatRFuncW"];
            txtPatKChild = wsStatus.Range["txtPatKChild"];
            txtPatRFunc = wsStatus.Range["txtPatRFunc"];
            txtPatCcy = wsStatus.Range["txtPatCcy"];
            txtPatCcr1 = wsStatus.Range["txtPatCcr1"];
            txtPatCcr0 = wsStatus.Range["txtPatCcr0"];
            txtPatDt = wsStatus.Range["txtPatDt"];
            txtPatPatho = wsStatus.Range["txtPatPatho"];
            txtPatLF = wsStatus.Range["txtPatLF"];
            txtPatLFunc = wsStatus.Range["txtPatLFunc"];
            txtPatPGx1 = wsStatus.Range["txtPatPGx1"];
            txtPatPGx2 = wsStatus.Range["txtPatPGx2"];
            txtPatCLcr = wsStatus.Range["txtPatCLcr"];
            txtPatCLcrN = wsStatus.Range["txtPatCLcrN"];
            txtPatBsa = wsStatus.Range["txtPatBsa"];
            txtPatLbm = wsStatus.Range["txtPatLbm"];
            txtPatLbmc = wsStatus.Range["txtPatLbmc"];
            txtPatFfm = wsStatus.Range["txtPatFfm"];
            txtPatBmi = wsStatus.Range["txtPatBmi"];
            txtPatPma = wsStatus.Range["txtPatPma"];
            txtPatAge2 = wsStatus.Range["txtPatAge2"];
            txtPatModel = wsStatus.Range["txtPatModel"];
            txtPatCase = wsStatus.Range["txtPatCase"];
            txtPatFe = wsStatus.Range["txtPatFe"];
            txtPatCL = wsStatus.Range["txtPatCL"];
            txtPatV = wsStatus.Range["txtPatV"];
            txtPatV1 = wsStatus.Range["txtPatV1"];
            txtPatThalf = wsStatus.Range["txtPatThalf"];
            labPatCcr1 = wsStatus.Range["labPatCcr1"];
            labPatCLcr = wsStatus.Range["labPatCLcr"];
            chxRFuncFixed = new ShapeCheckBox(wsStatus.Shapes["chxRFuncFixed"]);
            butStatusPop = wsStatus.Shapes["butStatusPop"];
            butStatusPrint = wsStatus.Shapes["butStatusPrint"];
            butStatusReport = wsStatus.Shapes["butStatusReport"];
            txtPatSex2.AddListbox(Sex.VList);
            txtPatRace.AddListbox(Race.VList);
            txtPatRFuncW.AddListbox(RFuncW.VList);
            txtPatLFunc.AddListbox(LFunc.VList);
            chtStatus.HasTitle = false;
            var pts = chtStatus.SeriesCollection[0].Points;
            for (int i = 0; i < pts.Count; i++)
            {
                pts[i].Format.Fill.Transparency = 0.5;
            }
        }
        /// <summary>
        /// The history is reloaded into the patient only when a patient ID is active. Otherwise the
        /// values already on the sheet are used. The method always returns true.
        /// </summary>
        private bool StatusUpdate()
        {
            UpdateWindow(wsStatus);
            UpdateRFuncList(); UpdatePGxLists();
            if (ActiveState.patID != 0) His2Pat();
            CalcStatus();
            txtPatBw.Select(); WritePatientBox();
            return true;
        }
        /// <summary>
        /// Dispatches on the shape name. Toggling the fixed renal function check box saves the
        /// settings before recalculating, so CalcStatus sees the new choice. The patient box is
        /// rewritten after every click, including clicks on shapes not listed here.
        /// </summary>
        private void StatusAction(IShape shape)
        {
            switch (shape.Name)
            {
                case "butStatusPop": ResetToPopulation(); break;
                case "butStatusPrint": PrintScreen(false, true); break;
                case "butStatusReport": PrintReport(); break;
                case "chxRFuncFixed": SaveSettings(); CalcStatus(); break;
            }
            WritePatientBox();
        }
        /// <summary>
        /// Dispatches on the edited cell's name. Measured values are highlighted, while linked
        /// fields are first synchronised with their partner field. Edits to txtPatPatho trigger no
        /// recalculation. Every branch ends by rewriting the patient box.
        /// </summary>
        private void StatusChange(IRange range)
        {
            switch (range.LocalName())
            {
                case "txtPatBw":
                case "txtPatBh":
                case "txtPatDt":
                case "txtPatTerm":
                case "txtPatCcr1":
                case "txtPatCcr0":
                case "txtPatCcy":
                    MarkField(range);
                    CalcStatus();
                    break;
                case "txtPatCLcrN":
                case "txtPatCLcr":
                    SyncCLcr(range);
                    CalcStatus();
                    break;
                case "txtPatSex2":
                    SyncSex(range); PatDefs();
                    CalcStatus();
                    break;
                case "txtPatRFunc":
                    UpdateRFuncFields();
                    CalcStatus();
                    break;
                case "txtPatLFunc":
                case "txtPatLF":
                    SyncLFunc(range);
                    CalcStatus();
                    break;
                case "txtPatPatho":
                    break;
                default:
                    CalcStatus();
                    break;
            }
            WritePatientBox();
        }

        #region Misc
        /// <summary>
        /// Age bands, with age as compared here: 20 and up, 18 to under 20, 0.5 to under 18, 1/12
        /// to under 0.5, and below 1/12. An age of 0.05 is below 1/12 (about 0.083), so it gives
        /// the neonate message. SetFixedRFunc and GetFixedRFunc use the same bands, so a value
        /// stored for an age reads back for that same age.
        /// </summary>
        private string AgeCat(double age)
        {
            if (age >= 20)
                return Msg("msgAdult");
            else if (age >= 18)
                return Msg("msgAdol");
            else if (age >= 0.5)
                return Msg("msgChild");
            else if (age >= 1 / 12.0)
                return Msg("msgInfant");
            else
                return Msg("msgNeonate");
        }
        /// <summary>
        /// Stores the chosen renal function in the settings slot for the age band, leaving the
        /// other bands untouched.
        /// </summary>
        private void SetFixedRFunc(double age, Settings set, Patient.ERFunc rfunc)
        {
            if (age >= 20)
                set.RFunc = rfunc;
            else if (age >= 18)
                set.RFuncAdol = rfunc;
            else if (age >= 0.5)
                set.RFuncChild = rfunc;
            else if (age >= 1 / 12.0)
                set.RFuncInfant = rfunc;
            else
                set.RFuncNeo = rfunc;
        }
        private Patient.ERFunc GetFixedRFunc(double age, Settings set)
        {
            if (age >= 20)
                return set.RFunc;
            else if (age >= 18)
                return set.RFuncAdol;
            else if (age >= 0.5)
                return set.RFuncChild;
            else if (age >= 1 / 12.0)
                return set.RFuncInfant;
            else
                return set.RFuncNeo;
        }
        /// <summary>
        /// With reset, the field gets its normal input style back. Otherwise it is highlighted as
        /// user-entered.
        /// </summary>
        private void MarkField(IRange field, bool reset = false)
        {
            if (reset)
            {
                field.Style = wbPlugin.Styles["mwpInput"];
            }
            else
            {
                field.Style = wbPlugin.Styles["mwpHighlight"];
            }
        }
        /// <summary>
        /// Keeps the sex field on the Patient sheet and the one on this sheet equal, copying the
        /// value into whichever sheet did not fire the edit.
        /// </summary>
        private void SyncSex(IRange field)
        {
            if (field.Worksheet.ID() == "Patient")
            {
                txtPatSex2.Value = field.Value;
            }
            else
            {
                txtPatSex.Value = field.Value;
            }
        }
        private void SyncLFunc(IRange field)
        {
            if (field.Address == txtPatLF.Address)
            {
                // A value that cannot be converted becomes -1 and is truncated to an int. The
                // smallest LFunc key at or above it is chosen, and 100 is used when none
                // qualifies. For example, if the keys were 25, 50, 75 and 100, an entry of 55
                // would select 75. A chosen key of 0 shows the entry for -1.
                var value = (int)txtPatLF.Value.Convert<double>(null, -1);
                int key = 100;
                var keys = LFunc.Keys.Where(k => k >= value).ToList();
                if (keys.Count > 0)
                {
                    key = keys.Min();
                }
                txtPatLFunc.Value = key != 0 ? LFunc.Value(key) : LFunc.Value(-1);
            }
            else
            {
                // In the other direction, only a non-negative key is copied back into the numeric
                // field.
                var key = LFunc.Key(txtPatLFunc.Text);
                if (key >= 0)
                {
                    txtPatLF.Value = key;
                }
            }
        }
        private void SyncCLcr(IRange field)
        {
            // Both clearance fields are reset to the input style first, so only the field just
            // edited stays highlighted.
            txtPatCLcr.Style = wbPlugin.Styles["mwpInput"];
            txtPatCLcrN.Style = wbPlugin.Styles["mwpInput"];
            field.Style = wbPlugin.Styles["mwpHighlight"];
            XPatient gui = new XPatient();
            gui.SetUnits(set);
            // Body surface area comes from the sheet, with the population value passed as the
            // fallback.
            gui.Bsa.UnitValue = txtPatBsa.Value.Convert<double>(null, gui.Bsa.UnitPopValue);
            if (field.Address == txtPatCLcrN.Address)
            {
                gui.CLcrN.UnitValue = txtPatCLcrN.Value.Convert<double>(null, gui.CLcrN.UnitPopValue);
                // The normalised value is scaled by body surface area in base units and written
                // back in display units. For example, with a base-unit CLcrN of 60 and a Bsa of
                // 1.5, CLcr becomes 90.
                gui.CLcr.Value = gui.CLcrN.Value * gui.Bsa.Value;
                txtPatCLcr.Value = gui.CLcr.UnitValue;
            }
        }
        /// <summary>
        /// A fresh XPatient is built on every recalculation, so nothing carries over from an
        /// earlier edit.
        /// </summary>
        private void CalcStatus()
        {
            XPatient pat = new XPatient();
            ReadStatus(pat);
            WriteStatus(pat);
            XPlotReferences(pat);
        }
        private void ReadStatus(XPatient gui, DateTime dom = default(DateTime))
        {
            // The PGx lists are refreshed and the units applied before any value is read, because
            // each UnitValue is interpreted in those units.
            UpdatePGxLists(true); gui.SetUnits(set);
            // Age.Value and Age.Vini are set to the same age, calculated for the given date or for
            // the default date when none is passed.
            gui.Age.Value = gui.Age.Vini = CalcAge(dom);
            gui.Fd.UnitValue = ReadFd();
            gui.Sex.UnitValue = (int)Sex.Key(txtPatSex2.Text);
            gui.Race.UnitValue = (int)Race.Key(txtPatRace.Text);
            gui.RFuncW.UnitValue = (int)RFuncW.Key(txtPatRFuncW.Text);
            gui.RFunc.UnitValue = (int)RFunc.Key(txtPatRFunc.Text);
            // Each numeric field passes its parameter's population value as the fallback to
            // Convert. Calculate then derives the dependent quantities from all the inputs.
            gui.Bw.UnitValue = txtPatBw.Value.Convert<double>(null, gui.Bw.UnitPopValue);
            gui.Bh.UnitValue = txtPatBh.Value.Convert<double>(null, gui.Bh.UnitPopValue);
            gui.Term.UnitValue = txtPatTerm.Value.Convert<double>(null, gui.Term.UnitPopValue);
            gui.KChild.UnitValue = txtPatKChild.Value.Convert<double>(null, gui.KChild.UnitPopValue);
            gui.dt.UnitValue = txtPatDt.Value.Convert<double>(null, gui.dt.UnitPopValue);
            gui.Ccy.UnitValue = txtPatCcy.Value.Convert<double>(null, gui.Ccy.UnitPopValue);
            gui.Ccr.UnitValue = txtPatCcr1.Value.Convert<double>(null, gui.Ccr.UnitPopValue);
            gui.Ccr0.UnitValue = txtPatCcr0.Value.Convert<double>(null, gui.Ccr0.UnitPopValue);
            gui.LF.UnitValue = txtPatLF.Value.Convert<double>(null, gui.LF.UnitPopValue);
            gui.CLcr.UnitValue = txtPatCLcr.Value.Convert<double>(null, gui.CLcr.UnitPopValue);
            gui.Calculate();
        }
        #endregion
        #endregion
    }
}
