// Stand-in for the host's XML library (Sysatro.Dorvoza.XmlLib): XmlTools serializes objects with
// XmlSerializer to and from texts and files, and writes nullable numbers as invariant texts (null as
// null, so XmlSerializer leaves the element out); SerializableDictionary is a Dictionary that
// XmlSerializer can write, as <item><key>..</key><value>..</value></item> elements.
using System;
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
            int value;
            return !string.IsNullOrWhiteSpace(text) && int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value)
                ? value : (int?)null;
        }

        public static string Double2String(double? value)
        {
            return value.HasValue ? value.Value.ToString("R", CultureInfo.InvariantCulture) : null;
        }

        public static double? String2Double(string text)
        {
            double value;
            return !string.IsNullOrWhiteSpace(text) && double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                ? value : (double?)null;
        }

        /// <summary>obj as XML text (UTF-16 declaration left out), indented when asked.</summary>
        public static string Serialize(object obj, bool indent = true)
        {
            var settings = new XmlWriterSettings { Indent = indent, OmitXmlDeclaration = true };
            var text = new StringBuilder();
            using (var writer = XmlWriter.Create(text, settings))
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

        /// <summary>obj as an indented UTF-8 XML file.</summary>
        public static void Save(object obj, string file)
        {
            var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
            using (var writer = XmlWriter.Create(file, settings))
            {
                new XmlSerializer(obj.GetType()).Serialize(writer, obj);
            }
        }

        public static T Load<T>(string file)
        {
            using (var stream = File.OpenRead(file))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }
    }

    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public XmlSchema GetSchema() { return null; }

        public void ReadXml(XmlReader reader)
        {
            var keys = new XmlSerializer(typeof(TKey));
            var values = new XmlSerializer(typeof(TValue));
            bool empty = reader.IsEmptyElement;
            reader.Read();
            if (empty) return;
            reader.MoveToContent();
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                reader.ReadStartElement("item");
                reader.ReadStartElement("key");
                var key = (TKey)keys.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadStartElement("value");
                var value = (TValue)values.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadEndElement();
                this[key] = value;
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            var keys = new XmlSerializer(typeof(TKey));
            var values = new XmlSerializer(typeof(TValue));
            var none = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
            foreach (var pair in this)
            {
                writer.WriteStartElement("item");
                writer.WriteStartElement("key");
                keys.Serialize(writer, pair.Key, none);
                writer.WriteEndElement();
                writer.WriteStartElement("value");
                values.Serialize(writer, pair.Value, none);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
    }
}
