// P3, P4: the Patient and Status sheets driven as a user drives them, then the rules the status rests on.
using System;
using System.Windows.Forms;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Windows.Forms;
using Sysatro.Dorvoza;
using Sysatro.Dorvoza.PlugIns;
using Sysatro.Dorvoza.PluLib;
using Xunit;
using ERFunc = Sysatro.Dorvoza.PatLib.Patient.ERFunc;

namespace MwPharm.Tests
{
    /// <summary>
    /// Drives the Patient and Status sheets of a started plug-in: inserting, filtering, activating,
    /// updating and hiding a patient, then entering status values and checking body size and renal
    /// function derived from them. LogIn and Activate are the shared steps: LogIn runs with the
    /// test folder as current directory, and Activate selects the first list entry, raises its
    /// shape action and clicks the activate button. The last tests call the plug-in's age-category
    /// and fixed renal-function methods by name and check that a fixed choice is kept in Settings
    /// for each age.
    /// </summary>
    public class PatientTests : PlugInTest
    {
        /// <summary>
        /// Selects the field and types into it; later bare Ui.Type calls in the tests fill the
        /// fields that follow without selecting them.
        /// </summary>
        void Type(string field, string text) { F(field).Select(); Ui.Type(View, text); }

        /// <summary>Logs in as admin; the database's patients make it apply the Patch files, whose models are read from the host's folder: none here.</summary>
        void LogIn()
        {
            string cwd = Environment.CurrentDirectory;
            // The finally block restores the working directory even when the login assertion
            // fails.
            Environment.CurrentDirectory = dir;
            try { Assert.Null(LogIn("admin", "admin")); } finally { Environment.CurrentDirectory = cwd; }
        }

        /// <summary>Selects the list's first patient and makes it active.</summary>
        void Activate()
        {
            Ui.Run(() =>
            {
                Field<IControlFormat>("lstPatient").ListIndex = 0;
                // The list's shape action is raised by hand so the selection takes effect before
                // the button click.
                host.Plugin.OnShapeAction(View, new ShapeActionEventArgs(View.ActiveWorksheet.Shapes["lstPatient"]));
                Ui.Click(View, "butPatActive");
            });
        }

        [Fact]
        public void P3_a_patient_is_inserted_found_by_a_filter_made_active_updated_and_hidden()
        {
            // This extra row makes the list hold two patients after the insert.
            Sql("INSERT INTO Patient (PatNum, PatName) VALUES ('9', 'Roe');"); // a database with patients: HidePatient in use
            Start(); LogIn();
            var lst = Field<IControlFormat>("lstPatient");
            Ui.Run(() =>
            {
                Type("txtPatNum", "P001"); Ui.Type(View, "Doe Jane"); Ui.Type(View, "1980-03-15");
                Click("butPatInsert");
                Assert.Equal(2, lst.ListCount);
                // Do becomes the pattern Do% and leaves one patient in the list.
                Type("filPatName", "Do");
                Assert.Equal("Do%", F("filPatName").Text);
                Assert.Equal(1, lst.ListCount);
                Ui.Click(View, "chxPatNum"); // an empty filter stays off
                Assert.False(new ShapeCheckBox(View.ActiveWorksheet.Shapes["chxPatNum"]).Checked);
            });
            Assert.Equal("P001|1980-03-15|0", Sql("SELECT PatNum || '|' || PatDob || '|' || HidePatient FROM Patient WHERE PatName = 'Doe Jane';"));
            Activate();
            Assert.NotEqual(0, ActiveState.patID);
            Assert.StartsWith("P001  Doe Jane", F("txtPatHeader").Text);
            // Delete sets HidePatient to 1, keeping the row, and the standard patient becomes
            // active again.
            Ui.Run(() => { Type("txtPatName", "Doe Jo"); Click("butPatUpdate"); Click("butPatDelete"); });
            Assert.Equal("Doe Jo|1", Sql("SELECT PatName || '|' || HidePatient FROM Patient WHERE PatNum = 'P001';"));
            Assert.Equal(0, ActiveState.patID);
            Assert.Equal("Standard patient", F("txtPatHeader").Text);
            Assert.Equal(1, lst.ListCount);
        }

        [Fact]
        public void P4_the_status_of_the_active_patient_gives_body_size_and_renal_function_and_is_kept()
        {
            Sql("INSERT INTO Patient (PatNum, PatName, PatDob, PatSex) VALUES ('1', 'Doe', date('now', '-50 years'), 1);");
            Start(); LogIn(); Activate(); Show("Status");
            Ui.Run(() =>
            {
                F("txtPatRFunc").UndoValue(View, "CockcroftGault");
                // Weight 80, height 180 and creatinine 90 feed the computed checks below.
                Type("txtPatBw", "80"); Ui.Type(View, "180"); Type("txtPatCcr1", "90");
                Type("txtPatLF", "abc");
            });
            Assert.Equal("Unknown", F("txtPatLFunc").Text); // a liver function that is no number has no class
            // Body surface is 0.007184 times weight to the 0.425 times height to the 0.725, here
            // with 80 and 180.
            double bsa = 0.007184 * Math.Pow(80, 0.425) * Math.Pow(180, 0.725), age = (double)F("txtPatAge2").Value;
            Assert.Equal(bsa, (double)F("txtPatBsa").Value, 6);
            Assert.Equal(80 / 1.8 / 1.8, (double)F("txtPatBmi").Value, 6);
            // The age comes from the sheet, and the 0.85 factor applies to this patient of sex 1.
            Assert.Equal((140 - age) * 80 / (72 * 90 / 88.42) * 0.85, (double)F("txtPatCLcr").Value, 6);
            Assert.Equal("Adult", F("txtPatAge2").Offset(0, 1).Text);
            // The typed weight shows mwpHighlight until the patient is updated; after the update
            // it shows mwpInput.
            Assert.Equal("mwpHighlight", F("txtPatBw").Style.Name);
            Assert.Equal("mwpOutput", F("txtPatCLcr").Style.Name); // estimated, not an input
            Show("Patient");
            Ui.Run(() => Click("butPatUpdate"));
            // The update stores weight, height and creatinine in the Patient row.
            Assert.Equal("80.0|180.0|90.0", Sql("SELECT Bw || '|' || Bh || '|' || Ccr FROM Patient;"));
            Show("Status");
            Assert.Equal(80.0, F("txtPatBw").Value);
            Assert.Equal("mwpInput", F("txtPatBw").Style.Name);
        }

        [Fact]
        public void Age_categories_keep_their_own_fixed_renal_function_and_a_child_is_offered_Schwartz()
        {
            Start();
            var set = new Settings();
            // Each age is a category's lower bound, from adult down to neonate; just below each of
            // the first four gives the next category.
            double[] ages = { 20, 18, 0.5, 1 / 12.0, 0 };
            string[] cats = { "Adult", "Adolescent", "Child", "Infant", "Neonate" };
            for (int i = 0; i < ages.Length; i++)
            {
                Assert.Equal(cats[i], Ui.Call(host.Plugin, "AgeCat", ages[i]));
                if (i < 4) Assert.Equal(cats[i + 1], Ui.Call(host.Plugin, "AgeCat", ages[i] - 1e-6)); // just below the bound
                // Each category gets its own fixed renal function, 1 to 5 in order, and all five
                // are read back unchanged below.
                Ui.Call(host.Plugin, "SetFixedRFunc", ages[i], set, (ERFunc)(i + 1));
            }
            for (int i = 0; i < ages.Length; i++) Assert.Equal((ERFunc)(i + 1), Ui.Call(host.Plugin, "GetFixedRFunc", ages[i], set));

            Sql("INSERT INTO Patient (PatNum, PatName, PatDob) VALUES ('2', 'Kid', date('now', '-5 years'));");
            LogIn(); Activate(); Show("Status");
            // A five-year-old is offered Schwartz but not MDRD in the choice list.
            Assert.Contains("Schwartz", F("txtPatRFunc").Validation.Formula1);
            Assert.DoesNotContain("MDRD", F("txtPatRFunc").Validation.Formula1);
            Assert.Equal("Child", F("txtPatAge2").Offset(0, 1).Text);
        }

        [Fact]
        public void A_fixed_renal_function_is_saved_for_the_age_and_comes_back()
        {
            Start(); LogIn(); Show("Status");
            // MDRD is chosen, then fixed, then the choice changes to CLcr; the saved setting must
            // still hold MDRD.
            Ui.Run(() => { F("txtPatRFunc").UndoValue(View, "MDRD"); Ui.Click(View, "chxRFuncFixed"); F("txtPatRFunc").UndoValue(View, "CLcr"); });
            var set = new Settings(); set.Load();
            Assert.True(set.RFuncFixed);
            Assert.Equal(ERFunc.MDRD, set.RFunc); // the standard patient is an adult
            Show("Patient"); Show("Status");
            Assert.Equal("MDRD", F("txtPatRFunc").Text);
        }

        [Fact]
        public void A_measured_CLcr_per_1_73_m2_gives_CLcr_by_the_body_surface_of_the_population_when_weight_and_height_are_missing()
        {
            Start(); LogIn(); Show("Status");
            Ui.Run(() => Type("txtPatCLcrN", "50"));
            double bsa = (double)F("txtPatBsa").Value;
            // With no weight or height the body surface uses 70 and 175, and the measured 50 per
            // 1.73 m² gives 50 times bsa over 1.73.
            Assert.Equal(0.007184 * Math.Pow(70, 0.425) * Math.Pow(175, 0.725), bsa, 6);
            Assert.Equal(50 * bsa / 1.73, (double)F("txtPatCLcr").Value, 6);
            Assert.Equal(50, (double)F("txtPatCLcrN").Value, 6);
            Assert.Equal("mwpHighlight", F("txtPatCLcrN").Style.Name);
        }
    }
}
