// Stand-in for the host engine's simulator (Sysatro.Dorvoza.ModSim): the run settings of a model
// (horizon Xend in h), the automatic horizon (SmartXend) and the output callback a run raises per
// output point (SimOutput; setting abort stops the run). The run itself is SsgOutput.Run's (OutSsg).
using System;
using System.Linq;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.ModObj;

namespace Sysatro.Dorvoza.ModSim
{
    /// <summary>Population curve (the model's own parameters) or with its confidence interval.</summary>
    public enum SimMode { Pop, CI }

    /// <summary>Kind of output point reported to SimOutput.</summary>
    public enum OutType { Start, Step, Event, End }

    public delegate void SimOutput(long index, OutType outType, ref bool abort);

    public class TSimSettings
    {
        /// <summary>Start and end of the run (h).</summary>
        public double Xstart { get; set; }
        public double Xend { get; set; }
    }

    public class TSimulator
    {
        public TModel Model { get; }
        public TSimSettings Settings { get; } = new TSimSettings();
        /// <summary>Raised for each output point of a run.</summary>
        public event SimOutput OutputEvent;
        /// <summary>Set when the last run was stopped through SimOutput.</summary>
        public bool Abort { get; set; }

        public TSimulator(TModel model)
        {
            Model = model;
        }

        /// <summary>
        /// The run's horizon: Sys.Tend when set, else (Tend 0 = automatic) the end of the last dose or the
        /// last observation plus decayFactor half-lives of C01 (ln 2 V / CL; 24 h when unknown). Sets Tend
        /// and Settings.Xend.
        /// </summary>
        public void SmartXend(double decayFactor)
        {
            TSymbol tend = Model.Sys.Tend;
            if (tend.Value <= 0)
            {
                Model.ExpandEvents();
                double last = 0;
                foreach (TEvent ev in Model.Events) last = Math.Max(last, ev.Texe + ev.Tdur);
                foreach (TObservation ob in Model.Observations) last = Math.Max(last, ob.Tobs);
                double thalf = 24;
                TCompartment c01 = Model.FindObject<TCompartment>("C01");
                if (c01 != null && c01.CL.Value > 0 && c01.V.Value > 0) thalf = Math.Log(2) * c01.V.Value / c01.CL.Value;
                tend.Value = last + Math.Max(0, decayFactor) * thalf;
                if (tend.Value <= 0) tend.Value = 24;
            }
            Settings.Xend = tend.Value;
        }

        /// <summary>Reports an output point; true when the receiver asks to stop (then Abort is set).</summary>
        public bool Output(long index, OutType outType)
        {
            bool abort = false;
            OutputEvent?.Invoke(index, outType, ref abort);
            if (abort) Abort = true;
            return abort;
        }
    }
}
