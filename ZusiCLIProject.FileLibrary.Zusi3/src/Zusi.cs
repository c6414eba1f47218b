/*
 * Root type for deserializing any file of this format. The Strecke, Buchfahrplan, Landschaft and
 * Zug children map to typed members. Every other attribute and child element of the root is kept
 * as raw XML in Attributes and Elements. Deserialize builds one XmlSerializer for the type on
 * first use and reuses it on every later call.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace ZusiCLIProject.FileLibrary.Zusi3
{
    /// <summary>
    /// The root element of every file of this format: route, landscape, timetable and train files.
    /// </summary>
    [Serializable]
    [XmlRoot("Zusi")]
    public class Zusi
    {
        private static XmlSerializer serializer = null;

        private Strecke[] strecken;
        private Buchfahrplan[] buchfahrplaene;
        private Landschaft[] landschaften;
        private Zug zug;

        private XmlAttribute[] attributes;
        private XmlElement[] elements;

        [XmlElement("Strecke")]
        public Strecke[] Strecken
        {
            get { return strecken; }
            set { strecken = value; }
        }

        [XmlElement("Buchfahrplan")]
        public Buchfahrplan[] Buchfahrplaene
        {
            get { return buchfahrplaene; }
            set { buchfahrplaene = value; }
        }

        [XmlElement("Landschaft")]
        public Landschaft[] Landschaften
        {
            get { return landschaften; }
            set { landschaften = value; }
        }

        [XmlElement("Zug")]
        public Zug Zug
        {
            get { return zug; }
            set { zug = value; }
        }

        [XmlAnyAttribute]
        public XmlAttribute[] Attributes
        {
            get { return attributes; }
            set { attributes = value; }
        }

        [XmlAnyElement]
        public XmlElement[] Elements
        {
            get { return elements; }
            set { elements = value; }
        }

        /// <summary>
        /// Reads from the stream's current position and leaves the stream open. The caller owns it
        /// and closes it, as Datei.Content does with its using block. Malformed XML or unreadable
        /// values surface as InvalidOperationException from the serializer.
        /// </summary>
        public static Zusi Deserialize(Stream stream)
        {
            if (serializer == null) serializer = new XmlSerializer(typeof(Zusi));
            return (Zusi)serializer.Deserialize(stream);
        }
    }
}
