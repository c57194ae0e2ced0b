// Stand-in for PDFsharp's GDI+ build members in PdfSharp.Drawing (XGraphics.FromPdfPage, PageSize,
// DrawImage of a System.Drawing.Image, DrawLine, Dispose; XSize.ToSizeF; XPen, XColor, XColors.Black,
// XFont), handing on to PDFsharp 6.2.4. Images cross as PNG through XImage.FromStream; fonts come
// from FontResolver below, since PDFsharp 6 on Linux finds no fonts of its own.
extern alias PdfCore;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Core = PdfCore::PdfSharp;

namespace PdfSharp.Drawing {
    public class XGraphics : IDisposable {
        internal readonly Core.Drawing.XGraphics core;

        private XGraphics(Core.Drawing.XGraphics core) { this.core = core; }

        public static XGraphics FromPdfPage(PdfSharp.Pdf.PdfPage page) {
            return new XGraphics(Core.Drawing.XGraphics.FromPdfPage(page.core));
        }

        public XSize PageSize => new XSize(core.PageSize.Width, core.PageSize.Height);

        public void DrawImage(System.Drawing.Image image, double x, double y, double width, double height) {
            using (var ms = new MemoryStream()) {
                image.Save(ms, ImageFormat.Png);
                ms.Position = 0;
                using (var ximage = Core.Drawing.XImage.FromStream(ms)) {
                    core.DrawImage(ximage, x, y, width, height);
                }
            }
        }

        public void DrawLine(XPen pen, double x1, double y1, double x2, double y2) {
            core.DrawLine(pen.core, x1, y1, x2, y2);
        }

        public void Dispose() {
            core.Dispose();
        }
    }

    public struct XSize {
        public XSize(double width, double height) { Width = width; Height = height; }

        public double Width { get; set; }
        public double Height { get; set; }

        public SizeF ToSizeF() {
            return new SizeF((float)Width, (float)Height);
        }
    }

    public struct XColor {
        internal readonly Core.Drawing.XColor core;

        internal XColor(Core.Drawing.XColor core) { this.core = core; }
    }

    public static class XColors {
        public static XColor Black => new XColor(Core.Drawing.XColors.Black);
    }

    public class XPen {
        internal readonly Core.Drawing.XPen core;

        public XPen(XColor color, double width) {
            core = new Core.Drawing.XPen(color.core, width);
        }
    }

    public class XFont {
        internal readonly Core.Drawing.XFont core;

        public XFont(string familyName, double emSize) {
            FontResolver.Install();
            core = new Core.Drawing.XFont(familyName, emSize);
        }
    }

    // Serves DejaVu Sans (Debian's fonts-dejavu-core) for every family name, e.g. "Arial".
    internal class FontResolver : Core.Fonts.IFontResolver {
        private const string Dir = "/usr/share/fonts/truetype/dejavu/";
        private static readonly object sync = new object();

        internal static void Install() {
            lock (sync) {
                if (Core.Fonts.GlobalFontSettings.FontResolver == null) {
                    Core.Fonts.GlobalFontSettings.FontResolver = new FontResolver();
                }
            }
        }

        public Core.Fonts.FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) {
            var face = "DejaVuSans" + (bold && italic ? "-BoldOblique" : bold ? "-Bold" : italic ? "-Oblique" : "");
            // Bold and italic pick DejaVu's -Bold, -Oblique or -BoldOblique file when it exists on
            // disk and otherwise the regular face, so styled text can come out plain; PDFsharp's
            // GDI+ build instead takes the named family and style from the installed system fonts.
            return new Core.Fonts.FontResolverInfo(File.Exists(Dir + face + ".ttf") ? face : "DejaVuSans");
        }

        public byte[] GetFont(string faceName) {
            return File.ReadAllBytes(Dir + faceName + ".ttf");
        }
    }
}
