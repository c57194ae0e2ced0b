/*
 * Builds and maintains the simulation chart. Output columns are found by the name in the row at
 * offset -2; column 0 is time, and column k is drawn by series k-1, hence iConc - 1 and similar.
 * Observe marks variables on clone for output, Index maps the plotted items to columns, and
 * SetAxis, Special and ApplyColors apply the slot checkboxes and colour pickers to columns and
 * series. Track moves the marker to output row index and fills the value cells, with AUCC shown
 * relative to the reference event picked by SetRef. Chart and SyncTimeAxis add the cursor, marker
 * and time-label series and set the axis formats.
 */
using Sysatro.Dorvoza.MatLib;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.ModObj;
using Sysatro.Dorvoza.MwpLib;
using Sysatro.Dorvoza.OutSsg;
using Sysatro.Dorvoza.PluLib;
using Sysatro.Dorvoza.PolExp;
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Shapes;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Color = SpreadsheetGear.Color;

namespace Sysatro.Dorvoza.PlugIns
{
    /// <summary>
    /// MwPharm plug-in.
    /// </summary>
    public partial class MwPharm : PlugInGear
    {
        private void SetGmax()
        {
            // Converts the entered Gmax to standard units of C01.C and stores it on the drug. A
            // nonzero value rescales Y and recalculates; zero selects the History sheet.
            var value = MathExt.Convert<double>(txtSimGmax.Value);
            mwp.Drug.Gmax = TSymbol.StdUnitValue(model.Symbols[ "C01.C"], value);

            if (mwp.Drug.Gmax != 0)
            {
                SetScaleY();
                wsSimulation.WorkbookSet.Calculate ();
            }
            else
            {
                wsHistory.Select ();
            }
        }

        private void SetCI()
        {
            // Check if any CI variables
            if (SpecialCells.GetCheckBox(txtSimCI.Offset(0,-2)))
            {
                Simulate("Simulation.chtSim");
            }
        }

        private void SetAxis()
        {
            // The secondary axis is needed if the AUCC column is visible or if any visible user
            // slot resolves to a variable that GetSimAxis puts on axis 1.
            bool axisY2 = false;
            axisY2 = axisY2
                 ||
                 (!output.Offset(0, iAUCC).EntireColumn.Hidden
                  && iAUCC != -1);
            for (int jj = 0; jj < 14; jj++)
            {
                if (iUser[jj] != -1)
                {
                    TVariable var = GetSimVar(txtSimUserV01.Offset(jj, 0).Text);
                    if (var != null)
                    {
                        int jAxis = GetSimAxis (var);
                        bool visible = !output.Offset(0, iUser[jj]).EntireColumn.Hidden;
                        // The existing comment applies: only columns already visible can require
                        // the second axis.
                        axisY2 = axisY2 || (jAxis == 1 && visible); // Use of visible is necessary, because we cannot set the value beforehand
                    }
                }
            }
            // When shown, the secondary axis always scales automatically.
            chtSim.HasAxis[AxisType.Value, AxisGroup.Secondary] = axisY2;
            if (axisY2)
            {
                chtSim.Axes[AxisType.Value, AxisGroup.Secondary].MinimumScaleIsAuto = true;
                chtSim.Axes[AxisType.Value, AxisGroup.Secondary].MaximumScaleIsAuto = true;
            }
            // Any major gridlines shown are drawn dotted.
            if (axisX.HasMajorGridlines  )
            {
                axisX.MajorGridlines.Format.Line.DashStyle = LineDashStyle.SystemDot   ;
            }
            if (axisY.HasMajorGridlines  )
            {
                axisY.MajorGridlines.Format.Line.DashStyle = LineDashStyle.SystemDot;
            }

        }

        private void SetRef()
        {
            // Without events the reference stays 0 and AUCC keeps its earlier baseline.
            if (onEvents.Count == 0)
            {
                // no events for coupled variable
                txtSimN0.Value = 0;
                return;
            }

            if (txtSimN0.Value == null)
            {
                txtSimN0.Value = 1;
            }
            // The reference number is 1-based and clamped into the event list. Its Tnul is scaled
            // by factorX, and on a date axis (xMin > 0) also divided by 24 to get days. Example:
            // Tnul 36, factorX 1, xMin 45000 gives on = 1.5, so the dashed marker goes to 45001.5.
            int iN0 = (int) (double) txtSimN0.Value - 1;
            iN0 = Math.Min(onEvents.Count-1, Math.Max(0, iN0));
            double on = onEvents[iN0].Tnul / factorX; 
            if (xMin > 0) on /= 24;
            txtMarkerX0.Value = xMin + on;

            int refIndex = FindIndex(xMin + on);
            // The AUCC value at the reference time becomes the baseline that Track subtracts.
            AUCCref = iAUCC < 0 ? 0 : (double)output.Offset(refIndex, iAUCC).Value;
            Track(txtSimAUCC, index, iAUCC, AUCCref );

            wsSimulation.WorkbookSet.Calculate();

        }

        private void ChangeRef(int delta)
        {
            int n = (int) (double) txtSimN0.Value;
            // Clamps to 1 through the event count. Example: with 3 events and n = 3, +1 stays 3.
            // With no events the result is 0.
            n = Math.Min(onEvents.Count, Math.Max(1, n + delta));
            txtSimN0.Value = n;
            SetRef();
        }

        private void Track(bool reset=false)
        {
            if (reset) index = 0;

            // Reads time and concentration from marker row index. Time is measured from xMin and
            // turned into hours when the axis holds dates in days.
            double time = Track(txtMarkerX, index, iTime) - xMin;
            double conc = Track(txtMarkerY, index, iConc);

            if (xMin > 0) time *= 24; // from day to hours

            if (cursor.HasDataLabels)
            {
                // This label exists only when ShowCursorTimeLabel turned it on, and shows the
                // clock time of the marker.
                cursor.DataLabels[1].Text = mwp.Patient.HsdAddHours(time * factorX).ToString("HH:mm");
            }

            // Set cursors properly
            txtSimDate.Value = mwp.Patient.HsdAddHours(time * factorX);
            txtSimDate.Offset(0, 1).Value = txtSimDate.Value;

            txtSimSpan.Offset(0, 0).Value = time * factorX;
            txtSimSpan.Value = time * factorX;
            txtSimConc.Value = conc;

            // AUCC is shown minus the baseline chosen by SetRef.
            Track(txtSimAUCC, index, iAUCC, AUCCref);

            for (int jj = 0; jj < 14; jj++)
            {
                Track(txtSimUser01.Offset(jj, 0), index, iUser[jj]);
            }

        }

        private double Track(IRange range, int row, int col, double offset = 0)
        {
            // Copies output row, column into range minus offset and returns it. Column -1 clears
            // the cell. An empty output cell leaves range unchanged and returns 0.
            double retVal = 0;
            if (col >= 0)
            {
                if (output.Offset(row, col).Value != null)
                {
                    retVal = (double)output.Offset(row, col).Value - offset;

                    string name = range.Offset(0, -1).Text;
                    string baseName;
                    bool isLo;

                    // CI columns hold a distance from the base variable, turned here into a bound.
                    // Example: with offset 0, base 10 and CI value 2, "_lo" shows 8 and "_up"
                    // shows 12.
                    if (IsCIVar(name, out baseName, out isLo))
                    {
                        TSymbol sym = GetSimVar(baseName);
                        int baseCol = Index(sym.FullName);
                        double baseVal = (double)output.Offset(row, baseCol).Value - offset;

                        if (isLo)
                        {
                            retVal = baseVal - retVal;
                        }
                        else
                        {
                            retVal = baseVal + retVal;
                        }
                    }

                    range.Value = retVal;
                }
            }
            else
            {
                range.Value = null;
            }
            return retVal;
        }

        private TReference MicRefObj(object mic = null)
        {
            // Finds the reference object whose M matches that of the AUC integrator, else one on
            // C01.C, else the object named R01. A given MIC is stored on it.
            TReference retVal = null;

            var auc = model.FindObject<TIntegrator>("AUC", false);
            if (auc != null)
            {
                retVal = model.Objects.Values.FirstOrDefault(
                    obj => obj is TReference
                           && ((obj as TReference).M).FullName == auc.M.FullName) as TReference;
            }
            else
            {
                // If there is no AUC we just take whatever TReference we find, as long as it is a C01.
                retVal = model.Objects.Values.FirstOrDefault(
                    obj => obj is TReference
                           && ((obj as TReference).M).FullName == "C01.C") as TReference;
            }

            if (retVal == null)
            {
                retVal = model.FindObject<TReference>("R01", true);
            }

            if (mic != null)
            {
                retVal.Mic.UnitValue = MathExt.Convert<double>(mic, null, 1);
            }

            if (auc != null)
            {
                // The AUC integrator always takes the reference's MIC, so both agree.
                auc.Mic.UnitValue = retVal.Mic.UnitValue;
            }

            // The cells show the MIC in the reference's unit. Observe and Index use the returned
            // object's Mic name.
            txtSimMIC.Value = retVal.Mic.UnitValue;
            txtSimMIC.Offset(0, 1).Value = retVal.Mic.Unit.Name;
            return retVal;
        }

        private void PreSet(string name, bool hidden, Color color, IRange field)
        {
            // Clear existing controls if any
            SpecialCells.RemoveSpecialCell(field, field.Offset(0,-2));
            SpecialCells.RemoveSpecialCell(field, field.Offset(0,-3));
            field.Offset(0,-2).Value = null;
            field.Offset(0,-3).Value = null;

            if (name == null || model.Variables.ContainsKey(name))
            {
                SpecialCells.AddCheckBox(field.Offset(0,-2), !hidden, populated:true);
                SpecialCells.AddColorPicker(field.Offset(0,-3), color.ToArgb(), populated:true);
                // Slots still showing the select prompt get no tooltip.
                if (field.Offset(0,-1).Text != Msg("msgSelect"))
                {
                    AddTooltip(field.Offset(0,-1), new TSymbol{ Description="See status bar!" });
                }
            }
        }

        private void Observe()
        {

            //
            // We hide rather than delete, the rows corresponding
            // new vars. This allows us to remember previously used
            // color, axis properties, etc.
            //

            // C01.C
            clone.Variables["C01.C"].Color = Colors.Red.ToArgb();
            // Conc and MIC go on the left axis and AUCC on the right, while user slots get their
            // axis from GetSimAxis.
            Observe("C01.C",   0, txtSimConc              );
            Observe("AUC.AUCC",1, txtSimAUCC);
            Observe(MicRefObj().Mic.FullName, 0, txtSimMIC);

            for (int jj = 0; jj < 14; jj++)
            {
                // Note that if there is no variable the CI, POP and AXIS options must be removed
                string name = txtSimUserV01.Offset(jj, 0).Text;
                string baseName;
                // A CI or POP slot only gets the unit of its base variable. Observe is not called
                // for the slot itself.
                if (IsCIVar(name, out baseName) || IsPOPVar(name, out baseName))
                {
                    TSymbol var = GetSimVar(baseName);
                    txtSimUserV01.Offset(jj, 2).Value = var.Unit.Name;
                }
                else
                {
                    TVariable var = GetSimVar(name);
                    if (var == null)
                    {
                        // An unresolved slot is unticked. Observe with a null name then clears its
                        // unit cell.
                        SpecialCells.SetCheckBox(false, txtSimUser01.Offset(jj,-2));
                    }
                    Observe(var?.FullName, 
                        GetSimAxis(var), 
                        txtSimUser01.Offset(jj, 0));
                }
            }
        }

        private void Observe(string name, int axis, IRange field)
        {
            // Null becomes an empty name, which no variable has, so the unit cell is cleared.
            if (name == null) name = "";

            if (clone.Variables.ContainsKey(name))
            {
                // Marks the clone variable for output. Hiding, colour and axis follow the slot's
                // checkbox, picker and the given axis.
                clone.Variables[name].Observed = true;
                clone.Variables[name].NoPlot = !SpecialCells.GetCheckBox(field.Offset(0, -2));
                clone.Variables[name].Color = SpecialCells.GetColorPicker(field.Offset(0, -3));
                clone.Variables[name].Axis = axis;

                field.Offset(0, 1).Value = clone.Variables[name].Unit.Name;
            }
            else
            {
                field.Offset(0, 1).Value = null;
            }
        }

        private void Special(IRange range)
        {
            // Handles the checkbox and colour-picker cells. A checkbox cell has its slot name two
            // columns right, and a picker cell has it three columns right. Cells with neither name
            // do nothing.
            var txtVal = range.Offset(0, 2).Name == null ? "" : range.Offset(0, 2).Name.Name;
            var colVal = range.Offset(0, 3).Name == null ? "" : range.Offset(0, 3).Name.Name;

            if (txtVal != "")
            {
                bool v = SpecialCells.GetCheckBox(range);
                switch (txtVal)
                {
                    case "txtSimConc":
                        // Hiding the concentration column also hides its observations on the
                        // observations sheet.
                        output.Offset(0, iConc).EntireColumn.Hidden = !v;
                        ShowHideObs("C01.C", !v);
                        break;

                    case "txtSimAUCC":
                        output.Offset(0, iAUCC).EntireColumn.Hidden = !v;
                        break;

                    case "txtSimMIC":
                        output.Offset(0, iMIC).EntireColumn.Hidden = !v;
                        break;

                    case "txtSimUser01":
                    case "txtSimUser11":
                    case "txtSimUser02":
                    case "txtSimUser12":
                    case "txtSimUser03":
                    case "txtSimUser13":
                    case "txtSimUser04":
                    case "txtSimUser14":
                    case "txtSimUser05":
                    case "txtSimUser06":
                    case "txtSimUser07":
                    case "txtSimUser08":
                    case "txtSimUser09":
                    case "txtSimUser10":
                        // The slot number is the last two characters. Example: "txtSimUser11"
                        // gives jj 10, the eleventh row under txtSimUserV01.
                        int jj = int.Parse(txtVal.Substring(txtVal.Length - 2)) - 1;
                        if (txtSimUserV01.Offset(jj, 0).Text != "")
                        {
                            output.Offset(0, iUser[jj]).EntireColumn.Hidden = !v;
                        } else
                        {
                            // Ticking a slot with no variable is undone.
                            SpecialCells.SetCheckBox(false, range);
                        }
                        break; 
                }
                // Visibility changes can add or remove the secondary axis, so axis and colours are
                // recomputed.
                SetAxis();
                ApplyColors();
            }
            else if (colVal != "")
            {
                ApplyColors();
            }
        }

        private void ShowCursorTimeLabel(bool on)
        {
            // The label sits right of the cursor on opaque white. Point 0 shows no value, and
            // Track writes the clock time into point 1.
            cursor.HasDataLabels = on;
            if (on)
            {
                cursor.DataLabels.Position = DataLabelPosition.Right;
                cursor.DataLabels.Format.Fill.BackColor.RGB = Colors.White;
                cursor.DataLabels.Format.Fill.ForeColor.RGB = Colors.White;
                cursor.DataLabels.Format.Fill.Solid();
                cursor.DataLabels.Format.Fill.Transparency = 0;
                cursor.DataLabels[0].ShowValue = false;

                Track();
            }
        }

        private void CopyColor(string name, int iSeries, bool line = true, bool mark=false)
        {
            // The first series whose name starts with name supplies the line or marker colour and
            // the axis group.
            for (int jj = 0; jj < series.Count; jj++)
            {
                if (series[jj].Name.StartsWith(name))
                {
                    if (line)
                    {
                        series[iSeries].Format.Line.ForeColor.RGB = series[jj].Format.Line.ForeColor.RGB;
                    }

                    if (mark)
                    {
                        series[iSeries].MarkerForegroundColor = series[iSeries].MarkerBackgroundColor = series[jj].Format.Line.ForeColor.RGB;
                    }
                    series[iSeries].AxisGroup = series[jj].AxisGroup;
                    return;
                }
            }
        }

        private void UpdateCIColor(string name)
        {
            for (int jj = 0; jj < series.Count; jj++)
            {
                if (series[jj].Name.StartsWith(name))
                {
                    var c = series[jj].Format.Line.ForeColor.RGB;
                    // Error bars take the base series colour brightened by PlotSet.CIBrightness,
                    // at 60 % transparency.
                    c = SsgOutput.ChangeColorBrightness(c, model.PlotSet.CIBrightness);
                    if (series[jj].ErrorBars != null)
                    {
                        series[jj].ErrorBars.Format.Line.ForeColor.RGB = c;
                        series[jj].ErrorBars.Format.Line.Transparency = 0.6;
                    }
                    return;
                }
            }
        }


        private void ShowSD(string name, int iSeries)
        {
            var var = GetSimVar(name);

            // Builds array constants from the error SD of each observation. Example: SDs 0.5 and
            // 0.8 give "={0.5,0.8}". The bars point down only.
            string x = "={";
            string y = "={";
            foreach (var obs in var.Observations)
            {
                var obsValue = obs.UnitValue;
                var sdValue = var.ErrorSD(obsValue);

                x += sdValue.ToString()+",";
                y += sdValue.ToString()+",";
            }
            x = x.TrimEnd(',') + "}";
            y = y.TrimEnd(',') + "}";

            var eb = series[iSeries].ErrorBar(
                ErrorBarDirection.Y,
                ErrorBarInclude.Minus,
                ErrorBarType.Custom,
                y, 
                x); 
            eb.Format.Line.ForeColor.RGB = series[iSeries].MarkerForegroundColor;
        }

        private void ApplyColors()
        {
            if (axisX.MajorGridlines != null)
            {
                axisX.MajorGridlines.Format.Line.ForeColor.RGB = GetColor(txtSimDate);
            }

            // Series k-1 draws output column k, since column 0 is time.
            if (iConc != -1)
            {
                series[iConc - 1].Format.Line.ForeColor.RGB = GetColor(txtSimConc);
            }
            if (iMIC != -1)
            {
                series[iMIC - 1].Format.Line.ForeColor.RGB = GetColor(txtSimMIC);
            }
            if (iAUCC != -1)
            {
                series[iAUCC - 1].Format.Line.ForeColor.RGB = GetColor(txtSimAUCC);
            }

            for (int jj = 0; jj < 14; jj++)
            {
                string outputVal = txtSimUserV01.Offset(jj, 0).Text;
                // CI and POP slots are skipped here; they take their colours from the base series
                // below.
                if (!IsCIVar(outputVal) 
                    && !IsPOPVar(outputVal)
                    && iUser[jj] != -1)
                {
                    series[iUser[jj] - 1].Format.Line.ForeColor.RGB = GetColor(txtSimUser01.Offset(jj, 0));
                }
            }
            // Profile is always the last one
            if (series[series.Count-1].Name == "Profile")
            {
                series[series.Count-1].MarkerBackgroundColor = GetColor(txtSimProf);
                series[series.Count-1].MarkerForegroundColor = GetColor(txtSimProf);            
            }

            for (int jj = 0; jj < series.Count; jj++)
            {
                string name = series[jj].Name;
                string x = series[jj].XValues.ToString();
                // Observation series end in "]" and take X values from an "=Obs" formula. Example:
                // "C01.C [obs]" gives base "C01.C", whose colour fills the markers.
                if (name.EndsWith("]") && x.StartsWith("=Obs"))
                {
                    string basename = name.Split('[')[0].Trim();
                    CopyColor(basename, jj, line: false, mark: true);

                    if (SpecialCells.GetCheckBox(txtSimSD.Offset(0, -2)))
                    {
                        ShowSD(basename, jj);
                    }
                }
                else
                {
                    // A POP series copies its base line colour. Its column is hidden exactly when
                    // the base column is.
                    int pos = name.IndexOf("_pop (");
                    if (pos != -1)
                    {
                        CopyColor(name.Substring(0, pos), jj, line: true, mark: false);

                        //
                        // In rare cases it may happen that the _pop variable is Hidden
                        // while the corresponding output is visible, making the _pop series
                        // visible. To avoid this, we hide the _pop if the output is also hidden
                        //
                        int id = Index(name.Substring(0, pos));
                        int ipop = Index(name.Substring(0, pos) + "_pop");
                        output.Offset(0, ipop).EntireColumn.Hidden = output.Offset(0, id).EntireColumn.Hidden; 
                    }
                    else
                    {
                        pos = name.IndexOf("_lo (");
                        if (pos == -1) pos = name.IndexOf("_up (");
                        if (pos != -1)
                        {
                            UpdateCIColor(name.Substring(0, pos));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The colour picker sits three columns left of a slot cell.
        /// </summary>
        private Color GetColor(IRange range) { return ColorFromRGB(SpecialCells.GetColorPicker(range.Offset(0, -3))); }

        private void ShowHideObs(string name, bool state)
        {
            // The observations sheet holds four columns per variable that has non-excluded
            // observations, in dictionary order. Example: the third such variable (jValid 2) has
            // columns 8 to 10 hidden or shown.
            int jValid = 0;
            foreach (TVariable var in model.Variables.Values)
            {
                int n = var.Observations.Where(obs => !obs.Exclude).ToList().Count;
                if (n > 0)
                {
                    if (var.FullName == name)
                    {
                        wsObservations.Cells[0, 4 * jValid, 0, 4 * jValid + 2].EntireColumn.Hidden = state;
                    }
                    jValid++;
                }
            }
        }
        
        private Color ColorFromRGB(int rgb)
        {
            // Treats the stored int as ARGB and converts it to a SpreadsheetGear colour.
            return SpreadsheetGear.Drawing.Color.GetSpreadsheetGearColor(System.Drawing.Color.FromArgb(rgb));
        }

        private void Chart()
        {
            // Add and initialize cursors
            cursor = chtSim.SeriesCollection.Add();

            cursor.XValues = rngCursorX;
            cursor.Values = rngCursorY;
            cursor.Name = "Cursor";
            //Set line weight to 1 pix
            cursor.Format.Line.Weight = 1;
            cursor.Format.Line.ForeColor.RGB = Colors.Blue;

            cursor0 = chtSim.SeriesCollection.Add();

            cursor0.XValues = rngCursorX0;
            cursor0.Values = rngCursorY0;
            cursor0.Name = "Cursor0";
            //Set line weight to 1 pix
            cursor0.Format.Line.Weight = 1;
            cursor0.Format.Line.ForeColor.RGB = Colors.Blue;
            cursor0.Format.Line.DashStyle = LineDashStyle.SystemDash;

            marker = chtSim.SeriesCollection.Add();
            marker.XValues = txtMarkerX;
            marker.Values = txtMarkerY;
            marker.Name = "Marker";
            // Set cursor line to no display
            marker.Format.Line.Visible = false;
            marker.MarkerForegroundColor = Colors.Blue;
            marker.MarkerStyle = MarkerStyle.Circle;
            marker.MarkerSize = 20;

            xMin = axisX.MinimumScale;
            xMax = axisX.MaximumScale;

            // Set cursors depending on user selected page size
            if (PageSize.Key(txtSimPage.Text) == EPageSize.User)
            {
                pnum = userPageNum;               
                psize = userPageSize;

                // On a date axis (xMin > 0) the page size is multiplied by 24 and factorX is not
                // applied; otherwise the span is pages times size times factorX.
                if (xMin > 0)
                {
                    psize *= 24;
                    txtSimSpan.Value = pnum * psize;
                }
                else
                {
                    txtSimSpan.Value = pnum * psize * factorX;
                }
                SetSpan();
            }

            axisX.HasMajorGridlines = model.PlotSet.Xgrid;
            axisY.HasMajorGridlines = model.PlotSet.Ygrid;

            //
            // Set the axis min and max...
            //

            SetScaleY();

            // Only apply format if full date
            if (EScaleX.date == ScaleX.Key(txtSimScaleX.Text))
            {
                // Ticks show month first when the culture's short date pattern starts with m,
                // otherwise day first.
                if (cult.DateTimeFormat.ShortDatePattern.ToLower().StartsWith("m"))
                {
                    axisX.TickLabels.NumberFormat = "mm/dd";
                }
                else
                {
                    axisX.TickLabels.NumberFormat = "dd/mm";
                }
            } else
            {
                axisX.TickLabels.NumberFormat = "General";
            }
        }

        private void SyncTimeAxis()
        {
            // Reset plot area
            ISeries time = GetSeries("TimeLabels");
            // Removes any earlier time-label series before possibly adding a new one.
            if (time != null) time.Delete();

            if (EScaleX.date == ScaleX.Key(txtSimScaleX.Text))
            {
                // Will date and times
                chtSim.PlotArea.Top = PlotAreaTop + 10;
                chtSim.PlotArea.Height = PlotAreaHeight - 10;

                axisX.MajorUnitIsAuto = PageSize.Key(txtSimPage.Text) == EPageSize.Full;               

                // Major units are days. Week1 gives 1 day, Day4 16 h, Day2 8 h, Day1 4 h, and
                // Hour12 and Hour8 2 h; Full is left automatic.
                switch (PageSize.Key(txtSimPage.Text))
                {
                    case EPageSize.Week1:
                        axisX.MajorUnit = 1.0;
                        break;
                    case EPageSize.Day4:
                        axisX.MajorUnit = 2 / 3.0;
                        break;
                    case EPageSize.Day2:
                        axisX.MajorUnit = 1 / 3.0;
                        break;
                    case EPageSize.Day1:
                        axisX.MajorUnit = 1 / 6.0;
                        break;
                    case EPageSize.Hour12:
                        axisX.MajorUnit = 1 / 12.0;
                        break;
                    case EPageSize.Hour8:
                        axisX.MajorUnit = 1 / 12.0;
                        break;
                    case EPageSize.Full:
                        break;
                }


                time = chtSim.SeriesCollection.Add();

                time.Name = "TimeLabels";
                // Set line to no display
                time.Format.Line.Visible = false;
                time.MarkerForegroundColor = Colors.Black;
                time.MarkerStyle = MarkerStyle.Circle;
                time.MarkerSize = 6;
                time.HasDataLabels = true;
                time.DataLabels.Position = DataLabelPosition.Below;

                UpdateTimeLabels(time);

            } else
            {
                //Reset plot area
                chtSim.PlotArea.Top = PlotAreaTop;
                chtSim.PlotArea.Height = PlotAreaHeight;

                axisX.MajorUnitIsAuto = true;
            }

            // The cursor label follows the date slot's checkbox.
            ShowCursorTimeLabel(SpecialCells.GetCheckBox(txtSimDate.Offset(0,-2)));
        }

        private void UpdateTimeLabels(ISeries time)
        {
            // Only if scale is valid
            if (axisX.MinimumScale < 0 || axisX.MaximumScale < 0) return;

            // Populate time series, y-values
            double yVal = axisY.MaximumScale;
            double unitX = axisX.MajorUnit;

            // To make sure there is one label on, or just before start, and one on or 
            // just after end of simulation, we round accordingly
            int minX = (int)Math.Floor(axisX.MinimumScale / unitX);
            int maxX = (int)Math.Ceiling(axisX.MaximumScale / unitX);

            if (minX > 0) minX--;
            maxX++;

            List<double> xValues = new List<double>();
            for (int jj = minX; jj <= maxX; jj++)
            {
                xValues.Add(jj * unitX);
            }

            string xVals = "={";
            string yVals = "={";
            foreach (var value in xValues)
            {
                if (!xVals.EndsWith("{"))
                {
                    xVals += ","; yVals += ",";
                }
                xVals += value.ToString();
                yVals += yVal.ToString();
            }
            xVals += "}";
            yVals += "}";

            time.XValues = xVals;
            time.Values = yVals;

            //Update labels with hour/clock time
            for (int jj = 0; jj < xValues.Count; jj++)
            {
                // Each label shows the clock time of its offset from xMin in hours, passed through
                // mwp.Patient.HsdAddHours.
                double x = (xValues[jj] - xMin) * 24; // factor is in days, clock times in hours
                time.DataLabels[jj].Text = mwp.Patient.HsdAddHours(x).ToString("HH:mm");
            }
        }
        private void Index()
        {
            //
            // Indexes the columns to plot
            //
            indexMax = Count();
            iConc = Index("C01.C");
            iAUCC = Index("AUC.AUCC");
            iMIC = Index(MicRefObj().Mic.FullName);
            for (int jj = 0; jj < 14; jj++)
            {
                string outputVal = txtSimUserV01.Offset(jj, 0).Text;
                string baseName;
                bool lo;
                if (IsCIVar(outputVal, out baseName, out lo))
                {
                    string ciName = GetSimVar(baseName).FullName + (lo ? "_lo" : "_up");
                    iUser[jj] = Index(ciName);
                }
                else
                {
                    string popName;
                    if (IsPOPVar(outputVal, out popName))
                    {
                        string pop = GetSimVar(popName).FullName + "_pop";
                        iUser[jj] = Index(pop);
                    }
                    else
                    {
                        var varObj = GetSimVar(outputVal);
                        iUser[jj] = varObj != null ? Index(varObj.FullName) : -1;
                    }
                }
            }
        }

        private int FreeIndex()
        {
            // The first column with an empty name row is free.
            int iSeries = 0;
            while (output.Offset(-2, iSeries).Text != "") iSeries++;
            return iSeries;
        }
        private int Index(string name)
        {
            // Only columns 0 through series.Count-1 are searched. An empty name or no match gives
            // -1.
            if (string.IsNullOrEmpty(name)) return -1;
            for (int jj = 0; jj < series.Count; jj++)
            {
                if (output.Offset(-2, jj).Text == name)
                {
                    return jj;
                }
            }
            return -1;
        }
        private int Count()
        {
            //
            // Get number of points of simulation output in plot area
            //

            for (int jj = 0; jj < series.Count; jj++)
            {
                int count = series[jj].Points.Count - 1;
                if (count > 0)
                {
                    return count;
                }
            }
            return 0;
        }

        private ISeries GetSeries(string name)
        {
            for (int jj = 0; jj < series.Count; jj++)
            {
                // The first series whose name starts with name is returned, so prefixes match too.
                if (series[jj].Name.StartsWith(name))
                {
                    return series[jj];
                }
            }
            return null;
        }
        private int FindIndex(double time)
        {
            // Returns the row just before the first time greater than time. Example: times 0, 1, 2
            // and time 1.5 give row 1. A first row already greater gives -1, and no greater time
            // gives 0.
            int index = 0;
            while (index < indexMax)
            {
                if ((double)output.Offset(index, 0).Value > time)
                {
                    return index - 1;
                }
                index++;
            }
            return 0;
        }

        private void ValidateInputs()
        {
            var absorptions = model.Objects.Values.Where<TObject>(obj => obj is TAbsorption);

            //warning message if no absorption value
            foreach (TAbsorption absorption in absorptions)
            {
                // Each absorption with events gets at most one status warning: msgWarningAbs for a
                // zero k, otherwise msgWarningBio for a zero F.
                if (absorption.Events.Count > 0)
                {
                    if (absorption.k.Value == 0)
                    {
                        pman.DoStatus(string.Format(Msg("msgWarningAbs"), absorption.k.FullName));
                    }
                    else if (absorption.F.Value == 0)
                    {
                        pman.DoStatus(string.Format(Msg("msgWarningBio"), absorption.F.FullName));
                    }
                }
            }

        }

        private void AddProfileObs()
        {
            // Adds the C01.C profile from the drug's Tdal and Ttop to clone only when the profile
            // box is ticked.
            if (SpecialCells.GetCheckBox(txtSimProf.Offset(0, -2)))
            {
                clone.AddProfile(mwp.Drug.Tdal, mwp.Drug.Ttop, "C01.C");
            }
        }

        private void ShowProfileObs()
        {
            double[] t = null;
            double[] y = null;
            // Draws the profile fetched from clone as a diamond-marker series without a line.
            // ApplyColors expects it to be the last series.
            if (clone.GetProfile(ref t, ref y, true))
            {
                // The profile is always added last, so it must be the last
                // series
                ISeries series1 = series.Add();
                
                series1.Name = "Profile";
                series1.Format.Line.Visible = false;
                series1.MarkerSize = 3;
                series1.MarkerStyle = MarkerStyle.Diamond;
                series1.MarkerForegroundColor = GetColor(txtSimProf);
                series1.MarkerBackgroundColor = GetColor(txtSimProf);                
                
                // Outside the date scale X values are divided by factorX. On the date scale they
                // become OLE dates from mwp.Patient.Hsd plus the hours.
                if (EScaleX.date != ScaleX.Key(txtSimScaleX.Text))
                {
                    series1.XValues = "={" + string.Join(",", t.Select(t1 => t1 / factorX)) + "}";
                }
                else
                {
                    series1.XValues = "={" + string.Join(",", t.Select(t1 => mwp.Patient.Hsd.AddHours(t1).ToOADate())) + "}";
                }
                series1.Values = "={" + string.Join(",", y) + "}";
            }
        }
    }
}
