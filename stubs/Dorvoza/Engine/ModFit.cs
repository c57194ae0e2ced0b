// Stand-in for the host engine's fitter (Sysatro.Dorvoza.ModFit): the fit settings kept with a model
// (Bayes: fit with the population values as prior). Fitting itself comes with the fitting screen.
using Sysatro.Dorvoza.ModLib;

namespace Sysatro.Dorvoza.ModFit
{
    public class TFitSettings
    {
        public bool Bayes { get; set; }
    }

    public class TFitter
    {
        public TModel Model { get; }
        public TFitSettings Settings { get; } = new TFitSettings();

        public TFitter(TModel model)
        {
            Model = model;
        }
    }
}
