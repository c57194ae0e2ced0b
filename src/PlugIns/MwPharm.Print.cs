/*
 * Part of the MwPharm plug-in: print and report. PrintScreen gives the active sheet as the next
 * PRINT-nnnnnn.png in the screens folder or as a one-page PDF under the logo; PrintReport gives the
 * active sheet, or the screens whose report setting is Yes, as a paged PDF (PrintPDF).
 */
using System;
using System.Collections.Generic;
using System.IO;
using SpreadsheetGear;
using Sysatro.Dorvoza.PluLib;

namespace Sysatro.Dorvoza.PlugIns
{
    public partial class MwPharm : PlugInGear
    {
        #region PRINT
        /// <summary>The used range of the active sheet (whole: from A1) as a PNG, or with pdf as a PDF.</summary>
        private void PrintScreen(bool whole, bool pdf)
        {
            IWorksheet ws = view.ActiveWorksheet;
            IRange used = ws.UsedRange;
            IRange range = whole ? ws.Cells[0, 0, used.Row + used.RowCount - 1, used.Column + used.ColumnCount - 1] : used;
            string file = Path.Combine(set.ScreensDir, ws.Name.Trim() + ".pdf");
            string logo = Path.Combine(PluPath, set.PrintLogo == "" ? Path.Combine("Doc", "Logo.png") : set.PrintLogo);
            rtype = pdf ? ReportType.PDF : ReportType.PNG;
            try
            {
                int i = NewPrint(wbPlugin, file).ScreenPDF(range, file, logo, ws.PageSetup.Orientation == PageOrientation.Landscape, !pdf);
                if (!pdf) file = Path.Combine(set.ScreensDir, string.Format("PRINT-{0:D6}.png", i));
                pman.DoStatus(Msg("msgPrinted") + ": " + file);
            }
            catch (Exception err)
            {
                pman.DoStatus(Msg("msgError") + ": " + err.Message);
                MessageDialog.Display(wbPlugin, err.Message, Msg("msgError"));
            }
        }

        /// <summary>The active sheet, or (whole) the screens the report settings name, into Report.pdf (xls: Report.xlsx).</summary>
        private void PrintReport(bool whole = false, bool xls = false)
        {
            var screens = new List<string>();
            if (whole)
            {
                if (txtPatReport.Text == "Yes") screens.AddRange(new[] { "Patient", "Status" });
                if (txtHisReport.Text == "Yes") screens.Add("History ");
                if (txtSimReport.Text == "Yes") screens.Add("Simulation");
                if (txtFitReport.Text == "Yes") screens.Add("Fitting");
                if (txtDosReport.Text == "Yes") screens.Add("Dosing");
            }
            if (screens.Count == 0) screens.Add(view.ActiveWorksheet.Name);

            // a fresh copy of the plug-in workbook holding the screens' cells
            wbReport = Factory.GetWorkbookSet().Workbooks.Open(Path.Combine(PluPath, "MwPharm.xls"));
            foreach (IWorksheet ws in wbPlugin.Worksheets)
                ws.UsedRange.Copy(wbReport.Worksheets[ws.Name].Range[ws.UsedRange.Address]);
            for (int i = wbReport.Worksheets.Count - 1; i >= 0; i--)
                if (!screens.Contains(wbReport.Worksheets[i].Name)) wbReport.Worksheets[i].Delete();

            rtype = xls ? ReportType.XLS : ReportType.PDF;
            string file = Path.Combine(set.ScreensDir, xls ? "Report.xlsx" : "Report.pdf");
            if (xls) wbReport.SaveAs(file, FileFormat.OpenXMLWorkbook);
            else NewPrint(wbReport, file).ReportPDF(file);
            wbReport.Close();
            pman.DoStatus(Msg("msgPrinted") + ": " + file);
        }

        private PrintPDF NewPrint(IWorkbook book, string file)
        {
            return new PrintPDF { Workbook = book, Set = set, FileName = Path.GetFileName(file), UserName = USER, Version = Version };
        }
        #endregion
    }
}
