/*
 * The plug-in's own data kept with every model: the drug's dosing, profile and view settings
 * (Drug) and the case's patient clock (Patient). The host keeps it in the model's XML under
 * Applications/MwPharm (pman.GetData/SetData), through XmlSerializer, so every member is public
 * and every class has a parameterless constructor. The patch files are read by XPath as
 * MwpData/Drug/@NameMOD and MwpData/Drug/Ncomp, hence attributes for the names, elements else.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Sysatro.Dorvoza.DosLib;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.ModObj;
using Sysatro.Dorvoza.ModWrk;
using Sysatro.Dorvoza.OutSsg;

namespace Sysatro.Dorvoza.MwpLib
{
    public class MwpData
    {
        public Drug Drug = new Drug();

        /// <summary>Null until a case is loaded for the first time (LoadCase creates it).</summary>
        public Patient Patient;
    }

    public class Drug
    {
        [XmlAttribute] public string Name;
        [XmlAttribute] public string NameLOC;
        [XmlAttribute] public string NameMOD;

        /// <summary>Compartments of the model and of its profile.</summary>
        public int Ncomp;
        public int Pcomp;

        /// <summary>Name of the reference object of the drug (e.g. R01).</summary>
        public string Ref;

        /// <summary>Maximum of the concentration axis in standard units; 0 = automatic.</summary>
        public double Gmax;

        /// <summary>Peak and trough sampling times of a dose profile (h).</summary>
        public double Ttop;
        public double Tdal;

        /// <summary>Fraction of steady state.</summary>
        public double pSS;

        /// <summary>Regimen search limits.</summary>
        public int TimeOut;
        public double TintMax;
        public double Eps;
        public int Nmax;
        public int Omax;
        public int ITmax;

        /// <summary>Practical dose and interval steps.</summary>
        public List<double> DoseUnits = new List<double>();
        public List<double> TimeUnits = new List<double>();

        /// <summary>Simulation chart: scales by enum name (EScaleX, EScaleY) and the plot slots.</summary>
        public string ScaleX;
        public string ScaleY;
        public List<PlotSlot> View = new List<PlotSlot>();
    }
}
