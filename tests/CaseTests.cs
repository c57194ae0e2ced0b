// P5: drugs, models and cases of the Case sheet as a user drives them, then the filters.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Windows.Forms;
using Sysatro.Dorvoza;
using Sysatro.Dorvoza.PlugIns;
using Sysatro.Dorvoza.PluLib;
using Xunit;

namespace MwPharm.Tests
{
    public class CaseTests : PlugInTest
    {
        IControlFormat L(string name) => Field<IControlFormat>(name);
        int N(string list) => L(list).ListCount;
        bool On(string box) => Field<ShapeCheckBox>(box).Checked;
        /// <summary>
        /// Selecting the field and typing through Ui lets the plugin react as to a user's keys,
        /// unlike assigning Value directly, which the tests use to clear a field.
        /// </summary>
        void Type(string field, string text) { F(field).Select(); Ui.Type(View, text); }
        /// <summary>Clicks the shape; a message box is answered with Enter (OK, Yes): its text.</summary>
        new string Click(string shape)
        {
            // Stays null when no message box opens during the click, so Click then returns null.
            string box = null;
            // The dialog handler is set up before the click and removed by the using block after
            // it; it reads the dialog's txtMessage range and then presses Enter.
            using (Ui.When<MessageDialog>(d => { var v = Ui.Field<WorkbookView>(d, "view"); box = v.ActiveWorksheet.Range["txtMessage"].Text; Ui.Key(v, Keys.Enter); }))
                Ui.Click(View, shape);
            return box;
        }
        /// <summary>
        /// After ListIndex is set, OnShapeAction is called with the list's own shape so the plugin
        /// acts on the pick as a user's selection would.
        /// </summary>
        void Pick(string list, int index) { L(list).ListIndex = index; host.Plugin.OnShapeAction(View, new ShapeActionEventArgs(View.ActiveWorksheet.Shapes[list])); }

        /// <summary>An adult made active, the Case sheet.</summary>
        void Begin() { ActivePatient(); Show("Case"); }

        /// <summary>Inserts the drug, imports the model file: the message box's text.</summary>
        string Import(string drug, string file = "gentamicin_adult_C1.edx")
        {
            string box = null;
            // The drug is named and inserted first, then the model file is given through Answer
            // before the import click that opens the Open dialog.
            Ui.Run(() => { Type("txtDrugName", drug); Click("butDrugInsert"); Answer(Path.Combine(plugin, "Models", "EDX", "MwPharm", file), "Open"); box = Click("butModelImport"); });
            return box;
        }

        [Fact]
        public void P5_a_drug_and_its_imported_model_are_updated_copied_made_default_and_deleted()
        {
            Begin();
            Import("gentamicin");
            Assert.Equal("gentamicin_adult_C1", F("txtModelName").Text);
            Ui.Run(() =>
            {
                Type("txtModelPMID", "87654321"); Click("butModelUpdate");
                // The PubMed ID is checked as the address of the hyperlink in the cell just left
                // of the ID field.
                Assert.Equal("https://pubmed.ncbi.nlm.nih.gov/87654321", Ui.Field<string>(F("txtModelPMID").Offset(0, -1).Hyperlinks[0], "address"));
                Click("butModelCopy");
                Assert.Equal(2, N("lstModel"));
                Click("butModelDefault");
                Click("butModelDelete");
                Type("txtDrugATC", "J01GB03"); Click("butDrugUpdate");
                Type("txtDrugName", "aspirin"); Click("butDrugInsert");
                Assert.Equal(2, N("lstDrug"));
                // Aspirin has no model, so the count drops from 2 to 1.
                Ui.Click(View, "chxDrugAll"); // drugs with a model only
                Assert.Equal(1, N("lstDrug"));
                // Deleting the only listed drug leaves 0, because aspirin stays hidden by the
                // filter.
                Pick("lstDrug", 0); Click("butDrugDelete");
                Assert.Equal(0, N("lstDrug"));
                F("txtDrugName").Value = null;
                Assert.Contains("NOT NULL", Click("butDrugInsert")); // a drug needs a name
            });
            // A model file whose TWorkModel and Diagram elements are empty, which the import
            // refuses with the message checked next.
            File.WriteAllText(Path.Combine(dir, "bad.edx"), "<Dorvoza><TWorkModel /><Diagram /></Dorvoza>");
            Assert.StartsWith("Import stopped: the model does not fit", Import("aspirin", Path.Combine(dir, "bad.edx")));
            // A deleted model stays in the table, hidden and with '~' in its name, still holding
            // the PubMed ID set before the copy.
            Assert.Equal("87654321|1", Sql("SELECT PubMedID || '|' || HideModel FROM Model WHERE ModelName LIKE '%~%';"));
            // The deleted drug also stays, as row 1: hidden, renamed "1~gentamicin", with its ATC
            // code and default model 2 kept.
            Assert.Equal("1~gentamicin|J01GB03|1|2", Sql("SELECT DrugName || '|' || ATCode || '|' || HideDrug || '|' || DefModelID FROM Drug WHERE DrugID = 1;"));
        }

        [Fact]
        public void P5_a_case_is_inserted_loaded_updated_copied_exported_and_deleted()
        {
            LoadedCase();
            Assert.Equal(SheetVisibility.Visible, Field<IWorksheet>("wsDosing").Visible);
            Show("Case");
            Assert.Equal(1, N("lstCase"));
            Ui.Run(() => { Type("txtCaseDesc", "second"); Click("butCaseUpdate"); Click("butCaseLoad"); });
            // The sheet name ends with a space.
            Assert.Equal("History ", View.ActiveSheet.Name);
            Show("Case");
            Assert.StartsWith("gentamicin  ", View.ActiveWorksheet.Range["DrugHeader"].Text);
            Assert.Equal(4.8, F("txtPatCL").Value);
            Ui.Run(() => Click("butCaseCopy"));
            Show("Case");
            string file = Path.Combine(dir, "case.edx");
            Ui.Run(() =>
            {
                Assert.Equal(2, N("lstCase"));
                Answer(file, "Save"); Click("butCaseExport");
                Assert.StartsWith("Case exported : " + file, host.Manager.LastStatus);
                Click("butCaseActive");
                Click("butCaseDelete");
                Assert.Equal(1, N("lstCase"));
            });
            Assert.Contains("<TWorkModel", File.ReadAllText(file));
            // A bulk case list in the text format: sheet C with values in A2, B2 and D2 on row 2.
            File.WriteAllText(file = Path.Combine(dir, "c.xls"), "sheet C\nA2 = 7\nB2 = Roe\nD2 = bulk");
            Ui.Run(() => { Answer(file, "Open"); Click("butModelImport"); });
            // Both Doe cases carry "second", since the copy came after the update; the deleted one
            // stays with HideCasus 1, and the imported row adds Roe with "bulk".
            Assert.Equal("Doe second 0,Doe second 1,Roe bulk 0", Sql("SELECT group_concat(PatName || ' ' || CaseDesc || ' ' || HideCasus) FROM Casus JOIN Patient ON RefPatID = PatID;"));
        }

        [Fact]
        public void Filters_take_wild_cards_a_number_filters_case_dates_an_empty_filter_stays_off_and_age_notes_match()
        {
            LoadedCase();
            Show("Case");
            Ui.Run(() =>
            {
                Type("filDrugName", "gen");
                // A drug-name filter becomes a prefix match: "gen" gives "gen%".
                Assert.Equal("gen%", F("filDrugName").Text);
                Type("filModelName", "adult");
                // A model-name filter becomes a contains match: "adult" gives "%adult%".
                Assert.Equal("%adult%", F("filModelName").Text);
                Type("filModelName", "child%");
                Assert.Equal("child%", F("filModelName").Text); // a wild card of the user's own is kept
                Assert.Equal(0, N("lstModel"));
                // A year in the shared field filters case dates: chxCaseDate turns on and the one
                // case matches.
                Type("filCaseDateDrug", DateTime.Now.Year.ToString());
                Assert.True(On("chxCaseDate"));
                Assert.Equal(1, N("lstCase"));
                // The same field then filters by drug name, so the year matches nothing and
                // chxCaseDate goes off; "gen" next finds the case.
                Ui.Click(View, "chxCaseDrug"); // as a drug: none
                Assert.False(On("chxCaseDate"));
                Assert.Equal(0, N("lstCase"));
                Type("filCaseDateDrug", "gen");
                Assert.Equal(1, N("lstCase"));
                F("filDrugName").Value = null;
                Ui.Click(View, "chxDrugName"); // an empty filter stays off
                Assert.False(On("chxDrugName"));
            });
            // AgeMatch is called on the plugin by name; for the active patient an @AGE range of
            // 18-999 matches, while 0-17.9 and a note without @AGE don't.
            Func<string, object> age = note => Ui.Call(host.Plugin, "AgeMatch", note);
            Assert.Equal(new object[] { true, false, false }, new[] { age("Adults\n@AGE:18-999"), age("@AGE:0-17.9"), age("no age") });
        }
    }
}
