/*
 * Turns a workbook into PDF pages or turns one sheet range into a PNG or a one-page PDF, using the
 * quality, paper size and screens folder from Set. ReportPDF renders twice: a first pass at zoom
 * 50 writes nothing and only counts pages, and a second pass at the chosen quality saves the file
 * with that count in every footer. Each worksheet's used range is cut into row bands that fill the
 * printable area, captured with gridlines hidden, and closed with a footer. ScreenPDF temporarily
 * sets the sheet zoom, captures the range, then either numbers a PNG or lays it under a logo.
 */
using System;
using System.Drawing;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;
using SpreadsheetGear;
using SpreadsheetGear.Drawing;
using Sysatro.Dorvoza.PlugIns;

namespace Sysatro.Dorvoza {
	//--------------------------------------------------------------------------
	public class PrintPDF {
		public IWorkbook Workbook;
		public string Version;
		/// <summary>
		/// Supplies Quality, PaperSize and ScreensDir.
		/// </summary>
		public Settings Set;
		/// <summary>
		/// Used as PDF title, footer text and clipboard text.
		/// </summary>
		public string FileName;
		public string UserName;

		//++++++++++++++++++++++++++++++++
		public void ReportPDF(string file) {

			// Any failure in saving or opening is shown in a message box and not rethrown; the
			// finished PDF opens in the default viewer.
			try {
				Clipboard.SetText(FileName);
				SaveToPDF(file);
				System.Diagnostics.Process.Start(file);
			}
			catch (Exception ex) { MessageBox.Show(ex.Message, "Report Error", MessageBoxButtons.OK, MessageBoxIcon.Error); }
		}

		//+++++++++++++++++++++++
		private void SaveToPDF(string file) {
			var zoom = 100;
			// Matching ignores case; an unknown quality keeps zoom 100, like draft.
			switch (Set.Quality.ToLower()) {
				case "draft": zoom = 100; break;
				case "medium": zoom = 200; break;
				case "high": zoom = 300; break;
				case "ultra": zoom = 400; break;
			}

			// The zoom 50 pass with a null file only counts pages, and the second pass uses that
			// total for "Page n of m".
			var pages = RenderPDF(50, 0, null);
			RenderPDF(zoom, pages, file);
		}

		//+++++++++++++++++++++++
		private int RenderPDF(int zoom, int pages, string file) {
			PdfSharp.PageSize size = PdfSharp.PageSize.A4;
			// PaperSize is matched to a PageSize name, ignoring case; another name keeps A4.
			if (!Enum.TryParse<PdfSharp.PageSize>(Set.PaperSize, true, out size)) size = PdfSharp.PageSize.A4;

			var pdf = new PdfDocument();
			var font = new XFont("Arial", 10);

			pdf.Info.Title = FileName;
			pdf.Info.Author = UserName;
			pdf.Info.Subject = "MwPharm++ Report";
			pdf.Info.ModificationDate = DateTime.Now;
			pdf.Info.CreationDate = DateTime.Now;
			pdf.Info.Keywords = "Therapeutic Drug Monitoring (TDM)";
			pdf.ViewerPreferences.DisplayDocTitle = true;

			var page = 0;
			foreach (IWorksheet ws in Workbook.Worksheets) {
				// The zoom sets the snapshot's pixel size; bands are scaled to the page width, so
				// a higher zoom gives sharper images rather than larger content.
				var wsZoom = ws.WindowInfo.Zoom;
				ws.WindowInfo.Zoom = zoom;

				// Add PDF page
				var pdfpage = AddPage(pdf, ws, size);
				page++;

				XGraphics gfx = XGraphics.FromPdfPage(pdfpage);
				XTextFormatter tf = new XTextFormatter(gfx);

				// Get dimension
				SizeF pagesize = gfx.PageSize.ToSizeF();
				SizeF rect = new SizeF(pagesize);

				var diagonal = (float)Math.Sqrt(2);
				float footermargin;

				// The printable area is trimmed to a square-root-of-two ratio. Example, A4
				// portrait 595 by 842: 842 exceeds 1.414 times 595, about 841.5, so the height
				// becomes 841.5 and footermargin is 0.07 times 595, about 41.7.
				if (rect.Height > rect.Width) {
					if (rect.Height > diagonal * rect.Width) { rect.Height = diagonal * rect.Width; }
					else { rect.Width = rect.Height / diagonal; }
					footermargin = 0.07f * rect.Width;
				}
				else {
					if (rect.Width > diagonal * rect.Height) { rect.Width = diagonal * rect.Height; }
					else { rect.Height = rect.Width / diagonal; }
					footermargin = 0.06f * rect.Width;
				}

				// Centres the trimmed area across the page width.
				var x_offset = (pagesize.Width - rect.Width) / 2;

				// auto margin changes
				var marginScale = rect.Height / 842;
				var topmargin = (float)ws.PageSetup.TopMargin * marginScale;
				var bottommargin = (float)ws.PageSetup.BottomMargin * marginScale;
				var fmargin = (float)ws.PageSetup.FooterMargin * marginScale;

				// Set this page's geometry
				RectangleF rect1 = new RectangleF(footermargin + x_offset, topmargin,
					rect.Width - 2 * footermargin, rect.Height - topmargin - bottommargin);
				// The footer band sits below the image area, half a footer margin lower.
				RectangleF rect2 = new RectangleF(footermargin + x_offset, rect1.Top + rect1.Height + fmargin / 2,
					rect.Width - 2 * footermargin, fmargin);

				// initial page clip
				var bmp_size = new SpreadsheetGear.Drawing.Image(ws.Cells[0, 0, 0, ws.UsedRange.ColumnCount]).GetSize();

				double zoom1 = rect1.Width / bmp_size.Width;

				int row1 = 0, row2 = 0;

				// Each pass of this loop fills one PDF page.
				do {
					row1 = row2;
					// Adds one row at a time until the band's scaled height reaches rect1.Height
					// minus rect1.Top; the row that crosses the limit stays in the band and the
					// next page starts at row2.
					do { bmp_size = new SpreadsheetGear.Drawing.Image(ws.Cells[row1, 0, row2++, 0]).GetSize(); }
					while (bmp_size.Height * zoom1 < rect1.Height - rect1.Top);

					var image1 = Snapshot(ws, row1, row2 - 1);

					gfx.DrawImage(image1, rect1.Left, rect1.Top, zoom1 * image1.Width, zoom1 * image1.Height);
					image1.Dispose();

					// Rule drawn 5 points above the footer text.
					gfx.DrawLine(new XPen(XColors.Black, 1), rect1.Left, rect2.Top - 5, rect1.Left + rect1.Width, rect2.Top - 5);

					// Footer
					tf.Alignment = XParagraphAlignment.Left;
					// The three alignments put file name, page count and date on one line of the
					// same footer rectangle.
					tf.DrawString(FileName, font, System.Drawing.Brushes.Black, rect2);

					tf.Alignment = XParagraphAlignment.Center;
					tf.DrawString(string.Format("Page {0} of {1}", page, pages), font, System.Drawing.Brushes.Black, rect2);

					tf.Alignment = XParagraphAlignment.Right;
					tf.DrawString(string.Format("{0:d} {1:t}", DateTime.Now, DateTime.Now), font, System.Drawing.Brushes.Black, rect2);
					// Closed after every page; a new XGraphics is made for the next one.
					gfx.Dispose();

					if (row2 - 1 >= ws.UsedRange.RowCount) { break; }

					// Rendering of the sheet stops early when all rows left are blank.
					image1 = Snapshot(ws, row2, ws.UsedRange.RowCount);

					if (AllOneColor(image1)) { image1.Dispose(); break; }
					image1.Dispose();

					pdfpage = AddPage(pdf, ws, size);
					page++;
					gfx = XGraphics.FromPdfPage(pdfpage);
					tf = new XTextFormatter(gfx);
				}
				while (true);
				ws.WindowInfo.Zoom = wsZoom;
			}

			// The counting pass has no file, so only the count is returned.
			if (file != null) { pdf.Save(file); }

			return page;
		}

		//+++++++++++++++++++++++
		private PdfPage AddPage(PdfDocument pdf, IWorksheet ws, PdfSharp.PageSize pagesize) {
			var pdfpage = pdf.AddPage();
			pdfpage.Size = pagesize;

			// set Orientation
			// Any other orientation leaves the page's default.
			switch (ws.PageSetup.Orientation) {
				case SpreadsheetGear.PageOrientation.Portrait: pdfpage.Orientation = PdfSharp.PageOrientation.Portrait; break;
				case SpreadsheetGear.PageOrientation.Landscape: pdfpage.Orientation = PdfSharp.PageOrientation.Landscape; break;
			}

			return pdfpage;
		}

		//+++++++++++++++++++++++
		private Bitmap Snapshot(IWorksheet ws, int row1, int row2) {

			// Gridlines are hidden only for the capture and turned on again afterwards, whatever
			// they were before.
			ws.WindowInfo.DisplayGridlines = false;
			Bitmap image1 = new SpreadsheetGear.Drawing.Image(ws.Cells[row1, 0, row2, ws.UsedRange.ColumnCount]).GetBitmap();
			ws.WindowInfo.DisplayGridlines = true;
			return image1;
		}

		//+++++++++++++++++++++++
		private bool AllOneColor(Bitmap bmp) {
			// Lock bitmap
			System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height);
			System.Drawing.Imaging.BitmapData bmpData = bmp.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadWrite, bmp.PixelFormat);

			// Get the address of the first line.
			IntPtr ptr = bmpData.Scan0;

			// Declare an array to hold the bytes of the bitmap.
			int bytes = bmpData.Stride * bmp.Height;

			byte[] rgbValues = new byte[bytes];

			// Copy the RGB values into the array.
			Marshal.Copy(ptr, rgbValues, 0, bytes);
			bool same = true;

			for (int i = 0; i < rgbValues.Length; i++) {
				// Each byte is compared with the byte at the same position in the first four, so
				// for 32-bit pixels every pixel must match the first; row padding in the stride is
				// compared as well.
				if (rgbValues[i] != rgbValues[i % 4]) { same = false; break; }
			}

			// Unlock bitmap
			bmp.UnlockBits(bmpData);

			// The break above still reaches UnlockBits, so the bitmap is always unlocked.
			return same;
		}

		//++++++++++++++++++++++++++++++++
		public int ScreenPDF(IRange range, string file, string flogo, bool landscape, bool png = false, bool show = true) {
			// copy filename to clipboard
			Clipboard.SetText(FileName);

			// adusting quality
			var zoom = range.Worksheet.WindowInfo.Zoom;

			// The old zoom is restored in the finally block on both the PNG and the PDF paths.
			switch (Set.Quality.ToLower()) {
				case "draft": range.Worksheet.WindowInfo.Zoom = 100; break;
				case "medium": range.Worksheet.WindowInfo.Zoom = 200; break;
				case "high": range.Worksheet.WindowInfo.Zoom = 300; break;
				case "ultra": range.Worksheet.WindowInfo.Zoom = 400; break;
			}

			Bitmap bmp = null;
			try {
				// get range snapshot
				bmp = new SpreadsheetGear.Drawing.Image(range).GetBitmap();

				if (png) {
					var i = 0;
					string pfile = null;

					//find last saved
					DirectoryInfo dirInfo = new DirectoryInfo(Set.ScreensDir);
					var lastFile = dirInfo.GetFiles("PRINT-*.png").OrderByDescending(f => f.LastWriteTime).FirstOrDefault();

					// Numbering follows the newest PRINT- PNG in ScreensDir; without one,
					// numbering restarts at 1.
					if (lastFile == null || !lastFile.Name.Contains("PRINT-")) {
						pfile = Path.Combine(Set.ScreensDir, "PRINT-000001.png"); i = 1; 
					}
					else {
						// Reads the six digits after "PRINT-", so PRINT-000041.png becomes
						// PRINT-000042.png; if parsing fails, i stays 0 and PRINT-000001 is
						// written.
						try { i = int.Parse(lastFile.Name.Substring(6, 6)); }
						catch { }

						pfile = Path.Combine(Set.ScreensDir, string.Format("PRINT-{0:D6}.png", ++i));
					}

					bmp.Save(pfile, System.Drawing.Imaging.ImageFormat.Png);
					Clipboard.SetImage(bmp);

					// The PNG opens on a background task, and the returned number is the one in
					// its file name.
					if (show) { Task.Factory.StartNew(() => { System.Diagnostics.Process.Start(pfile); }); }
					return i;
				}
			}
			finally {
				// return to original zoom
				range.Worksheet.WindowInfo.Zoom = zoom;
			}

			// logo image
			var image = System.Drawing.Image.FromFile(flogo);

			// create PDF document
			var pdf = new PdfDocument();

			pdf.Info.Title = "PDF Report";
			pdf.Info.Title = FileName;
			pdf.Info.Author = UserName;
			pdf.Info.Subject = "MwPharm++ Report";
			pdf.Info.ModificationDate = DateTime.Now;
			pdf.Info.CreationDate = DateTime.Now;
			pdf.Info.Keywords = "Therapeutic Drug Monitoring (TDM)";
			pdf.ViewerPreferences.DisplayDocTitle = true;

			// create one and only page
			PdfPage page = pdf.AddPage();

			// set dimensions
			PdfSharp.PageSize size = PdfSharp.PageSize.A4;
			if (!Enum.TryParse<PdfSharp.PageSize>(Set.PaperSize, true, out size)) size = PdfSharp.PageSize.A4;

			page.Size = size;
			if (landscape) { page.Orientation = PdfSharp.PageOrientation.Landscape; }

			// Get an XGraphics object for drawing
			XGraphics gfx = XGraphics.FromPdfPage(page);
			SizeF si = gfx.PageSize.ToSizeF();
			// Example, A4 portrait: offset is 29.75, the logo spans 29.75 to 89.25, the rule sits
			// at 104.1 and the data spans 119 to 812.25.
			float offset = Math.Min(0.05f * si.Width, 0.05f * si.Height);

			// Receipt rectangle
			RectangleF logoRect = new RectangleF(offset, 1 * offset, si.Width - 2 * offset, 2 * offset);
			RectangleF dataRect = new RectangleF(offset, 4 * offset, si.Width - 2 * offset, si.Height - 5 * offset);

			// Draw a line
			gfx.DrawLine(new XPen(XColors.Black, 2), dataRect.Left, dataRect.Top - 0.5 * offset, dataRect.Left + dataRect.Width, dataRect.Top - 0.5 * offset);

			// Draw logo bitmap
			DrawImage(gfx, logoRect, image);

			// Draw data bitmap
			DrawImage(gfx, dataRect, bmp);

			pdf.Save(file);
			image.Dispose();
			if (show) { System.Diagnostics.Process.Start(file); }
			// A PDF always returns 0; only the PNG path returns a sequence number.
			return 0;
		}

		//+++++++++++++++++++++
		static void DrawImage(XGraphics graph, RectangleF rect, System.Drawing.Image image) {
			double scaleWidth = rect.Width / image.Width;
			double scaleHeight = rect.Height / image.Height;
			// The smaller scale keeps the aspect ratio: a 1070 by 500 image in a 535 by 693 area
			// uses 0.5 and is drawn 535 by 250 at the top left.
			double ratio = Math.Min(scaleWidth, scaleHeight);

			graph.DrawImage(image, rect.Left, rect.Top, ratio * image.Width, ratio * image.Height);
		}
	}
}
