/*
 * Declares the plug-in's nested option enums and two plain records, a timeline entry and a named
 * parameter with a unit; no methods or shared state.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.IO.Compression;
using System.Windows.Forms;
using SpreadsheetGear;
using SpreadsheetGear.Drawing;
using SpreadsheetGear.Windows.Forms;
using PdfSharp.Drawing;
using PdfSharp.Pdf;


using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.ModObj;
using Sysatro.Dorvoza.PluLib;

using Seq = System.Linq.Enumerable;

namespace Sysatro.Dorvoza.PlugIns
{
#region --- MwPharm class ---

	public partial class MwPharm : PlugInGear
	{

		#region --- enum's & struct's ---

		/// <summary>
		/// Each member has an explicit number, so reordering or adding members leaves these values
		/// unchanged.
		/// </summary>
		public enum DeviceCap
        {
			VERTRES = 10,
			DESKTOPVERTRES = 117
		}

		private enum ReportType
        {
			GUI, XLS, PDF, PNG
        };

		private enum EFitType
		{
			fix, std, bay
		}

		/// <summary>
		/// Members without explicit values are numbered by position from zero, so Full is 0 and
		/// Hour8 is 14; inserting or reordering members shifts any value stored or cast as a
		/// number.
		/// </summary>
		private enum EPageSize
		{
			Full, User, Week8, Week7, Week6, Week5, Week4, Week3, Week2, Week1, Day4, Day2, Day1, Hour12, Hour8
		}
		private enum EScaleX
		{
			min, h, day, week, month, year, date
		};
		private enum EScaleY
		{
			Lin, Log1, Log2, Log3, Log4, Log5, Log6, Log7
		}
		private enum EListMode
		{
			NumberName, NumberDrug, DrugName
		}
		#endregion

	}
	public class TimeLine
	{
		public double Time;
		public string Name;
		public Sysatro.Dorvoza.ModLib.TEvent Event;
		public Sysatro.Dorvoza.ModLib.TObservation Conc;
		public Sysatro.Dorvoza.ModLib.TObservation Bw;
		public Sysatro.Dorvoza.ModLib.TObservation Ccr;
		public Sysatro.Dorvoza.ModLib.TObservation LF;
		public string Note;
		/// <summary>
		/// Created with each instance, so it is never null on a new entry, unlike the observation
		/// fields above, which start null.
		/// </summary>
		public Dictionary<string,Sysatro.Dorvoza.ModLib.TObservation> ObsCov = new Dictionary<string,Sysatro.Dorvoza.ModLib.TObservation>();
	}


	public class TParm
	{
		public string Name;
		public string Unit;
		/// <summary>
		/// Typed as object, so readers must check or cast the runtime type.
		/// </summary>
		public Object Value;
	}

	#endregion
}
