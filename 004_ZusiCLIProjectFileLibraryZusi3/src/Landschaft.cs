using System;
using System.Xml;
using System.Xml.Serialization;

namespace ZusiCLIProject.FileLibrary.Zusi3
{
    /// <summary>
    /// A landscape file's landscape. Only its animations are mapped.
    /// </summary>
    [Serializable]
    public class Landschaft
    {
        private Animation[] animationen;

        private XmlAttribute[] attributes;
        private XmlElement[] elements;

        [XmlElement("Animation")]
        public Animation[] Animationen
        {
            get { return animationen; }
            set { animationen = value; }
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

        [Serializable]
        public class Animation
        {
            private string aniBeschreibung;

            private XmlAttribute[] attributes;
            private XmlElement[] elements;

            [XmlAttribute("AniBeschreibung")]
            public string AniBeschreibung
            {
                get { return aniBeschreibung; }
                set { aniBeschreibung = value; }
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
        }
    }
}
