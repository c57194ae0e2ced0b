/*
 * Describes a patient-data extract filter that is saved and loaded with XmlSerializer. Each
 * optional bound (Sex, and the Lo/Hi pairs for Age, Bw and Ccr) lives in a nullable field hidden
 * from serialization. It is written instead through a public string property under the same
 * element name and converted by XmlTools.
 */
namespace Sysatro.Dorvoza.PlugIns {
    using System.Xml.Serialization;
    using Sysatro.Dorvoza.XmlLib;

    public class ExtractFilter {

        [XmlIgnore]
        public int? Sex;

        [XmlIgnore]
        public double? AgeLo;

        [XmlIgnore]
        public double? AgeHi;

        [XmlIgnore]
        public double? BwLo;

        [XmlIgnore]
        public double? BwHi;

        [XmlIgnore]
        public double? CcrLo;

        [XmlIgnore]
        public double? CcrHi;

        /// <summary>
        /// The Order values fix the element sequence: Drug, Tag, Sex, the six bounds, then
        /// Selection last. Once any serialized member has an Order, XmlSerializer requires one on
        /// every serialized member.
        /// </summary>
        [XmlElement(Order = 10)]
        public SerializableDictionary<int, string> Selection;

        [XmlElement(Order = 1)]
        public string Drug;

        [XmlElement(Order = 2)]
        public string Tag;

        /// <summary>
        /// This property is public because XmlSerializer only reads and writes public members;
        /// callers read and set Sex itself.
        /// </summary>
        [XmlElement("Sex", Order = 3)]
        public string _Sex{
            get { return XmlTools.Int2String(Sex); }
            set { Sex = XmlTools.String2Int(value); }
        }

        [XmlElement("AgeLo", Order = 4)]
        public string _AgeLo {
            get { return XmlTools.Double2String(AgeLo); }
            set { AgeLo = XmlTools.String2Double(value); }
        }

        [XmlElement("AgeHi", Order = 5)]
        public string _AgeHi {
            get { return XmlTools.Double2String(AgeHi); }
            set { AgeHi = XmlTools.String2Double(value); }
        }

        [XmlElement("BwLo", Order = 6)]
        public string _BwLo {
            get { return XmlTools.Double2String(BwLo); }
            set { BwLo = XmlTools.String2Double(value); }
        }

        [XmlElement("BwHi", Order = 7)]
        public string _BwHi {
            get { return XmlTools.Double2String(BwHi); }
            set { BwHi = XmlTools.String2Double(value); }
        }

        [XmlElement("CcrLo", Order = 8)]
        public string _CcrLo {
            get { return XmlTools.Double2String(CcrLo); }
            set { CcrLo = XmlTools.String2Double(value); }
        }

        [XmlElement("CcrHi", Order = 9)]
        public string _CcrHi {
            get { return XmlTools.Double2String(CcrHi); }
            set { CcrHi = XmlTools.String2Double(value); }
        }

        /// <summary>
        /// Starts Selection as an empty dictionary, so a new filter does not hold null there.
        /// </summary>
        public ExtractFilter() {
            Selection = new SerializableDictionary<int, string>();
        }
    }
}
