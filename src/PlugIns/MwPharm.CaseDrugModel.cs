/*
 * Loads a stored case into the working model and manages the drug, model and diagram records
 * behind it. LoadCase reads the joined case, model and drug row, builds one document from the
 * model XML and the diagram, loads it through the host, rejects incompatible models and then fills
 * every sheet. The records it opens are kept in ActiveState, while the drug and model screens work
 * on SearchState. Models are deleted or hidden, and imported from EDX files. Diagrams are shared
 * between models: each is stored once, found again by its hash and its full text, and kept zipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data.Odbc;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Text.RegularExpressions;
using Microsoft.Win32;

using Sysatro.Dialogs;
using Sysatro.Dorvoza.PlugIns;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.ModWrk;
using Sysatro.Dorvoza.ModObj;
using Sysatro.Dorvoza.MwpLib;
using Sysatro.Dorvoza.PatLib;
using Sysatro.Dorvoza.PluLib;
using Sysatro.Dorvoza.DatLib;
using Sysatro.Dorvoza.MatLib;
using Sysatro.Dorvoza.TheLib;

using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Drawing.Charts;

using Patient = Sysatro.Dorvoza.PatLib.Patient;

namespace Sysatro.Dorvoza.PlugIns {
	public partial class MwPharm : PlugInGear {
		/// <summary>
		/// Unknown, hidden or broken cases all end in ClearCase, so no half-loaded case is left
		/// behind. With defcase set, a failing default case is dropped and only reported in the
		/// status line, without a dialog.
		/// </summary>
		void LoadCase(int caseID, bool warn = false, bool defcase = false) {
			RFunc_Changed = false; // set to true, when user selects manually another RFunc.Value
			wsFitting.Visible = SheetVisibility.Visible;

			if(caseID == 0) {
				ClearCase();
				return;
			}

			TRecord rec = new TRecord { { "CaseID", caseID } };
			rec = dbMwPharm.Select("Casus INNER JOIN Model ON Casus.RefModelID = Model.ModelID INNER JOIN Drug ON Model.RefDrugID = Drug.DrugID", rec);

			if(rec != null && rec["HideCasus"].Convert(0) == 0) {
				ActiveState.caseREC = rec;
				ActiveState.caseID = rec["CaseID"].Convert(0);
				ActiveState.modID = rec["RefModelID"].Convert(0);
				ActiveState.diaID = rec["RefCaseDiaID"].Convert(0);
				ActiveState.drugID = rec["RefDrugID"].Convert(0);

				SetDefaultCase(ActiveState.caseID);
			} else {
				if(defcase) {
					SetDefaultCase(null);
					pman.DoStatus(Msg("msgDbDefCaseErr"));
				} else
					MessageDialog.Display(wbPlugin, Msg("msgDbLoadCaseErr"), Msg("msgDbError"), MessageBoxButtons.OK);

				ClearCase();
				wsPatient.Select();
				return;
			}

			string modXML = rec["ModelXML"].Convert<string>((string)null);
			string diaXML = LoadDiagram(ActiveState.diaID);

			if(modXML == null || diaXML == null) {
				MessageDialog.Display(wbPlugin, Msg("msgDbDiaXmlErr"), Msg("msgDbError"), MessageBoxButtons.OK);
				ClearCase();
				wsPatient.Select();
				return;
			}

			// The model and the diagram are separate fragments, and the Dorvoza root makes them
			// one document that LoadXml can parse.
			string XML = "<Dorvoza>" + modXML + diaXML + "</Dorvoza>";

			XML = pman.DoLoad(XML, ref model);

			if(!IsModelCompatible(model)) {
				MessageDialog.Display(wbPlugin, Msg("msgModInc"), Msg("msgModError"), MessageBoxButtons.OK);
				ClearCase();
				wsPatient.Select();
				return;
			}

			ValidateFitModel(model);

			XmlDocument xdoc = new System.Xml.XmlDocument();
			xdoc.LoadXml(XML);

			// The model XML is kept as text, but the diagram is zipped, which is the form
			// LoadDiagram unzips.
			ActiveState.modXML = xdoc.SelectSingleNode("Dorvoza/TWorkModel").OuterXml;
			ActiveState.diaXML = Compress.Zip(xdoc.SelectSingleNode("Dorvoza/Diagram").OuterXml);

			mwp = pman.GetData<MwpData>("MwPharm");

			// The first load of a case creates the patient clock in the local zone, starting and
			// ending at the case date, and writes it back, so later loads find it.
			if(mwp.Patient == null) {
				mwp.Patient = new Sysatro.Dorvoza.MwpLib.Patient(TimeZoneInfo.Local.Id);
				mwp.Patient.Hsd = rec["CaseDate"].FromISO(convert: true);
				mwp.Patient.Hed = mwp.Patient.Hsd;
				pman.SetData<MwpData>("MwPharm", mwp);
			}

			if (mwp.Patient.Hsd == default(DateTime))
			{
				mwp.Patient.Hsd = DateTime.Now;
			}

			if (mwp.Patient.Hed == default(DateTime))
			{
				mwp.Patient.Hed = DateTime.Now;
			}

			// FixModelDST runs only for data still flagged as clock time, but FixSequenceDST runs
			// on every load. Both act on the loaded model before the sheets are filled from it.
			if(mwp.Patient.Fix)
				mwp.Patient.FixModelDST(model);

			mwp.Patient.FixSequenceDST(model);

			PatchModel();

			txtPatLastMed.Value = mwp.Drug.Name;

			BPatient P = model.FindObject<BPatient>("P");

			// With fixed settings the renal function depends on the patient's age at the history
			// start. For example, an age of 0.3 gives the neonatal choice, 3 gives the child
			// choice and 40 gives the adult one.
			if(set.RFuncFixed) {
				double age = Patient.CalcAge(mwp.Patient.Dob, mwp.Patient.Hsd, DateExt.EDateDiffUnit.Year);

				if(age < 0.5)
					txtPatRFunc.Value = RFunc[set.RFuncNeo];
				else if(age < 18)
					txtPatRFunc.Value = RFunc[set.RFuncChild];
				else
					txtPatRFunc.Value = RFunc[set.RFunc];

				txtPatRFuncW.Value = RFuncW[set.RFuncW];
				txtPatKChild.Value = set.KChild;

			} else {
				Dictionary<Patient.ERFunc, string> RFuncAge = this.RFuncAge();

				// The model's RFunc symbol holds the enum value as a number. If that value is not
				// in RFuncAge, the shown value is used, so the comparison below finds no change.
				// RFunc_Changed becomes true only when a known model value differs from the shown
				// one.
				Patient.ERFunc refRFunc = (Patient.ERFunc)(int)P.Symbols["RFunc"].UnitValue;

				if (!RFuncAge.ContainsKey(refRFunc))
				{
					refRFunc = RFunc.Key(txtPatRFunc.Text);
				}
				if(RFunc.Key(txtPatRFunc.Text) != refRFunc)
					RFunc_Changed = true;

				txtPatRFuncW.Value = RFuncW[(Patient.ERFuncW)(int)P.Symbols["RFuncW"].UnitValue];
				txtPatRFunc.Value = RFunc[refRFunc];
				txtPatKChild.Value = P.Symbols["KChild"].UnitValue;
			}

			UpdateDom();

			WriteParms(null);
			WriteFitSettings(null);
			WriteHistory();
			WriteDoseSettings(true);
			WriteDialysisSettings();
			UpdatePGxLists(null);
			WritePatientBox();

			Mwp2Eds();

			// These resets run after the sheets are written, so they start the case without a user
			// regimen, a scale factor or an inserted dose.
			resetUserRegimen = true;

			SafeSelect(wsHistory);
			DeleteInitialCurve();

			txtSimPage.Value = PageSize[EPageSize.Full];
			factorX = 0;
			isDoseInserted = false;
		}

		void DeleteDrug(bool warn = true) {
			TRecord rec = SearchState.drugREC;

			if(rec == null) return;

			// Holding Shift forces a real delete. Without PATCH002 the Hide columns are absent, so
			// a real delete is the only way.
			if(Keyboard.IsKeyDown(Keys.ShiftKey) || !PATCH002) {
				if(warn) {
					string tips = Msg("msgDbCasesAffected");

					if (!DBDeleteMessage("Drug", rec["DrugName"], null, tips))
					{
						return;
					}
				}
				dbMwPharm.Delete("Drug", rec);

				// The open case is cleared only if a patient is active and the deleted drug is the
				// drug of that case.
				if(ActiveState.patID != 0 && SearchState.drugID == ActiveState.drugID) {
					ClearCase();
					ListCases(true);
				}
			} else {
                if(warn) {
					string tips = Msg("msgDbCasesNotAffected");

					if(!DBDeleteMessage("Drug", rec["DrugName"], null, tips))
						return;
                }

                // Hiding keeps the row, so cases that use it stay valid, but the name gets the id
                // as a prefix, e.g. id 12 and "abc" give "12~abc". This frees the plain name for a
                // new drug.
                string name = rec["DrugID"].ToString() + "~" + rec["DrugName"].ToString();
                string local = name;
                if(rec["DrugNameLOC"] != null)
                    local = rec["DrugID"].ToString() + "~" + rec["DrugNameLOC"].ToString();

                rec = new TRecord() {
                        { "DrugID", rec["DrugID"] },
                        { "DrugName", name },
                        { "DrugNameLOC", local },
                        { "HideDrug", 1 }
	                };

                dbMwPharm.Store("Drug", rec, mode: EStoreMode.Update);
			}

			SearchState.modelREC = null;
			SearchState.drugREC = null;

			SearchState.drugID = SearchState.modelID = 0;

			ListDrugs(true);
		}

		void UpdateDrug(EStoreMode mode, bool warn = true) {
			if(mode == EStoreMode.Update && SearchState.drugID == 0)
				return;

			TRecord rec = new TRecord() {
				{ "DrugID", SearchState.drugID },
				{ "DrugName", txtDrugName.Value },
				{ "ATCode", txtDrugATC.Value },
				{ "DrugDesc", txtDrugDesc.Value},
				{ "LastModified", DateTime.Now.ToISO() }
			};

			// An insert drops DrugID, so the store assigns a new one, and starts the local name
			// equal to the name.
			if(mode == EStoreMode.Insert)
				rec.Add("DrugNameLOC", txtDrugName.Value);

			if(mode == EStoreMode.Insert)
				rec.Remove("DrugID");

            rec = dbMwPharm.Store("Drug", rec, "DrugID", mode);

			if(rec != null) {
				SearchState.drugREC = rec;
				SearchState.drugID = rec["DrugID"].Convert(0);

				if(warn)
				{
					DBUpdateInsertMessage("Drug", rec["DrugName"], null);
				}
			} else {
				DBErrorMessage();
			}

			ListDrugs(true);
		}

		void DefaultModel(bool warn = true) {
			if(SearchState.drugID == 0 || SearchState.modelID == 0)
				return;

			TRecord rec = new TRecord() {
				{ "DrugID", SearchState.drugID },
				{ "DefModelID", SearchState.modelID  }
			};

			rec = dbMwPharm.Store("Drug", rec, mode: EStoreMode.Update);

			if(rec != null) {
				// The stored row also replaces the cached entry of the selected list item, so the
				// list shows the new default without a reload.
				SearchState.drugREC = SearchState.drugLIST[lstDrug.ListIndex] = rec;

				if(warn) {
					string warntxt = Msg("msgModDrugDef");
					warntxt = string.Format(warntxt, txtModelName.Text, txtDrugName.Text);
					MessageDialog.Display(wbPlugin, warntxt, Msg("msgModDef"), MessageBoxButtons.OK);
				}
			} else {
				DBErrorMessage();
			}
		}

		void DeleteModel(bool warn = true) {
			TRecord rec = SearchState.modelREC;

			if(rec == null) return;

			if(Keyboard.IsKeyDown(Keys.ShiftKey) || !PATCH002) {
				if (warn)
				{
					string tips = Msg("msgDbCasesAffected");

					if (!DBDeleteMessage("Model", rec["ModelName"], null, tips))
					{
						return;
					}
				}
				dbMwPharm.Delete("Model", rec);

				// Unlike DeleteDrug, only the case is cleared here. The case list is rebuilt below
				// for both branches.
				if(ActiveState.patID != 0 && SearchState.modelID == ActiveState.modID) {
					ClearCase();
				}
			} else {
				if(warn) {
					string tips = Msg("msgDbCasesNotAffected");

					if(!DBDeleteMessage("Model", rec["ModelName"], null, tips))
						return;
				}

				// The same id prefix as for drugs, e.g. model 7 "xyz" becomes "7~xyz" with
				// HideModel set to 1.
				string name = rec["ModelID"].ToString() + "~" + rec["ModelName"].ToString();

				rec = new TRecord() {
					{ "ModelID", rec["ModelID"] },
					{ "ModelName", name },
					{ "HideModel", 1 }
				};

				dbMwPharm.Store("Model", rec, mode: EStoreMode.Update);
			}

			SearchState.modelREC = null;
			SearchState.modelID = 0;

			ListModels(true);
			ListCases(true);
		}

		void UpdateModel(bool warn = true) {
			if(SearchState.modelID == 0)
				return;

			TRecord rec = new TRecord() {
				{ "ModelID", SearchState.modelID },
				{ "ModelName", txtModelName.Value },
				{ "PubMedID", txtModelPMID.Value },
				{ "ModelDesc", txtModelDesc.Value }
			};

			rec = dbMwPharm.Store("Model", rec, mode: EStoreMode.Update);

			if(rec != null) {
				SearchState.modelREC = rec;

				if(warn)
				{
					DBUpdateInsertMessage("Model", rec["ModelName"], null);
				}
			} else {
				DBErrorMessage();
			}

			ListModels(true);
		}

		void CopyModel(bool warn = true) {
			if(SearchState.modelID == 0) return;

			TRecord rec = new TRecord() {{ "ModelID", SearchState.modelID }};
			rec = dbMwPharm.Select("Model", rec);

			if(rec != null) {
				// Without ModelID the stored row becomes a new model, and the trailing "~" keeps
				// its name apart, e.g. "xyz" becomes "xyz~".
				rec.Remove("ModelID");

				rec.MoveFirst("ModelName"); // sorting order in edit box
				rec["ModelName"] += "~";

				rec = dbMwPharm.Store("Model", rec, "ModelID", mode: EStoreMode.Auto);

				ListModels(false);
			}
		}

		void ImportModel(bool warn = true) {
			string filename = "";
			string path = Application.StartupPath + @"\Models\EDX\MwPharm";
			string filter = "Dorvoza EDX File (*.edx)|*.edx";

			// Bulk case import from Excel is offered only while a model is selected.
			if (SearchState.modelID != 0)
				filter += "|Excel XLS? File (*.xls?)|*.xls?";

			if(FileBox.OpenFile(ref filename, path, "edx", filter)) {
				if(Path.GetExtension(filename).ToLower().StartsWith(".xls")) {
					try {
						BulkImportCases(filename);
						wsPatient.Select();
					} catch(Exception e) {
						string title = Msg("msgImpError");
						string err = Msg("msgImpStop") + ": " + e.Message;

						if(ActiveState.patID == 0)
							MessageDialog.Display(wbPlugin, err, title, MessageBoxButtons.OK);
						else
							pman.DoStatus(err);
					}
					return;
				}

				XmlDocument xdoc = new System.Xml.XmlDocument();
				xdoc.Load(filename);

				string modXML =	xdoc.SelectSingleNode("Dorvoza/TWorkModel").OuterXml;
				string diaXML = Compress.Zip(xdoc.SelectSingleNode("Dorvoza/Diagram").OuterXml);

				TWorkModel wmod;

				try {
					wmod = TWorkModel.CreateFromXMLString(modXML);
				} catch (Exception ex) {
					pman.DoStatus(Msg("msgImpStop") + ": " + ex.Message);
					MessageDialog.Display(wbPlugin, ex.Message, Msg("msgImpStop"), MessageBoxButtons.OK);
					return;
				}

				string msg, error;
				// With all set to true every missing part is listed. The details in brackets are
				// removed and "ERROR :" becomes "-", so the user sees a short list.
				if(!Sysatro.Dorvoza.MwpLib.Utility.IsModelCompatible(wmod, out msg, out error, true)) {
					pman.DoStatus(Msg("msgImpStopModInc"));
                    msg = Regex.Replace(msg, @"\(.*?\)", ""); // remove expr
                    msg = msg.Replace("ERROR :", "-");
					MessageDialog.Display(wbPlugin, Msg("msgImpStopModInc") + "\n\n" + msg, Msg("msgImpError"), MessageBoxButtons.OK);
					return;
				}

				string version;
				if(!wmod.IsVersionCompatible(out version)) {
					pman.DoStatus(Msg("msgImpStopModInc"));
					MessageDialog.Display(wbPlugin, Msg("msgImpStopModInc") + "\n\n" + version, Msg("msgImpError"), MessageBoxButtons.OK);
					return;
				}

				ValidateFitModel(wmod);

				// Only the population model is stored. The end time is set to 0, the observations
				// are removed and the population values are set on the parameters and variables.
				wmod.Sys.Tend.UnitValue = 0;

				foreach(TVariable var in wmod.Variables.Values)
					var.Observations.Clear();

				wmod.SetPopParm();
				wmod.SetPopVar();

				TPolyMon PK = wmod.FindObject<TPolyMon>("PK");

				MwpData mwp = GetMwpData(wmod, false);

				string prefix = "";

				// The folder name gives the model name a leading mark, e.g. a file under "Models#"
				// gives "#".
				if(filename.Contains("Models!"))
					prefix = "!";
				else if(filename.Contains("Models#"))
					prefix = "#";
				else if(filename.Contains("Models@"))
					prefix = "@";

				// A model without plug-in data takes its drug name from the drug box and its
				// compartment counts from PK. A missing model name becomes "MyModel".
				if(mwp.Drug.Name == null) {
					mwp.Drug.Name = txtDrugName.Text;
					mwp.Drug.NameLOC = mwp.Drug.Name;
					mwp.Drug.NameMOD = "MyModel";
					mwp.Drug.Ncomp = mwp.Drug.Pcomp = (int)PK.Ncomp.UnitValue;
				} else if(mwp.Drug.NameMOD == null) {
					mwp.Drug.NameMOD = "MyModel";
				}

				SetMwpData(wmod, mwp, true);

				modXML = wmod.GetXML(false);

				int diagramID;

				// An identical diagram already in the database is reused, and only a new one is
				// stored.
				diagramID = FindDiagram(diaXML);

				if(diagramID == 0)
					diagramID = StoreDiagram(diaXML);

				int drugID = SearchState.drugID;
				// For example, prefix "#", NameMOD "MyModel" and 2 compartments give
				// "#MyModel_C2".
				string modName = prefix + mwp.Drug.NameMOD + "_C" + mwp.Drug.Ncomp.ToString();

				TRecord rec = new TRecord { { "ModelName", modName } };
				rec = dbMwPharm.Select("Model", rec);

				string suffix = "";

				// A model of that name already exists. Yes keeps the name and the drug of the
				// existing model. No files it under the current drug with the first free suffix,
				// trying "~1", then "~2", and so on. Cancel stops the import.
				if(rec != null) {
					drugID = rec["RefDrugID"].Convert(0);

					string warntxt = String.Format(Msg("msgModUsed1") + " ", modName);
					if(drugID == SearchState.drugID)
						warntxt += Msg("msgModUsed2") + "\n\n";
					else
						warntxt += Msg("msgModUsed3") + "\n\n";
					warntxt += Msg("msgModUsed4");

					DialogResult dr = MessageDialog.Display(wbPlugin, warntxt, Msg("msgDatabase"), MessageBoxButtons.YesNoCancel);

					switch(dr) {
						case DialogResult.Cancel: return;
						case DialogResult.Yes:
							suffix = "";
							break;
						default: // no
						{
							drugID = SearchState.drugID;

							for(int i = 1; rec != null; i++) {
								suffix = "~" + i;
								rec = dbMwPharm.Select("Model", new TRecord { { "ModelName", modName + suffix } });
							}
						}
						break;
					}
				}

				txtModelPMID.Value = null;
				txtModelDesc.Value = null;

				string drugdesc, drugatc, modelDesc, pubmed;

				GetC01Notes(wmod, out drugdesc, out drugatc, out modelDesc, out pubmed);

				txtModelDesc.Value = modelDesc;
				txtModelPMID.Value = pubmed;

				rec = new TRecord() {
				{ "ModelName", modName + suffix },
				{ "RefDrugID", drugID },
				{ "PubMedID", txtModelPMID.Value },
				{ "ModelDesc", txtModelDesc.Value },
				{ "PopulationXML", modXML },
				{ "RefModDiaID", diagramID }
			    };

				rec = dbMwPharm.Store("Model", rec, "ModelID", mode: EStoreMode.Auto);

				{
					// The description and ATC code found in the C01 notes update the model's drug
					// only when at least one of them is present.
					TRecord drugRec = new TRecord() {
						{ "DrugID", drugID }
					};

					drugRec = dbMwPharm.Select("Drug", drugRec);

					if(drugRec != null) {
						if(drugdesc != null)
							drugRec["DrugDesc"] = txtDrugDesc.Value = drugdesc;

						if(drugatc != null)
							drugRec["ATCode"] = txtDrugATC.Value = drugatc;

						if(drugdesc != null || drugatc != null)
							dbMwPharm.Store("Drug", drugRec, "DrugID", EStoreMode.Update);
					}
				}

				if(rec != null) {
					SearchState.modelREC = rec;
					SearchState.modelID = rec["ModelID"].Convert(0);

					if(warn) {
						DBUpdateInsertMessage("Model", rec["ModelName"], null);
					}
				} else {
					DBErrorMessage();
				}

				ListModels(true);
			}
		}

		string LoadDiagram(int diagramID) {
			TRecord rec = new TRecord() {
				{ "DiagramID", diagramID }
			};

			rec = dbMwPharm.Select("Diagram", rec);

			// A missing row or an empty DiagramXML gives null, which LoadCase reports as a diagram
			// error.
			if(rec == null || rec["DiagramXML"] == null)
				return null;

			return Compress.UnZip(rec["DiagramXML"].Convert(""));
		}

		int StoreDiagram(string diaXML) {
			// The hash is stored with the diagram so FindDiagram can look up candidates by it. The
			// insert returns the row with its new DiagramID.
			string hashcode = Encryption.CalculateMD5Hash(diaXML);

			TRecord rec = new TRecord {
				{ "HashCode", hashcode },
				{ "DiagramXML", diaXML }
			};

			rec = dbMwPharm.Store("Diagram", rec, "DiagramID", EStoreMode.Insert);
			return (int)rec["DiagramID"];
		}

		int FindDiagram(string diaXML) {
			int diagramID = 0;

			string hashcode = Encryption.CalculateMD5Hash(diaXML);

			TRecord rec = new TRecord { { "HashCode", hashcode } };
			List<TRecord> list = dbMwPharm.List("Diagram", rec);

			// The hash only narrows the search, and the full text must match as well. If several
			// rows match, the last one wins, and 0 means none.
			if(list != null)
				foreach(TRecord rc in list) {
					string dia = rc["DiagramXML"].Convert("");
					if(diaXML == dia)
						diagramID = (int)rc["DiagramID"];
				}

			return diagramID;
		}	

		void ActiveCase() {
			ListCases(true);
			// If the active case is not in the filtered list, the filter is switched to its case
			// date and the list is rebuilt, so the case can be found.
			if(lstCase.ListIndex == -1 && ActiveState.caseREC != null) {
				chxCaseDate.Checked = true;
				filCaseDateDrug.Value = ActiveState.caseREC["CaseDate"].ToString();
				ListCases(false);
			}
		}
	}

}
