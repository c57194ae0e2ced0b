// Stand-in for PDFsharp's GDI+ build members in PdfSharp.Pdf (PdfDocument with Info,
// ViewerPreferences, AddPage and Save; PdfPage with Size and Orientation), handing on to
// PDFsharp 6.2.4.
extern alias PdfCore;
using System;
using Core = PdfCore::PdfSharp;

namespace PdfSharp.Pdf {
    public class PdfDocument {
        internal readonly Core.Pdf.PdfDocument core = new Core.Pdf.PdfDocument();

        public PdfDocument() {
            Info = new PdfDocumentInformation(core.Info);
            ViewerPreferences = new PdfViewerPreferences(core.ViewerPreferences);
        }

        public PdfDocumentInformation Info { get; }
        public PdfViewerPreferences ViewerPreferences { get; }

        public PdfPage AddPage() {
            return new PdfPage(core.AddPage());
        }

        public void Save(string path) {
            core.Save(path);
        }
    }

    public class PdfDocumentInformation {
        private readonly Core.Pdf.PdfDocumentInformation core;

        internal PdfDocumentInformation(Core.Pdf.PdfDocumentInformation core) { this.core = core; }

        public string Title { get => core.Title; set => core.Title = value; }
        public string Author { get => core.Author; set => core.Author = value; }
        public string Subject { get => core.Subject; set => core.Subject = value; }
        public string Keywords { get => core.Keywords; set => core.Keywords = value; }
        public DateTime CreationDate { get => core.CreationDate; set => core.CreationDate = value; }
        public DateTime ModificationDate { get => core.ModificationDate; set => core.ModificationDate = value; }
    }

    public class PdfViewerPreferences {
        private readonly Core.Pdf.PdfViewerPreferences core;

        internal PdfViewerPreferences(Core.Pdf.PdfViewerPreferences core) { this.core = core; }

        public bool DisplayDocTitle { get => core.DisplayDocTitle; set => core.DisplayDocTitle = value; }
    }

    public class PdfPage {
        internal readonly Core.Pdf.PdfPage core;

        internal PdfPage(Core.Pdf.PdfPage core) { this.core = core; }

        // The enums carry PDFsharp's member names, so values cross by name; src only sets them.
        public PageSize Size {
            set => core.Size = (Core.PageSize)Enum.Parse(typeof(Core.PageSize), value.ToString());
        }

        /// <summary>
        /// PDFsharp's PdfPage lets Size and Orientation be read as well as set; in this stub both
        /// are write-only, so code that reads either will not compile.
        /// </summary>
        public PageOrientation Orientation {
            set => core.Orientation = (Core.PageOrientation)Enum.Parse(typeof(Core.PageOrientation), value.ToString());
        }
    }
}
