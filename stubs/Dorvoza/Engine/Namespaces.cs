// Stand-in for the host engine's PolExp, TheLib and ImpXls: imported, nothing called.
namespace Sysatro.Dorvoza.PolExp { internal static class Namespace { } }
namespace Sysatro.Dorvoza.TheLib { internal static class Namespace { } }
namespace Sysatro.Dorvoza.ImpXls { internal static class Namespace { } }
