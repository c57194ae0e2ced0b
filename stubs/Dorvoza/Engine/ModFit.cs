// Stand-in for the host engine's fitter (Sysatro.Dorvoza.ModFit): the fit settings kept with a model and a least-
// squares fit of its fitted parameters to the observations of C01.C (TSimulator.Conc), Nelder-Mead in log parameters.
using System;
using System.Collections.Generic;
using System.Linq;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.ModSim;

namespace Sysatro.Dorvoza.ModFit
{
    public class TFitSettings
    {
        public bool Bayes { get; set; }
        // Prior SD of a Bayes parameter as a fraction of its population value.
        public double PriorCV { get; set; } = 0.3;
        public int MaxIter { get; set; } = 500;
    }

    public class TFitter
    {
        readonly TModel model;
        TVariable v;
        List<TObservation> obs;
        TParameter[] parms;

        public TFitSettings Settings { get; } = new TFitSettings();
        // Results of the last Run: iterations, weighted sum of squares, root mean square error (units of C01.C),
        // R2, median (absolute) prediction error (%); NaN where the observations give none.
        public int Nitr { get; private set; }
        public double WSS { get; private set; }
        public double RMS { get; private set; }
        public double R2 { get; private set; }
        public double MDPE { get; private set; }
        public double MDAPE { get; private set; }

        public TFitter(TModel model) { this.model = model; }

        // Moves the fitted parameters (> 0) to the minimum of the weighted sum of squares of the included
        // observations of C01.C, weighted by 1/ErrorSD^2, plus with Bayes ((p - PopValue) / (PriorCV PopValue))^2
        // for the Bayes parameters; then the statistics. False without an observation (nothing changes).
        public bool Run()
        {
            v = model.FindSymbol<TVariable>("C01.C");
            obs = v == null ? new List<TObservation>() : v.Observations.Where(o => !o.Exclude).ToList();
            parms = model.Parameters.Values.Where(p => p.Fitted && p.Value > 0).ToArray();
            Nitr = 0;
            if (obs.Count == 0) return false;
            model.ExpandEvents();
            if (parms.Length > 0) Minimise();
            Statistics();
            return true;
        }

        // Observation minus prediction, in the variable's unit.
        double Residual(TObservation o) { return (o.Value - TSimulator.Conc(model, o.Tobs)) / v.Unit.Factor; }

        double Sd(TObservation o) { double sd = v.ErrorSD(o.UnitValue); return sd > 0 ? sd : 1; }

        double Wss() { return obs.Sum(o => Math.Pow(Residual(o) / Sd(o), 2)); }

        // The objective at log parameters x (the parameters take those values).
        double F(double[] x)
        {
            for (int i = 0; i < parms.Length; i++) parms[i].Value = Math.Exp(x[i]);
            double f = Wss();
            if (Settings.Bayes)
                f += parms.Where(p => p.Bayes && p.PopValue > 0).Sum(p => Math.Pow((p.Value - p.PopValue) / (Settings.PriorCV * p.PopValue), 2));
            return f;
        }

        void Minimise()
        {
            int n = parms.Length;
            var pts = new double[n + 1][];
            var f = new double[n + 1];
            for (int i = 0; i <= n; i++)
            {
                pts[i] = parms.Select(p => Math.Log(p.Value)).ToArray();
                if (i > 0) pts[i][i - 1] += 0.2;
                f[i] = F(pts[i]);
            }
            for (Nitr = 0; Nitr < Settings.MaxIter; Nitr++)
            {
                Array.Sort(f, pts);
                if (f[n] - f[0] <= 1e-9 * (f[0] + 1e-9)) break;
                var c = new double[n];
                for (int i = 0; i < n; i++) for (int j = 0; j < n; j++) c[j] += pts[i][j] / n;
                Func<double, double[]> along = t => c.Select((cj, j) => cj + t * (pts[n][j] - cj)).ToArray();
                double[] r = along(-1);
                double fr = F(r);
                if (fr < f[0])
                {
                    double[] e = along(-2);
                    double fe = F(e);
                    if (fe < fr) { r = e; fr = fe; }
                    pts[n] = r; f[n] = fr;
                }
                else if (fr < f[n - 1]) { pts[n] = r; f[n] = fr; }
                else
                {
                    double[] k = along(fr < f[n] ? -0.5 : 0.5);
                    double fk = F(k);
                    if (fk < Math.Min(fr, f[n])) { pts[n] = k; f[n] = fk; }
                    else for (int i = 1; i <= n; i++)
                    {
                        pts[i] = pts[i].Select((x, j) => (x + pts[0][j]) / 2).ToArray();
                        f[i] = F(pts[i]);
                    }
                }
            }
            Array.Sort(f, pts);
            F(pts[0]);
        }

        void Statistics()
        {
            double[] y = obs.Select(o => o.UnitValue).ToArray(), r = obs.Select(Residual).ToArray();
            double ss = r.Sum(x => x * x), mean = y.Average(), tot = y.Sum(x => (x - mean) * (x - mean));
            WSS = Wss();
            RMS = Math.Sqrt(ss / y.Length);
            R2 = tot > 0 ? 1 - ss / tot : double.NaN;
            // prediction error (prediction - observation) / observation, of the observations other than 0
            var pe = obs.Where(o => o.Value != 0).Select(o => -Residual(o) / o.UnitValue * 100).ToList();
            MDPE = Median(pe);
            MDAPE = Median(pe.Select(Math.Abs).ToList());
        }

        static double Median(List<double> x)
        {
            if (x.Count == 0) return double.NaN;
            x.Sort();
            int m = x.Count / 2;
            return x.Count % 2 == 1 ? x[m] : (x[m - 1] + x[m]) / 2;
        }
    }
}
