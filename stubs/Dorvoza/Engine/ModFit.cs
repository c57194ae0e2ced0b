// Stand-in for the host engine's fitter (Sysatro.Dorvoza.ModFit): the fit settings kept with a model.
namespace Sysatro.Dorvoza.ModFit
{
    public class TFitSettings
    {
        public bool Bayes { get; set; }
    }

    public class TFitter
    {
        public TFitSettings Settings { get; } = new TFitSettings();
    }
}
