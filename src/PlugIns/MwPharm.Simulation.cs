/*
 * Drives the Simulation sheet. SimulationUpdate collects administration and termination events,
 * resets the marker, reference and checkboxes, applies stored or default view settings, then
 * simulates and repaints the chart. SimulationChange and SimulationAction route cell edits and
 * button clicks to their handlers, and every cell edit is followed by a new simulation and colour
 * pass. Slot text is resolved to a model variable by alias or full name. Names ending in
 * "_lo"/"_up" or "_pop" stand for confidence-interval bounds or population series of a base
 * variable. ReadViewSettings and WriteViewSettings move slot variable, visibility and colour
 * between the sheet and mwp.Drug.View, and PreSet decides which of the two applies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Advanced.Cells;
using SpreadsheetGear.Windows.Forms;

using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;

using Sysatro.Dorvoza.TheLib;
using Sysatro.Dorvoza.NumLib;
using Sysatro.Dorvoza.MatLib;
using Sysatro.Dorvoza.FileLib;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.PluLib;
using Sysatro.Dorvoza.MwpLib;
using Sysatro.Dorvoza.PatLib;
using Sysatro.Dorvoza.ModObj;
using Sysatro.Dorvoza.XmlLib;
using Sysatro.Dorvoza.PolExp;
using Sysatro.Dorvoza.DosLib;
using Sysatro.Dorvoza.ModFit;
using Sysatro.Dorvoza.ModWrk;
using Sysatro.Dorvoza.ModSim;

namespace Sysatro.Dorvoza.PlugIns
{
  public partial class MwPharm: PlugInGear
  {
    //----------  SimulationUpdate  ----------
    bool SimulationUpdate()
    {
      // Refreshes the sheet before any of its cells are filled below.
      UpdateWindow(wsSimulation);

      wsSimulation.Range["DrugHeader"].Value = txtPatCase.Value;
      wsSimulation.Range["PatHeader"].Value = txtPatHeader.Value;

      // Save ON/OFF events
      model.ExpandEvents();
      // onEvents keeps only Adm and Termination events after expansion. SetRef and ChangeRef index
      // this list with the 1-based reference number held in txtSimN0.
      onEvents = model.Events.Where(evt => evt.Type == EventType.Adm || evt.Type == EventType.Termination).ToList();

      // Clear checkboxes
      SpecialCells.SetCheckBox(false, txtSimCI.Offset(0, -2));
      SpecialCells.SetCheckBox(false, txtSimPOP.Offset(0, -2));

      // Marker & reference
      txtMarkerX.Value = 0;
      txtMarkerX0.Value = 0;
      // The reference number starts at the first event, or at 0 when there are none; SetRef then
      // keeps it at 0.
      txtSimN0.Value = onEvents.Count != 0 ? 1 : 0;
      txtSimN0.Select();
      // Gmax is stored in standard units and shown in the user unit of C01.C. A Gmax of 0 leaves
      // the cell empty.
      txtSimGmax.Value = (mwp.Drug.Gmax != 0) ? model.Symbols["C01.C"].UsrUnitValue(mwp.Drug.Gmax) : (double?)null;
      // Page number and marker row go back to the start of the simulation.
      pnum = 0;
      index = 0;
      Annotate(true);

      // PreSet runs before Simulate so the slot checkboxes and colour pickers exist when the chart
      // is built. SyncTimeAxis and ApplyColors then read the chart that Simulate produced.
      PreSet();
      WriteTauc();
      Simulate("Simulation.chtSim");
      SyncTimeAxis();
      ApplyColors();

      return true;
    }

    //----------  SimulationChange  ----------
    void SimulationChange(IRange range)
    {
      // The active cell is saved here and restored after re-simulation through Select(cell).
      IRange cell = view.ActiveCell;

      switch (range.LocalName())
      {
        case "txtSimSpan": SetSpan(); break; // span
        case "txtSimPage": SetPage(); break; // page
        case "txtSimScaleX": SetScaleX(); break; // scaleX
        case "txtSimScaleY": SetScaleY(); break; // scaleY
        case "txtSimN0": SetRef(); break; // reference pat #
        case "txtSimGmax": SetGmax(); break; // reference Gmax
        case "txtSimCI": SetCI(); break; // show CI

        case "txtSimMIC": MicRefObj(txtSimMIC.Value); break; // MIC dose ref.
        case "txtSimUserV01":
        case "txtSimUserV11":
        case "txtSimUserV02":
        case "txtSimUserV12":
        case "txtSimUserV03":
        case "txtSimUserV13":
        case "txtSimUserV04":
        case "txtSimUserV14":
        case "txtSimUserV05":
        case "txtSimUserV06":
        case "txtSimUserV07":
        case "txtSimUserV08":
        case "txtSimUserV09":
        case "txtSimUserV10":
          // All user-variable name slots get the tooltip toggle and then validation before the
          // common re-simulation below.
          ToggleSlotComment(range, "See status bar!");
          ValidateSlot(range);
          break;

        // A Tauc edit has no handler of its own; it only goes through the common re-simulation
        // below.
        case "txtSimTauc": break;

        // Any other cell, including the checkbox and colour-picker cells beside the slots, is
        // handled by Special.
        default: Special(range); break;
      }

      // Every edit re-simulates, whichever branch ran above.
      Simulate("Simulation.chtSim");

      ApplyColors();
      Select(cell);

      SyncTimeAxis();
      // View settings are read back only after the chart is updated, so the drug's view matches
      // what is shown.
      ReadViewSettings();

      // If the special cell was a checkbox, recalculate the workbook
      if (SpecialCells.IsCheckBox(range))
      {
        // The extra workbook recalculation happens only when the changed cell is a checkbox.
        wsSimulation.WorkbookSet.Calculate();
      }
    }

    //----------  SimulationAction  ----------
    void SimulationAction(IShape shape, ShapeActionEventArgs e)
    {
      switch (shape.Name)
      {
        case "butSimRP": ChangePage(+1); break;
        case "butSimLP": ChangePage(-1); break;
        case "butSimZoom": UserZoom(true); break;
        case "butSimR1": ChangeIndex(+1); break;
        // The single-arrow buttons move the marker by one output row; the double-arrow buttons
        // move it by 100 rows.
        case "butSimR2": ChangeIndex(100); break;
        case "butSimL1": ChangeIndex(-1); break;
        case "butSimL2": ChangeIndex(-100); break;
        case "butSimR0": ChangeRef(+1); break;
        case "butSimL0": ChangeRef(-1); break;
        case "butSimPrint": PrintScreen(false, true); break;
        case "butSimReport": PrintReport(false, false); break;
        case "butSimEdit": ShowExplorer(); break;
        case "butSimSave": SaveCurve(); break;
        case "butSimLoad": LoadCurve(); break;
        case "butSimText": Annotate(false); break;
      }
    }

    //----------  ListSimVars  ----------
    List<string> ListSimVars()
    {
      // List of model non-imported variables

      List<TVariable> simvars = model.Variables.Values.Where(v => !(v.Object is TSystem)).ToList();

      // Sort all variables
      List<string> allvars = simvars.OrderBy(v => v.FullName).Select(v => v.FullName).ToList();

      // List of user aliases
      List<string> allalvars = simvars.Where(v => v.Alias != "").OrderBy(v => v.Alias).Select(v => v.Alias).ToList();

      // Builds the list shown in slot drop-downs. It holds aliases sorted, then all full names
      // sorted, so a variable with an alias appears twice; variables of TSystem objects are left
      // out. A blank entry goes first, and CI and POP names follow when their checkboxes are
      // ticked.
      allalvars.AddRange(allvars); // to show aliases first

      // confidence intervals if enabled
      if (wsSimulation.Range["chkSimCI"].GetCheckBox())
      {
        List<string> civars = new List<string>();

        // A CI name is offered only for variables that already have an output column (Index >= 0).
        foreach (TVariable v in ListCIVars(clone)) // all values for all monitored variables, virtual & user, sim & parametric model
        {
          if (Index(v.FullName) >= 0) // only for simulated variables
          {
            civars.Add(v.Alias + "_lo"); // deliberately no tag '@', as these are internal-use only
            civars.Add(v.Alias + "_up");
          }
        }
        allalvars.AddRange(civars);
      }

      // population statistics if enabled
      if (wsSimulation.Range["chkSimPOP"].GetCheckBox())
      {
        List<string> popvars = new List<string>();

        foreach (TVariable v in ListPOPVars(clone)) // all popsim variables
        {
          int ix = Index(v.FullName);

          // The output row at offset -2 holds column names, so Index finds the variable's column.
          // That column must also not be hidden.
          if (ix >= 0 && !output.Range[-2, ix].EntireColumn.Hidden) // only for simulated columns that are not hidden
          {
            popvars.Add(v.Alias + "_pop");
          }
        }
        allalvars.AddRange(popvars);
      }

      // The blank first entry lets the user clear a slot.
      allalvars.Insert(0, ""); // blank
      return allalvars;
    }

    //----------  ListCIVars  ----------
    List<TVariable> ListCIVars(TModel mod)
    {
      // A CI variable must be observed, its object must not be marked NoCI, it must not be a
      // TIntVariable, and it must have an alias.
      return mod.Variables.Values.Where(v => v.Observed && !v.Object.NoCI && !(v is TIntVariable) && v.Alias != "").OrderBy(v => v.FullName).ToList();
    }

    //----------  IsCIVar  ----------
    bool IsCIVar(string name)
    {
      // Any name with either suffix counts as a CI name; the base part is not checked here.
      return name.EndsWith("_lo") || name.EndsWith("_up");
    }

    bool IsCIVar(string name, out string bname)
    {
      bname = null;

      if (IsCIVar(name))
      {
        // Both suffixes are three characters long, so one strip covers both. Example: "Cp_up"
        // gives "Cp".
        bname = name.Substring(0, name.Length - "_lo".Length);
        return true;
      }
      return false;
    }

    bool IsCIVar(string name, out string bname, out bool lo)
    {
      // lo is false both for "_up" and for names with no CI suffix. The return value tells which
      // case it is.
      lo = name.EndsWith("_lo");
      return IsCIVar(name, out bname);
    }

    //----------  ListPOPVars  ----------
    List<TVariable> ListPOPVars(TModel mod)
    {
      // A POP variable must be observed and have at least one observation, must not be a
      // TIntVariable, and must have an alias.
      return mod.Variables.Values.Where(v => v.Observed && v.Observations.Count > 0 && !(v is TIntVariable) && v.Alias != "").OrderBy(v => v.FullName).ToList();
    }

    //----------  IsPOPVar  ----------
    bool IsPOPVar(string name)
    {
      return name.EndsWith("_pop");
    }

    bool IsPOPVar(string name, out string bname)
    {
      bname = null;

      if (IsPOPVar(name))
      {
        // Example: "Cp_pop" gives base name "Cp".
        bname = name.Substring(0, name.Length - "_pop".Length);
        return true;
      }
      return false;
    }

    //----------  CopyCurve  ----------
    object[,] CopyCurve(string name, bool sim = true)
    {
      // Returns the named output column from its name row (offset -2) through the last data row.
      // That is two header rows plus as many points as the first chart series that has points.
      int ix = Index(name);
      IChart cht = sim ? wsSimulation.Shapes["chtSim"].Chart : wsFitting.Shapes["chtFit"].Chart;

      // Get first non-empty series #points
      int len = 0;

      for (int i = 0; i < cht.SeriesCollection.Count; i++)
      {
        len = cht.SeriesCollection[i].Points.Count;
        if (len > 0)
        {
          break;
        }
      }

      // When no series has points, len stays 0 and only the two header rows are returned.
      return (object[,])output.Range[-2, ix, len - 1, ix].Value;
    }

    //----------  PasteCurve  ----------
    int PasteCurve(object[,] data, string postfix, bool sim = true)
    {
      // A missing copy yields -1 and changes nothing.
      if (data == null)
      {
        return -1;
      }

      IChart cht = sim ? wsSimulation.Shapes["chtSim"].Chart : wsFitting.Shapes["chtFit"].Chart;
      // data is one column holding two header rows plus the points. Example: 102 elements give len
      // 100, so it fills rows -2 to 99.
      int len = data.Length - 2;

      // Copy series
      int ix = FreeIndex();
      output.Range[-2, ix, len - 1, ix].Value = data;
      // The original name is taken before the postfix is appended, so the original series can be
      // found for its colour.
      string name = output.Range[-2, ix].Text;
      // The postfix keeps the copy's column name distinct from the original, which lets Index tell
      // them apart.
      output.Range[-2, ix].Value = output.Range[-2, ix].Value + postfix;
      output.Range[-2, ix].EntireColumn.Hidden = false;

      ISeries ser = cht.SeriesCollection.Add();
      // Series names follow "name (unit)". This is the form that the StartsWith searches in this
      // class expect.
      ser.Name = output.Range[-2, ix].Text + " (" + output.Range[-1, ix].Text + ")";
      ser.Values = output.Range[0, ix, len - 1, ix];
      // Column 0 of output is time, shared as the X values of every series.
      ser.XValues = output.Range[0, 0, len - 1, 0];
      ser.Format.Line.DashStyle = LineDashStyle.SystemDot;
      ser.Format.Line.Weight = 1.5;

      // Find original's color
      for (int i = 0; i < cht.SeriesCollection.Count; i++)
      {
        // The new series sits last in the collection, so an existing original with a matching
        // prefix is found before the copy itself.
        if (cht.SeriesCollection[i].Name.StartsWith(name))
        {
          ser.Format.Line.ForeColor.RGB = cht.SeriesCollection[i].Format.Line.ForeColor.RGB;
          break;
        }
      }

      return ix;
    }

    //----------  GetSimVar  ----------
    TVariable GetSimVar(string vname)
    {
      // Resolves slot text to a model variable. Text containing a dot is tried as a full name
      // first and then as an alias; other text is tried the other way round. Empty or null text
      // gives null, and the first match in dictionary order wins.
      TVariable v = null;

      if (!String.IsNullOrEmpty(vname))
      {
        // Match object
        if (vname.Contains(".")) // is probably a full name
        {
          v = model.Variables.Values.Where(f => f.FullName == vname).FirstOrDefault();

          if (v == null)
          {
            v = model.Variables.Values.Where(f => f.Alias == vname).FirstOrDefault(); // try alias
          }
        }
        else
        {
          v = model.Variables.Values.Where(f => f.Alias == vname).FirstOrDefault();

          if (v == null)
          {
            v = model.Variables.Values.Where(f => f.FullName == vname).FirstOrDefault(); // try full name
          }
        }
      }
      return v;
    }

    //----------  GetSimAxis  ----------
    int GetSimAxis(TVariable vsim)
    {
      // Returns 0 for the primary (left) axis and 1 for the secondary axis; a null variable goes
      // on the left. The left axis gets concentration-like values: C/Cu of compartments, Cwb/Crb
      // of blood, AVE/AVEC of an integrator whose M is a compartment, reference levels on
      // compartments, on blood or on a sum of two compartments, and SUM of two compartments.
      // Everything else goes right; for example AUCC of an integrator falls through to 1.
      bool Match(string text, string[] array)
      {
        return array.Contains(text);
      }

      if (vsim == null)
      {
        return 0;
      }

      // If explicitly says so
      if (vsim.Axis == 1)
      {
        return 1;
      }

      // Obviously of left axis
      if (vsim.Object is TCompartment && Match(vsim.Name, new string[] { "C", "Cu" }))
      {
        return 0;
      }
      if (vsim.Object is TBlood && Match(vsim.Name, new string[] { "Cwb", "Crb" }))
      {
        return 0;
      }
      // Only averages whose M refers to a compartment count as concentrations here.
      if (vsim.Object is TIntegrator && Match(vsim.Name, new string[] { "AVE", "AVEC" }) && ((vsim.Object as TIntegrator).M).Object is TCompartment)
      {
        return 0;
      }
      if (vsim.Object is TReference && Match(vsim.Name, new string[] { "Min", "Max", "Ave", "Tox", "Mic" }))
      {
        TReference rf = vsim.Object as TReference;

        if (rf.M.Object is TCompartment)
        {
          return 0;
        }
        if (rf.M.Object is TBlood)
        {
          return 0;
        }
        if (rf.M.Object is TAddition)
        {
          TAddition ad = (rf.M.Object as TAddition);

          if (ad.M.Object is TCompartment && ad.M2.Object is TCompartment)
          {
            return 0;
          }
        }
      }
      if (vsim.Object is TAddition && Match(vsim.Name, new string[] { "SUM" }))
      {
        TAddition ad = (vsim.Object as TAddition);

        if (ad.M.Object is TCompartment && ad.M2.Object is TCompartment)
        {
          return 0;
        }
      }

      // Column range
      return 1;
    }

    //----------  ReadViewSettings  ----------
    void ReadViewSettings()
    {
      // Saves the sheet into mwp.Drug. It stores the X/Y scale keys, then clears View and rebuilds
      // it as the seven fixed slots followed by User01 to User14.
      string[] fixedv = { "Conc", "AUCC", "MIC", "Prof", "CI", "SD", "Date" };

      if (mwp.Drug != null)
      {
        // Scales
        mwp.Drug.ScaleX = ScaleX.Key(txtSimScaleX.Text).ToString();
        mwp.Drug.ScaleY = ScaleY.Key(txtSimScaleY.Text).ToString();

        // Fixed slots
        mwp.Drug.View.Clear();

        foreach (string slot in fixedv)
        {
          // In each slot row the checkbox is two columns left of the slot cell and the colour
          // picker three columns left.
          int check = wsSim.Range["txtSim" + slot].Offset(0, -2).GetCheckBox() ? 1 : 0;
          int color = wsSim.Range["txtSim" + slot].Offset(0, -3).GetColorPicker();

          mwp.Drug.View.Add(new PlotSlot() { Slot = slot, Vname = slot, Visible = check, Color = color });
        }

        // User-defined slots
        for (int i = 0; i < 14; i++)
        {
          // The variable name for user row i sits one column left of txtSimUser01, offset by i
          // rows.
          string name = wsSim.Range["txtSimUser01"].Offset(i, -1).Text;

          int check;
          int color;

          // A name that does not resolve is stored hidden with colour 0. A CI or POP name is still
          // kept when its base variable resolves; anything else is blanked.
          if (GetSimVar(name) == null)
          {
            check = 0;
            color = 0;

            // Allow for CI/POP variables in a slot
            if (IsCIVar(name, out string bname) || IsPOPVar(name, out bname))
            {
              if (GetSimVar(bname) == null) // variable on slot may make CI/POP on or off
              {
                name = "";
              }
            }
            else
            {
              name = "";
            }
          }
          else
          {
            check = wsSim.Range["txtSimUser01"].Offset(i, -2).GetCheckBox() ? 1 : 0;
            color = wsSim.Range["txtSimUser01"].Offset(i, -3).GetColorPicker();
          }

          // Slot names are zero-padded, so row 0 becomes "User01" and row 13 "User14".
          mwp.Drug.View.Add(new PlotSlot() { Slot = "User" + (i + 1).ToString("00"), Vname = name, Visible = check, Color = color });
        }
      }
    }

    //----------  WriteViewSettings  ----------
    void WriteViewSettings()
    {
      // Puts mwp.Drug's stored scales and slots back onto the sheet, recreating each slot's
      // checkbox and colour picker.
      if (mwp.Drug != null)
      {
        // Scales
        txtSimScaleX.Value = ScaleX.Value(mwp.Drug.ScaleX).ToString();
        txtSimScaleY.Value = ScaleY.Value(mwp.Drug.ScaleY).ToString();

        // Slots
        foreach (PlotSlot vi in mwp.Drug.View)
        {
          if (vi.Slot == "Time")
          {
            continue; // just to avoid duplicates
          }

          string refr = "txtSim" + vi.Slot;
          string name = vi.Vname;

          var tvar = wsSimulation.Range[refr];
          var tspe = wsSimulation.Range[refr].Offset(0, -1);
          var tchk = wsSimulation.Range[refr].Offset(0, -2);
          var tclr = wsSimulation.Range[refr].Offset(0, -3);

          if (IsCIVar(name, out string bname) || IsPOPVar(name, out bname))
          {
            // A CI or POP slot is shown only if its base variable resolves and the matching
            // chkSimCI or chkSimPOP box is ticked; otherwise it shows the select prompt.
            if (GetSimVar(bname) == null || !wsSimulation.Range[IsCIVar(name) ? "chkSimCI" : "chkSimPOP"].GetCheckBox()) // CI/POP available
            {
              name = Msg("msgSelect");
            }
            else
            {
              // A shown CI or POP slot keeps only its name and loses its checkbox and colour
              // picker. Its colour comes from the base series in ApplyColors.
              tspe.Value = name;
              SpecialCells.RemoveSpecialCell(tclr.Offset(0, -1), tchk);
              SpecialCells.RemoveSpecialCell(tclr.Offset(0, -1), tclr);
              continue;
            }
          }
          else if (GetSimVar(name) == null)
          {
            name = Msg("msgSelect");
          }

          // Now name is clear, execute
          SpecialCells.SetCheckBox(true, tchk);

          // Only user slots have an editable name cell; the fixed slot labels are left alone.
          if (vi.Slot.StartsWith("User"))
          {
            tspe.Value = name;
          }
          // Passing a null name makes PreSet always recreate the controls. Visible 0 leaves the
          // checkbox unticked.
          PreSet(null, vi.Visible == 0, ColorFromRGB(vi.Color), tvar);

          // These fixed slots keep their checkbox but have no colour picker.
          if (vi.Slot == "CI" || vi.Slot == "POP" || vi.Slot == "SD" || vi.Slot == "Date")
          {
            SpecialCells.RemoveSpecialCell(tclr.Offset(0, -1), tclr);
          }
        }
      }
    }

    //----------  WriteTauc  ----------
    void WriteTauc()
    {
      // With an AUC integrator, Tauc is shown in its own unit with the input style. Without one,
      // the cells are cleared and get the output style.
      TIntegrator itg = model.FindObject<TIntegrator>("AUC", true);

      if (itg != null)
      {
        txtSimTauc.Value = itg.Tauc.UnitValue;
        txtSimTauc.Offset(0, 1).Value = itg.Tauc.Unit.Name;
        txtSimTauc.Style = wbPlugin.Styles["mwpInput"];
      }
      else
      {
        txtSimTauc.Value = null;
        txtSimTauc.Offset(0, 1).Value = null;
        txtSimTauc.Style = wbPlugin.Styles["mwpOutput"];
      }
    }

    void ReadTauc()
    {
      TIntegrator itg = model.FindObject<TIntegrator>("AUC", true);

      if (itg != null)
      {
        // Writes the cell back to the same integrator that WriteTauc displayed.
        itg.Tauc.UnitValue = txtSimTauc.Value.Convert(null, 24.0);
      }
    }

    //----------  PreSet  ----------
    void PreSet()
    {
      // There are three cases. If default view settings apply, the sheet is saved into the drug,
      // optionally after the classic layout is set. If the drug has no stored view, the current
      // sheet is saved into it. Otherwise the drug's stored view is written onto the sheet.
      if (DefaultViewSettings())
      {
        if (@set.ClassicView)
        {
          OldViewSettings();
        }
        ReadViewSettings();
      }
      else if (mwp.Drug.View.Count == 0)
      {
        // Upgrade current setting
        ReadViewSettings();
      }
      else
      {
        // Apply user settings
        WriteViewSettings();
      }
    }
  }
}
