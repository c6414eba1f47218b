/*
 * Maps a train element to its FahrplanEintrag children, in file order. Each entry keeps its
 * arrival and departure times as DateTime. The serializer reaches those times only through the
 * string attributes AnkInternal and AbfInternal, which parse on read and format on write. Ank and
 * Abf themselves are excluded from the XML.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace ZusiCLIProject.FileLibrary.Zusi3
{
    /// <summary>
    /// A train file's train with its timetable entries.
    /// </summary>
    [Serializable]
    public class Zug
    {
        private FahrplanEintrag[] eintraege;

        [XmlElement("FahrplanEintrag")]
        public FahrplanEintrag[] Eintraege
        {
            get { return eintraege; }
            set { eintraege = value; }
        }

        /// <summary>
        /// One stop or passing point of the train. A time whose year is up to 1900 stands for "no time".
        /// </summary>
        [Serializable]
        public class FahrplanEintrag
        {
            private string betrst;
            private DateTime ank;
            private DateTime abf;
            private int fplEintrag;
            private int fzgVerbandAktion;

            [XmlAttribute("Betrst")]
            public string Betrst
            {
                get { return betrst; }
                set { betrst = value; }
            }

            [XmlAttribute("Ank")]
            [EditorBrowsable(EditorBrowsableState.Never)]
            public string AnkInternal
            {
                // Formats with the current culture. An entry whose time was never set writes
                // DateTime's default of year 1, which falls under the "no time" rule of up to
                // 1900.
                get { return Ank.ToString("yyyy-MM-dd HH:mm:ss"); }
                // DateTime.Parse uses the current culture and throws on text it cannot read, which
                // fails the whole deserialization. When the attribute is missing this setter is
                // never called, so the time stays at its default.
                set { Ank = DateTime.Parse(value); }
            }

            [XmlIgnore]
            public DateTime Ank
            {
                get { return ank; }
                set { ank = value; }
            }

            [XmlAttribute("Abf")]
            [EditorBrowsable(EditorBrowsableState.Never)]
            public string AbfInternal
            {
                get { return Abf.ToString("yyyy-MM-dd HH:mm:ss"); }
                set { Abf = DateTime.Parse(value); }
            }

            [XmlIgnore]
            public DateTime Abf
            {
                get { return abf; }
                set { abf = value; }
            }

            [XmlAttribute("FplEintrag")]
            public int FplEintrag
            {
                get { return fplEintrag; }
                set { fplEintrag = value; }
            }

            [XmlAttribute("FzgVerbandAktion")]
            public int FzgVerbandAktion
            {
                get { return fzgVerbandAktion; }
                set { fzgVerbandAktion = value; }
            }
        }
    }
}
