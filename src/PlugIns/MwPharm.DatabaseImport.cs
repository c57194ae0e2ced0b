/*
 * Database messages, the plug-in's data in a model (MwpData under Applications/MwPharm) and the
 * import of a model file's drug and model into the Drug and Model tables (ApplyPatchFile).
 */
using System;
using System.Windows.Forms;
using Sysatro.Dorvoza.DatLib;
using Sysatro.Dorvoza.MatLib;
using Sysatro.Dorvoza.ModWrk;
using Sysatro.Dorvoza.MwpLib;
using Sysatro.Dorvoza.PluLib;
using Sysatro.Dorvoza.XmlLib;

namespace Sysatro.Dorvoza.PlugIns
{
    public partial class MwPharm : PlugInGear
    {
        /// <summary>Asks whether to delete the row name (name2) of table, with tips; true on Yes.</summary>
        private bool DBDeleteMessage(string table, object name, object name2, string tips)
        {
            string text = string.Format(Msg("msgDbDelete"), Msg("msgTbl" + table), DBNames(name, name2));
            if (!string.IsNullOrEmpty(tips)) text += "\n\n" + tips;
            return MessageDialog.Display(wbPlugin, text, Msg("msgDatabase"), MessageBoxButtons.YesNo) == DialogResult.Yes;
        }

        /// <summary>Tells that the row name (name2) of table is stored.</summary>
        private void DBUpdateInsertMessage(string table, object name, object name2)
        {
            string text = string.Format(Msg("msgDbStored"), Msg("msgTbl" + table), DBNames(name, name2));
            MessageDialog.Display(wbPlugin, text, Msg("msgDatabase"), MessageBoxButtons.OK);
        }

        /// <summary>Shows the database's last error.</summary>
        private void DBErrorMessage()
        {
            pman.DoStatus(Msg("msgDbError") + " : " + dbMwPharm.Error);
            MessageDialog.Display(wbPlugin, dbMwPharm.Error, Msg("msgDbError"), MessageBoxButtons.OK);
        }

        private static string DBNames(object name, object name2)
        {
            return name2 == null ? "" + name : name + " - " + name2;
        }

        /// <summary>The model's MwPharm data, a new one when it has none (create: put into the model too).</summary>
        private MwpData GetMwpData(TWorkModel model, bool create)
        {
            string xml;
            if (model.Applications.TryGetValue("MwPharm", out xml) && !string.IsNullOrEmpty(xml))
            {
                return XmlTools.DeSerialize<MwpData>(xml);
            }
            MwpData data = new MwpData();
            if (create) SetMwpData(model, data, true);
            return data;
        }

        /// <summary>Writes data into the model when store (as the host keeps it: XmlSerializer).</summary>
        private void SetMwpData(TWorkModel model, MwpData data, bool store)
        {
            if (store) model.Applications["MwPharm"] = XmlTools.Serialize(data, false);
        }

        /// <summary>Adds the drug of a model file to the Drug table; its DrugID, 0 when that failed.</summary>
        private int ImportDrug(TWorkModel model, MwpData data, string file, bool warn)
        {
            TRecord rec = new TRecord {
                { "DrugName", data.Drug.Name },
                { "DrugNameLOC", data.Drug.NameLOC ?? data.Drug.Name },
                { "LastModified", DateTime.Now.ToISO() },
                { "HideDrug", 0 }
            };
            rec = dbMwPharm.Store("Drug", rec, "DrugID", EStoreMode.Insert);
            if (rec == null)
            {
                if (warn) MessageDialog.Display(wbPlugin, file + "\n\n" + dbMwPharm.Error, Msg("msgImpError"), MessageBoxButtons.OK);
                return 0;
            }
            return rec["DrugID"].Convert(0);
        }

        /// <summary>
        /// Adds the model to the Model table under the drug, named as ApplyPatchFile names it
        /// (NameMOD_Cn of its MwpData); its ModelID, 0 when that failed.
        /// </summary>
        private int ImportModel(TWorkModel model, int drugID, int diagramID, bool warn)
        {
            MwpData data = GetMwpData(model, false);
            TRecord rec = new TRecord {
                { "ModelName", (data.Drug.NameMOD ?? data.Drug.Name) + "_C" + data.Drug.Ncomp },
                { "RefDrugID", drugID },
                { "RefModDiaID", diagramID },
                { "PopulationXML", model.GetXML(false) },
                { "HideModel", 0 }
            };
            rec = dbMwPharm.Store("Model", rec, "ModelID", EStoreMode.Insert);
            if (rec == null)
            {
                if (warn) DBErrorMessage();
                return 0;
            }
            return rec["ModelID"].Convert(0);
        }
    }
}
