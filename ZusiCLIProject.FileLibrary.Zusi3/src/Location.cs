using System;
using System.Xml.Serialization;

namespace ZusiCLIProject.FileLibrary.Zusi3
{
    /// <summary>
    /// A point or an angle triple as the files write it, for example <c>&lt;p X="34.3503" Y="-5.18291" Z="821236"/&gt;</c>.
    /// </summary>
    [Serializable]
    public class Location
    {
        private float x;
        private float y;
        private float z;

        [XmlAttribute("X")]
        public float X
        {
            get { return x; }
            set { x = value; }
        }

        [XmlAttribute("Y")]
        public float Y
        {
            get { return y; }
            set { y = value; }
        }

        [XmlAttribute("Z")]
        public float Z
        {
            get { return z; }
            set { z = value; }
        }
    }
}
