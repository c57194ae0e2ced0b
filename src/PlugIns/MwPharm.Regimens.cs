/*
 * Drives the Dosing screen's regimens. CalcRegimens builds the theoretical regimen reg from the
 * model and robj's targets, adds practical ones (calculated, or up to four reference slots read
 * from robj when Pmode > 0) and a user regimen reg.User, then displays and simulates. Later edits
 * go through UpdateRegimen for the user column or UpdateRefRegimen for a reference column; each
 * rereads the sheet, applies the drug settings, reprofiles, redisplays and simulates. Reference
 * slots move between reg.Practical and robj's I* (intermittent) or C* (single) values, chosen by
 * chxSingle.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using SpreadsheetGear;
using SpreadsheetGear.Data;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Shapes;

using Sysatro.Dorvoza.MatLib;
using Sysatro.Dorvoza.FileLib;
using Sysatro.Dorvoza.XmlLib;
using Sysatro.Dorvoza.PluLib;
using Sysatro.Dorvoza.ModObj;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.DosLib;
using Sysatro.Dorvoza.MwpLib;
using Sysatro.Dorvoza.PolExp;

namespace Sysatro.Dorvoza.PlugIns
{
	public partial class MwPharm : PlugInGear
	{
		//===========================================================================================
		//PRIVATE METHODS
		//===========================================================================================

		void UpdateChartScaling()
		{
			// The maxima go back to automatic first, so the MaximumScale read below is each
			// chart's own automatic maximum.
			chtBar .Axes[AxisType.Value].MaximumScaleIsAuto = true;
			chtLine.Axes[AxisType.Value].MaximumScaleIsAuto = true;

			chtBar .Axes[AxisType.Value].ScaleType = chtLine.Axes[AxisType.Value].ScaleType = ScaleType.Linear;

			// With log checked, the line chart is always logarithmic; the bar chart only when
			// chxAut is unchecked, i.e. when it is not titled as the AUC.
			if (chxLog.Checked)
			{
				chtLine.Axes[AxisType.Value].ScaleType = ScaleType.Logarithmic;
				if (!chxAut.Checked) chtBar.Axes[AxisType.Value].ScaleType = ScaleType.Logarithmic;
			}

			double barM = chtBar .Axes[AxisType.Value].MaximumScale;
			double linM = chtLine.Axes[AxisType.Value].MaximumScale;

			if (!chxAut.Checked)
			{
				if (barM > linM)
				{
					chtLine.Axes[AxisType.Value].MaximumScaleIsAuto = false;
					chtLine.Axes[AxisType.Value].MaximumScale = barM;
				}
				else
				{
					chtBar.Axes[AxisType.Value].MaximumScaleIsAuto = false;
					chtBar.Axes[AxisType.Value].MaximumScale = linM;
				}
			}

			string format = "{0} ({1})";

			txtLineTitle.TextFrame.Characters.Text = String.Format(format, robj.M.FullName, robj.M.Unit.Name);

			if (!chxAut.Checked)
			{
				txtBarTitle.TextFrame.Characters.Text = txtLineTitle.TextFrame.Characters.Text;
			}
			else
			{
				format = "{0} ({1})";
				txtBarTitle.TextFrame.Characters.Text = String.Format(format, Msg("msgAUC24"), robj.M.Unit.Name + ".h");
			}
		}

		/// <summary>
		/// Clears the backups that ConvertRegimen keeps in the validation input messages of all six
		/// regimen columns (every second column, rows 0 to 11 except row 5).
		/// </summary>
		void ClearBackupRegs()
		{
			IRange range = wsDosing.Range["Regimen"];

			for (int j = 0; j < 6; j++)
			{
				for (int i = 0; i < 12; i++)
				{
					if (i != 5) range.Offset(i, j * 2).Validation.InputMessage = "";
				}
			}
		}

		/// <summary>
		/// Toggles column j between its entered form and a continuous form, using each cell's
		/// validation input message as the backup of its value.
		/// </summary>
		void ConvertRegimen(int j)
		{
			IRange range = wsDosing.Range["Regimen"];

			ReadReg(reg, j); //get signs and time units right

			// Tint and Tdur both 1 mark a converted column: the backed-up values are written back
			// wherever a backup exists.
			if (reg.Tint == 1 && reg.Tdur == 1)
			{
				for (int i = 0; i < 12; i++)
				{
					if (i != 5 && range.Offset(i, j * 2).Validation.InputMessage != "")
					{
						range.Offset(i, j * 2).Value = range.Offset(i, j * 2).Validation.InputMessage;
					}
				}

				ReadReg(reg, j); //get peak for infusions
			}
			else
			{
				for (int i = 0; i < 12; i++)
				{
					// Backs up the 11 cells, then turns the dose into an amount per time unit used
					// as both load and dose: dose 500 every 8 gives 62.5. Ndos becomes CalcTinf's
					// duration rounded up, or 0 when that calculation fails.
					if (i != 5) range.Offset(i, j * 2).Validation.InputMessage = range.Offset(i, j * 2).Value.ToString();
				}

				reg.Dose /= reg.Tint; //normalise for time

				reg.Load = reg.Dose;

				reg.Tint = 1;
				reg.Tdur = 1;
				reg.Ndos = (int)Math.Ceiling(CalcTinf());
			}

			DisplayReg(reg, j);
			ReadReg(reg, 1); //get new signs right

			// Column 0 is the user regimen; any other column goes to UpdateRefRegimen by its top
			// cell, from which the slot is worked out.
			if (j == 0)
			{
				UpdateRegimen();
			}
			else
			{
				UpdateRefRegimen(range.Offset(0, j * 2));
			}
		}

		void CopyRegimen(int j)
		{
			IRange range = wsDosing.Range["Regimen"];

			// In single mode the reference columns (j > 1) are not copied.
			if (chxSingle.Checked && j > 1) return;

			for (int i = 0; i < 12; i++)
			{
				if (i != 5) range.Offset(i, 0).Value = range.Offset(i, j * 2).Value;
			}
			
			//adjust doses in practical regimen for body size
			if (j > 1 && Pmode > 0)
			{
				switch (Punit)
				{
					case EProfDoseUnit.KgBw:
						{
							double bw = MathExt.Convert<double>(txtPatBw.Value, null, 70.0);

							range.Offset(0, 0).Value = (double)range.Offset(0, 0).Value * bw;
							range.Offset(1, 0).Value = (double)range.Offset(1, 0).Value * bw;
						}
						break;

					case EProfDoseUnit.M2Bsa:
						{
							double bsa = MathExt.Convert<double>(txtPatBsa.Value, null, 1.85);

							range.Offset(0, 0).Value = (double)range.Offset(0, 0).Value * bsa;
							range.Offset(1, 0).Value = (double)range.Offset(1, 0).Value * bsa;
						}
						break;
				}
			}

			UpdateRegimen();
		}

		void UpdateRegimen(string trigger = null) //event handler, also calls by CopyRegimen
		{
			// Nothing to do before CalcRegimens has built reg and its user regimen.
			if (reg == null || reg.User == null) return;

			Tick(true);
			ReadReg(false); //read user regimen

			//force dose <-> tint calculation, even for rounded dose
			if (chxLock.Checked)
			{
				// With lock checked, dose and interval move together at a fixed rate, the
				// theoretical one when the user rate is 0: at rate 50 an edited dose of 600 gives
				// an interval of 12.
				if (reg.User.Rate == 0) reg.User.Rate = reg.Rate;

				if (trigger == "txtDose")
				{
					reg.User.Tint = reg.User.Dose / reg.User.Rate;
				}
				else if (trigger == "txtTint")
				{
					reg.User.Dose = reg.User.Tint * reg.User.Rate;
				}
			}

			//backup existing number of doses if not true DCNI regimen
			ApplyRegSettings();

			if (!chxSingle.Checked)
			{
				// CalcNdos may raise the dose count; the entered count is restored afterwards and
				// the cell highlighted when more were wanted, e.g. 5 entered, 7 calculated. A
				// failure is only reported.
				int Ndos = reg.User.Ndos;

				try {
					reg.User.CalcNdos(); //Possibly recalculate! Avoid overflows or underestimations!
				}
				catch (Exception e) {
					pman.DoStatus(Msg("msgError") + ": " + e.Message);
					MessageDialog.Display(wbPlugin, e.Message, Msg("msgError"));
				}

				txtNdos.Style = wbPlugin.Styles["mwpInput"];

				if (Ndos < reg.User.Ndos)
				{
					txtNdos.Style = wbPlugin.Styles["mwpHighlight"];
				}

				reg.User.Ndos = Ndos; //restore original (even if corr. value is dispayed)
			}

			reg.User.CalcProf(mwp.Drug.Ttop, mwp.Drug.Tdal); //recalculate profiles as required
			Tick(false);

			DisplayReg(); //show potentially new doses and thus set new profile calc. flags
			SimReg();
		}

		void UpdateRefRegimen(IRange range) //event handler
		{
			if (reg == null) return;

			Tick(true);

			int pidx = -1;
			if (range != null)
			{
				// Offsets 4, 6, 8 and 10 from txtLoad give slots 0 to 3, the columns
				// LoadRefRegimen formats; a null range reprofiles all four.
				pidx = (range.Column - txtLoad.Column) / 2 - 2;
			}

			ReadReg(true); //read user & ref. regimens
			ApplyRegSettings(); //apply dorvoza settings

			//recalc ref. profiles
			if (reg.Practical != null)
			{
				//reread practical regimens in case regimen is not profiled at final destination
				if (pidx < 0) ProfRefRegimen(); else ProfRefRegimen(pidx);
			}

			StoreRefRegimen(); //store ref profiles
			Tick(false);

			DisplayReg(); //show potentially new doses and thus set new profile calc. flags
			SimReg();
		}

		void ProfRefRegimen() //calc all ref profiles
		{
			for (int j = 0; j < 4; j++)
			{
				ProfRefRegimen(j);
			}
		}

		void ProfRefRegimen(int idx)
		{
			// Empty slots are skipped; the profile error is the fraction ProfErr.Key gives for the
			// label in txtProfErr.
			if (reg.Practical != null && reg.Practical[idx] != null)
			{
				reg.Practical[idx].ProfErr = ProfErr.Key(txtProfErr.Text);
				reg.Practical[idx].CalcProf(mwp.Drug.Ttop, mwp.Drug.Tdal);
			}
		}

		void LoadRefRegimen() //gets called by CalcRegimens()
		{
			// Pmode and Punit are written back by StoreRefRegimen; the unit comes from Cnorm in
			// single mode, Inorm otherwise.
			Pmode = (int)robj.Pmode.Value;
			Punit = (EProfDoseUnit)((chxSingle.Checked) ? robj.Cnorm.Value : robj.Inorm.Value);

			if (reg.Practical == null)
			{
				reg.Practical = new Regimen[4];
			}

			for (int i = 0; i < 4; i++)
			{
				LoadRefRegimen(i);
			}
		}

		void StoreRefRegimen() //stores ref regimens in Dorvoza
		{
			if (reg.Practical == null)
			{
				reg.Practical = new Regimen[4];
			}

			robj.Pmode.Value = Pmode;

			if (chxSingle.Checked)
				robj.Cnorm.Value = (int)Punit;
			else
				robj.Inorm.Value = (int)Punit;

			for (int i = 0; i < 4; i++)
			{
				StoreRefRegimen(i);
			}

			pman.SetData<MwpData>("MwPharm", mwp);
		}

		void LoadRefRegimen(int pidx) //reload ref regimens 
		{
			bool isinf = (input is TInfusion);
			bool single = chxSingle.Checked;

			// A slot is in use when robj holds a dose above 0 for the current mode;
			// ClearRefRegimen zeroes it to switch the slot off.
			bool enabled = (!single && robj.IDose[pidx].Value > 0) || (single && robj.CDose[pidx].Value > 0);

			if (enabled)
			{
				if ((input is TInfusion) || (input is TIPeriDialysis))
				{
					if (!single) { double junk = robj.ITdur[pidx].Value; }
					else { double junk = robj.CTdur[pidx].Value; }
				}

				// Each reference starts as a copy of the theoretical regimen with robj's values on
				// top; single mode has no interval or count, so both are 0.
				reg.Practical[pidx] = new Regimen(reg);
				reg.Practical[pidx].Load = !single ? robj.ILoad[pidx].Value : robj.CLoad[pidx].Value;
				reg.Practical[pidx].Dose = !single ? robj.IDose[pidx].Value : robj.CDose[pidx].Value;
				reg.Practical[pidx].Tint = !single ? robj.ITint[pidx].Value :         0            ;
				reg.Practical[pidx].Ndos = (int)(!single ? robj.INdos[pidx].Value :      0         );
				reg.Practical[pidx].Tdur = !single ? robj.ITdur[pidx].Value : robj.CTdur[pidx].Value;
				reg.Practical[pidx].ProfDoseUnit = Punit;
			}
			else
			{
				reg.Practical[pidx] = null;
			}

			ToggleRefRegimen(pidx, enabled);

			IRange loadCell = txtLoad.Offset(0, 2 * (pidx + 2));
			IRange doseCell = txtLoad.Offset(1, 2 * (pidx + 2));
			IRange tintCell = txtLoad.Offset(2, 2 * (pidx + 2));
			IRange indsCell = txtLoad.Offset(3, 2 * (pidx + 2));
			IRange tdurCell = txtLoad.Offset(4, 2 * (pidx + 2));

			IStyle inputStyle = wbPlugin.Styles["mwpInput"];
			IStyle outputStyle = wbPlugin.Styles["mwpOutput"];

			FormatRange(loadCell, enabled ? inputStyle : outputStyle, !enabled);
			FormatRange(doseCell, enabled ? inputStyle : outputStyle, !enabled);
			// Interval and count are editable only for intermittent dosing, the duration only for
			// TInfusion input; the last argument is true exactly for the cells shown as output.
			FormatRange(tintCell, (enabled && !single) ? inputStyle : outputStyle, !enabled || single);
			FormatRange(indsCell, (enabled && !single) ? inputStyle : outputStyle, !enabled || single);
			FormatRange(tdurCell, (enabled && isinf) ? inputStyle : outputStyle, !(enabled && isinf));
		}

		void StoreRefRegimen(int pidx) //backup to reference object
		{
			Regimen R = reg.Practical[pidx];

			// An empty slot leaves robj unchanged; ClearRefRegimen is what zeroes it.
			if (R != null)
			{
				if (!chxSingle.Checked)
				{
					robj.ILoad[pidx].Value = R.Load;
					robj.IDose[pidx].Value = R.Dose;
					robj.ITint[pidx].Value = R.Tint;
					robj.INdos[pidx].Value = R.Ndos;
					robj.ITdur[pidx].Value = input is TInfusion || input is TIPeriDialysis ? R.Tdur : 0;
				}
				else
				{
					robj.CLoad[pidx].Value = R.Load;
					robj.CDose[pidx].Value = R.Dose;
					robj.CTdur[pidx].Value = R.Tdur;
				}
			}
		}

		void ClearRefRegimen(int pidx)
		{
			if (!chxSingle.Checked)
			{
				robj.ILoad[pidx].Value = 0;
				robj.IDose[pidx].Value = 0;
				robj.ITint[pidx].Value = 0;
				robj.INdos[pidx].Value = 0;
				robj.ITdur[pidx].Value = 0;
			}
			else
			{
				robj.CLoad[pidx].Value = 0;
				robj.CDose[pidx].Value = 0;
				robj.CTdur[pidx].Value = 0;
			}
		}

		void ToggleRefRegimen(int pidx, bool state) //state -> checked
		{
			switch (pidx)
			{
				case 0: chxR1.Checked = state; break;
				case 1: chxR2.Checked = state; break;
				case 2: chxR3.Checked = state; break;
				case 3: chxR4.Checked = state; break;
			}
		}

		void RefRegimenClicked(ShapeCheckBox chk, int pidx) //event handler
		{
			// The reference check boxes do nothing unless a practical regimen mode is set.
			if (Pmode <= 0) return;

			if (reg.Practical == null)
			{
				reg.Practical = new Regimen[4];
			}

			if (chk.Checked)
			{
				// Checking copies the theoretical regimen, applies Norm with the current dose unit
				// and saves it to robj; unchecking empties the slot and zeroes robj.
				reg.Practical[pidx] = new Regimen(reg);
				reg.Practical[pidx].Norm(Punit);
				StoreRefRegimen(pidx);
			}
			else
			{
				reg.Practical[pidx] = null;
				ClearRefRegimen(pidx);
			}

			RefMode(true);
		}

		void CalcRegimens()
		{
			Tick(true);
			ReadDoseSettings();

			//Theoretical regimens
			reg = new Regimen(model, input, myvar);

			reg.Alive += Activity;

			reg.VTmin = robj.Min.Value;
			reg.VTmax = robj.Max.Value;
			reg.VTave = robj.Ave.Value;
			reg.FTint = robj.Tint.Value;

			reg.LTarget = (ELTarget)robj.LTarget.Value;
			reg.MTarget = (EMTarget)robj.MTarget.Value;

			reg.pSS = mwp.Drug.pSS;
			// Duration: robj's for infusions, the input's default for other inputs, 0 with no
			// input.
			reg.Tdur = input is TInfusion ? robj.Tdur.Value : (input != null ? input.Tdef.Value : 0);

			ApplyRegSettings();

			//calc theoretical regimen and profiles from doses
			if (!reg.CalcReg())
			{
				pman.DoStatus(Msg("msgError") + ": " + reg.Status);
				MessageDialog.Display(wbPlugin, reg.Status, Msg("msgError"));
				return;
			}

			if (!reg.CalcProf(mwp.Drug.Ttop, mwp.Drug.Tdal))
			{
				pman.DoStatus(Msg("msgError") + ": " + reg.Status);
				MessageDialog.Display(wbPlugin, reg.Status, Msg("msgError"));
				return;
			}

			//calc practical regimens from doses
			if (Pmode == 0 && !chxSingle.Checked)
			{
				txtNdos.Style = wbPlugin.Styles["mwpInput"];

				double[] doseUnits = null, timeUnits = null;
				if (mwp.Drug.DoseUnits != null) doseUnits = mwp.Drug.DoseUnits.ToArray();
				if (mwp.Drug.TimeUnits != null) timeUnits = mwp.Drug.TimeUnits.ToArray();

				if (doseUnits != null && doseUnits.Length > 0)
				{
					if (!reg.CalcPrac(doseUnits, timeUnits, mwp.Drug.Ttop, mwp.Drug.Tdal))
					{
						pman.DoStatus(Msg("msgError") + ": " + reg.Status);
						return;
					}
				}
			}
			else if (Pmode > 0)
			{
				LoadRefRegimen();
				ProfRefRegimen();
			}

			//new user regimen from results
			reg.User = new Regimen(reg);
			reg.User.AllowDifCI = true; //apply TintMax limit only for recalc

			//overwrite user regimen with backup or profile
			if (!resetUserRegimen)
			{
				ReadReg(false);
				reg.User.CalcProf(mwp.Drug.Ttop, mwp.Drug.Tdal);
			}
			else if (reg.Algo == "DIF")
			{
				reg.User.CalcProf(mwp.Drug.Ttop, mwp.Drug.Tdal);
			}

			Tick(false);

			DisplayReg();

			// On a reset in mode 1 the first filled reference slot becomes the user regimen,
			// scaled to body size by CopyRegimen.
			if (resetUserRegimen && Pmode == 1)
			{
				for (int j = 0; j < 4; j++)
				{
					if (reg.Practical[j] != null)
					{
						CopyRegimen(j + 2);
						break;
					}
				}
			}

			// The reset is consumed here, so later recalculations keep the user's entries.
			resetUserRegimen = false;
			SimReg();
		}

		void ReProfile()
		{
			ApplyRegSettings();

			reg.User.CalcProf(mwp.Drug.Ttop, mwp.Drug.Tdal);
			reg.CalcProf(mwp.Drug.Ttop, mwp.Drug.Tdal);
			ProfRefRegimen();

			DisplayReg();
		}

		/// <summary>
		/// A separate regimen with the same targets but maintenance target VTave leaves reg
		/// untouched; the result is its duration, or 0 when the calculation fails.
		/// </summary>
		double CalcTinf()
		{
			ReadDoseSettings();

			Regimen R = new Regimen(model, input, myvar);

			R.Alive += Activity;

			R.VTmin = robj.Min.Value;
			R.VTmax = robj.Max.Value;
			R.VTave = robj.Ave.Value;
			R.FTint = robj.Tint.Value;

			R.LTarget = (ELTarget)robj.LTarget.Value;
			R.MTarget = EMTarget.VTave; //bypass MTargetDynE/MTargetDynC dose restriction

			R.pSS = mwp.Drug.pSS;

			ApplyRegSettings(R);

			return R.CalcReg() ? R.Tdur : 0;
		}

		void Activity() //Regimen Alive callback
		{
			ticks++;
			// One progress pulse per 50 callbacks: the 1st, 51st, 101st and so on.
			if (ticks % 50 == 1) pman.DoProgress(-1);
		}

		void ApplyRegSettings() //MTargetDynE etc.
		{
			ApplyRegSettings(reg);
			ApplyRegSettings(reg.User);

			if (reg.Practical != null)
			{
				ApplyRegSettings(reg.Practical[0]);
				ApplyRegSettings(reg.Practical[1]);
				ApplyRegSettings(reg.Practical[2]);
				ApplyRegSettings(reg.Practical[3]);
			}

			if (reg.User != null)
			{
				reg.User.AllowDifCI = true; //apply TintMax limit only for recalc
			}
		}	

		void ApplyRegSettings(Regimen reg)
		{
			if (reg == null) return;

			//user settings
			reg.TimeOut = mwp.Drug.TimeOut;
			reg.TintMax = mwp.Drug.TintMax;
			reg.Eps     = mwp.Drug.Eps;
				
			reg.Nmax    = mwp.Drug.Nmax;
			reg.Omax    = mwp.Drug.Omax;
			reg.ITmax   = mwp.Drug.ITmax;
				
			// Differential calculation is forced when the box is checked, robj.M isn't named
			// "C01.C", or its compartment has a non-zero PKMode; writing the result back keeps the
			// box checked, so forcing persists afterwards.
			reg.ForceDifferential = chxForced.Checked || robj.M.FullName != "C01.C" || 
				(robj.M.Object is TCompartment && ((robj.M.Object as TCompartment).PKMode.Value != 0)); //original PKMODE
			chxForced.Checked = reg.ForceDifferential;

			reg.ProfErr = ProfErr.Key(txtProfErr.Text);

			reg.Model.Bayes = model.Fitter.Settings.Bayes;
		}

		void CheckSettings()
		{
			// Single mode hides the maintenance target list and removes its validation; otherwise
			// the list is added only when missing, so repeated calls add no second one.
			if (chxSingle.Checked)
			{
				txtMTargetD.Style = wbPlugin.Styles["mwpOutputHidden"];
				if (txtMTargetD.HasValidation) txtMTargetD.Validation.Delete();
				return;
			}

			txtMTargetD.Style = wbPlugin.Styles["mwpInput"];
			if (!txtMTargetD.HasValidation) SpecialCells.AddListbox(txtMTargetD, DMTarget.VList);
		}
	}
}
