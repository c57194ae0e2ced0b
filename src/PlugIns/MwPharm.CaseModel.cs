/*
 * Part of the MwPharm plug-in: the Case screen's members. The loaded case's model (field model) carries
 * the plug-in's data (mwp) in its Applications; a backup of it is kept while the host edits the model.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SpreadsheetGear;
using Sysatro.Dialogs;
using Sysatro.Dorvoza.DatLib;
using Sysatro.Dorvoza.MatLib;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.ModObj;
using Sysatro.Dorvoza.ModWrk;
using Sysatro.Dorvoza.MwpLib;
using Sysatro.Dorvoza.PluLib;

namespace Sysatro.Dorvoza.PlugIns
{
    public partial class MwPharm : PlugInGear
    {
        /// <summary>The model as last known good (BackupModel), for RestoreModel.</summary>
        string backupXML;

        private void BackupModel() { backupXML = model.GetXML(false); }
        private void RestoreModel() { if (backupXML != null) model = TWorkModel.CreateFromXMLString(backupXML); }

        /// <summary>
        /// The plug-in's data into the model. A new history start hsd keeps the doses and observations
        /// at their dates: their times (hours from the start) move by the change of the start.
        /// The History rows, when a case is active, give the events and observations (His2Eds);
        /// the model's patient P takes the active patient's status at the history start.
        /// </summary>
        private void Mwp2Eds(DateTime hsd = default(DateTime))
        {
            if (hsd != default(DateTime) && hsd != mwp.Patient.Hsd)
            {
                double dt = mwp.Patient.DifHours(hsd, mwp.Patient.Hsd);
                foreach (TObject obj in model.Objects.Values) foreach (TEvent ev in obj.Events) ev.Tnul += dt;
                foreach (TVariable v in model.Variables.Values) foreach (TObservation ob in v.Observations) ob.Tobs += dt;
                mwp.Patient.Hsd = hsd;
            }
            His2Eds();
            BPatient P = model.FindObject<BPatient>("P", false);
            if (P != null && ActiveState.patREC != null)
            {
                XPatient pat = new XPatient(); ReadStatus(pat, mwp.Patient.Hsd);
                foreach (var f in typeof(XPatient).GetFields())
                    if (f.GetValue(pat) is XPatient.Symbol s && P.Symbols.TryGetValue(f.Name, out TSymbol sym)) sym.Value = sym.Vini = s.Value;
            }
            pman.SetData("MwPharm", mwp);
        }

        /// <summary>The model's plug-in data into mwp.</summary>
        private void Eds2Mwp() { mwp = pman.GetData<MwpData>("MwPharm"); }

        /// <summary>A Bayesian fit needs a fitted parameter with a population (Bayes) value.</summary>
        private void ValidateFitModel(TWorkModel model)
        {
            if (!model.Parameters.Values.Any(p => p.Fitted && p.Bayes)) model.Fitter.Settings.Bayes = false;
        }

        /// <summary>The drug's reference object when the model file names none: its first TReference.</summary>
        private void PatchModel()
        {
            if (mwp.Drug.Ref == null) mwp.Drug.Ref = model.Objects.Values.OfType<TReference>().Select(r => r.Name).FirstOrDefault();
        }

        /// <summary>
        /// The C01 note of a model file: lines "@DRUG:", "@ATC:" and "@PMID:" give the drug's
        /// description, ATC code and the PubMed id; the other lines the model's description.
        /// </summary>
        private void GetC01Notes(TWorkModel model, out string drugDesc, out string drugATC, out string modelDesc, out string pubmed)
        {
            drugDesc = drugATC = modelDesc = pubmed = null;
            TObject c01;
            if (!model.Objects.TryGetValue("C01", out c01) || c01.Notes == null) return;
            foreach (string line in c01.Notes.Split('\n').Select(l => l.Trim()).Where(l => l != ""))
            {
                string value = line.Substring(line.IndexOf(':') + 1).Trim();
                if (line.StartsWith("@DRUG:")) drugDesc = value;
                else if (line.StartsWith("@ATC:")) drugATC = value;
                else if (line.StartsWith("@PMID:")) pubmed = value;
                else modelDesc = modelDesc == null ? line : modelDesc + "\n" + line;
            }
        }

        /// <summary>The selected case as a model file (model and diagram), saved where the user says.</summary>
        private void ExportCase(bool warn)
        {
            TRecord rec = dbMwPharm.Select("Casus", new TRecord { { "CaseID", SearchState.caseID } });
            string diaXML = rec == null ? null : LoadDiagram(rec["RefCaseDiaID"].Convert(0));
            if (diaXML == null) { DBErrorMessage(); return; }
            string file = string.Format("{0}_{1}_{2:yyyyMMdd-HHmm}.edx", txtPatHeader.Text.Trim(), txtCaseModel.Text,
                                        rec["CaseDate"].FromISO(true)).Replace(' ', '_');
            foreach (char c in Path.GetInvalidFileNameChars()) file = file.Replace(c, '_');
            if (!FileBox.SaveFile(ref file, DocPath, "edx", "Dorvoza EDX File (*.edx)|*.edx")) return;
            File.WriteAllText(file, "<Dorvoza>" + rec["ModelXML"] + diaXML + "</Dorvoza>");
            if (warn) MessageDialog.Display(wbPlugin, file, Msg("msgCaseExported"), MessageBoxButtons.OK);
            pman.DoStatus(Msg("msgCaseExported") + " : " + file);
        }

        /// <summary>
        /// New cases of the selected model from a workbook file: below its first sheet's header row, a row
        /// gives the patient number, name, birth date and the case's description; a patient number not in
        /// the Patient table adds the patient. The cases hold no doses yet. A database error stops the import.
        /// </summary>
        private void BulkImportCases(string file)
        {
            IWorksheet ws = Factory.GetWorkbookSet().Workbooks.Open(file).Worksheets[0];
            TWorkModel pop = TWorkModel.CreateFromXMLString(SearchState.modelREC["PopulationXML"].ToString());
            foreach (TObject obj in pop.Objects.Values) obj.Events.Clear();
            foreach (TVariable v in pop.Variables.Values) v.Observations.Clear();
            int n = 0;
            for (int row = 1; row < ws.UsedRange.Row + ws.UsedRange.RowCount; row++)
            {
                IRange cells = ws.Cells[row, 0, row, 3];
                if (cells[0, 0].Text == "") continue;
                TRecord pat = dbMwPharm.Select("Patient", new TRecord { { "PatNum", cells[0, 0].Text } })
                    ?? dbMwPharm.Store("Patient", new TRecord { { "PatNum", cells[0, 0].Text }, { "PatName", cells[0, 1].Text },
                                                               { "PatDob", cells[0, 2].Value.ToISO(false) } }, "PatID", EStoreMode.Insert);
                TRecord rec = pat == null ? null : dbMwPharm.Store("Casus", new TRecord {
                    { "RefModelID", SearchState.modelID }, { "RefCaseDiaID", SearchState.modelREC["RefModDiaID"] },
                    { "RefPatID", pat["PatID"] }, { "CaseDate", DateTime.Now.ToISO() }, { "CaseDesc", cells[0, 3].Text },
                    { "ModelXML", pop.GetXML(false) } }, "CaseID", EStoreMode.Insert);
                if (rec == null) throw new Exception(dbMwPharm.Error);
                n++;
            }
            pman.DoStatus(string.Format(Msg("msgImpCases"), n));
        }
    }
}
