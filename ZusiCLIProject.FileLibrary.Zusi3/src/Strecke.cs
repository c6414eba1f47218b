/*
 * Holds the content of a track file as objects that XmlSerializer can read and write, together
 * with lookup tables built after loading. The root type carries arrays of standpoints, references,
 * track elements and routes, and nested types model each XML element down to signal frames and
 * matrix cells. After deserialization, RefreshBuffer builds dictionaries keyed by reference and
 * element number, and RefreshRegisterById groups the direction infos of all elements by their
 * register number. References and route entries resolve their targets through the
 * Get_ReferenceById and Get_ElementById lookups, which use the dictionaries when they exist and
 * scan the arrays otherwise. Every type keeps unknown XML attributes and child elements so that
 * they are written out again unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace ZusiCLIProject.FileLibrary.Zusi3
{
    /// <summary>
    /// Root object of one track file: the XML-mapped arrays are filled by the serializer, while the
    /// dictionaries and register bounds are derived state that exists only after the Refresh
    /// methods are called and goes stale when the arrays change.
    /// </summary>
    [Serializable]
    public class Strecke
    {
        /// <summary>
        /// Boundary between the two register ranges that RefreshRegisterById tracks: 5000 and above
        /// counts as automatic, everything from 1 to 4999 (and any negative value) as manual; 0 is
        /// never counted because it means no register.
        /// </summary>
        public const int MinAutomatikRegister = 5000;
        #region XML

        /// <summary>
        /// Kept as a Datei object so the file link can be read and written like the other file
        /// references in this model.
        /// </summary>
        private Datei landschaftsDatei;

        [XmlElement("Datei")]
        public Datei LandschaftsDatei
        {
            get { return landschaftsDatei; }
            set { landschaftsDatei = value; }
        }

        private Standort[] standorte;

        [XmlElement("StreckenStandort")]
        public Standort[] Standorte
        {
            get { return standorte; }
            set { standorte = value; }
        }

        private Referenz[] referenzen;

        [XmlElement("ReferenzElemente")]
        public Referenz[] Referenzen
        {
            get { return referenzen; }
            set { referenzen = value; }
        }

        /// <summary>
        /// Each element's Nummer is the key for StreckenelementeById and the value that
        /// Referenz.StreckenelementNr and Nachfolger.Nummer point to, so numbers must be unique or
        /// RefreshBuffer throws.
        /// </summary>
        private Element[] streckenelemente;

        [XmlElement("StrElement")]
        public Element[] Streckenelemente
        {
            get { return streckenelemente; }
            set { streckenelemente = value; }
        }

        /// <summary>
        /// Routes refer to track positions only through Referenz.Eintrag numbers, which are
        /// resolved against Referenzen of this or another track file.
        /// </summary>
        private Fahrstrasse[] fahrstrassen;

        [XmlElement("Fahrstrasse")]
        public Fahrstrasse[] Fahrstrassen
        {
            get { return fahrstrassen; }
            set { fahrstrassen = value; }
        }

        private UTM utmPoint;

        [XmlElement("UTM")]
        public UTM UTMPoint
        {
            get { return utmPoint; }
            set { utmPoint = value; }
        }

        #endregion

        #region Properties und Felder für Buffering

        /// <summary>
        /// A null dictionary means the lookup tables are invalid; Get_ReferenzById and
        /// Get_ElementById then fall back to a linear scan, so lookups stay correct but slower
        /// until RefreshBuffer or UpdateBufferIfInvalidated runs.
        /// </summary>
        private Dictionary<int, Referenz> referenzenById = null;
        private Dictionary<int, Element> streckenelementeById = null;

        [XmlIgnore]
        private Dictionary<int, Referenz> ReferenzenById
        {
            get { return referenzenById; }
            set { referenzenById = value; }
        }

        [XmlIgnore]
        private Dictionary<int, Element> StreckenelementeById
        {
            get { return streckenelementeById; }
            set { streckenelementeById = value; }
        }

        /// <summary>
        /// Maps a register number to every direction info that uses it; filled only by
        /// RefreshRegisterById and not touched by InvalidateBuffer, so it must be rebuilt
        /// separately after elements change.
        /// </summary>
        private Dictionary<int, RegisterDestination[]> registerById = null;

        [XmlIgnore]
        public Dictionary<int, RegisterDestination[]> RegisterById
        {
            get { return registerById; }
            set { registerById = value; }
        }

        /// <summary>
        /// Bounds of the register numbers in use, set by RefreshRegisterById; they are 0 when there
        /// are no elements, and keep int.MaxValue and int.MinValue as min and max when a category
        /// has no register at all.
        /// </summary>
        private int minUsedManualRegister = 0, maxUsedManualRegister = 0, minUsedAutoRegister = 0, maxUsedAutoRegister = 0;

        /// <summary>
        /// interne Verwendung
        /// </summary>
        [XmlIgnore]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public int MinUsedManualRegister
        {
            get { return minUsedManualRegister; }
            set { minUsedManualRegister = value; }
        }

        /// <summary>
        /// interne Verwendung
        /// </summary>
        [XmlIgnore]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public int MaxUsedManualRegister
        {
            get { return maxUsedManualRegister; }
            set { maxUsedManualRegister = value; }
        }

        /// <summary>
        /// interne Verwendung
        /// </summary>
        [XmlIgnore]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public int MinUsedAutoRegister
        {
            get { return minUsedAutoRegister; }
            set { minUsedAutoRegister = value; }
        }

        [XmlIgnore]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        /// <summary>
        /// interne Verwendung
        /// </summary>
        public int MaxUsedAutoRegister
        {
            get { return maxUsedAutoRegister; }
            set { maxUsedAutoRegister = value; }
        }

        /// <summary>
        /// One place that uses a register: the register value, the element, which of its two
        /// direction infos carries it, and the track file it came from, so entries from different
        /// files can be told apart.
        /// </summary>
        public struct RegisterDestination
        {
            private int register;
            private Element destElement;
            private ElementInfo destElementInfo;
            private Strecke destStr;

            /// <summary>
            /// Chaining to this() zero-initializes every backing field first, which a struct
            /// constructor needs before it may call the property setters below.
            /// </summary>
            public RegisterDestination(int Register, Element DestElement, ElementInfo DestElementInfo, Strecke DestStr)
                : this()
            {
                this.Register = Register;
                this.DestElement = DestElement;
                this.DestElementInfo = DestElementInfo;
                this.DestStr = DestStr;
            }

            public int Register
            {
                get { return register; }
                set { register = value; }
            }

            public Element DestElement
            {
                get { return destElement; }
                set { destElement = value; }
            }

            public ElementInfo DestElementInfo
            {
                get { return destElementInfo; }
                set { destElementInfo = value; }
            }

            public Strecke DestStr
            {
                get { return destStr; }
                set { destStr = value; }
            }
        }

        /// <summary>
        /// Rebuilds RegisterById and the four register bounds from scratch by walking every element
        /// and looking at its opposite-direction info first and its normal-direction info second.
        /// Example: element 12 has Reg 5001 against the norm direction and element 40 has Reg 5001
        /// in the norm direction; the result is RegisterById[5001] holding two entries in that
        /// order, MinUsedAutoRegister and MaxUsedAutoRegister both 5001, and the manual bounds left
        /// at int.MaxValue and int.MinValue.
        /// </summary>
        public void RefreshRegisterById()
        {
            if (Streckenelemente == null)
            {
                RegisterById = null;
                MinUsedManualRegister = 0;
                MaxUsedManualRegister = 0;
                MinUsedAutoRegister = 0;
                MaxUsedAutoRegister = 0;
            }
            else
            {
                RegisterById = new Dictionary<int, RegisterDestination[]>();
                // Starting at the opposite extremes lets the first register found set both bounds
                // through Math.Min and Math.Max; callers must check for these sentinels when a
                // category stayed empty.
                MinUsedManualRegister = int.MaxValue;
                MaxUsedManualRegister = int.MinValue;
                MinUsedAutoRegister = int.MaxValue;
                MaxUsedAutoRegister = int.MinValue;
                foreach (Element el in Streckenelemente)
                {
                    // Reg 0 marks a direction without a register, so such infos are neither
                    // counted nor added to the map.
                    if (el.BlueDirectionInfo != null && el.BlueDirectionInfo.Register != 0)
                    {
                        int reg = el.BlueDirectionInfo.Register;
                        // Example: Reg 5000 goes to the automatic bounds, Reg 4999 to the manual
                        // bounds.
                        if (reg >= MinAutomatikRegister)
                        {
                            MinUsedAutoRegister = Math.Min(MinUsedAutoRegister, reg);
                            MaxUsedAutoRegister = Math.Max(MaxUsedAutoRegister, reg);
                        }
                        else
                        {
                            MinUsedManualRegister = Math.Min(MinUsedManualRegister, reg);
                            MaxUsedManualRegister = Math.Max(MaxUsedManualRegister, reg);
                        }
                        RegisterDestination[] array;
                        List<RegisterDestination> liste;
                        // The map stores arrays, so adding an entry copies the existing array into
                        // a list, appends, and stores a new array; entries for a register keep the
                        // order in which elements were visited.
                        if (RegisterById.TryGetValue(reg, out array)) liste = new List<RegisterDestination>(array);
                        else liste = new List<RegisterDestination>();
                        liste.Add(new RegisterDestination(reg, el, el.BlueDirectionInfo, this));
                        RegisterById[reg] = liste.ToArray();
                    }
                    // Same handling for the norm direction; an element whose two directions share
                    // a register adds two entries under that register.
                    if (el.GreenDirectionInfo != null && el.GreenDirectionInfo.Register != 0)
                    {
                        int reg = el.GreenDirectionInfo.Register;
                        if (reg >= MinAutomatikRegister)
                        {
                            MinUsedAutoRegister = Math.Min(MinUsedAutoRegister, reg);
                            MaxUsedAutoRegister = Math.Max(MaxUsedAutoRegister, reg);
                        }
                        else
                        {
                            MinUsedManualRegister = Math.Min(MinUsedManualRegister, reg);
                            MaxUsedManualRegister = Math.Max(MaxUsedManualRegister, reg);
                        }
                        RegisterDestination[] array;
                        List<RegisterDestination> liste;
                        if (RegisterById.TryGetValue(reg, out array)) liste = new List<RegisterDestination>(array);
                        else liste = new List<RegisterDestination>();
                        liste.Add(new RegisterDestination(reg, el, el.GreenDirectionInfo, this));
                        RegisterById[reg] = liste.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the reference with the given ReferenzNr, or null when none has it; uses the
        /// dictionary when it is built, otherwise the array.
        /// </summary>
        public Referenz Get_ReferenzById(int id)
        {
            if (ReferenzenById != null)
            {
                Referenz r = null;
                ReferenzenById.TryGetValue(id, out r);
                return r;
            }
            else
            {
                // Without the dictionary the first match in array order wins; Referenzen must not
                // be null on this path.
                foreach (Referenz r in Referenzen) if (r.ReferenzNr == id) return r;
                return null;
            }
        }

        /// <summary>
        /// Returns the element with the given Nummer, or null when none has it; uses the dictionary
        /// when it is built, otherwise a scan of Streckenelemente, which must then not be null.
        /// </summary>
        public Element Get_ElementById(int id)
        {
            if (StreckenelementeById != null)
            {
                Element e = null;
                StreckenelementeById.TryGetValue(id, out e);
                return e;
            }
            else
            {
                foreach (Element e in Streckenelemente) if (e.Nummer == id) return e;
                return null;
            }
        }

        /// <summary>
        /// Rebuilds both dictionaries when either of them is missing, so one call is enough after
        /// loading or after InvalidateBuffer.
        /// </summary>
        public void UpdateBufferIfInvalidated()
        {
            if (ReferenzenById == null || StreckenelementeById == null) RefreshBuffer();
        }

        /// <summary>
        /// Call after adding, removing or renumbering references or elements; until the next
        /// refresh, lookups scan the arrays and so see the changes.
        /// </summary>
        public void InvalidateBuffer()
        {
            ReferenzenById = null;
            StreckenelementeById = null;
        }

        /// <summary>
        /// Builds both dictionaries from the current arrays, which must both be set; a repeated
        /// number stops the build with an ArgumentException that names the duplicate.
        /// </summary>
        public void RefreshBuffer()
        {
            Dictionary<int, Referenz> buff1 = new Dictionary<int, Referenz>();
            foreach (Referenz r in Referenzen)
            {
                try
                {
                    // Dictionary.Add throws ArgumentException for a key that is already present,
                    // which is turned into a message naming the repeated reference number; the
                    // original exception stays as the inner exception.
                    buff1.Add(r.ReferenzNr, r);
                }
                catch (ArgumentException ex)
                {
                    throw new ArgumentException(string.Format("Referenz {0} ist doppelt", r.ReferenzNr), ex);
                }
            }
            // The reference dictionary is stored before the elements are indexed, so it is already
            // replaced when an element number turns out to be repeated.
            ReferenzenById = buff1;
            Dictionary<int, Element> buff2 = new Dictionary<int, Element>();
            foreach (Element e in Streckenelemente)
            {
                try
                {
                    buff2.Add(e.Nummer, e);
                }
                catch (ArgumentException ex)
                {
                    throw new ArgumentException(string.Format("Streckenelement {0} ist doppelt", e.Nummer), ex);
                }
            }
            StreckenelementeById = buff2;
        }

        #endregion

        /// <summary>
        /// XmlAnyAttribute and XmlAnyElement collect every attribute and child element that no
        /// other property maps, and the serializer writes them back, so parts of the file this
        /// model does not know about survive a load and save.
        /// </summary>
        private XmlAttribute[] attributes = null;
        private XmlElement[] elements = null;

        [XmlAnyAttribute]
        public XmlAttribute[] Attributes
        {
            get
            {
                return attributes;
            }
            set
            {
                attributes = value;
            }
        }

        [XmlAnyElement]
        public XmlElement[] Elements
        {
            get
            {
                return elements;
            }
            set
            {
                elements = value;
            }
        }

        /// <summary>
        /// Reference point of the track file; WE and NS are stored as whole numbers, and ToLocation
        /// and FromLocationGrob convert them with a factor of 1000.
        /// </summary>
        public struct UTM
        {
            private int we;
            private int ns;
            private int zone;
            private string zone2;

            private XmlAttribute[] attributes;
            private XmlElement[] elements;

            [XmlAttribute("UTM_WE")]
            public int WE
            {
                get { return we; }
                set { we = value; }
            }

            [XmlAttribute("UTM_NS")]
            public int NS
            {
                get { return ns; }
                set { ns = value; }
            }

            [XmlAttribute("UTM_Zone")]
            public int Zone
            {
                get { return zone; }
                set { zone = value; }
            }

            [XmlAttribute("UTM_Zone2")]
            public string Zone2
            {
                get { return zone2; }
                set { zone2 = value; }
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
            /// Scales both values by 1000 and sets Z to 0. Example: WE 123 and NS 5432 give X
            /// 123000 and Y 5432000.
            /// </summary>
            public Location ToLocation()
            {
                return new Location() { X = WE * 1000, Y = NS * 1000, Z = 0 };
            }

            /// <summary>
            /// Divides by 1000 and casts to int, which truncates toward zero, so the result is
            /// coarse: X 123456.7 gives WE 123, and X -1500 gives WE -1; converting back with
            /// ToLocation does not restore the dropped part.
            /// </summary>
            public static UTM FromLocationGrob(Location l, int Zone, string Zone2)
            {
                return new UTM() { WE = (int)(l.X / 1000d), NS = (int)(l.Y / 1000d), Zone = Zone, Zone2 = Zone2 };
            }
        }

        /// <summary>
        /// An event entry with its number Er, a numeric value and a description text; used on
        /// direction infos, signal frames and matrix cells.
        /// </summary>
        public class Event
        {
            private int er;
            private float wert;
            private string beschr;

            private XmlAttribute[] attributes;
            private XmlElement[] elements;

            [XmlAttribute("Er")]
            public int Er
            {
                get { return er; }
                set { er = value; }
            }

            [XmlAttribute("Wert")]
            public float Wert
            {
                get { return wert; }
                set { wert = value; }
            }

            [XmlAttribute("Beschr")]
            public string Beschr
            {
                get { return beschr; }
                set { beschr = value; }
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

        /// <summary>
        /// A named camera standpoint in the track file: position, the point looked at and the up
        /// vector, each read from its own child element.
        /// </summary>
        public class Standort
        {
            private string name;
            private Location location;
            private Location lookAt;
            private Location up;

            private XmlAttribute[] attributes;
            private XmlElement[] elements;

            [XmlAttribute("StrInfo")]
            public string Name
            {
                get { return name; }
                set { name = value; }
            }

            [XmlElement("p")]
            public Location Location
            {
                get { return location; }
                set { location = value; }
            }

            [XmlElement("lookat")]
            public Location LookAt
            {
                get { return lookAt; }
                set { lookAt = value; }
            }

            [XmlElement("up")]
            public Location Up
            {
                get { return up; }
                set { up = value; }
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

        /// <summary>
        /// A numbered reference to one direction of one track element, used by routes and other
        /// files to address track positions. StreckenelementNr and StreckenelementNormrichtung are
        /// stored in the file; Destination is resolved afterwards by Load or Reload.
        /// </summary>
        public class Referenz
        {
            private int referenzNr;
            private int streckenelementNr;
            private bool streckenelementNormrichtung;
            private int typ;
            private string info;
            private ElementInfo destination;

            private XmlAttribute[] attributes;
            private XmlElement[] elements;

            [XmlAttribute("ReferenzNr")]
            public int ReferenzNr
            {
                get { return referenzNr; }
                set { referenzNr = value; }
            }

            [XmlAttribute("StrElement")]
            public int StreckenelementNr
            {
                get { return streckenelementNr; }
                set { streckenelementNr = value; }
            }

            [XmlAttribute("StrNorm")]
            public bool StreckenelementNormrichtung
            {
                get { return streckenelementNormrichtung; }
                set { streckenelementNormrichtung = value; }
            }

            [XmlAttribute("RefTyp")]
            public int Typ
            {
                get { return typ; }
                set { typ = value; }
            }

            [XmlAttribute("Info")]
            public string Info
            {
                get { return info; }
                set { info = value; }
            }

            /// <summary>
            /// Not serialized: it is rebuilt from the element number and direction flag, so it is
            /// null after deserialization until Load or Reload is called.
            /// </summary>
            [XmlIgnore]
            public ElementInfo Destination
            {
                get { return destination; }
                set { destination = value; }
            }

            /// <summary>
            /// Looks up the element in the given track file and picks the norm-direction info when
            /// StreckenelementNormrichtung is true, otherwise the opposite-direction info. When no
            /// element has that number, Destination keeps whatever value it had before.
            /// </summary>
            public void Reload(Strecke file)
            {
                Element Ziel = file.Get_ElementById(StreckenelementNr);
                if (Ziel != null)
                {
                    if (StreckenelementNormrichtung) Destination = Ziel.GreenDirectionInfo;
                    else Destination = Ziel.BlueDirectionInfo;
                }
            }

            /// <summary>
            /// Resolves only when nothing is resolved yet; after changing the element number or
            /// direction, call Reload, since Load would keep the old target.
            /// </summary>
            public void Load(Strecke file)
            {
                if (Destination == null) Reload(file);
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
            /// An entry in a route that points to a reference by number, optionally in another file
            /// named by Datei; the hauptsignal, vorsignal and weiche entries below inherit this
            /// resolution.
            /// </summary>
            [Serializable]
            public class Eintrag
            {
                private int referenzNr;
                private Datei datei;
                private Referenz destination;

                private XmlAttribute[] attributes;
                private XmlElement[] elements;

                [XmlAttribute("Ref")]
                public int ReferenzNr
                {
                    get { return referenzNr; }
                    set { referenzNr = value; }
                }

                [XmlElement("Datei")]
                public Datei Datei
                {
                    get { return datei; }
                    set { datei = value; }
                }

                [XmlIgnore]
                public Referenz Destination
                {
                    get { return destination; }
                    set { destination = value; }
                }

                /// <summary>
                /// With no Datei or an empty file name, the reference is looked up in the track
                /// file passed in; otherwise every track file in Datei.Content.Strecken is searched
                /// in order and the first match wins.
                /// </summary>
                public void Reload(Strecke file)
                {
                    if (Datei == null || string.IsNullOrEmpty(Datei.Dateiname))
                    {
                        Destination = file.Get_ReferenzById(ReferenzNr);
                    }
                    else
                    {
                        // Destination is overwritten on every iteration, so when no file has the
                        // reference it ends up null; when the collection is empty it keeps its
                        // previous value.
                        foreach (Strecke sub_file in Datei.Content.Strecken)
                        {
                            Destination = sub_file.Get_ReferenzById(ReferenzNr);
                            if (Destination != null) return;
                        }
                    }
                }

                /// <summary>
                /// Resolves only when Destination is still null; use Reload after changing
                /// ReferenzNr or Datei.
                /// </summary>
                public void Load(Strecke file)
                {
                    if (Destination == null) Reload(file);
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

        /// <summary>
        /// A route stored in the track file: named attributes plus lists of reference entries for
        /// start and end points, registers, full and partial releases and signal hold points, and
        /// typed entries for switches, main signals and distant signals.
        /// </summary>
        public class Fahrstrasse
        {
            private string fahrstrName;
            private string fahrstrStrecke;
            private int rglGgl;
            private string fahrstrTyp;
            private float zufallsWert;
            private float laenge;
            /// <summary>
            /// Each of these arrays maps to a repeated XML element; when that element is absent
            /// from the file the array stays null rather than empty.
            /// </summary>
            private Referenz.Eintrag[] startpunkte;
            private Referenz.Eintrag[] zielpunkte;
            private Referenz.Eintrag[] register;
            private Referenz.Eintrag[] aufloesungenGes;
            private Referenz.Eintrag[] aufloesungenTeil;
            private Referenz.Eintrag[] haltfall;
            private WeicheEintrag[] weichen;
            private HauptsignalEintrag[] signale;
            private VorsignalEintrag[] vorsignale;

            private XmlAttribute[] attributes;
            private XmlElement[] elements;

            [XmlAttribute("FahrstrName")]
            public string FahrstrName
            {
                get { return fahrstrName; }
                set { fahrstrName = value; }
            }

            [XmlAttribute("FahrstrStrecke")]
            public string FahrstrStrecke
            {
                get { return fahrstrStrecke; }
                set { fahrstrStrecke = value; }
            }

            [XmlAttribute("RglGgl")]
            public int RglGgl
            {
                get { return rglGgl; }
                set { rglGgl = value; }
            }

            [XmlAttribute("FahrstrTyp")]
            public string FahrstrTyp
            {
                get { return fahrstrTyp; }
                set { fahrstrTyp = value; }
            }

            [XmlAttribute("ZufallsWert")]
            public float ZufallsWert
            {
                get { return zufallsWert; }
                set { zufallsWert = value; }
            }

            [XmlAttribute("Laenge")]
            public float Laenge
            {
                get { return laenge; }
                set { laenge = value; }
            }

            [XmlElement("FahrstrStart")]
            public Referenz.Eintrag[] Startpunkte
            {
                get { return startpunkte; }
                set { startpunkte = value; }
            }

            [XmlElement("FahrstrZiel")]
            public Referenz.Eintrag[] Zielpunkte
            {
                get { return zielpunkte; }
                set { zielpunkte = value; }
            }

            [XmlElement("FahrstrRegister")]
            public Referenz.Eintrag[] Register
            {
                get { return register; }
                set { register = value; }
            }

            [XmlElement("FahrstrAufloesung")]
            public Referenz.Eintrag[] AufloesungenGes
            {
                get { return aufloesungenGes; }
                set { aufloesungenGes = value; }
            }

            [XmlElement("FahrstrTeilaufloesung")]
            public Referenz.Eintrag[] AufloesungenTeil
            {
                get { return aufloesungenTeil; }
                set { aufloesungenTeil = value; }
            }

            [XmlElement("FahrstrSigHaltfall")]
            public Referenz.Eintrag[] Haltfall
            {
                get { return haltfall; }
                set { haltfall = value; }
            }

            [XmlElement("FahrstrWeiche")]
            public WeicheEintrag[] Weichen
            {
                get { return weichen; }
                set { weichen = value; }
            }

            [XmlElement("FahrstrSignal")]
            public HauptsignalEintrag[] Signale
            {
                get { return signale; }
                set { signale = value; }
            }

            [XmlElement("FahrstrVSignal")]
            public VorsignalEintrag[] Vorsignale
            {
                get { return vorsignale; }
                set { vorsignale = value; }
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
            /// A main-signal entry of a route; besides the reference it stores FahrstrSignalZeile
            /// and the FahrstrSignalErsatzsignal flag from the file.
            /// </summary>
            [Serializable]
            public class HauptsignalEintrag : Referenz.Eintrag
            {
                private int validZeile;
                private bool isErsatzsignal;

                [XmlAttribute("FahrstrSignalZeile")]
                public int ValidZeile
                {
                    get { return validZeile; }
                    set { validZeile = value; }
                }

                [XmlAttribute("FahrstrSignalErsatzsignal")]
                public bool IsErsatzsignal
                {
                    get { return isErsatzsignal; }
                    set { isErsatzsignal = value; }
                }
            }

            /// <summary>
            /// A distant-signal entry of a route; besides the reference it stores
            /// FahrstrSignalSpalte from the file.
            /// </summary>
            [Serializable]
            public class VorsignalEintrag : Referenz.Eintrag
            {
                private int validSpalte;

                [XmlAttribute("FahrstrSignalSpalte")]
                public int ValidSpalte
                {
                    get { return validSpalte; }
                    set { validSpalte = value; }
                }
            }

            /// <summary>
            /// A switch entry of a route; besides the reference it stores the switch position
            /// FahrstrWeichenlage from the file.
            /// </summary>
            [Serializable]
            public class WeicheEintrag : Referenz.Eintrag
            {
                private int weichenLage;

                [XmlAttribute("FahrstrWeichenlage")]
                public int WeichenLage
                {
                    get { return weichenLage; }
                    set { weichenLage = value; }
                }
            }
        }

        /// <summary>
        /// A signal placed on a track element direction: display and lookup attributes, the frames
        /// in Dateilinks, the matrix of signal states in Matrixzellen and alternative signals with
        /// their own matrices.
        /// </summary>
        public class Signal
        {
            private float zwangshelligkeit;
            private int boundingR;
            private int signalTyp;
            private int signalFlags;
            private float zufallsWert;
            private string signalname;
            private string stellwerk;
            private string nameBetriebsstelle;
            private Frame[] dateilinks;
            private Matrix[] matrixzellen;
            private Ersatzsignal[] ersatzsignale;

            private XmlAttribute[] attributes;
            private XmlElement[] elements;

            [XmlAttribute("Zwangshelligkeit")]
            public float Zwangshelligkeit
            {
                get { return zwangshelligkeit; }
                set { zwangshelligkeit = value; }
            }

            [XmlAttribute("BoundingR")]
            public int BoundingR
            {
                get { return boundingR; }
                set { boundingR = value; }
            }

            [XmlAttribute("SignalTyp")]
            public int SignalTyp
            {
                get { return signalTyp; }
                set { signalTyp = value; }
            }

            [XmlAttribute("SignalFlags")]
            public int SignalFlags
            {
                get { return signalFlags; }
                set { signalFlags = value; }
            }

            [XmlAttribute("ZufallsWert")]
            public float ZufallsWert
            {
                get { return zufallsWert; }
                set { zufallsWert = value; }
            }

            [XmlAttribute("Signalname")]
            public string Signalname
            {
                get { return signalname; }
                set { signalname = value; }
            }

            [XmlAttribute("Stellwerk")]
            public string Stellwerk
            {
                get { return stellwerk; }
                set { stellwerk = value; }
            }

            [XmlAttribute("NameBetriebsstelle")]
            public string NameBetriebsstelle
            {
                get { return nameBetriebsstelle; }
                set { nameBetriebsstelle = value; }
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

            [XmlElement("SignalFrame")]
            public Frame[] Dateilinks
            {
                get { return dateilinks; }
                set { dateilinks = value; }
            }

            [XmlElement("MatrixEintrag")]
            public Matrix[] Matrixzellen
            {
                get { return matrixzellen; }
                set { matrixzellen = value; }
            }

            [XmlElement("Ersatzsignal")]
            public Ersatzsignal[] Ersatzsignale
            {
                get { return ersatzsignale; }
                set { ersatzsignale = value; }
            }

            /// <summary>
            /// Total over all frames; passing null to CountAnimationenBefore never matches a frame,
            /// so the loop runs to the end.
            /// </summary>
            public int CountAnimationen()
            {
                return CountAnimationenBefore(null);
            }

            /// <summary>
            /// Sums the animation counts of the frames in Dateilinks that come before SearchUntil,
            /// counting each frame as at least 1. Dateilinks must not be null, and every frame
            /// visited must have AnimationenCount set, because reading Value on an empty nullable
            /// throws InvalidOperationException; SetAnimationen fills it.
            /// </summary>
            public int CountAnimationenBefore(Frame SearchUntil)
            {
                int count = 0;
                foreach (Frame f in Dateilinks)
                {
                    // Frame does not overload ==, so this is a reference comparison: only the same
                    // object stops the count, not an equal-looking frame.
                    if (f == SearchUntil) return count;
                    // Example: frames with counts 3, 0 and 2 give 3 + 1 + 2 = 6 in total, and 4
                    // when counting up to the third frame.
                    count += Math.Max(f.AnimationenCount.Value, 1);
                }
                // Reaching the end without meeting SearchUntil means the frame is not one of this
                // signal's frames, which is reported as ArgumentOutOfRangeException.
                if (SearchUntil == null) return count;
                else throw new ArgumentOutOfRangeException("SearchUntil");
            }

            /// <summary>
            /// One frame of a signal: its position and rotation, an optional linked file whose
            /// animations are counted, events, and the WeichenbaugruppeIndex, Nr, Beschreibung,
            /// Pos0 and Pos1 attributes.
            /// </summary>
            [Serializable]
            public class Frame
            {
                private int weichenbaugruppeIndex;
                private int weichenbaugruppeNummer;
                private string weichenbaugruppeBeschreibung;
                private bool weichenbaugruppePos0;
                private bool weichenbaugruppePos1;
                /// <summary>
                /// Null means the count has not been read from the file or calculated yet.
                /// </summary>
                private int? animationenCount = null;
                private Location location;
                private Location angle;
                private Datei datei;
                private Event[] ereignisse;

                private XmlAttribute[] attributes;
                private XmlElement[] elements;

                [XmlAttribute("WeichenbaugruppeIndex")]
                public int WeichenbaugruppeIndex
                {
                    get { return weichenbaugruppeIndex; }
                    set { weichenbaugruppeIndex = value; }
                }

                [XmlAttribute("WeichenbaugruppeNr")]
                public int WeichenbaugruppeNummer
                {
                    get { return weichenbaugruppeNummer; }
                    set { weichenbaugruppeNummer = value; }
                }

                [XmlAttribute("WeichenbaugruppeBeschreibung")]
                public string WeichenbaugruppeBeschreibung
                {
                    get { return weichenbaugruppeBeschreibung; }
                    set { weichenbaugruppeBeschreibung = value; }
                }

                [XmlAttribute("WeichenbaugruppePos0")]
                public bool WeichenbaugruppePos0
                {
                    get { return weichenbaugruppePos0; }
                    set { weichenbaugruppePos0 = value; }
                }

                [XmlAttribute("WeichenbaugruppePos1")]
                public bool WeichenbaugruppePos1
                {
                    get { return weichenbaugruppePos1; }
                    set { weichenbaugruppePos1 = value; }
                }

                /// <summary>
                /// String bridge for the Animationen attribute so that an absent or empty attribute
                /// becomes null instead of failing to parse as int. Example: "3" becomes 3; ""
                /// becomes null; a null count is written back as an empty attribute. A non-numeric
                /// value makes int.Parse throw.
                /// </summary>
                [XmlAttribute("Animationen")]
                public string AnimationenCountInternal
                {
                    get
                    {
                        return AnimationenCount.HasValue ? AnimationenCount.Value.ToString() : "";
                    }
                    set
                    {
                        if (string.IsNullOrEmpty(value)) AnimationenCount = null;
                        else AnimationenCount = int.Parse(value);
                    }
                }

                [XmlIgnore]
                public int? AnimationenCount
                {
                    get { return animationenCount; }
                    set { animationenCount = value; }
                }

                /// <summary>
                /// Lists the animation descriptions of the linked file: with an empty file name it
                /// returns a single empty string, so such a frame counts as one; otherwise it
                /// collects AniBeschreibung from every landscape in Datei.Content.Landschaften,
                /// skipping landscapes without animations. Datei must be set, and the landscapes
                /// collection must have at least one entry.
                /// </summary>
                public string[] CalculateAnimationen()
                {
                    if (string.IsNullOrEmpty(Datei.Dateiname)) return new string[] { "" };
                    else
                    {
                        List<string> animationen = new List<string>();
                        Landschaft land = Datei.Content.Landschaften[0];
                        // Descriptions from all landscapes are concatenated in order; a linked
                        // file without any animation yields an empty array and a count of 0, which
                        // CountAnimationenBefore still treats as 1.
                        foreach (Landschaft l in Datei.Content.Landschaften)
                        {
                            if (l.Animationen == null) continue;
                            foreach (Landschaft.Animation a in l.Animationen)
                            {
                                animationen.Add(a.AniBeschreibung);
                            }
                        }
                        return animationen.ToArray();
                    }
                }

                /// <summary>
                /// Fills the count only when it is still missing, so a value read from the file is
                /// kept; RefreshAnimationen forces a recalculation.
                /// </summary>
                public void SetAnimationen()
                {
                    if (!AnimationenCount.HasValue) RefreshAnimationen();
                }

                /// <summary>
                /// Recalculates from the linked file and overwrites any stored count, including one
                /// read from the file.
                /// </summary>
                public void RefreshAnimationen()
                {
                    AnimationenCount = CalculateAnimationen().Length;
                }

                [XmlElement("p")]
                public Location Location
                {
                    get { return location; }
                    set { location = value; }
                }

                [XmlElement("phi")]
                public Location Angle
                {
                    get { return angle; }
                    set { angle = value; }
                }

                [XmlElement("Datei")]
                public Datei Datei
                {
                    get { return datei; }
                    set { datei = value; }
                }

                [XmlElement("Ereignis")]
                public Event[] Ereignisse
                {
                    get { return ereignisse; }
                    set { ereignisse = value; }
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

            /// <summary>
            /// One cell of a signal's matrix: the signal image as a list of bits, the speed
            /// MatrixGeschw, the SignalID and the events of that state.
            /// </summary>
            [Serializable]
            public class Matrix
            {
                private bool[] signalbild;
                private float matrixGeschw;
                private int signalID;
                private Event[] ereignisse;

                private XmlAttribute[] attributes;
                private XmlElement[] elements;

                /// <summary>
                /// Packs Signalbild into the 64-bit Signalbild attribute: index i of the array
                /// becomes bit i, with index 0 as the least significant bit on little-endian
                /// machines, since BitArray fills bytes from bit 0 and BitConverter reads them in
                /// machine byte order. Example: {true, false, true} becomes 5; a null array becomes
                /// 0.
                /// </summary>
                [XmlAttribute("Signalbild")]
                public long SignalbildInternal
                {
                    get
                    {
                        if (Signalbild == null) return 0;
                        List<bool> signalBits = new List<bool>(Signalbild);
                        // A long has only 64 bits, so a longer array cannot be written and is
                        // rejected.
                        if (signalBits.Count > 64) throw new ArgumentOutOfRangeException("Signalbild");
                        while (signalBits.Count < 64) signalBits.Add(false);
                        BitArray bits = new BitArray(signalBits.ToArray());
                        // After padding to 64 bits the BitArray always fills exactly 8 bytes,
                        // which is what ToInt64 reads.
                        byte[] bytes = new byte[bits.Count / 8];
                        bits.CopyTo(bytes, 0);
                        return BitConverter.ToInt64(bytes, 0);
                    }
                    set
                    {
                        // Unpacks the attribute into 64 booleans in the same bit order as the
                        // getter.
                        BitArray rep = new BitArray(BitConverter.GetBytes(value));
                        bool[] signalBits = new bool[rep.Count];
                        rep.CopyTo(signalBits, 0);
                        //Gebe "unnötige" Teile (false am Ende) direkt optimieren
                        List<bool> res = new List<bool>(signalBits);
                        while (res.Count > 0 && !res[res.Count - 1]) res.RemoveAt(res.Count - 1);
                        // Dropping trailing false values means 5 gives {true, false, true}, 0
                        // gives an empty array, and a negative value keeps all 64 entries;
                        // trailing false entries set in code are therefore lost after a write and
                        // read, e.g. {true, false} comes back as {true}.
                        Signalbild = res.ToArray();
                    }
                }

                /// <summary>
                /// Not serialized itself: it is written and read only through SignalbildInternal.
                /// </summary>
                [XmlIgnore]
                public bool[] Signalbild
                {
                    get { return signalbild; }
                    set { signalbild = value; }
                }

                [XmlAttribute("MatrixGeschw")]
                public float MatrixGeschw
                {
                    get { return matrixGeschw; }
                    set { matrixGeschw = value; }
                }

                [XmlAttribute("SignalID")]
                public int SignalID
                {
                    get { return signalID; }
                    set { signalID = value; }
                }

                [XmlElement("Ereignis")]
                public Event[] Ereignisse
                {
                    get { return ereignisse; }
                    set { ereignisse = value; }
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

            /// <summary>
            /// An alternative signal with its label and its own matrix cells, mapped like the main
            /// matrix of the signal.
            /// </summary>
            public class Ersatzsignal
            {
                private string ersatzsigBezeichnung;
                private Matrix[] matrixzellen;

                private XmlAttribute[] attributes;
                private XmlElement[] elements;

                [XmlAttribute("ErsatzsigBezeichnung")]
                public string ErsatzsigBezeichnung
                {
                    get { return ersatzsigBezeichnung; }
                    set { ersatzsigBezeichnung = value; }
                }

                [XmlElement("MatrixEintrag")]
                public Matrix[] Matrixzellen
                {
                    get { return matrixzellen; }
                    set { matrixzellen = value; }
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

        /// <summary>
        /// The data of one travel direction of a track element: speed limit, kilometre value and
        /// counting direction, register, coupled switch, events and signals.
        /// </summary>
        public class ElementInfo
        {
            private Event[] ereignisse;
            private Signal[] signale;
            private float maxGeschwindigkeit;
            private float kilometrierung;
            private bool kilometrierungPositiv;
            private int register;
            private int koppelWeicheNummer;
            private bool koppelWeicheNorm;

            private XmlAttribute[] attributes;
            private XmlElement[] elements;

            /*
<InfoNormRichtung vMax="0" km="932,393" pos="-1" Reg="0" KoppelWeicheNr="0" KoppelWeicheNorm="1">
<Ereignis Er="100009" Wert="0" Beschr=""/>
<Signal Zwangshelligkeit="0" BoundingR="0" SignalTyp="10" SignalFlags="29" ZufallsWert="0.101436" Signalname=" D10.GL" Stellwerk="">
<SignalFrame Animationen="0">
<p X="34.3503" Y="-5.18291" Z="821236"/><phi X="0" Y="0" Z="0.576078"/>
<Datei Dateiname=""/>
</SignalFrame>
<MatrixEintrag Signalbild="734919" MatrixGeschw="0" SignalID="0">
<Ereignis Er="0" Wert="0" Beschr=""/>
</MatrixEintrag>
<MatrixEintrag Signalbild="734919" MatrixGeschw="0" SignalID="1">
<Ereignis Er="0" Wert="0" Beschr=""/>
</MatrixEintrag>
<MatrixEintrag Signalbild="734919" MatrixGeschw="0" SignalID="2">
<Ereignis Er="0" Wert="0" Beschr=""/>
</MatrixEintrag>
<MatrixEintrag Signalbild="734919" MatrixGeschw="0" SignalID="3">
<Ereignis Er="0" Wert="0" Beschr=""/>
</MatrixEintrag>
<MatrixEintrag Signalbild="734919" MatrixGeschw="0" SignalID="4">
<Ereignis Er="0" Wert="0" Beschr=""/>
</MatrixEintrag>
<MatrixEintrag Signalbild="734919" MatrixGeschw="60" SignalID="5">
<Ereignis Er="0" Wert="0" Beschr=""/>
</MatrixEintrag>
<MatrixEintrag Signalbild="734919" MatrixGeschw="60" SignalID="6">
<Ereignis Er="0" Wert="0" Beschr=""/>
</MatrixEintrag>
<MatrixEintrag Signalbild="734919" MatrixGeschw="60" SignalID="7">
<Ereignis Er="0" Wert="0" Beschr=""/>
</MatrixEintrag>
<MatrixEintrag Signalbild="734919" MatrixGeschw="60" SignalID="8">
<Ereignis Er="0" Wert="0" Beschr=""/>
</MatrixEintrag>
<MatrixEintrag Signalbild="868195" MatrixGeschw="60" SignalID="9">
<Ereignis Er="0" Wert="0" Beschr=""/>
</MatrixEintrag>
<MatrixEintrag Signalbild="868195" MatrixGeschw="60" SignalID="10">
<Ereignis Er="0" Wert="0" Beschr=""/>
</MatrixEintrag>
<MatrixEintrag Signalbild="76" MatrixGeschw="60" SignalID="11">
<Ereignis Er="0" Wert="0" Beschr=""/>
</MatrixEintrag>
</Signal>
</InfoNormRichtung>

            */
            [XmlElement("Ereignis")]
            public Event[] Ereignisse
            {
                get { return ereignisse; }
                set { ereignisse = value; }
            }

            [XmlElement("Signal")]
            public Signal[] Signale
            {
                get { return signale; }
                set { signale = value; }
            }

            [XmlAttribute("vMax")]
            public float vMax
            {
                get { return maxGeschwindigkeit; }
                set { maxGeschwindigkeit = value; }
            }

            [XmlAttribute("km")]
            public float Kilometrierung
            {
                get { return kilometrierung; }
                set { kilometrierung = value; }
            }

            /// <summary>
            /// Not serialized itself; the file stores it through KilometrierungPositivWert.
            /// </summary>
            [XmlIgnore]
            public bool KilometrierungPositiv
            {
                get { return kilometrierungPositiv; }
                set { kilometrierungPositiv = value; }
            }

            /// <summary>
            /// The file writes the kilometre direction as a number: 1 counts up, -1 counts down.
            /// </summary>
            [XmlAttribute("pos")]
            public int KilometrierungPositivWert
            {
                // Any value above 0 read from the file becomes true and is written back as 1; 0
                // and all negative values become false and are written back as -1, so a file value
                // of 0 does not survive a round trip.
                get { return kilometrierungPositiv ? 1 : -1; }
                set { kilometrierungPositiv = value > 0; }
            }

            /// <summary>
            /// 0 means the direction has no register; any other value makes RefreshRegisterById
            /// list this info under that number.
            /// </summary>
            [XmlAttribute("Reg")]
            public int Register
            {
                get { return register; }
                set { register = value; }
            }

            [XmlAttribute("KoppelWeicheNr")]
            public int KoppelWeicheNummer
            {
                get { return koppelWeicheNummer; }
                set { koppelWeicheNummer = value; }
            }

            [XmlAttribute("KoppelWeicheNorm")]
            public bool KoppelWeicheNorm
            {
                get { return koppelWeicheNorm; }
                set { koppelWeicheNorm = value; }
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

        /// <summary>
        /// One track element: its number, geometry attributes, the function bit field, the point of
        /// each end, an info block per direction and successor lists per direction, both within
        /// this file and into other modules.
        /// </summary>
        public class Element
        {
            private int nummer;
            private float ueberhoehung;
            private float kruemmung;
            private float maxGeschwindigkeitTrassierung;
            private int anschluss;
            private long functions;
            private Location greenLocation;
            private Location blueLocation;
            private ElementInfo greenDirectionInfo;
            private ElementInfo blueDirectionInfo;
            private Nachfolger[] greenNachfolger;
            private Nachfolger[] blueNachfolger;
            private NachfolgerFremdmodul[] greenNachfolgerFremdmodul;
            private NachfolgerFremdmodul[] blueNachfolgerFremdmodul;

            private XmlAttribute[] attributes;
            private XmlElement[] elements;

            /// <summary>
            /// Key for Get_ElementById and for the buffer built by RefreshBuffer, and the value
            /// that references and successors use to address this element.
            /// </summary>
            [XmlAttribute("Nr")]
            public int Nummer
            {
                get { return nummer; }
                set { nummer = value; }
            }

            [XmlAttribute("Ueberh")]
            public float Ueberhoehung
            {
                get { return ueberhoehung; }
                set { ueberhoehung = value; }
            }

            [XmlAttribute("kr")]
            public float Kruemmung
            {
                get { return kruemmung; }
                set { kruemmung = value; }
            }

            [XmlAttribute("spTrass")]
            public float vMaxTrassierung
            {
                get { return maxGeschwindigkeitTrassierung; }
                set { maxGeschwindigkeitTrassierung = value; }
            }

            [XmlAttribute("Anschluss")]
            public int Anschluss
            {
                get { return anschluss; }
                set { anschluss = value; }
            }

            //das ist ein bitfeld
            [XmlAttribute("Fkt")]
            public long Functions
            {
                get { return functions; }
                set { functions = value; }
            }

            [XmlElement("g")]
            public Location GreenLocation
            {
                get { return greenLocation; }
                set { greenLocation = value; }
            }

            [XmlElement("b")]
            public Location BlueLocation
            {
                get { return blueLocation; }
                set { blueLocation = value; }
            }

            // Zusi definiert üblicherweise
            //    rechts = gruen = normal
            //    links = blau = entgegengesetzt
            [XmlElement("InfoNormRichtung")]
            public ElementInfo GreenDirectionInfo
            {
                get { return greenDirectionInfo; }
                set { greenDirectionInfo = value; }
            }

            [XmlElement("InfoGegenRichtung")]
            public ElementInfo BlueDirectionInfo
            {
                get { return blueDirectionInfo; }
                set { blueDirectionInfo = value; }
            }

            [XmlElement("NachNorm")]
            public Nachfolger[] GreenNachfolger
            {
                get { return greenNachfolger; }
                set { greenNachfolger = value; }
            }

            [XmlElement("NachGegen")]
            public Nachfolger[] BlueNachfolger
            {
                get { return blueNachfolger; }
                set { blueNachfolger = value; }
            }

            [XmlElement("NachNormModul")]
            public NachfolgerFremdmodul[] GreenNachfolgerFremdmodul
            {
                get { return greenNachfolgerFremdmodul; }
                set { greenNachfolgerFremdmodul = value; }
            }

            [XmlElement("NachGegenModul")]
            public NachfolgerFremdmodul[] BlueNachfolgerFremdmodul
            {
                get { return blueNachfolgerFremdmodul; }
                set { blueNachfolgerFremdmodul = value; }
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
            /// A successor element in the same file, given only by its element number.
            /// </summary>
            public class Nachfolger
            {
                private int nummer;

                private XmlAttribute[] attributes;
                private XmlElement[] elements;

                [XmlAttribute("Nr")]
                public int Nummer
                {
                    get { return nummer; }
                    set { nummer = value; }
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

            /// <summary>
            /// A successor in another module: the connection value from the Nr attribute together
            /// with the file that holds it.
            /// </summary>
            [Serializable]
            public class NachfolgerFremdmodul
            {
                private long anschlussReferenz;
                private Datei datei;

                private XmlAttribute[] attributes;
                private XmlElement[] elements;

                /// <summary>
                /// ist hier nur ungleich 0 wenn LSID bzw. LSRefID angegeben ist
                /// </summary>
                [XmlAttribute("Nr")]
                public long AnschlussReferenz
                {
                    get { return anschlussReferenz; }
                    set { anschlussReferenz = value; }
                }

                [XmlElement("Datei")]
                public Datei Datei
                {
                    get { return datei; }
                    set { datei = value; }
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
}
