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

        // Sets Settings.Xend to Sys.Tend; when that is 0 (automatic), first sets Tend to the end of
        // the last dose or observation plus decayFactor half-lives of C01 (ln 2 V / CL; 24 h unknown).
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
                tend.Value = last + Math.Max(0, decayFactor) * thalf;
                if (tend.Value <= 0) tend.Value = 24;
            }
            Settings.Xend = tend.Value;
        }
    }
}
