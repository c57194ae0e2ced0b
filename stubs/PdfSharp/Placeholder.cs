namespace PdfSharp { internal class Placeholder__ {} }
namespace PdfSharp.Drawing { internal class Placeholder__ {} }
namespace PdfSharp.Drawing.Layout { internal class Placeholder__ {} }
namespace PdfSharp.Pdf { internal class Placeholder__ {} }
namespace PdfSharp.Pdf.IO { internal class Placeholder__ {} }
namespace PdfSharp.Pdf.Advanced { internal class Placeholder__ {} }
