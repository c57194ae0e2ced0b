namespace PdfSharp { public enum PageSize { A4 } }
namespace PdfSharp.Pdf { public class PdfDocument {} public class PdfPage {} }
namespace PdfSharp.Drawing { public class XGraphics {} }
