// Stand-in for the host engine's simulator (Sysatro.Dorvoza.ModSim): run settings, automatic horizon and
// the output callback (SimOutput; abort stops the run). The run itself is SsgOutput.Run's.
using System;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.ModObj;

namespace Sysatro.Dorvoza.ModSim
{
    // Population curve (the model's own parameters) or with its confidence interval.
    public enum SimMode { Pop, CI }

    public enum OutType { Step }

    public delegate void SimOutput(long index, OutType outType, ref bool abort);

    public class TSimSettings
    {
        public double Xend { get; set; }
    }

    public class TSimulator
    {
        private readonly TModel model;
        public TSimSettings Settings { get; } = new TSimSettings();
        public event SimOutput OutputEvent;
        // Set when the last run was stopped through SimOutput.
        public bool Abort { get; set; }

        public TSimulator(TModel model) { this.model = model; }

        // Fires OutputEvent for a step of a run; false (and Abort set) when a handler aborts.
        internal bool Output(long index)
        {
            bool abort = false;
            OutputEvent?.Invoke(index, OutType.Step, ref abort);
            Abort = abort;
            return !abort;
        }

        // C01.C (mg/L) at time t (h): the one-compartment sum of the expanded dose events (ExpandEvents)
        // of the inputs (bolus, infusion over Tdur, first-order absorption k with bioavailability F)
        // with k = CL / V of C01; 0 without C01 or with a zero volume or clearance.
        public static double Conc(TModel model, double t)
        {
            TCompartment c01 = model.FindObject<TCompartment>("C01");
            if (c01 == null || c01.V.Value <= 0 || c01.CL.Value <= 0) return 0;
            double v = c01.V.Value, k = c01.CL.Value / v, c = 0;
            foreach (TEvent ev in model.Events)
            {
                double dt = t - ev.Texe;
                if (ev.Type != EventType.Adm || dt < 0 || !(ev.Object is TInput input) || ev.Object is TIPeriDialysis) continue;
                if (input is TAbsorption abs)
                {
                    double ka = abs.k.Value, d = abs.F.Value * ev.Eval / v;
                    c += Math.Abs(ka - k) < 1e-9 ? d * ka * dt * Math.Exp(-k * dt) : d * ka / (ka - k) * (Math.Exp(-k * dt) - Math.Exp(-ka * dt));
                }
                else if (ev.Tdur > 0)
                    c += ev.Eval / ev.Tdur / (k * v) * (1 - Math.Exp(-k * Math.Min(dt, ev.Tdur))) * Math.Exp(-k * Math.Max(0, dt - ev.Tdur));
                else c += ev.Eval / v * Math.Exp(-k * dt);
            }
            return c;
        }

        // Sets Settings.Xend to Sys.Tend; when that is 0 (automatic), first sets Tend to the end of
        // the last dose or observation plus decayFactor half-lives of C01 (ln 2 V / CL; 24 h unknown),
        // or with a factor below 1 the half-lives for the level to fall to that fraction.
        public void SmartXend(double decayFactor)
        {
            TSymbol tend = model.Sys.Tend;
            if (tend.Value <= 0)
            {
                model.ExpandEvents();
                double last = 0;
                foreach (TEvent ev in model.Events) last = Math.Max(last, ev.Texe + ev.Tdur);
                foreach (TObservation ob in model.Observations) last = Math.Max(last, ob.Tobs);
                double thalf = 24;
                TCompartment c01 = model.FindObject<TCompartment>("C01");
                if (c01 != null && c01.CL.Value > 0 && c01.V.Value > 0) thalf = c01.HalfLife;
                // a factor below 1 is the fraction of the level left at the end (0.05: 4.3 half-lives)
                double n = decayFactor > 0 && decayFactor < 1 ? Math.Log(1 / decayFactor, 2) : Math.Max(0, decayFactor);
                tend.Value = last + n * thalf;
                if (tend.Value <= 0) tend.Value = 24;
            }
            Settings.Xend = tend.Value;
        }
    }
}
