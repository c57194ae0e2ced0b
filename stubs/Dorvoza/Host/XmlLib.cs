// Stand-in for the host's XML library (Sysatro.Dorvoza.XmlLib): XmlTools (XmlSerializer texts, nullable
// numbers as invariant texts) and SerializableDictionary (<item><key/><value/></item>).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Sysatro.Dorvoza.XmlLib
{
    public static class XmlTools
    {
        public static string Int2String(int? value)
        {
            return value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : null;
        }

        public static int? String2Int(string text)
        {
            return int.TryParse(text?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : (int?)null;
        }

        public static string Double2String(double? value)
        {
            return value.HasValue ? value.Value.ToString("R", CultureInfo.InvariantCulture) : null;
        }

        public static double? String2Double(string text)
        {
            return double.TryParse(text?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : (double?)null;
        }

        public static string Serialize(object obj, bool indent = true)
        {
            var text = new StringBuilder();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = indent, OmitXmlDeclaration = true }))
            {
                new XmlSerializer(obj.GetType()).Serialize(writer, obj);
            }
            return text.ToString();
        }

        public static T DeSerialize<T>(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }

    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        private static readonly XmlSerializer keys = new XmlSerializer(typeof(TKey)), values = new XmlSerializer(typeof(TValue));

        public XmlSchema GetSchema() { return null; }

        public void ReadXml(XmlReader reader)
        {
            bool empty = reader.IsEmptyElement;
            reader.Read();
            if (empty) return;
            reader.MoveToContent();
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                reader.ReadStartElement("item");
                var key = (TKey)Read(reader, "key", keys);
                this[key] = (TValue)Read(reader, "value", values);
                reader.ReadEndElement();
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        private static object Read(XmlReader reader, string name, XmlSerializer serializer)
        {
            reader.ReadStartElement(name);
            object value = serializer.Deserialize(reader);
            reader.ReadEndElement();
            return value;
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (var pair in this)
            {
                writer.WriteStartElement("item");
                Write(writer, "key", keys, pair.Key);
                Write(writer, "value", values, pair.Value);
                writer.WriteEndElement();
            }
        }

        private static void Write(XmlWriter writer, string name, XmlSerializer serializer, object value)
        {
            writer.WriteStartElement(name);
            serializer.Serialize(writer, value, new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty }));
            writer.WriteEndElement();
        }
    }
}
