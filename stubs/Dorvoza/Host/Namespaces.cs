// Stand-in for the host's numerics library (Sysatro.Dorvoza.NumLib) and its spreadsheet helpers
// (Sysatro.Spreadsheet): the plug-in imports these namespaces but calls nothing in them.
namespace Sysatro.Dorvoza.NumLib { internal static class Namespace { } }
namespace Sysatro.Spreadsheet { internal static class Namespace { } }
