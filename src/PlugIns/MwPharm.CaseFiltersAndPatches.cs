using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

using SpreadsheetGear;
using SpreadsheetGear.Drawing;

using Sysatro.Dorvoza.ImpXls;
using Sysatro.Dorvoza.DatLib;
using Sysatro.Dorvoza.DosLib;
using Sysatro.Dorvoza.FileLib;
using Sysatro.Dorvoza.MatLib;
using Sysatro.Dorvoza.ModFit;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.ModObj;
using Sysatro.Dorvoza.ModSim;
using Sysatro.Dorvoza.ModWrk;
using Sysatro.Dorvoza.MwpLib;
using Sysatro.Dorvoza.NumLib;
using Sysatro.Dorvoza.OutSsg;
using Sysatro.Dorvoza.PatLib;
using Sysatro.Dorvoza.PluLib;
using Sysatro.Dorvoza.PolExp;
using Sysatro.Dorvoza.TheLib;
using Sysatro.Dorvoza.XmlLib;

namespace Sysatro.Dorvoza.PlugIns
{
  public partial class MwPharm : PlugInGear
  {
    //
    //  Self-identification
    //
    public override string Name
    {
      get
      {
        return "MwPharm";
      }
    }

    public override string Version
    {
      get
      {
        return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
      }
    }

    public override string Author
    {
      get
      {
        return "Sysatro Development Team";
      }
    }

    public override string Date
    {
      get
      {
        return new FileInfo(Assembly.GetExecutingAssembly().Location).LastWriteTime.ToShortDateString();
      }
    }

    public override string Copyright
    {
      get
      {
        return "Sysatro a.s.";
      }
    }

    void ToggleCaseFilterState(ShapeCheckBox checkBox)
    {
      //
      //  Keep the filter window active
      //
      if (checkBox == chxDrugName)
      {
        //
        //  Invalidate the toggle state if no text is present
        //
        if (chxDrugName.Checked && filDrugName.Text == "")
        {
          chxDrugName.Checked = false;
        }
        //
        //  Start a new listing if required
        //
        ListDrugs(false);
      }
      else if (checkBox == chxModelName)
      {
        //
        //  Invalidate the toggle state if no text is present
        //
        if (chxModelName.Checked && filModelName.Text == "")
        {
          chxModelName.Checked = false;
        }
        //
        //  Start a new listing if required
        //
        ListModels(false);
      }
      else if (checkBox == chxCaseDate)
      {
        if (chxCaseDate.Checked)
        {
          chxCaseDrug.Checked = false;
          //
          //  Invalidate the toggle state if no text is present
          //
          if (filCaseDateDrug.Text == "")
          {
            chxCaseDate.Checked = false;
          }
        }
        //
        //  Start a new listing if required
        //
        ListCases(false);
      }
      else if (checkBox == chxCaseDrug)
      {
        if (chxCaseDrug.Checked)
        {
          chxCaseDate.Checked = false;
          //
          //  Invalidate the toggle state if no text is present
          //
          if (filCaseDateDrug.Text == "")
          {
            chxCaseDrug.Checked = false;
          }
        }
        //
        //  Start a new listing if required
        //
        ListCases(false);
      }
    }

    void ToggleCaseFilterText(IRange range)
    {
      //
      //  Make some internal universal assumptions about filtering
      //
      if (range.Address == filDrugName.Address)
      {
        chxDrugName.Checked = range.Text != "";
        //
        //  Check for a wild card values
        //
        SetWildCards(range, "", "%");
        //
        //  Keep the filter window active
        //
        ToggleCaseFilterState(chxDrugName);
      }
      else if (range.Address == filModelName.Address)
      {
        chxModelName.Checked = range.Text != "";
        //
        //  Check for a wild card values
        //
        SetWildCards(range, "%", "%");
        //
        //  Keep the filter window active
        //
        ToggleCaseFilterState(chxModelName);
      }
      else if (range.Address == filCaseDateDrug.Address)
      {
        //
        //  Reset toggles if the filter criterion is an empty string
        //
        if (range.Text == "")
        {
          chxCaseDate.Checked = chxCaseDrug.Checked = false;
          ToggleCaseFilterState(chxCaseDate);
          return;
        }
        //
        //  No toggle set, determine current toggle state as a function of actual value
        //
        if (!chxCaseDate.Checked && !chxCaseDrug.Checked)
        {
          //
          //  Assume numeric values to be case ordinal numbers
          //
          if (int.TryParse(range.Text.Replace("%", ""), out _))
          {
            chxCaseDate.Checked = true;
          }
          else
          {
            chxCaseDrug.Checked = true;
          }
        }
        if (chxCaseDate.Checked)
        {
          //
          //  Check for a wild card values
          //
          SetWildCards(range, "%", "%");
          //
          //  Keep the filter window active
          //
          ToggleCaseFilterState(chxCaseDate);
          return;
        }
        if (chxCaseDrug.Checked)
        {
          //
          //  Check for a wild card values
          //
          SetWildCards(range, "", "%");
          //
          //  Keep the filter window active
          //
          ToggleCaseFilterState(chxCaseDrug);
          return;
        }
      }
    }

    void SetWildCards(IRange range, string prefix, string postfix)
    {
      //
      //  Snapshot the actual criterion
      //
      if (range.Text != "" && !range.Text.Contains("%"))
      {
        range.Value = prefix + range.Value + postfix;
      }
    }

    bool AgeMatch(string notes)
    {
      char[]   chars = { ':', '-' };
      Match    match = Regex.Match(notes, "^@AGE.*", RegexOptions.Multiline);
      if (match.Success)
      {
        string[] fields = match.Value.Split(chars);
        double   ageMin, ageMax;
        //
        //  API patient data
        //
        if (Double.TryParse(fields[1], out ageMin) && Double.TryParse(fields[2], out ageMax))
        {
          double ageNow = CalcAge();
          if (ageNow >= ageMin && ageNow <= ageMax)
            return true;
        }
      }
      return false;
    }

    void EscMonitor()
    {
      abortProc = false;
      while (!abortProc)
      {
        if (Keyboard.IsKeyDown(Keys.Escape)) abortProc = true;
        Thread.Sleep(50);
      }
    }

    void PatchDatabase()
    {
      //
      //  Clear the bits
      //
      PATCH001 =
      PATCH002 =
      PATCH003 =
      PATCH004 =
      PATCH005 =
      PATCH006 =
      PATCH007 =
      PATCH008 =
      PATCH009 =
      PATCH010 =
      PATCH011 =
      PATCH012 =
      PATCH013 =
      PATCH014 =
      PATCH015 = false;
      string formerCaption = form.Text;
      string patchMsg = "";
      //
      //  Check if an SQLite database is used ...
      //
      if (dbMwPharm.Driver == "")
      {
        return;
      }
      if (dbMwPharm.DriverID("SQLITE"))
      {
        form.Text = "Creating additional indexes on SQLite database...";
        dbMwPharm.Execute("CREATE INDEX IF NOT EXISTS idx_Casus    ON Casus ( RefPatID    );");
        dbMwPharm.Execute("CREATE INDEX IF NOT EXISTS idx_Drug     ON Drug  ( DefModelID  );");
        dbMwPharm.Execute("CREATE INDEX IF NOT EXISTS idx_Model    ON Model ( RefDrugID   );");
        dbMwPharm.Execute("CREATE INDEX IF NOT EXISTS idx_ModelDia ON Model ( RefModDiaID );");
        dbMwPharm.Execute("CREATE INDEX IF NOT EXISTS idx_ModelDia ON Model ( RefModDiaID );");
        pman.DoStatus(null);
      }
      TRecord          rec;
      List <TRecord>   patList = dbMwPharm.List("Patient");
      if (patList == null || patList.Count == 0)
      {
        form.Text = formerCaption;
        return;
      }
      rec = dbMwPharm.Select("Drug", new TRecord() {{ "DrugName", "Eculizumab" }});
      if (rec != null)
      {
        rec["DrugName"] = "eculizumab";
        dbMwPharm.Store("Drug", rec);
      }
      if (patList[0].ContainsKey("LF") && patList[0].ContainsKey("Term"))
      {
        //
        //  PATCH001 applied ...
        //
        PATCH001 = true;
      }
      if (patList[0].ContainsKey("HidePatient"))
      {
        //
        //  PATCH002 applied ...
        //
        PATCH002 = true;
      }
      //
      //  PATCH003 is applied if the tobramycin_adult_C1 model is absent
      //  or no longer holds the former ME.CL value ...
      //
      rec = dbMwPharm.Select("Model", new TRecord() {{ "ModelName", "#tobramycin_adult_C1" }});
      if (rec != null && !rec["PopulationXML"].ToString().Contains(@"ME.CL.UnitValue value=""0.09838"""))
      { 
        PATCH003 = true;
      }
      if (rec == null)
      { 
        PATCH003 = true;
      }

      //
      //  PATCH004 is applied if vancomycin_neonate_0_0.5m_C1 model is absent
      //  or no longer holds the former ME.CL value ...
      //
      rec = dbMwPharm.Select("Model", new TRecord() {{ "ModelName", "#vancomycin_neonate_0_0.5m_C1" }});
      if (rec != null && !rec["PopulationXML"].ToString().Contains(@"ME.CL.UnitValue value=""4.6922"""))
      { 
        PATCH004 = true;
      }
      if (rec == null)
      { 
        PATCH004 = true;
      }
      //
      //  PATCH005 is applied if phenytoin_C1 model is absent or no longer
      //  holds the former NL.Vmax value ...
      //
      rec = dbMwPharm.Select("Model", new TRecord() {{ "Modelname", "#phenytoin_C1" }});
      if (rec != null && !rec["PopulationXML"].ToString().Contains(@"NL.Vmax.UnitValue value=""31.82"""))
      { 
        PATCH005 = true;
      }
      if (rec == null)
      { 
        PATCH005 = true;
      }
      if (patList[0].ContainsKey("Ccy"))
      {
        //
        //  PATCH006 applied ...
        //
        PATCH006 = true;
      }
      //
      //  PATCH007 is applied if gentamicin_child_10_16y_C1 model is absent
      //  or holds no C01.V PopSdev of 0.01 ...
      //
      rec = dbMwPharm.Select("Model", new TRecord() {{ "ModelName", "#gentamicin_child_10_16y_C1" }});
      if (rec != null && !rec["PopulationXML"].ToString().Contains(@"C01.V.UnitPopSdev value=""0.01"""))
      { 
        PATCH007 = true;
      }
      if (rec == null)
      { 
        PATCH007 = true;
      }
      //
      //  PATCH008 indicated by @IND in notes field
      //
      rec = dbMwPharm.QueryOne("SELECT * FROM Model WHERE ModelName LIKE '%Casteele_ADA_2019_C1%'");
      if (rec != null && rec["PopulationXML"].ToString().Contains("@IND"))
      { 
        PATCH008 = true;
      }
      //
      //  PATCH009 is applied if gentamicin_adult_C1 model is absent or
      //  holds an @AGE instruction
      //
      rec = dbMwPharm.Select("Model", new TRecord() {{ "ModelName", "#gentamicin_adult_C1" }});
      if (rec != null && rec["PopulationXML"].ToString().Contains("@AGE"))
      { 
        PATCH009 = true;
      }
      if (rec == null)
      { 
        PATCH009 = true;
      }
      //
      //  PATCH010 is applied if tobramycin_obese_adult_C1 model is no longer present ...
      //
      rec = dbMwPharm.Select("Model", new TRecord() {{ "ModelName", "tobramycin_obese_adult_C1" }});
      if (rec == null)
      { 
        PATCH010 = true;
      }
      //
      //  PATCH011 is considered applied if gentamicin_adult_C1 model is absent
      //  or holds no molweight="1"
      //
      rec = dbMwPharm.Select("Model", new TRecord() {{ "ModelName", "#gentamicin_adult_C1" }});
      if (rec != null && !rec["PopulationXML"].ToString().Contains(@"molweight=""1"""))
      { 
        PATCH011 = true;
      }
      if (rec == null)
      { 
        PATCH011 = true;
      }
      //
      //  PATCH012 is applied if Dalbavancin_Buckwalter_2005_C2 is still present ...
      //
      rec = dbMwPharm.QueryOne("SELECT * FROM Model WHERE ModelName LIKE '%Dalbavancin_Buckwalter_2005_C2%'");
      if (rec != null)
      {
        PATCH012 = true;
      }
      //
      //  PATCH013 is applied if vanco_adult_JAPAN_Yasuhara_1998_C2 is still present ...
      //
      rec = dbMwPharm.QueryOne("SELECT * FROM Model WHERE ModelName LIKE '%vanco_adult_JAPAN_Yasuhara_1998_C2%'");
      if (rec != null)
      {
        PATCH013 = true;
      }
      //
      //  PATCH014 is applied if Revision="2" is present in the vancomycin_NEO_Aigrain_2019_TDM_C2 model ...
      //
      rec = dbMwPharm.QueryOne("SELECT * FROM Model WHERE ModelName LIKE '%vancomycin_NEO_Aigrain_2019_TDM_C2%'");
      if (rec != null && rec["PopulationXML"].ToString().Contains(@"Revision=""2"""))
      {
        PATCH014 = true;
      }
      //
      //  PATCH015 is applied if risp_thyssen_2010_C2 is still present ...
      //
      rec = dbMwPharm.QueryOne("SELECT * FROM Model WHERE ModelName LIKE '%risp_thyssen_2010_C2%'");
      if (rec != null)
      {
        PATCH015 = true;
      }


      //
      //  Local expressions ...
      //
      string sqlAddColumn = "ALTER TABLE {0} ADD {1} {2} DEFAULT {3}";

      //
      //  Apply the patch ...
      //
      if (!PATCH001)                  // PATCH001 = false
      {
        //
        //  Patch the Patient table ...
        //
        form.Text = "Applying PATCH001 to Patient table ...";
        dbMwPharm.Execute(String.Format(sqlAddColumn, "Patient",     "LF",          "FLOAT(53)",  100.0));
        dbMwPharm.Execute(String.Format(sqlAddColumn, "Patient",     "Term",        "FLOAT(53)",   40.0));
        PATCH001 = dbMwPharm.Error == null || !dbMwPharm.Error.ToUpper().Contains("PATIENT");
        patchMsg += "PATCH001 (" + (PATCH001 ? "OK)" : "ERROR)");
      }
      //
      //  Apply the patch ...
      //
      if (!PATCH002)                  // PATCH002 = false
      {
        //
        //  Patch the MwpUser, Drug, Model, Casus and Patient tables  ...
        //
        form.Text = "Applying PATCH002 to MwpUser table ...";
        dbMwPharm.Execute(String.Format(sqlAddColumn, "MwpUser",     "HideMwpUser", "INT",         0));
        form.Text = "Applying PATCH002 to Drug table ...";
        dbMwPharm.Execute(String.Format(sqlAddColumn, "Drug",        "HideDrug",    "INT",         0));
        form.Text = "Applying PATCH002 to Model table ...";
        dbMwPharm.Execute(String.Format(sqlAddColumn, "Model",       "HideModel",   "INT",         0));
        form.Text = "Applying PATCH002 to Casus table ...";
        dbMwPharm.Execute(String.Format(sqlAddColumn, "Casus",       "HideCasus",   "INT",         0));
        form.Text = "Applying PATCH002 to Patient table ...";
        dbMwPharm.Execute(String.Format(sqlAddColumn, "Patient",     "HidePatient", "INT",         0));
        PATCH002 = dbMwPharm.Error == null || !dbMwPharm.Error.ToUpper().Contains("PATIENT");
        if (patchMsg != "")
        {
          patchMsg += ", ";
        }
        patchMsg += "PATCH002 (" + (PATCH002 ? "OK)" : "ERROR)");
        //
        //  If the table add succesfully ...
        //
        if (PATCH002)
        {
          //
          //  With various databases (notably SQLite) we need to (re-)assign values
          //  into the added columns
          //
          form.Text = "Applying PATCH002 to MwpUser table (Pass 2) ...";
          dbMwPharm.Execute("UPDATE MwpUser SET HideMwpUser = 0 WHERE HideMwpUser IS NULL");
          form.Text = "Applying PATCH002 to Drug table (Pass 2) ...";
          dbMwPharm.Execute("UPDATE Drug    SET HideDrug    = 0 WHERE HideDrug    IS NULL");
          form.Text = "Applying PATCH002 to Model table (Pass 2) ...";
          dbMwPharm.Execute("UPDATE Model   SET HideModel   = 0 WHERE HideModel   IS NULL");
          form.Text = "Applying PATCH002 to Casus table (Pass 2) ...";
          dbMwPharm.Execute("UPDATE Casus   SET HideCasus   = 0 WHERE HideCasus   IS NULL");
          form.Text = "Applying PATCH002 to Patient table (Pass 2) ...";
          dbMwPharm.Execute("UPDATE Patient SET HidePatient = 0 WHERE HidePatient IS NULL");
          //
          //  Hide the temporarily invalid models ...
          //
          string[] tempModelsToHide =
          {
            "#gentamicin_adult_C2",
            "#gentamicin_adult_ic_C2",
            "#gentamicin_adult_ip_C2",
            "#gentamicin_adult_k_C2",
            "#gentamicin_child_10_16y_C2",
            "#gentamicin_child_1_5y_C2",
            "#gentamicin_child_1_6m_C2",
            "#gentamicin_child_5_10y_C2",
            "#gentamicin_child_6_12m_C2",
            "#gentamicin_neonate_0.5_1m_C2",
            "#gentamicin_neonate_0_0.5m_C2",
            "#gentamicin_neonate__ST_1500g_C2",
            "#tobramycin_adult_C2",
            "#tobramycin_adult_cf_C2",
            "#tobramycin_adult_ic_C2",
            "#tobramycin_adult_k_C2",
            "#tobramycin_child_10_16y_C2",
            "#tobramycin_child_1_5y_C2",
            "#tobramycin_child_1_6m_C2",
            "#tobramycin_child_5_10y_C2",
            "#tobramycin_child_6_12m_C2",
            "#tobramycin_child_cf_C2",
            "#tobramycin_neonate_0.5_1m_C2",
            "#tobramycin_neonate_0_0.5m_C2",
            "#vancomycin_adult_C1",
            "#vancomycin_adult_k_C1",
            "#vancomycin_child_C1",
            "#vancomycin_neonate_0.5_1m_C1",
            "#digoxin_C2",
            "#cyclosporine_adult_C1",
            "#tacrolimus_kidney_transplant_C1",
            "#mycophenolic_mmf_C2",
            "#mycophenolic_mps_C2"
          };
          foreach (string modelToHide in tempModelsToHide)
          {
            form.Text = "Removing invalid model " + modelToHide + " from the database ...";
            dbMwPharm.Execute("UPDATE Model SET HideModel = 1 WHERE ModelName = '" + modelToHide + "'");
          }
        }
      }
      //
      //  Apply the patch ...
      //
      if (!PATCH003)                  // PATCH003 = false
      {
        PATCH003 = true;
        ApplyPatchFile("Patch003.txt", ref patchMsg);
      }

      //
      //  Apply the patch ...
      //
      if (!PATCH004)                  // PATCH004 = false
      {
        PATCH004 = true;
        ApplyPatchFile("Patch004.txt", ref patchMsg);
      }

      //
      //  Apply the patch ...
      //
      if (!PATCH005)                  // PATCH005 = false
      {
        PATCH005 = true;
        ApplyPatchFile("Patch005.txt", ref patchMsg);
      }
      //
      //  Apply the patch ...
      //
      if (!PATCH006)                  // PATCH006 = false
      {
        form.Text = "Applying PATCH006 to Patient table ...";
        dbMwPharm.Execute(String.Format(System.Globalization.CultureInfo.InvariantCulture, sqlAddColumn, "Patient",     "Ccy",         "FLOAT(53)",   0.8));
        PATCH006 = dbMwPharm.Error == null || !dbMwPharm.Error.ToUpper().Contains("CCY");
        patchMsg += (patchMsg != "" ? ", " : "") + "PATCH006 (" + (PATCH006 ? "OK)" : "ERROR)");
      }

      //
      //  Apply the patch ...
      //
      if (!PATCH007)                  // PATCH007 = false
      {
        PATCH007 = true;
        ApplyPatchFile("Patch007.txt", ref patchMsg);
      }
      //
      //  Apply the patch ...
      //
      if (!PATCH008)                  // PATCH008 = false
      {
        PATCH008 = true;
        ApplyPatchFile("Patch008.txt", ref patchMsg);
      }
      //
      //  Apply the patch ...
      //
      if (!PATCH009)                  // PATCH009 = false
      {
        //
        //  In patch 009 we want to move model name suffixed age ranges to
        //  @AGE instruction in the Notes field of the model's PatLib.TPolyMon
        //
        PATCH009 = true;
        string[] modelToNote =
        {
          "#gentamicin_adult_C1",                    "@AGE:18-999",
          "#gentamicin_child_10_16y_C1",             "@AGE:10-16"        ,
          "#gentamicin_child_5_10y_C1",              "@AGE:5-10"         ,
          "#gentamicin_child_1_5y_C1",               "@AGE:1-5"          ,
          "#gentamicin_child_6_12m_C1",              "@AGE:0.5-1"        ,
          "#gentamicin_child_1_6m_C1",               "@AGE:0.083333-0.5" ,
          "#gentamicin_neonate_0.5_1m_C1",           "@AGE:0.041666-0.083333",
          "#gentamicin_neonate_0_0.5m_C1",           "@AGE:0-0.041666"   ,
          "#tobramycin_adult_C1",                    "@AGE:18-999",
          "#tobramycin_child_10_16y_C1",             "@AGE:10-16"        ,
          "#tobramycin_child_5_10y_C1",              "@AGE:5-10"         ,
          "#tobramycin_child_1_5y_C1",               "@AGE:1-5"          ,
          "#tobramycin_child_6_12m_C1",              "@AGE:0.5-1"        ,
          "#tobramycin_child_1_6m_C1",               "@AGE:0.083333-0.5" ,
          "#tobramycin_neonate_0.5_1m_C1",           "@AGE:0.041666-0.083333",
          "#tobramycin_neonate_0_0.5m_C1",           "@AGE:0-0.041666"   ,
          "#vancomycin_adult_C2",                    "@AGE:18-999",
          "#vancomycin_child_C2",                    "@AGE:2-12"         ,
          "#vancomycin_neonate_0.5_1m_C2",           "@AGE:0.041666-0.083333",
          "#vancomycin_neonate_0_0.5m_C1",           "@AGE:0-0.041666"   ,
        };
        for (int i = 0; i < modelToNote.Length; i += 2)
        {
          string modelName = modelToNote[i + 0];
          string modelNote = modelToNote[i + 1];
          pman.DoProgress((int) (2.5 * i));
          pman.DoStatus(modelName);
          rec = dbMwPharm.Select("Model", new TRecord() {{ "Modelname", modelName }});
          if (rec != null)
          {
            TWorkModel    workModel = TWorkModel.CreateFromXMLString(rec["PopulationXML"].ToString());
            TPolyMon      pk        = workModel.FindObject<TPolyMon>("PK", false);
            if (pk != null)
            {
              if (pk.Notes == null)
              {
                pk.Notes = modelNote;
              }
              else if (!pk.Notes.Contains("@AGE"))
              {
                pk.Notes += Environment.NewLine + modelNote;
              }
              rec["PopulationXML"] = workModel.GetXML(false);
              dbMwPharm.Store("Model", rec);
            }
          }
        }
        patchMsg += (patchMsg != "" ? ", " : "") + "PATCH009 (" + (PATCH009 ? "OK)" : "ERROR)");
      }
      //
      //  Apply the patch ...
      //
      if (!PATCH010)                  // PATCH010 = false
      {
        //
        //  Rename Tobramycin_Obese_adult_C1 to Tobramycin_Obese_adult_C2
        //  BECAUSE PK HAS CHANGED!
        //
        PATCH010 = true;
        rec = dbMwPharm.Select("Model", new TRecord() {{ "ModelName", "tobramycin_obese_adult_C1" }});
        if (rec != null)
        {
          rec["ModelName"] = "tobramycin_obese_adult_C2";
          dbMwPharm.Store("Model", rec);
        }
        rec = dbMwPharm.Select("Model", new TRecord() {{ "ModelName", "gentamicin_obese_adult_C1" }});
        if (rec != null)
        {
          rec["ModelName"] = "gentamicin_obese_adult_C2";
          dbMwPharm.Store("Model", rec);
        }
        //
        //  Rename Eculizumab_Jodele_2016 to Eculizumab_Jodele_2016_C1
        //  BECAUSE PK HAS CHANGED!
        //
        rec = dbMwPharm.Select("Model", new TRecord() {{ "ModelName", "Eculizumab_Jodele_2016" }});
        if (rec != null)
        {
          rec["ModelName"] = "Eculizumab_Jodele_2016_C1";
          dbMwPharm.Store("Model", rec);
        }
        patchMsg += (patchMsg != "" ? ", " : "") + "PATCH10 (" + (PATCH010 ? "OK)" : "ERROR)");
      }
      //
      //  Apply the patch ...
      //
      if (!PATCH011)                  // PATCH011 = false
      {
        //
        //  Add Mol.Weight=1 to gentamicin_adult_C1
        //  BECAUSE OUTPUT INTERVALS ARE OTHERWISE CRAP!!!
        //
        PATCH011 = true;
        ApplyPatchFile("Patch011.txt", ref patchMsg);
      }
      //
      //  Apply the patch ...
      //
      if (!PATCH012)                  // PATCH012 = false
      {
        //
        //  Replace Dalbavancin_Buckwalter_2005_C2 with Dalvavancin_Pea_2017_C2
        //  Add additional covariates to Eculizumab_Jodele_2016_C1 & Eculizumab_Jodele_2016_C1
        //  Fixed Tsuji_2021 &  Pea_2016_C2 terminology errors
        //  Add several missing references
        //
        PATCH012 = true;
        ApplyPatchFile("Patch012.txt", ref patchMsg);
      }
      //
      //  Apply the patch ...
      //
      if (!PATCH013)                  // PATCH013 = false
      {
        //
        //  Retire vanco_adult_JAPAN_Yasuhara_1998_C2 - less robust than the C1 version
        //
        PATCH013 = true;
        ApplyPatchFile("Patch013.txt", ref patchMsg);
      }
      //
      //  Apply the patch ...
      //
      if (!PATCH014)                  // PATCH014 = false
      {
        //
        //  Update discontinued vancomycin_NEO_Aigrain_2019_TDM to Revision="2"
        //
        PATCH014 = true;
        ApplyPatchFile("Patch014.txt", ref patchMsg);
      }
      //
      //  Apply the patch ...
      //
      if (!PATCH015)                  // PATCH015 = false
      {
        //
        //  Retire risp_thyssen_2010_C2 - less robust than the C1 version
        //
        PATCH015 = true;
        ApplyPatchFile("Patch015.txt", ref patchMsg);
      }
      //
      //  Clean up ...
      //
      if (patchMsg != "")
      {
        pman.DoStatus(Msg("msgDbPatches") + " " + patchMsg);
      }
      form.Text = formerCaption;
    }
  }
}
