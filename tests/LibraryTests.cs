// The library's jobs (L1-L10), each run from a short caller through the library's own classes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Sysatro.Dorvoza;
using Sysatro.Dorvoza.PlugIns;
using Xunit;

namespace MwPharm.Tests
{
    /// <summary>
    /// Runs library types directly, without any sheet: the two-way lookups of DictionaryEx, an XML
    /// round trip of ExtractFilter, and Patient's daylight-saving corrections applied to a small
    /// work model of one infusion and one compartment. Each test builds its inputs inline and
    /// checks returned values or the model's event and observation times.
    /// </summary>
    public class LibraryTests
    {
        /// <summary>
        /// Two-member enum used as DictionaryEx keys.
        /// </summary>
        enum Fruit { Apple, Pear }

        [Fact]
        public void L9_DictionaryEx_finds_keys_and_values_both_ways()
        {
            var d = new DictionaryEx<Fruit, string> { { Fruit.Apple, "apple" }, { Fruit.Pear, "pear" } };
            Assert.Equal(Fruit.Pear, d.Key("pear"));
            Assert.Equal("apple", d.Value(Fruit.Apple));
            // Lookup by value ignores case, so PEAR finds pear; a value that is absent gives null.
            Assert.Equal("pear", d.Value("PEAR"));
            Assert.Null(d.Value("plum"));
            Assert.Equal(new List<string> { "apple", "pear" }, d.VList);
            Assert.Equal(new List<Fruit> { Fruit.Apple, Fruit.Pear }, d.KList);
        }

        [Fact]
        public void L10_ExtractFilter_round_trips_through_xml()
        {
            var f = new ExtractFilter { Drug = "Vancomycin", Tag = "ICU", Sex = 1, AgeLo = 18.5, CcrHi = 60 };
            f.Selection.Add(3, "C01.C");
            var xs = new XmlSerializer(typeof(ExtractFilter));
            var sw = new StringWriter();
            xs.Serialize(sw, f);
            var xml = sw.ToString();
            // AgeLo is written as an element holding its number.
            Assert.Contains("<AgeLo>18.5</AgeLo>", xml);

            var g = (ExtractFilter)xs.Deserialize(new StringReader(xml));
            Assert.Equal("Vancomycin", g.Drug);
            Assert.Equal(1, g.Sex);
            Assert.Equal(18.5, g.AgeLo);
            // Bounds that were never set come back null after the round trip.
            Assert.Null(g.AgeHi);
            Assert.Null(g.BwLo);
            Assert.Equal(60.0, g.CcrHi);
            Assert.Equal("C01.C", g.Selection[3]);
        }

        [Fact]
        public void Clock_differences_become_elapsed_time_and_a_dose_sequence_over_a_daylight_saving_change_keeps_its_clock_time()
        {
            var pat = new Sysatro.Dorvoza.MwpLib.Patient("Europe/Amsterdam") { Hsd = new DateTime(2026, 10, 24, 8, 0, 0), Fix = true };
            var model = new Sysatro.Dorvoza.ModWrk.TWorkModel();
            var inf = model.AddObject(new Sysatro.Dorvoza.ModObj.TInfusion("INF"));
            var c01 = model.AddObject(new Sysatro.Dorvoza.ModObj.TCompartment("C01"));
            // Read with the asserts below: three doses 24 h apart, starting at 0 h.
            inf.AddEvent(100, 0, 0.5, 24, 3, 0); // clocks go back on 25 October at 3:00
            ((Sysatro.Dorvoza.ModLib.TVariable)c01.Symbols["C"]).AddObservation(72, 5, false); // 27 October 8:00
            // The observation at 72 h on the clock is 73 h of elapsed time across the clock
            // change, and the call also clears Fix.
            pat.FixModelDST(model);
            Assert.Equal(73.0, model.Observations[0].Tobs);
            Assert.False(pat.Fix);
            // The doses after the change move to 25 and 49 h of elapsed time so they keep their
            // clock time; HsdAddHours turns 49 h back into that clock time.
            pat.FixSequenceDST(model);
            Assert.Equal(new[] { 0.0, 25, 49 }, inf.Events.Select(e => e.Tnul).ToArray());
            Assert.Equal(new DateTime(2026, 10, 26, 8, 0, 0), pat.HsdAddHours(49));
        }
    }
}
