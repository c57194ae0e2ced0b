// L5-L8: PrintPDF's report and screen prints, the key state, the screen factor and the metafile helper,
// run on the stand-ins (the PDF read back with poppler's pdfinfo/pdftotext).
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Sysatro.Dorvoza;
using Sysatro.Dorvoza.PlugIns;
using Xunit;

namespace MwPharm.Tests
{
    /// <summary>
    /// Tests that run printing, key state, screen scaling and the clipboard metafile helper
    /// directly, without starting the plug-in host; tests that need files write them into a fresh
    /// folder from TempDir.
    /// </summary>
    public class PrintTests
    {
        /// <summary>
        /// Standard output is read to its end before WaitForExit, so a large output cannot fill the
        /// pipe and stall the tool. Standard error is not redirected, so it is not part of the
        /// returned text.
        /// </summary>
        static string Tool(string tool, string args)
        {
            var p = Process.Start(new ProcessStartInfo(tool, args) { UseShellExecute = false, RedirectStandardOutput = true });
            var text = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return text;
        }

        /// <summary>
        /// Builds n rows in Ui.Workbook's text form, each with a label in column A and r × 1.5 in
        /// column B; n = 2 gives "A1 = Row 1", "B1 # 1.5", "A2 = Row 2", "B2 # 3".
        /// </summary>
        static string Rows(int n)
        {
            var sb = new StringBuilder();
            for (int r = 1; r <= n; r++) sb.Append($"A{r} = Row {r}\nB{r} # {r * 1.5}\n");
            return sb.ToString();
        }

        /// <summary>
        /// Each call makes a new randomly named folder under the temp path; these tests do not
        /// delete it afterwards.
        /// </summary>
        static string TempDir() { return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName; }

        [Fact]
        public void L5_ReportPDF_writes_every_sheet_with_page_footers()
        {
            // Two sheets, Patient with 12 rows (active) and History with 8, so the report has more
            // than one sheet to print.
            var wb = Ui.Workbook("workbook\nsheet Patient active\n" + Rows(12) + "sheet History\n" + Rows(8));
            var file = Path.Combine(TempDir(), "report.pdf");
            // FileName is printed on the pages and is checked in the extracted text below.
            var print = new PrintPDF { Workbook = wb, Set = new Settings { Quality = "Draft", PaperSize = "A4" }, FileName = "case-7.mwp", UserName = "admin" };
            string box = null;
            // The report runs on the UI thread; the hook records the title of the form that shows
            // and closes it, so the test does not wait on it.
            Ui.Run(() =>
            {
                // Nothing here opens a PDF: the viewer's failure shows in a message box.
                using (Ui.When<Form>(f => { box = f.Text; f.Close(); })) print.ReportPDF(file);
            });
            // This title shows that the PDF was written and only the step that opens it failed.
            Assert.Equal("Report Error", box);
            var info = Tool("pdfinfo", file);
            // Two sheets give two pages, and each footer below counts out of 2.
            Assert.Contains("Pages:           2", info);
            // 595 × 842 points is A4 in portrait.
            Assert.Contains("595 x 842", info);
            // -layout keeps the text in its printed positions, and "-" sends it to standard
            // output.
            var text = Tool("pdftotext", "-layout " + file + " -");
            Assert.Contains("Page 1 of 2", text);
            Assert.Contains("Page 2 of 2", text);
            Assert.Contains("case-7.mwp", text);

            // A blank or unknown paper size keeps A4.
            var blank = Path.Combine(TempDir(), "blank.pdf");
            // The same PrintPDF object is reused with only the paper size cleared.
            print.Set.PaperSize = "";
            // The error box is closed here without checking its title, which was already checked
            // above.
            Ui.Run(() => { using (Ui.When<Form>(f => f.Close())) print.ReportPDF(blank); });
            Assert.Contains("595 x 842", Tool("pdfinfo", blank));
        }

        [Fact]
        public void L6_ScreenPDF_numbers_PNG_prints_and_lays_a_range_under_the_logo()
        {
            var wb = Ui.Workbook("workbook\nsheet Status active\n" + Rows(5));
            var dir = TempDir();
            // ScreensDir is the folder where the numbered PNG screen prints are written.
            var print = new PrintPDF { Workbook = wb, Set = new Settings { Quality = "Draft", PaperSize = "A4", ScreensDir = dir }, FileName = "status" };
            var range = wb.Worksheets["Status"].Range["A1:B5"];
            int first = 0, second = 0;
            // With no PDF file and no logo, ScreenPDF writes a PNG and returns its number, so two
            // calls in a row return 1 and 2.
            Ui.Run(() => { first = print.ScreenPDF(range, null, null, false, true, false); second = print.ScreenPDF(range, null, null, false, true, false); });
            Assert.Equal((1, 2), (first, second));
            // The number appears in the file name, padded to six digits.
            using (var png = new Bitmap(Path.Combine(dir, "PRINT-000002.png"))) Assert.True(png.Width > 50);

            var logo = Path.Combine(dir, "logo.png");
            // A plain 200 × 40 PNG goes into the same folder as the prints.
            using (var bmp = new Bitmap(200, 40)) bmp.Save(logo, System.Drawing.Imaging.ImageFormat.Png);
            var pdf = Path.Combine(dir, "screen.pdf");
            int r = -1;
            // With a PDF path and a logo, the call returns 0 instead of a print number.
            Ui.Run(() => r = print.ScreenPDF(range, pdf, logo, true, false, false));
            Assert.Equal(0, r);
            var info = Tool("pdfinfo", pdf);
            Assert.Contains("Pages:           1", info);
            // 842 × 595 is A4 in landscape, unlike the report's portrait pages.
            Assert.Contains("842 x 595", info);
            Ui.Run(() => first = print.ScreenPDF(range, null, null, false, true, false)); // the logo is the newest PNG
            // The count reaches 3 rather than 1, so numbering continues from the PNG files already
            // in the folder.
            Assert.Equal(3, first);
        }

        [Fact]
        public void L7_Keyboard_sees_a_held_shift()
        {
            // No key may be held when the test starts, or the checks below would prove nothing.
            Assert.False(Keyboard.IsKeyDown(Keys.ShiftKey));
            var hold = Process.Start(new ProcessStartInfo("xdotool", "keydown shift sleep 3 keyup shift") { UseShellExecute = false });
            try
            {
                // Polls every 50 ms for up to 2 s, because xdotool needs time to start and press
                // the key.
                var until = DateTime.Now.AddSeconds(2);
                bool down = false;
                while (!down && DateTime.Now < until) { down = Keyboard.IsKeyDown(Keys.ShiftKey); System.Threading.Thread.Sleep(50); }
                Assert.True(down);
                // Only the held key reads as down.
                Assert.False(Keyboard.IsKeyDown(Keys.Escape));
            }
            finally { hold.WaitForExit(); }
            Assert.False(Keyboard.IsKeyDown(Keys.ShiftKey));
        }

        [Fact]
        public void L8_Screen_factor_and_metafiles_run_against_the_native_entries()
        {
            // The test display is expected to have no scaling.
            Assert.Equal(1f, Sysatro.Dorvoza.Screen.ScreenScalingFactor());

            var wb = Ui.Workbook("workbook\nsheet Chart active\n" + Rows(3));
            var emf = Path.Combine(TempDir(), "chart.emf");
            // The helper draws the range's image into an EMF file.
            ClipboardMetafileHelper.CreateMetafile(new SpreadsheetGear.Drawing.Image(wb.Worksheets["Chart"].Range["A1:B3"]), emf);
            var bytes = File.ReadAllBytes(emf);
            // In an enhanced metafile header, bytes 40–43 hold the signature " EMF".
            Assert.Equal(" EMF", Encoding.ASCII.GetString(bytes, 40, 4));

            // The helper opens, empties, sets and closes the clipboard: it fails while the clipboard is
            // held open elsewhere and succeeds again (twice) once that is closed.
            Assert.True(OpenClipboard(IntPtr.Zero));
            Assert.False(PutMetafile());
            Assert.True(CloseClipboard());
            Assert.True(PutMetafile());
            Assert.True(PutMetafile());
            // The helper has already closed the clipboard, so nothing is left open and this close
            // reports false.
            Assert.False(CloseClipboard());
        }

        /// <summary>
        /// Entries of the native library that the test calls itself, to hold the clipboard open
        /// from outside the helper.
        /// </summary>
        [DllImport("libmwnative.so")] static extern bool OpenClipboard(IntPtr owner);
        [DllImport("libmwnative.so")] static extern bool CloseClipboard();

        /// <summary>
        /// Records an empty enhanced metafile against the screen's device context and hands it to
        /// the helper with no owner window; returns the helper's result.
        /// </summary>
        static bool PutMetafile()
        {
            using (var g = Graphics.FromHwnd(IntPtr.Zero))
            using (var ms = new MemoryStream())
            {
                // The device context serves only as the metafile's reference. It is released
                // before the Graphics object is disposed, as GetHdc requires.
                var hdc = g.GetHdc();
                var mf = new System.Drawing.Imaging.Metafile(ms, hdc);
                g.ReleaseHdc(hdc);
                return ClipboardMetafileHelper.PutEnhMetafileOnClipboard(IntPtr.Zero, mf);
            }
        }
    }
}
