// Stand-in for PDFsharp's GDI+ build members in the namespaces PdfSharp, PdfSharp.Pdf.IO and
// PdfSharp.Pdf.Advanced, handing on to PDFsharp 6.2.4: the PageSize and PageOrientation enums
// (same names as PDFsharp's), and placeholders for the two namespaces the code only names in usings.
namespace PdfSharp {
    public enum PageSize {
        Undefined, A0, A1, A2, A3, A4, A5, RA0, RA1, RA2, RA3, RA4, RA5, B0, B1, B2, B3, B4, B5,
        Quarto, Foolscap, Executive, GovernmentLetter, Letter, Legal, Ledger, Tabloid, Post, Crown,
        LargePost, Demy, Medium, Royal, Elephant, DoubleDemy, QuadDemy, STMT, Folio, Statement, Size10x14
    }

    public enum PageOrientation {
        Portrait,
        Landscape
    }
}

namespace PdfSharp.Pdf.IO {
    // Only named in usings.
    internal class Placeholder { }
}

namespace PdfSharp.Pdf.Advanced {
    // Only named in usings.
    internal class Placeholder { }
}
