namespace Sysatro.Dorvoza.MwpLib { public class MwpData {} }
namespace Sysatro.Dorvoza.PlugIns { public class Settings {} public class XPatient {} }
