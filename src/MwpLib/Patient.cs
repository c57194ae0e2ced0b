/*
 * The case's clock: history start (Hsd) and end (Hed), date of birth, and the time zone in which
 * the history's dates and times are local. Model times are elapsed hours; AddHours and DifHours
 * convert between them and local clock times through UTC, so an interval that spans a daylight
 * saving change keeps its true length.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.ModWrk;

namespace Sysatro.Dorvoza.MwpLib
{
    public class Patient
    {
        public Patient() { }

        public Patient(string timeZoneId)
        {
            TimeZoneId = timeZoneId;
        }

        /// <summary>Id of the time zone of the local dates (TimeZoneInfo.Id); null = local zone.</summary>
        [XmlAttribute] public string TimeZoneId;

        public DateTime Hsd;
        public DateTime Hed;
        public DateTime Dob;

        /// <summary>Set when the model's events still have to be moved to elapsed time (FixModelDST).</summary>
        public bool Fix;

        [XmlIgnore]
        public TimeZoneInfo Zone
        {
            get
            {
                if (!string.IsNullOrEmpty(TimeZoneId))
                {
                    try { return TimeZoneInfo.FindSystemTimeZoneById(TimeZoneId); }
                    catch (TimeZoneNotFoundException) { }
                    catch (InvalidTimeZoneException) { }
                }
                return TimeZoneInfo.Local;
            }
        }

        /// <summary>The local time that lies the given elapsed hours after time.</summary>
        public DateTime AddHours(DateTime time, double hours)
        {
            TimeZoneInfo zone = Zone;
            DateTime utc = ToUtc(time, zone).AddHours(hours);
            return DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeFromUtc(utc, zone), DateTimeKind.Unspecified);
        }

        /// <summary>Elapsed hours from first to next (local times).</summary>
        public double DifHours(DateTime first, DateTime next)
        {
            TimeZoneInfo zone = Zone;
            return (ToUtc(next, zone) - ToUtc(first, zone)).TotalHours;
        }

        /// <summary>The local time the given elapsed hours after the history start.</summary>
        public DateTime HsdAddHours(double hours)
        {
            return AddHours(Hsd, hours);
        }

        /// <summary>Moves event and observation times stored as clock differences to elapsed time.</summary>
        public void FixModelDST(TWorkModel model)
        {
            if (!Zone.SupportsDaylightSavingTime) { Fix = false; return; } // clock and elapsed time agree
            Func<double, double> elapsed = t => DifHours(Hsd, Hsd.AddHours(t));
            foreach (TObject obj in model.Objects.Values) foreach (TEvent ev in obj.Events) ev.Tnul = elapsed(ev.Tnul);
            foreach (TVariable v in model.Variables.Values) foreach (TObservation ob in v.Observations) ob.Tobs = elapsed(ob.Tobs);
            Fix = false;
        }

        /// <summary>
        /// Keeps repeated doses at their clock time across a daylight saving change: a sequence over a change
        /// becomes single doses at the first dose's clock time plus whole intervals.
        /// </summary>
        public void FixSequenceDST(TWorkModel model)
        {
            if (!Zone.SupportsDaylightSavingTime) return; // clock and elapsed time agree
            foreach (TObject obj in model.Objects.Values)
                foreach (TEvent ev in obj.Events.Where(e => e.Nevt > 1).ToList())
                {
                    DateTime first = AddHours(Hsd, ev.Tnul);
                    double[] t = Enumerable.Range(0, ev.Nevt).Select(i => DifHours(Hsd, first.AddHours(i * ev.Tint))).ToArray();
                    if (Math.Abs(t[ev.Nevt - 1] - ev.Tnul - (ev.Nevt - 1) * ev.Tint) < 1e-6) continue;
                    obj.Events.Remove(ev);
                    foreach (double ti in t) obj.AddEvent(ev.Eval, ti, ev.Tdur, ev.Tint, 1, ev.Tlag).Exclude = ev.Exclude;
                }
        }

        static DateTime ToUtc(DateTime time, TimeZoneInfo zone)
        {
            if (time.Kind == DateTimeKind.Utc) return time;
            time = DateTime.SpecifyKind(time, DateTimeKind.Unspecified);
            if (zone.IsInvalidTime(time)) time = time.AddHours(1); // inside the spring gap
            return TimeZoneInfo.ConvertTimeToUtc(time, zone);
        }
    }
}
