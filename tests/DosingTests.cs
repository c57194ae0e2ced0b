// P9: the Dosing sheet of a loaded gentamicin case (V 21 L, CL 4.8 L/h; targets 0.5 and 15 mg/L) as a user drives it.
using System;
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using Sysatro.Dorvoza;
using Xunit;

namespace MwPharm.Tests
{
    public class DosingTests : PlugInTest
    {
        /// <summary>Row i (0 load, 1 dose, 2 interval, 3 doses, 4 infusion, 6 minimum, 7 maximum) of column j (0 user, 1 theoretical, 2-5 practical).</summary>
        IRange R(int i, int j) => F("txtLoad").Offset(i, 2 * j);
        double V(int i, int j) => (double)R(i, j).Value;

        void Dosing()
        {
            LoadedCase();
            Show("Dosing");
        }

        [Fact]
        public void P9_the_sheet_computes_the_regimen_of_the_targets_and_shows_it()
        {
            Dosing();
            Ui.Run(() =>
            {
                Assert.Equal(24.0, V(2, 1));
                Assert.Equal(0.5, V(6, 1), 1); // trough target (VTmin) at dose Ndos, within pSS of steady state
                Assert.Equal(V(1, 1), V(1, 0)); // the user regimen starts as the theoretical one
                double k = 4.8 / 21;
                Type(F("txtLTarget"), "V"); Type(F("txtLTarget"), " "); // VTmax: one 0.5 h infusion of the loading dose reaches 15 mg/L at its end
                Assert.Equal(15 / ((1 - Math.Exp(-k * 0.5)) / (0.5 * k * 21)), V(0, 1), 1);
                Type(F("txtFTint"), "0"); // free interval: trough 0.5 and peak 15
                Assert.Equal(0.5 + Math.Log(30) / k, V(2, 1), 3);
                double top = 15 * Math.Exp(-k * 0.5); // the peak 1 h (Ttop) after the start of the 0.5 h infusion
                Assert.InRange(V(7, 1), 0.95 * top, top + 0.01);
                Assert.Equal(24.0, V(2, 0)); // the user regimen stays
            });
            Assert.True(Field<IChart>("chtLine").SeriesCollection.Count >= 2);
            Assert.Equal("C01.C (mg/L)", Field<SpreadsheetGear.Shapes.IShape>("txtLineTitle").TextFrame.Characters.Text);
        }

        [Fact]
        public void P9_with_lock_a_changed_dose_changes_the_interval_and_back()
        {
            Dosing();
            Ui.Run(() =>
            {
                double dose = V(1, 0), tint = V(2, 0);
                Click("chxLock");
                Type(F("txtDose"), (2 * dose).ToString(System.Globalization.CultureInfo.CurrentCulture));
                Assert.Equal(2 * tint, V(2, 0), 6);
                Type(F("txtTint"), (tint / 2).ToString(System.Globalization.CultureInfo.CurrentCulture));
                Assert.Equal(dose / 2, V(1, 0), 6);
                Click("chxLock"); // unlocked: the interval stays
                Type(F("txtDose"), "100");
                Assert.Equal(tint / 2, V(2, 0), 6);
                Assert.True(V(7, 0) < V(7, 1));
            });
        }

        [Fact]
        public void P9_a_target_of_zero_is_refused_with_the_reason()
        {
            Dosing();
            string box = null;
            Ui.Run(() =>
            {
                double dose = V(1, 1);
                F("txtVmin").Select();
                using (Ui.When<MessageDialog>(d => { box = Ui.Field<SpreadsheetGear.Windows.Forms.WorkbookView>(d, "view").ActiveWorksheet.Range["txtMessage"].Text; d.Close(); }))
                    Ui.Type(View, "0");
                Assert.Equal(dose, V(1, 1));
            });
            Assert.Contains("VTmin must be above zero", box);
        }

        [Fact]
        public void P9_practical_regimens_per_kg_are_copied_to_the_user_for_the_patient_and_simulated()
        {
            Dosing();
            Ui.Run(() =>
            {
                Type(F("txtPmode"), "2"); Type(F("txtPunit"), "KgBw");
                Click("chxR1");
                Assert.Equal(V(1, 1) / 70, V(1, 2), 6); // the theoretical dose per kg of the 70 kg patient
                Type(R(0, 2), "3"); Type(R(1, 2), "3");
                Click("butCopyP1");
                Assert.Equal(3 * (F("txtPatBw").Value is double w ? w : 70), V(1, 0), 6);
                Assert.InRange(V(7, 0), 8, 11);
                Click("butInsertDose"); // the user regimen into the history: the loading dose, then the others
                IRange h = F("rngHisData");
                Assert.Equal("INF", h[0, 2].Text); Assert.Equal(V(0, 0), (double)h[0, 3].Value, 6);
            });
            Assert.Equal(3, Field<IChart>("chtLine").SeriesCollection.Count - 2);
        }

        [Fact]
        public void P9_practical_doses_round_to_the_dose_unit_and_the_time_units()
        {
            Dosing();
            Ui.Run(() =>
            {
                Field<IRange>("DoseUnits")[0, 0].Value = 20.0;
                Field<IRange>("TimeUnits")[0, 0].Value = 8.0; Field<IRange>("TimeUnits")[1, 0].Value = 12.0;
                Type(F("txtFTint"), "12");
                Assert.Equal(12.0, V(2, 2)); Assert.Equal(8.0, V(2, 3));
                Assert.Equal(0, V(1, 2) % 20); Assert.Null(R(1, 4).Value);
            });
        }

        [Fact]
        public void P9_single_dose_hides_the_intermittent_target_and_copies_no_practical_regimen()
        {
            Dosing();
            Ui.Run(() =>
            {
                double dose = V(1, 0);
                Click("chxSingle");
                Assert.Equal("mwpOutputHidden", F("txtMTargetD").Style.Name);
                Click("butCopyP1");
                Assert.Equal(dose, V(1, 0), 6);
            });
        }

        [Fact]
        public void P9_convert_makes_hourly_doses_and_converts_back()
        {
            Dosing();
            Ui.Run(() =>
            {
                double dose = V(1, 0), tint = V(2, 0);
                Click("butUser");
                Assert.Equal(1.0, V(2, 0)); Assert.Equal(dose / tint, V(1, 0), 6);
                Click("butUser");
                Assert.Equal(tint, V(2, 0)); Assert.Equal(dose, V(1, 0), 6);
            });
        }
    }
}
