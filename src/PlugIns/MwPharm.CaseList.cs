/*
 * Runs the case tab of the MwPharm plug-in. It fills cascading lists of a patient's cases, drugs
 * and models from dbMwPharm, keeps the browsed selection in SearchState and the loaded case in
 * ActiveState, and shows or hides buttons and worksheets based on those IDs and the access level.
 * Selecting a case relists drugs, which selects the case's drug; SelectDrug relists models, which
 * picks a model. Each List method first clears its list and dependent fields, and zeroes its
 * search IDs when nothing ends up selected. Insert, copy, update and delete write Casus rows and
 * then relist cases.
 */
#region using
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using SpreadsheetGear;
using SpreadsheetGear.Drawing;
using SpreadsheetGear.Shapes;
using Sysatro.Dorvoza.DatLib;
using Sysatro.Dorvoza.DosLib;
using Sysatro.Dorvoza.FileLib;
using Sysatro.Dorvoza.MwpLib;
using Sysatro.Dorvoza.MatLib;
using Sysatro.Dorvoza.ModFit;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.ModObj;
using Sysatro.Dorvoza.ModSim;
using Sysatro.Dorvoza.ModWrk;
using Sysatro.Dorvoza.NumLib;
using Sysatro.Dorvoza.OutSsg;
using Sysatro.Dorvoza.PlugIns;
using Sysatro.Dorvoza.PluLib;
using Sysatro.Dorvoza.PolExp;
using Sysatro.Dorvoza.TheLib;
using Sysatro.Dorvoza.XmlLib;

#endregion using
namespace Sysatro.Dorvoza.PlugIns {
  public partial class MwPharm : PlugInGear {
    #region UpdateCaseGUI
    /// <summary> Update the Buttons Case GUI</summary>
    /// <param name="clearStatus"> Default to false, must be set to true to clear status msg about No calibration</param>
    private void UpdateCaseGUI(Boolean clearStatus = false) { //mwPharm 

      // Values are read once here. A zero ID counts as nothing selected in every rule below.
      Int32 accessLevel = ActiveState.accessLevel;
      Int32 patientID   = ActiveState.patID;
      Int32 searchDrug  = SearchState.drugID;
      Int32 searchModel = SearchState.modelID;
      Int32 searchCase  = SearchState.caseID;

      #region Drug and Model
      // Insert, update, copy and import need access level 2 or higher, and delete needs level 3.
      // Buttons that act on an existing record also need that record's search ID to be nonzero.
      butDrugInsert.Visible  = accessLevel >= 2;
      butDrugDelete.Visible  = accessLevel >= 3 && searchDrug != 0;
      butDrugUpdate.Visible  = accessLevel >= 2 && searchDrug != 0;

      butModelDefault.Visible = accessLevel >= 2 && searchModel != 0;
      butModelImport.Visible  = accessLevel >= 2 && searchDrug  != 0;
      butModelCopy.Visible    = accessLevel >= 2 && searchModel != 0;
      butModelDelete.Visible  = accessLevel >= 3 && searchModel != 0;
      butModelUpdate.Visible  = accessLevel >= 2 && searchModel != 0;
      #endregion Drug and Model

      #region ActiveCase
      // This button follows the loaded case in ActiveState, not the case being browsed in
      // SearchState.
      butCaseActive.Visible  = patientID != 0 && ActiveState.caseID  != 0;
      #endregion ActiveCase

      #region Case
      // Delete, update and load share one condition, so they always appear together. Insert only
      // needs a model, because a new case is built from the selected model.
      butCaseDelete.Visible  = butCaseUpdate.Visible = butCaseLoad.Visible = patientID != 0 && searchCase != 0;
      butCaseInsert.Visible  = patientID != 0 && searchModel != 0;
      butCaseCopy.Visible    = searchCase != 0;
      butCaseExport.Visible  = searchCase != 0;
      #endregion Case

      #region Worksheets
      // Simulation, dosing and history follow the active case. Fitting is only hidden here and
      // never shown, so making it visible is left to code outside this method.
      SheetVisibility visible = ActiveState.caseID == 0 ? SheetVisibility.Hidden : SheetVisibility.Visible;
      wsSimulation.Visible = wsDosing.Visible = wsHistory.Visible = visible;
      if (visible == SheetVisibility.Hidden) { wsFitting.Visible = SheetVisibility.Hidden; }
      #endregion Worksheets

      #region GroupBoxes
      shpDrug.Visible = true;
      shpModel.Visible = true;
      shpCase.Visible = true;
      #endregion
      
      #region StatusBar
      // Status is touched only when clearStatus is set. With no patient the case warning is shown;
      // otherwise passing null clears the message.
      if (clearStatus) {
        if (ActiveState.patID == 0) {
          pman.DoStatus(Msg("msgWarningCase"));
        } else { pman.DoStatus(null); }
      }
      #endregion StatusBar

      #region LinkReference to PubMed
      // The hyperlink on the cell left of the PMID field is deleted first, so a previous model's
      // link does not remain when the new PMID is empty.
      if (txtModelPMID.Offset(0, -1).Hyperlinks.Count > 0) {
        txtModelPMID.Offset(0, -1).Hyperlinks[0].Delete();
      }
      if (!String.IsNullOrEmpty(txtModelPMID.Text)) {
        // Spaces and '#' are trimmed from both ends of the PMID, so "# 12345 " becomes "12345" at
        // the end of the URL.
        String url = "https://pubmed.ncbi.nlm.nih.gov/" + txtModelPMID.Text.Trim(' ', '#');
        wsCase.Hyperlinks.Add(txtModelPMID.Offset(0, -1), url, "", "PubMed database", txtModelPMID.Offset(0, -1).Text);
      }
      #endregion LinkReference to PubMed
    }
    #endregion UpdateCaseGUI
    #region ClearCase
    /// <summary>
    /// Zeroes the active drug, model and case IDs and drops the cached case record and XML, so the
    /// worksheets hide on the next UpdateCaseGUI.
    /// </summary>
    private void ClearCase() {
      ActiveState.caseREC = null;
      ActiveState.drugID   = ActiveState.modID = ActiveState.caseID = 0;
      ActiveState.diaXML  = null;
      ActiveState.modXML  = null;
      SetDefaultCase(null);
    }
    #endregion
    #region ListCases
    /// <summary>
    /// The date filter and the drug filter share the single field filCaseDateDrug, so clearing it
    /// resets both.
    /// </summary>
    private void ListCases(Boolean clearFilters = false) {
      if (clearFilters) {
        filCaseDateDrug.Value = null;
        chxCaseDate.Checked = chxCaseDrug.Checked = false;
      }
      // The list and case fields are cleared before the patient check, so with no patient the list
      // simply stays empty.
      lstCase.RemoveAllItems();
      ClearRange(rngCaseCaseFields);
      if (ActiveState.patID == 0) { return; }
      // Rows are always limited to the current patient. The checked boxes add CaseDate and/or
      // DrugName, both taking the same filter text.
      TRecord filter = new TRecord() { { "RefPatID", ActiveState.patID } };
      if (chxCaseDate.Checked) { filter.Add("CaseDate", filCaseDateDrug.Text); }
      if (chxCaseDrug.Checked) { filter.Add("DrugName", filCaseDateDrug.Text); }
      TRecord hidden = null;
      // With PATCH002 a HideCasus value of 0 is passed as the hidden argument. DeleteCase sets
      // that column to 1 instead of deleting the row.
      if (PATCH002) { hidden = new TRecord() { { "HideCasus", 0 } }; }
      // The join adds ModelName and DrugName to each case. Rows come newest first, then by model
      // name ignoring case, with at most 1000 rows.
      String table = "Casus INNER JOIN Model ON Casus.RefModelID = Model.ModelID INNER JOIN Drug ON Model.RefDrugID = Drug.DrugID";
      String order = "CaseDate DESC, Lower(ModelName) ASC";
      String[] fields = new String[] { "CaseID", "CaseDate", "CaseDesc", "RefModelID", "RefDrugID", "ModelName", "DrugName" };
      SearchState.caseLIST = dbMwPharm.List(table, filter, order, true, 1000, fields, hidden);
      // A null list means the query failed: the database error goes to the status bar and the list
      // stays empty.
      if (SearchState.caseLIST == null) { pman.DoStatus(dbMwPharm.Error); return; }
      // The date is padded left-aligned to 16 characters, followed by two spaces and the model
      // name.
      String fmt = "{0,-16}  {1}";
      foreach (TRecord caseREC in SearchState.caseLIST) {
        DateTime caseDate = ((String)caseREC["CaseDate"]).FromISO();  //Convert ISO string to DateTime
        String caseTime = String.Format(cult, "{0:g}", caseDate); //Get Local String
        lstCase.AddItem(String.Format(fmt, caseTime, caseREC["ModelName"]));
        Int32 CaseID = caseREC["CaseID"].Convert<Int32>(0);
        // The patient's DefCaseID case is selected as soon as its row is added. SelectCase then
        // relists drugs and models around it.
        if (ActiveState.patREC["DefCaseID"].Convert<Int32>(0) == CaseID) {
          lstCase.ListIndex = lstCase.ListCount - 1;
          SelectCase();
        }
      }
      // When the default case is not in the list, the search case is cleared so the case buttons
      // hide.
      if (lstCase.ListIndex == -1) { SearchState.caseREC = null; SearchState.caseID = 0; }
    }
    #endregion
    #region SelectCase
    private void SelectCase() {
      if (lstCase.ListIndex == -1) { return; }
      // The list index maps directly into caseLIST because both are filled in the same order.
      TRecord caseREC = SearchState.caseREC = SearchState.caseLIST[lstCase.ListIndex];
      SearchState.caseID    = caseREC["CaseID"].Convert<Int32>(0);
      SearchState.drugID    = caseREC["RefDrugID"].Convert<Int32>(0);
      SearchState.modelID   = caseREC["RefModelID"].Convert<Int32>(0);
      // ListDrugs then reselects the drug matching the case's RefDrugID; through SelectDrug and
      // ListModels, the case's model is selected as well.
      chxDrugName.Checked = false;  //Select not all drugs, to be shure in the list 
      ListDrugs(false);             //retain models filters
      txtCaseDrug.Value   = caseREC["DrugName"];
      txtCaseModel.Value  = caseREC["ModelName"];
      txtCaseDesc.Value   = caseREC["CaseDesc"];
    }
    #endregion
    #region ListDrugs
    private void ListDrugs(Boolean clearFilters = false) {
      if (clearFilters) { filDrugName.Value = filModelName.Value = null; chxDrugName.Checked = chxModelName.Checked = false; }
      lstDrug.RemoveAllItems();
      lstModel.RemoveAllItems();
      ClearRange(rngCaseDrugFields);
      ClearRange(rngCaseModelFields);
      // When chxDrugAll is unchecked, drugs without a visible model and the '@Demo' drug are left
      // out.
      TRecord filter = new TRecord() { { "DrugName", filDrugName.Value } };
      TRecord hidden = null;
      if (PATCH002) { hidden = new TRecord() { { "HideDrug", 0 } }; }
      String condition = chxDrugAll.Checked ? null : "(SELECT COUNT(*) FROM Model WHERE RefDrugID = DrugID AND HideModel = 0) > 0 AND DrugName <> '@Demo'";
      SearchState.drugLIST = dbMwPharm.List("Drug", filter, "Lower(DrugName)", chxDrugName.Checked, 1000, null, hidden, condition);
      if (SearchState.drugLIST == null) { pman.DoStatus(dbMwPharm.Error); return; }
      foreach (TRecord drugREC in SearchState.drugLIST) {
        lstDrug.AddItem(drugREC["DrugName"].ToString());
        // The comparison uses SearchState.drugID, which comes from the chosen case or the previous
        // drug selection.
        if ((Int32)drugREC["DrugID"] == SearchState.drugID) {
          lstDrug.ListIndex = lstDrug.ListCount - 1;
          SelectDrug();
        }
      }
      if (lstDrug.ListIndex == -1) { SearchState.modelREC = null; SearchState.drugREC = null; SearchState.drugID = SearchState.modelID = 0; }
    }
    #endregion
    #region SelectDrug
    private void SelectDrug() {
      if (lstDrug.ListIndex == -1) { return; }
      TRecord drugREC = SearchState.drugREC = SearchState.drugLIST[lstDrug.ListIndex];
      Int32 drugID = drugREC["DrugID"].Convert<Int32>(0);
      // Choosing a different drug moves the model search to that drug's DefModelID and clears the
      // model filter. Reselecting the same drug keeps the current model.
      if (drugID != SearchState.drugID) {
        SearchState.modelID = drugREC["DefModelID"].Convert<Int32>(0);
        chxModelName.Checked = false;  //Select not all models, to be shure in the list 
        filModelName.Value = null;  
      }
      SearchState.drugID = drugID;
      txtDrugName.Value = drugREC["DrugName"];
      txtDrugATC.Value = drugREC["ATCode"];
      txtDrugDesc.Value = drugREC["DrugDesc"];
      // A browsed case that belongs to another drug no longer matches, so the case selection is
      // dropped.
      if (SearchState.caseREC != null) {
        Int32 caseDrugID = SearchState.caseREC["RefDrugID"].Convert<Int32>(0);
        if (drugID != caseDrugID) { SearchState.caseREC = null; SearchState.caseID = 0; lstCase.ListIndex = -1; }
      }
      ListModels(false);
    }
    #endregion
    #region ListModels
    private void ListModels(Boolean clearFilters = false) {
      if (clearFilters) { filModelName.Value = null; chxModelName.Checked = false; }
      lstModel.RemoveAllItems();
      ClearRange(rngCaseModelFields);
      // Without a selected drug nothing is listed, because models are filtered by
      // SearchState.drugID.
      if (lstDrug.ListIndex == -1) { return; }
      TRecord filter = new TRecord() { { "RefDrugID", SearchState.drugID } };
      if (chxModelName.Checked) { filter.Add("ModelName", filModelName.Text); }
      TRecord hidden = null;
      if (PATCH002) { hidden = new TRecord() { { "HideModel", 0 } }; }
      SearchState.modelLIST = dbMwPharm.List("Model", filter, "Lower(ModelName)", true, 1000, null, hidden);
      if (SearchState.modelLIST == null) { pman.DoStatus(dbMwPharm.Error); return;}
      Boolean found = false;
      Int32 idxAge = -1;
      foreach (TRecord modelREC in SearchState.modelLIST) {
        lstModel.AddItem(modelREC["ModelName"].ToString());

        #region compute default model
        // isSearchModel matches the searched model ID. isDrugDefault applies only when no model is
        // searched and the row is the drug's DefModelID.
        Boolean isSearchModel = SearchState.modelID != 0 && modelREC["ModelID"] != null && (Int32)modelREC["ModelID"] == SearchState.modelID;
        Boolean isDrugDefault = SearchState.modelID == 0 && SearchState.drugREC != null &&  SearchState.drugREC["DefModelID"] != null && ((Int32)modelREC["ModelID"] == (Int32)SearchState.drugREC["DefModelID"]);
        // With an empty case list the searched model is ignored, so found stays false and the age
        // match below can take over.
        if (lstCase.ListCount == 0) { isSearchModel = false; }
        if (isSearchModel) { found = true; }
        // Each model's PopulationXML is parsed, and the PK note text is passed to AgeMatch. idxAge
        // keeps the last row that matches.
        XmlDocument popdoc = new XmlDocument();
        popdoc.LoadXml(modelREC["PopulationXML"].ToString());
        XmlNode pk = popdoc.SelectSingleNode("/TWorkModel/Notes/Note[@name='PK']");

        if (pk != null) {
          if (AgeMatch(pk.InnerText)) {
            idxAge = lstModel.ListCount - 1;
          }
        }

        // A matching model is selected at once. After the loop, an age match replaces it unless a
        // searched model was found. For example, with no cases, a drug default at row 0 and an age
        // match at row 2, row 2 ends up selected.
        if (isSearchModel || isDrugDefault) {
          lstModel.ListIndex = lstModel.ListCount - 1; SelectModel();
        }        
        #endregion compute default model
      }
      if (!(found) && idxAge != -1) {
        lstModel.ListIndex = idxAge;
        SelectModel();
      }
      if (lstModel.ListIndex == -1) { SearchState.modelREC = null; SearchState.modelID = 0; }
    }
    #endregion
    #region SelectModel
    private void SelectModel() {
      if (lstModel.ListIndex == -1) { return; }
      // The model fields are filled here, and txtModelPMID feeds the PubMed link built in
      // UpdateCaseGUI.
      TRecord modelREC = SearchState.modelREC = SearchState.modelLIST[lstModel.ListIndex];
      SearchState.modelID = modelREC["ModelID"].Convert<Int32>(0);
      txtModelName.Value = modelREC["ModelName"];
      txtModelPMID.Value = modelREC["PubMedID"];
      txtModelDesc.Value = modelREC["ModelDesc"];
    }
    #endregion
    #region DeleteCase
    private void DeleteCase(Boolean warn = true) {
      TRecord caseREC = SearchState.caseREC;
      if (caseREC == null) { return; }
      DateTime cDate = ((String)caseREC["CaseDate"]).FromISO();  //Convert ISO string to DateTime
      String caseTime = String.Format(cult, "{0:d}", cDate);  //Get Local String
      // Holding Shift, or running with PATCH002 off, deletes the row. Otherwise the case is only
      // hidden. Both paths ask for confirmation when warn is set.
      if (Keyboard.IsKeyDown(Keys.ShiftKey) || !PATCH002) {
        if (warn && !DBDeleteMessage("Casus", caseTime, caseREC["ModelName"], "")) { return; }
        dbMwPharm.Delete("Casus", caseREC);
      } else {
        if (warn && !DBDeleteMessage("Casus", caseTime, caseREC["ModelName"], "")) { return; }
        // Only CaseID and HideCasus are passed, so the stored update carries just the hide flag.
        caseREC = new TRecord() { { "CaseID", caseREC["CaseID"] }, { "HideCasus", 1 } };
        dbMwPharm.Store("Casus", caseREC, null, EStoreMode.UpdateOnly);
      }
      // If the removed case is the loaded one, the active state is cleared. ListCases(true) then
      // resets the filters and reselects the default case.
      if (ActiveState.patID != 0 && SearchState.caseID == ActiveState.caseID) { ClearCase(); }
      ListCases(true);
    }
    #endregion
    #region InsertCase
    private void InsertCase(Boolean warn = true, Boolean clearDesc = true) {
      if (SearchState.modelID == 0) { return; }
      if (clearDesc) { txtCaseDesc.Value = null; }

      // The new case starts from a copy of the selected model's population XML.
      String population = SearchState.modelREC["PopulationXML"].ToString();
      TWorkModel srcModel = TWorkModel.CreateFromXMLString(population);

      // Events and observations are removed, so the new case starts with no doses or measurements.
      foreach (TObject obj in srcModel.Objects.Values) { obj.Events.Clear(); } 
      foreach (TVariable varb in srcModel.Variables.Values) { varb.Observations.Clear(); } 
      srcModel.SetPopParm();
      srcModel.SetPopVar();

      // Bayes is switched on only when at least one parameter is fitted and every fitted parameter
      // has Bayes set. For example, 3 fitted with 3 Bayes turns it on; 3 fitted with 2 Bayes
      // leaves it unchanged.
      if (!srcModel.Fitter.Settings.Bayes) { //auto set bayes if all parameters bayes set true
        int nparm = srcModel.Parameters.Values.Count(parm => parm.Fitted && parm.Bayes);
        if (nparm > 0) {
          int nfitted = srcModel.Parameters.Values.Count(parm => parm.Fitted);
          if (nparm == nfitted) { srcModel.Fitter.Settings.Bayes = true; }
        }
      }
      population = srcModel.GetXML(false); 

      TRecord caseREC = new TRecord() {
        {"RefModelID", SearchState.modelID},
        {"RefCaseDiaID", SearchState.modelREC["RefModDiaID"]},
        {"RefPatID", ActiveState.patID},
        {"CaseDate", DateExt.ToISO(DateTime.Now, true)},
        {"CaseDesc", txtCaseDesc.Value},
        {"ModelXML", population}
      };
      // Store returns the saved record including its new CaseID, or null on failure.
      caseREC = dbMwPharm.Store("Casus", caseREC, "CaseID");

      if (caseREC != null) {
        // The new case becomes both the active and the browsed case. It is loaded first, and then
        // the search record points to the active record.
        ActiveState.caseID = SearchState.caseID = caseREC["CaseID"].Convert<Int32>(0);
        LoadCase(ActiveState.caseID, false, false);
        SearchState.caseREC = ActiveState.caseREC;
        if (warn) {
          DateTime cDate = ((String)caseREC["CaseDate"]).FromISO();  //Convert ISO string to DateTime
          String caseTime = String.Format(cult, "{0:d}", cDate);  //Get Local String
          DBUpdateInsertMessage("Casus", caseTime, SearchState.modelREC["ModelName"]);
        }
      } else { DBErrorMessage(); }
      // The list is rebuilt even after a failed store, and resetUserRegimen is set for the new
      // case.
      ListCases(true);
      resetUserRegimen = true;
    }
    #endregion InsertCase
    #region CopyCase
    private void CopyCase(Boolean warn = true) {
      // The source case is loaded and its model and patient data are snapshotted through XML round
      // trips before InsertCase loads the new case. Its events, observations and patient are then
      // copied back into the new case.
      if (SearchState.caseID == 0 || SearchState.modelID == 0) { return; }
      LoadCase(SearchState.caseID, false, false);
      TWorkModel caseModel = TWorkModel.CreateFromXMLString(model.GetXML(false));
      MwpData patient = XmlTools.DeSerialize<MwpData>(XmlTools.Serialize(mwp, false));
      InsertCase(false, false);
      foreach (TObject obj in model.Objects.Values) {
        if (caseModel.Objects.ContainsKey(obj.Name)) {
          TObject o2 = caseModel.Objects[obj.Name];
          obj.Events.Clear();
          foreach (TEvent ev in o2.Events) {
            // Events are re-added with their Exclude flag kept. Objects missing from the new model
            // are skipped.
            obj.AddEvent(ev.Eval, ev.Tnul, ev.Tdur, ev.Tint, ev.Nevt, 0d).Exclude = ev.Exclude;
          }
        }
      }
      foreach (TVariable varb in model.Variables.Values) {
        if (caseModel.Variables.ContainsKey(varb.FullName)) {
          TVariable v2 = caseModel.Variables[varb.FullName];
          varb.Observations.Clear();
          foreach (TObservation ob in v2.Observations) {
            varb.AddObservation(ob.Tobs, ob.Value, false).Exclude = ob.Exclude;
          }
        }
      }
      mwp.Patient = patient.Patient;
      // Patient data is handed back to the plug-in manager and history is written before
      // UpdateCase builds and stores the model.
      pman.SetData("MwPharm", mwp); WriteHistory();
      UpdateCase(ActiveState.caseID, warn);
      ListCases(true);
      LoadCase(ActiveState.caseID, false, false);
    }
    #endregion CopyCase
    #region UpdateCase
    /// <summary>
    /// Date, model XML and diagram start as null. They are filled only for the active case; for any
    /// other case they are removed, so only the description is written.
    /// </summary>
    private void UpdateCase(Int32 caseID, Boolean warn = true) {
      if (caseID == 0) { return; }
      TRecord caseREC = new TRecord {
        { "CaseID", caseID },
        { "CaseDesc", txtCaseDesc.Value },
        { "CaseDate", null },
        { "ModelXML", null },
        { "RefCaseDiaID", null }
      };
      if (caseID == ActiveState.caseID) {
        Mwp2Eds();
        model.Sys.Tend.UnitValue = 0;   //Forces Auto
        // DoBuild returns XML whose Dorvoza root holds both TWorkModel and Diagram, and those two
        // nodes are extracted below.
        String xml = pman.DoBuild(ref model, true);
        caseREC["CaseID"]   = caseID;
        caseREC["CaseDate"] = DateExt.ToISO(mwp.Patient.Hsd, true);  //Patient Hsd sets as current Case Date
        XmlDocument doc = new XmlDocument(); doc.LoadXml(xml);
        String modXML = doc.SelectSingleNode("Dorvoza/TWorkModel").OuterXml;
        // The diagram is zipped and looked up with FindDiagram. An existing matching row is
        // reused; otherwise a new one is stored.
        String diaXML = Compress.Zip(doc.SelectSingleNode("Dorvoza/Diagram").OuterXml);
        caseREC["ModelXML"] = modXML;
        Int32 diagramID = FindDiagram(diaXML);
        if (diagramID == 0) { diagramID = StoreDiagram(diaXML); }
        caseREC["RefCaseDiaID"] = diagramID;
        ActiveState.modXML = modXML;
        ActiveState.diaXML = diaXML;
      } else {
        caseREC.Remove("CaseDate");
        caseREC.Remove("ModelXML");
        caseREC.Remove("RefCaseDiaID");
      }
      // UpdateOnly is used, so the case row must already exist.
      caseREC = dbMwPharm.Store("Casus", caseREC, null, EStoreMode.UpdateOnly);
      if (caseREC != null) {
        // The returned values are copied into the cached search and active records, so the lists
        // and fields show the new description without a reload.
        KeyedList<String, Object>.Update(SearchState.caseREC, caseREC);
        if (caseID == ActiveState.caseID) {
          KeyedList<String, Object>.Update(ActiveState.caseREC, caseREC);
        }
        if (warn) {
          DateTime cDate = ((String)caseREC["CaseDate"]).FromISO();  //Convert ISO string to DateTime
          String caseTime = String.Format(cult, "{0:d}", cDate);  //Get Local String
          // The message names the model from the browsed case, falling back to the active case
          // when nothing is browsed.
          if (SearchState.caseREC != null) {
            DBUpdateInsertMessage("Casus", caseTime, SearchState.caseREC["ModelName"]);
          } else {
            DBUpdateInsertMessage("Casus", caseTime, ActiveState.caseREC["ModelName"]);
          }
        }
      } else { DBErrorMessage(); }
    }
    #endregion UpdateCase
  }
}
