// P8: the fit of a loaded case's doses and concentrations, typed on the History sheet, then the Fitting sheet.
using System;
using System.Linq;
using System.Windows.Forms;
using SpreadsheetGear;
using Xunit;

namespace MwPharm.Tests
{
    /// <summary>
    /// Builds a case of a two-dose infusion and up to three concentrations by typing into the
    /// History grid, then opens the Fitting sheet and reads its parameter table and fit statistics.
    /// Every test starts from CaseWithLevels and reads parameter rows by name through columns for
    /// population, case and fitted values. The tests cover storing the fit to the case and
    /// reloading it, switching Bayes off and fixing a parameter, storing into the drug model's
    /// population XML, and the cases of one observation and of none.
    /// </summary>
    public class FittingTests : PlugInTest
    {
        IRange D(int row, int col) => F("rngHisData")[row, col];

        /// <summary>Two doses of 240 mg (30 min infusions 12 h apart) and the concentrations of a clearance of 50 mL/min.</summary>
        void CaseWithLevels(params string[] levels)
        {
            LoadedCase();
            Ui.Run(() =>
            {
                Type(D(0, 0), "01122026"); Type(D(0, 1), "8:00"); Type(D(0, 2), "I"); Type(D(0, 3), "240");
                Type(D(0, 5), "2"); Type(D(0, 6), "12"); Type(D(0, 7), "0.5");
                string[] times = { "9:00", "19:00", "21:00" };
                // Each level takes its own row below the dose: = in the date column, a clock time
                // from times, and the value in column 8.
                for (int i = 0; i < levels.Length; i++) { Type(D(i + 1, 0), "="); Type(D(i + 1, 1), times[i]); Type(D(i + 1, 8), levels[i]); }
            });
            Show("Fitting");
        }

        /// <summary>The column (3 population, 4 case, 5 fitted) of a parameter's row in the parameter table.</summary>
        double Parm(string name, int col)
        {
            IRange tab = F("tabFitParms");
            // Matches the name exactly in column 0; First throws when no row carries it.
            int row = Enumerable.Range(0, tab.RowCount).First(i => tab[i, 0].Text == name);
            return (double)tab[row, col].Value;
        }

        [Fact]
        public void P8_fit_moves_the_clearance_to_the_data_and_the_stored_fit_is_there_after_reloading()
        {
            CaseWithLevels("10.3", "2.5", "12.1");
            Assert.Equal("Fitting", View.ActiveSheet.Name);
            // Population and case columns both read 80 before any store; the fitted CL must land
            // between 45 and 75.
            Assert.Equal(80.0, Parm("C01.CL", 3), 6);
            double cl = Parm("C01.CL", 5);
            Assert.InRange(cl, 45, 75);
            Assert.Equal(80.0, Parm("C01.CL", 4), 6);
            Assert.True((double)F("txtFitR2").Value > 0.9);
            foreach (string s in new[] { "txtFitNitr", "txtFitWSS", "txtFitRMS", "txtFitMDPE", "txtFitMDAPE" }) Assert.IsType<double>(F(s).Value);
            Assert.True(Field<SpreadsheetGear.Charts.IChart>("chtFit").SeriesCollection.Count > 0);
            // Storing copies the fitted CL into the case column, and that value must still be
            // there after loading the case again.
            Ui.Run(() => Click("butFitCaseStore"));
            Assert.Equal(cl, Parm("C01.CL", 4), 6);
            Show("Case");
            Ui.Run(() => Click("butCaseLoad"));
            Show("Fitting");
            Assert.Equal(cl, Parm("C01.CL", 4), 6);
        }

        [Fact]
        public void P8_bayes_off_fits_closer_to_the_data_and_a_fixed_parameter_keeps_its_value()
        {
            CaseWithLevels("10.3", "2.5", "12.1");
            double bayes = Parm("C01.CL", 5);
            Ui.Run(() => Click("chxFitBayes"));
            // The click turns Bayes off, and the fitted CL must then be lower than the Bayesian
            // one.
            Assert.False(Field<Sysatro.Dorvoza.PluLib.ShapeCheckBox>("chxFitBayes").Checked);
            Assert.True(Parm("C01.CL", 5) < bayes);
            // With both filters toggled, row 2 of the table is expected to be C01.fu.
            Ui.Run(() => { Click("chxFitFilter"); Click("chxComFilter"); });
            IRange tab = F("tabFitParms");
            Assert.Equal("C01.fu", tab[2, 0].Text);
            int v = Enumerable.Range(0, tab.RowCount).First(i => tab[i, 0].Text == "C01.V");
            // Typing fix in column 2 of the V row leaves one free parameter and keeps the fitted V
            // equal to its case value.
            Ui.Run(() => Type(tab[v, 2], "fix"));
            Assert.Equal(1, Field<int>("nFitPar"));
            Assert.Equal(Parm("C01.V", 4), Parm("C01.V", 5), 9);
        }

        [Fact]
        public void P8_store_in_the_drug_model_sets_its_population_values()
        {
            CaseWithLevels("10.3", "2.5", "12.1");
            // The fitted CL times 0.06 is what the drug model's popvalue must hold after the
            // store.
            double cl = Parm("C01.CL", 5) * 0.06;
            Ui.Run(() => Click("butFitDrugStore"));
            string xml = Sql("SELECT PopulationXML FROM Model;");
            // Parses the stored population XML and takes the first Symbol named CL.
            var c01 = System.Xml.Linq.XElement.Parse(xml).Descendants("Symbol").First(s => (string)s.Attribute("name") == "CL");
            Assert.Equal(cl, (double)c01.Attribute("popvalue"), 6);
        }

        [Fact]
        public void P8_one_observation_gives_no_R2_and_none_shows_the_error_sheet()
        {
            CaseWithLevels("10.3");
            Assert.Null(F("txtFitR2").Value);
            // With one level there is a single error, so MDAPE equals the absolute MDPE.
            Assert.Equal(Math.Abs((double)F("txtFitMDPE").Value), (double)F("txtFitMDAPE").Value, 9);
            Show("History ");
            // Space excludes the only level, so opening Fitting must land on the Error sheet
            // instead.
            Ui.Run(() => Key(D(1, 8), Keys.Space));
            Show("Fitting");
            Assert.Equal("Error", View.ActiveSheet.Name);
            Assert.Contains("no observation", F("txtError").Text);
        }
    }
}
