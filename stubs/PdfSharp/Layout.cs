// Stand-in for PDFsharp's GDI+ build members in PdfSharp.Drawing.Layout (XTextFormatter with
// Alignment and DrawString with a System.Drawing brush and RectangleF; XParagraphAlignment),
// handing on to PDFsharp 6.2.4.
extern alias PdfCore;
using System;
using System.Drawing;
using Core = PdfCore::PdfSharp;

namespace PdfSharp.Drawing.Layout {
    public enum XParagraphAlignment {
        Default,
        Left,
        Center,
        Right,
        Justify
    }

    public class XTextFormatter {
        private readonly Core.Drawing.Layout.XTextFormatter core;

        public XTextFormatter(XGraphics gfx) {
            core = new Core.Drawing.Layout.XTextFormatter(gfx.core);
        }

        public XParagraphAlignment Alignment {
            get => (XParagraphAlignment)Enum.Parse(typeof(XParagraphAlignment), core.Alignment.ToString());
            set => core.Alignment = (Core.Drawing.Layout.XParagraphAlignment)Enum.Parse(typeof(Core.Drawing.Layout.XParagraphAlignment), value.ToString());
        }

        // A solid brush keeps its colour; any other brush draws black.
        public void DrawString(string text, XFont font, Brush brush, RectangleF layoutRectangle) {
            var color = (brush as SolidBrush)?.Color ?? Color.Black;
            var xbrush = new Core.Drawing.XSolidBrush(Core.Drawing.XColor.FromArgb(color.ToArgb()));
            var rect = new Core.Drawing.XRect(layoutRectangle.X, layoutRectangle.Y, layoutRectangle.Width, layoutRectangle.Height);
            core.DrawString(text, font.core, xbrush, rect);
        }
    }
}
