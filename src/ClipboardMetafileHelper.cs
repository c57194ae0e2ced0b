/*
 * Hands a GDI+ metafile to the Windows clipboard as an enhanced metafile, or draws a
 * SpreadsheetGear image into a new EMF+ metafile and writes it to disk. Both paths take the native
 * handle from the Metafile, copy it through gdi32 and then delete the handle they took.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Sysatro.Dorvoza {
	// A class for doing advanced metafile-related things
	public class ClipboardMetafileHelper {
		// pinvoke
		[DllImport("user32.dll")]
		static extern bool OpenClipboard(IntPtr hWndNewOwner);

		[DllImport("user32.dll")]
		static extern bool EmptyClipboard();

		[DllImport("user32.dll")]
		static extern IntPtr SetClipboardData(uint uFormat, IntPtr hMem);

		[DllImport("user32.dll")]
		static extern bool CloseClipboard();

		[DllImport("gdi32.dll")]
		static extern IntPtr CopyEnhMetaFile(IntPtr hemfSrc, IntPtr hNULL);

		[DllImport("gdi32.dll")]
		static extern bool DeleteEnhMetaFile(IntPtr hemf);

		[DllImport("gdi32.dll")]
		static extern IntPtr CopyEnhMetaFile(IntPtr hemfSrc, string lpszFile);

		/// <summary>
		/// Returns true only when the clipboard accepted the copy; a zero handle or a failed open
		/// or empty returns false. Once GetHenhmetafile has been called, the Metafile object can no
		/// longer be drawn on or saved.
		/// </summary>
		public static bool PutEnhMetafileOnClipboard(IntPtr hWnd, Metafile mf) {
			var bResult = false;
			var hEMF = mf.GetHenhmetafile();
			if (!hEMF.Equals(new IntPtr(0))) {
				// The clipboard gets a copy because the original handle is deleted below; on
				// success the clipboard owns the copy, else it is deleted too.
				var hEMF2 = CopyEnhMetaFile(hEMF, new IntPtr(0));
				if (!hEMF2.Equals(new IntPtr(0))) {
					if (OpenClipboard(hWnd)) {
						if (EmptyClipboard()) {
							var hRes = SetClipboardData(14 /*CF_ENHMETAFILE*/, hEMF2);
							bResult = hRes.Equals(hEMF2);
						}
						CloseClipboard();
					}
					if (!bResult) DeleteEnhMetaFile(hEMF2);
				}
				DeleteEnhMetaFile(hEMF);
			}
			return bResult;
		}


		/// <summary>
		/// Creates a metafile that is 1 to 1 pixels with the given image and saves it to a file
		/// </summary>
		/// <param name="image">Image which should end up in metafile</param>
		/// <param name="file">Path of the metafile to write</param>
		public static void CreateMetafile(SpreadsheetGear.Drawing.Image image, string file) {
			var r = new Rectangle(new Point(0, 0), image.GetSize());
			// The frame and clip are six pixels smaller than the image in each direction, so a 200
			// by 100 image gives a 194 by 94 metafile.
			var rf = new RectangleF(0, 0, r.Width - 6, r.Height - 6);
			Metafile mf;

			using (var g = Graphics.FromHwndInternal(IntPtr.Zero)) {
				// The screen device context is held only while the metafile is built, which uses
				// it as the reference device.
				var handle = g.GetHdc();
				using (var ms = new System.IO.MemoryStream()) {
					mf = new Metafile(ms, handle, rf, MetafileFrameUnit.Pixel, EmfType.EmfPlusOnly);
				}
				g.ReleaseHdc();
			}

			using (var g = Graphics.FromImage(mf)) {
				g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
				g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
				g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
				g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
				g.PageUnit = GraphicsUnit.Pixel;
				g.SetClip(rf);
				g.Clear(Color.White);
				image.Draw(g, r);
			}

			// save metafile
			var m = mf.GetHenhmetafile();
			DeleteEnhMetaFile(CopyEnhMetaFile(m, file));
			DeleteEnhMetaFile(m);
			mf.Dispose();
		}
	}
}
