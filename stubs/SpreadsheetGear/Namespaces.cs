// Stand-in for SpreadsheetGear's namespaces that the callers import but use nothing from.
namespace SpreadsheetGear.Geometry { internal class Placeholder__ { } }
namespace SpreadsheetGear.Drawing.Charts { internal class Placeholder__ { } }
namespace SpreadsheetGear.Data { internal class Placeholder__ { } }
namespace SpreadsheetGear.Advanced.Cells { internal class Placeholder__ { } }
