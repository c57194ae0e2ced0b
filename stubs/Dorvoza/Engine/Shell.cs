namespace Sysatro.Dorvoza.ModObj { public class MwpDrug { public class TargetAUC{} public class TargetAUC24{} public class TargetCMT{} public class TargetORD{} public class TargetREF{} } }
namespace Sysatro.Dorvoza.PatLib { public class Patient { public enum ERFunc {} } }
namespace Sysatro.Dorvoza.ModLib { public class TEvent {} public class TObservation {} public class TModel {} public class TInput {} public class TParameter {} public class TReference {} public class TVariable {} }
namespace Sysatro.Dorvoza.ModWrk { public class TWorkModel {} }
namespace Sysatro.Dorvoza.DosLib { public class Regimen {} }
namespace Sysatro.Dorvoza.OutSsg { public class SsgOutput {} public enum OutType {} }
namespace Sysatro.Dorvoza.ModSim { internal class Placeholder__ {} }
namespace Sysatro.Dorvoza.ModFit { internal class Placeholder__ {} }
namespace Sysatro.Dorvoza.PolExp { internal class Placeholder__ {} }
namespace Sysatro.Dorvoza.TheLib { internal class Placeholder__ {} }
namespace Sysatro.Dorvoza.ImpXls { internal class Placeholder__ {} }
