// Stand-in for the host engine's libraries PolExp (poly-exponential kinetics), TheLib (therapy) and
// ImpXls (spreadsheet import): the plug-in imports these namespaces but calls nothing in them yet.
namespace Sysatro.Dorvoza.PolExp { internal static class Namespace { } }
namespace Sysatro.Dorvoza.TheLib { internal static class Namespace { } }
namespace Sysatro.Dorvoza.ImpXls { internal static class Namespace { } }
