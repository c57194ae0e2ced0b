/*
 * The plug-in's user settings: database connection, print quality and paper, screen-shot folder,
 * language, theme, units, logo and report templates, renal function defaults and view options.
 * Load and Save keep them as XML (XmlSerializer) in FileName, by default Settings.xml in the
 * user's application data folder Sysatro/MwPharm++ (beside DatMan.ini).
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Sysatro.Dorvoza.PatLib;

namespace Sysatro.Dorvoza.PlugIns
{
    public class Settings
    {
        /// <summary>ODBC connection string of the MwPharm database.</summary>
        public string Connect { get; set; } = "";

        /// <summary>Print quality: Draft, Medium, High or Ultra (key of MwPharm.Quality).</summary>
        public string Quality { get; set; } = "Medium";
        /// <summary>Paper size by PdfSharp.PageSize name.</summary>
        public string PaperSize { get; set; } = "A4";
        /// <summary>Folder of the PRINT-nnnnnn.png screen shots.</summary>
        public string ScreensDir { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        /// <summary>Image printed above a screen's PDF.</summary>
        public string PrintLogo { get; set; } = "";

        /// <summary>Report templates of the Patient, History, Simulation, Fitting and Dosing screens.</summary>
        public string PatReport { get; set; } = "";
        public string HisReport { get; set; } = "";
        public string SimReport { get; set; } = "";
        public string FitReport { get; set; } = "";
        public string DosReport { get; set; } = "";

        /// <summary>Key of MwPharm.MedDate.</summary>
        public string MedDate { get; set; } = "Now";
        public string Theme { get; set; } = "Default";
        /// <summary>Two-letter code of a message sheet (_EN2, …).</summary>
        public string Language { get; set; } = "EN";

        /// <summary>Default parameter and assay errors (%).</summary>
        public double ParamErr { get; set; } = 10;
        public double AssayErr { get; set; } = 10;

        /// <summary>Units of body height, body weight, creatinine and liver function.</summary>
        public string BhUnit { get; set; } = "cm";
        public string BwUnit { get; set; } = "kg";
        public string CrUnit { get; set; } = "umol/L";
        public string LfUnit { get; set; } = "%";

        /// <summary>Renal function fixed by settings, per age class, instead of by the model.</summary>
        public bool RFuncFixed { get; set; }
        public Patient.ERFunc RFunc { get; set; }
        public Patient.ERFunc RFuncAdol { get; set; }
        public Patient.ERFunc RFuncChild { get; set; }
        public Patient.ERFunc RFuncInfant { get; set; }
        public Patient.ERFunc RFuncNeo { get; set; }
        public Patient.ERFuncW RFuncW { get; set; }
        /// <summary>Schwartz constant for children.</summary>
        public double KChild { get; set; } = 0.55;

        /// <summary>Simulation view: the former fixed slot layout for new drugs.</summary>
        public bool ClassicView { get; set; }
        /// <summary>Automatic simulation end: run on until the curve has decayed to this fraction.</summary>
        public double DecayFactor { get; set; } = 0.05;

        [XmlIgnore]
        public string FileName { get; set; } = DefaultFile;

        public static string DefaultFile
        {
            get
            {
                string dir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                return Path.Combine(dir, "Sysatro", "MwPharm++", "Settings.xml");
            }
        }

        /// <summary>Reads FileName into this; a missing file keeps the current values.</summary>
        public void Load()
        {
            if (!File.Exists(FileName)) return;
            Settings read;
            using (var stream = File.OpenRead(FileName))
            {
                read = (Settings)new XmlSerializer(typeof(Settings)).Deserialize(stream);
            }
            foreach (PropertyInfo prop in typeof(Settings).GetProperties())
            {
                if (prop.CanWrite && !prop.IsDefined(typeof(XmlIgnoreAttribute), false))
                {
                    prop.SetValue(this, prop.GetValue(read));
                }
            }
        }

        /// <summary>Writes this to FileName, creating its folder.</summary>
        public void Save()
        {
            string dir = Path.GetDirectoryName(FileName);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            using (var stream = File.Create(FileName))
            {
                new XmlSerializer(typeof(Settings)).Serialize(stream, this);
            }
        }
    }
}
