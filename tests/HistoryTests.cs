// P6: the History rows of a loaded case as a user types them, then the entry conversions.
using System;
using System.Linq;
using System.Windows.Forms;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Windows.Forms;
using Sysatro.Dorvoza;
using Sysatro.Dorvoza.PluLib;
using Xunit;

namespace MwPharm.Tests
{
    /// <summary>
    /// Types doses and levels into the History grid of a loaded case cell by cell and checks how
    /// entries are parsed, converted and kept. Dose rows carry date, time, route, amount, unit,
    /// count, interval and duration in columns 0 to 7, while later rows hold levels in column 8 and
    /// weight in column 9. The tests cover row insert and delete, exclusion by Space, function keys
    /// that add or boost doses, copy and paste, store and reload through the Case sheet, shortcut
    /// entries for dates and units, and rows imported from a workbook file that the Status sheet
    /// then reads.
    /// </summary>
    public class HistoryTests : PlugInTest
    {
        IRange D(int row, int col) => F("rngHisData")[row, col];

        [Fact]
        public void P6_typed_doses_and_concentrations_survive_a_case_update_and_reload()
        {
            LoadedCase();
            Ui.Run(() =>
            {
                Type(D(0, 0), "01122026"); Type(D(0, 1), "8:00"); Type(D(0, 2), "I"); Type(D(0, 3), "0.24g");
                Type(D(0, 5), "3"); Type(D(0, 6), "1d"); Type(D(0, 7), "0.5");
                Type(D(1, 0), "="); Type(D(1, 1), "9:30"); Type(D(1, 8), "12.5");
                Assert.Equal("INF", D(0, 2).Text); Assert.Equal("mg", D(0, 4).Text);
                Assert.Equal(240.0, D(0, 3).Value); Assert.Equal(24.0, D(0, 6).Value);
                // Insert on row 1 pushes the level down to row 2, and Delete then pulls it back
                // up.
                Key(D(1, 0), Keys.Insert);
                Assert.Null(D(1, 8).Value); Assert.Equal(12.5, D(2, 8).Value);
                Key(D(1, 0), Keys.Delete);
                Assert.Equal(12.5, D(1, 8).Value);
                // Space marks the level excluded with the mwpExclude style, which must also
                // survive the reload.
                Key(D(1, 8), Keys.Space);
                Assert.Equal("mwpExclude", D(1, 8).Style.Name);
            });
            Show("Case");
            // The rows are checked again after Update and Load on the Case sheet; row 2 must stay
            // empty after the deleted row.
            Ui.Run(() => { Click("butCaseUpdate"); Click("butCaseLoad"); });
            Show("History ");
            Assert.Equal("INF", D(0, 2).Text);
            Assert.Equal(240.0, (double)D(0, 3).Value, 6);
            // Date and time sit in separate OA-date cells whose sum gives the moment.
            Assert.Equal(new DateTime(2026, 12, 1, 9, 30, 0), DateTime.FromOADate((double)D(1, 0).Value + (double)D(1, 1).Value));
            Assert.Equal(12.5, (double)D(1, 8).Value, 6);
            Assert.Equal("mwpExclude", D(1, 8).Style.Name);
            Assert.Null(D(2, 0).Value);
        }

        [Fact]
        public void P6_keys_insert_and_boost_doses_insert_the_status_copy_a_row_and_move()
        {
            LoadedCase();
            Ui.Run(() =>
            {
                Type(D(0, 0), "01122026"); Type(D(0, 1), "8:00"); Type(D(0, 2), "I"); Type(D(0, 3), "100");
                Type(D(0, 5), "2"); Type(D(0, 6), "12");
                // F4 adds a row after the whole sequence: 2 doses 12 h apart put it 24 h after the
                // first, with the same amount and count.
                Key(D(0, 3), Keys.F4);
                Assert.Equal(new DateTime(2026, 12, 2, 8, 0, 0), DateTime.FromOADate((double)D(1, 0).Value + (double)D(1, 1).Value));
                Assert.Equal(100.0, D(1, 3).Value); Assert.Equal(2.0, D(1, 5).Value);
                // F12 raises the amount by a tenth, 100 to 110, and F11 lowers it by a tenth, 110
                // to 99.
                Key(D(1, 3), Keys.F12); Assert.Equal(110.0, D(1, 3).Value);
                Key(D(1, 3), Keys.F11); Assert.Equal(99.0, D(1, 3).Value);
                // F5 on a level cell adds a status row dated today that carries txtPatBw's weight
                // in column 9.
                Key(D(1, 8), Keys.F5);
                Assert.Equal(DateTime.Today, DateTime.FromOADate((double)D(2, 0).Value));
                Assert.Equal(F("txtPatBw").Value, D(2, 9).Value);
                Key(D(0, 3), Keys.C | Keys.Control); Key(D(3, 0), Keys.V | Keys.Control);
                Assert.Equal(100.0, D(3, 3).Value);
                // End goes to the first cell of the last filled row, Home to the first row.
                Key(D(2, 4), Keys.End); Assert.Equal(D(3, 0).Address, View.ActiveCell.Address);
                Key(D(2, 4), Keys.Home); Assert.Equal(D(0, 0).Address, View.ActiveCell.Address);
                // Storing must put the boosted 99 into the case's model XML as an eval attribute.
                Click("butHisStore"); Assert.Equal("1", Sql("SELECT ModelXML LIKE '%eval=\"99\"%' FROM Casus;"));
                // F7 jumps to Status, and Control+Right from there to Case.
                Key(D(2, 4), Keys.F7); Assert.Equal("Status", View.ActiveSheet.Name);
                Key(F("txtPatBw"), Keys.Control | Keys.Right); Assert.Equal("Case", View.ActiveSheet.Name);
            });
        }

        [Fact]
        public void P6_entries_convert_units_and_date_and_time_shortcuts()
        {
            LoadedCase();
            Ui.Run(() =>
            {
                Type(D(0, 0), "p"); Type(D(0, 1), "p"); Type(D(0, 2), "I");
                Assert.Equal(DateTime.Today, DateTime.FromOADate((double)D(0, 0).Value));
                // Amounts convert to mg: 500ug gives 0.5 and 1g gives 1000.
                Type(D(0, 3), "500ug"); Assert.Equal(0.5, D(0, 3).Value);
                Type(D(0, 3), "1g"); Assert.Equal(1000.0, D(0, 3).Value);
                // Interval units: 1w gives 168 hours and 1m gives 672, four weeks.
                Type(D(0, 6), "1w"); Assert.Equal(168.0, D(0, 6).Value);
                Type(D(0, 6), "1m"); Assert.Equal(672.0, D(0, 6).Value);
                // + in the count raises 2 to 3.
                Type(D(0, 5), "2"); Type(D(0, 5), "+"); Assert.Equal(3.0, D(0, 5).Value);
                // + in both date and time of row 1 adds a day and an hour to row 0's 10:00, and -
                // with = on row 2 goes back a day keeping that hour.
                Type(D(0, 1), "10:00"); Type(D(1, 0), "+"); Type(D(1, 1), "+");
                Assert.Equal(DateTime.Today.AddDays(1).AddHours(11), DateTime.FromOADate((double)D(1, 0).Value + (double)D(1, 1).Value));
                Type(D(2, 0), "-"); Type(D(2, 1), "=");
                Assert.Equal(DateTime.Today.AddHours(11), DateTime.FromOADate((double)D(2, 0).Value + (double)D(2, 1).Value));
                Type(D(2, 0), "_"); // after the 3 doses every 672 h of row 0
                Assert.Equal(DateTime.Today.AddHours(10 + 3 * 672), DateTime.FromOADate((double)D(2, 0).Value + (double)D(2, 1).Value));
            });
        }

        [Fact]
        public void P6_rows_imported_from_a_workbook_and_their_last_weight_on_the_status_sheet()
        {
            LoadedCase();
            string file = System.IO.Path.Combine(dir, "rows.xls");
            // A small workbook script saved as .xls: a header row, a dose row, a row with a level
            // and a weight, and a row with a weight and a liver value in column L.
            System.IO.File.WriteAllText(file, "workbook\nsheet Rows\nA1 = Date\nA2 # 46357\nB2 # 0.25\nC2 = INF\nD2 # 240\nF2 # 1\n" +
                                               "A3 # 46358\nB3 # 0.25\nI3 # 8.5\nJ3 # 64\nA4 # 46359\nJ4 # 63\nL4 # 40\n");
            Ui.Run(() =>
            {
                Type(D(0, 0), "30112026"); Type(D(0, 1), "8:00"); Type(D(0, 9), "70");
                // The open dialog is answered before the import button asks for the file.
                Answer(file, "Open"); Click("butHisImport");
                Assert.Equal("INF", D(1, 2).Text); Assert.Equal("mg", D(1, 4).Text); Assert.Equal(8.5, D(2, 8).Value);
                // Excluding the weight 63 of the last imported row leaves 64 as the last weight,
                // while its liver value 40 still reaches Status.
                Key(D(3, 9), Keys.Space);
            });
            Show("Status");
            Assert.Equal(64.0, F("txtPatBw").Value);
            Assert.Equal(40.0, F("txtPatLF").Value);
        }
    }
}
