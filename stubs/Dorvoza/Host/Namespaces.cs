// Stand-in for the host's Sysatro.Dorvoza.NumLib and Sysatro.Spreadsheet: imported, nothing called.
namespace Sysatro.Dorvoza.NumLib { internal static class Namespace { } }
namespace Sysatro.Spreadsheet { internal static class Namespace { } }
