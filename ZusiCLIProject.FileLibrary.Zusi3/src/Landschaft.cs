/*
 * Maps a landscape element to its repeated Animation children. Each child is read only for its
 * AniBeschreibung attribute, and the XmlSerializer skips every other part of the landscape.
 */
using System;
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

        [XmlElement("Animation")]
        public Animation[] Animationen
        {
            get { return animationen; }
            set { animationen = value; }
        }

        [Serializable]
        public class Animation
        {
            private string aniBeschreibung;

            [XmlAttribute("AniBeschreibung")]
            public string AniBeschreibung
            {
                get { return aniBeschreibung; }
                set { aniBeschreibung = value; }
            }
        }
    }
}
