using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace ZusiCLIProject.FileLibrary.Zusi3
{
	/// <summary>
	/// https://www.fs-ts.de/docs/3/06-fahrplan.htm#4
	/// </summary>
	public class FplZeile : IFormattable
	{
		#region Attributes

		#region RglGgl
		/// <summary>Not documentated in<c>https://www.fs-ts.de/docs/3/06-fahrplan.htm#4</c>. No known value besides '3'. No examples that have '2' in at least on place.</summary>
		/// <remarks>I didn't find any text files, that use another value than '3'.</remarks>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[XmlAttribute("FplRglGgl")]
		public string FplRglGglInternal
		{
			// A non-numeric attribute reads back as null. Any value other than 3 or 2 is treated
			// as the normal track.
			get { return FplRglGgl == null ? null : FplRglGgl.ToString(); }
			set
			{
				int val;
				if (int.TryParse(value, out val))
					FplRglGgl = val;
				else
					FplRglGgl = null;
			}
		}

		private int? _FplRglGgl;
		/// <summary>Not documentated in<c>https://www.fs-ts.de/docs/3/06-fahrplan.htm#4</c>.</summary>
		[XmlIgnore]
		public int? FplRglGgl
		{
			get { return _FplRglGgl; }
			set { _FplRglGgl = value; }
		}
		#endregion
		#region FplLaufweg
		private float FplLaufwegValue;
		/// <summary>From 'Benutzerhandbuch_Zusi_3-3.3.pdf': "Eingabe der Distanzzahlen an die der Zug die Blöcke passiert" => should never be 0 in files ready to be published</summary>
		[XmlAttribute]
		public float FplLaufweg
		{
			get { return FplLaufwegValue; }
			set { FplLaufwegValue = value; }
		}
		#endregion
		#region FahrstrStrecke
		private string FahrstrStreckeValue;
		/// <summary>Not documentated in<c>https://www.fs-ts.de/docs/3/06-fahrplan.htm#4</c>.</summary>
		[XmlAttribute]
		public string FahrstrStrecke
		{
			get { return FahrstrStreckeValue; }
			set { FahrstrStreckeValue = value; }
		}
		#endregion
		#region FplvMax
		private EntryvMax FplvMaxValue;
		/// <summary>Neuer <c>vMax</c>-Wert, gültig vom erreichen des Punktes bis zum erreichen des nächsten <c>vMax</c>-Punktes</summary>
		[XmlElement]
		public EntryvMax FplvMax
		{
			get { return FplvMaxValue; }
			set { FplvMaxValue = value; }
		}

		private EntryvMax FplvMaxGNTValue;
		/// <summary>Neuer <c>vMax</c>-Wert speziell für die Anzeige des GNT auf der Führerraum-Anzeige, gültig vom erreichen des Punktes bis zum erreichen des nächsten <c>vMax</c>-Punktes</summary>
		[XmlElement]
		public EntryvMax FplvMaxGNT
		{
			get { return FplvMaxGNTValue; }
			set { FplvMaxGNTValue = value; }
		}
		#endregion

		private Entrykm FplkmValue;
		/// <summary>Nicht im Fahrplaneditor enthalten aus irgendeinen Grund, nichtsdestotrotz in Texten oft enthalten wenn kein <c>FplAbf</c> enthalten ist</summary>
		[XmlElement]
		public Entrykm Fplkm
		{
			get { return FplkmValue; }
			set { FplkmValue = value; }
		}

		private EntryIcon[] FplIconValue;
		/// <summary>Neue Piktogramme</summary>
		[XmlElement]
		public EntryIcon[] FplIcon
		{
			get { return FplIconValue; }
			set { FplIconValue = value; }
		}
		/// <summary>Returns true if the icon is set for this Buchfahrplan entry.</summary>
		/// <param name="iconNr">The number that is associated with a kind of icon.</param>
		/// <returns>True, if the icon is set.</returns>
		public bool ContainsIcon(int iconNr)
		{
			if (FplIcon == null)
				return false;
			foreach (EntryIcon val in FplIcon)
				if (val.FplIconNr == iconNr)
					return true;
			return false;
		}

		#region FplName
		private EntryName FplNameValue;
		/// <summary>Name des Fahrstr. Punktes</summary>
		[XmlElement]
		public EntryName FplName
		{
			get { return FplNameValue; }
			set { FplNameValue = value; }
		}
		#endregion
		#region FplSignaltyp
		private EntrySignaltyp FplSignaltypValue;
		/// <summary>The type of the signal for the considered entry in the Buchfahrplan.</summary>
		[XmlElement]
		public EntrySignaltyp FplSignaltyp
		{
			get { return FplSignaltypValue; }
			set { FplSignaltypValue = value; }
		}

		#endregion

		private EntryName FplTunnelValue;
		/// <summary>Gibt den Beginn (<c>1</c>) oder das Ende (<c>0</c>) eines Tunnels bekannt.</summary>
		[XmlElement]
		public EntryName FplTunnel
		{
			get { return FplTunnelValue; }
			set { FplTunnelValue = value; }
		}

		private EntryName FplNameRechtsValue;
		/// <summary>Zusätzlicher Name (auf gleicher Höhe) rechts vom eigentlichen Namen. Wird üblicherweise für Tunneleinträge verwendet.</summary>
		[XmlElement]
		public EntryName FplNameRechts
		{
			get { return FplNameRechtsValue; }
			set { FplNameRechtsValue = value; }
		}

		private EntrySaegelinien FplSaegelinienValue;
		/// <summary>Neuer <c>FplSaegelinien</c>-Wert, gültig vom erreichen des Punktes bis zum erreichen des nächsten <c>FplSaegelinien</c>-Punktes</summary>
		[XmlElement]
		public EntrySaegelinien FplSaegelinien
		{
			get { return FplSaegelinienValue; }
			set { FplSaegelinienValue = value; }
		}

		private EntryAnk FplAnkValue;
		/// <summary>The arrival time for the considered entry in the Buchfahrplan. May be null.</summary>
		[XmlElement]
		public EntryAnk FplAnk
		{
			get { return FplAnkValue; }
			set { FplAnkValue = value; }
		}

		private EntryAbf FplAbfValue;
		/// <summary>The departure time for the considered entry in the Buchfahrplan. May be null.</summary>
		[XmlElement]
		public EntryAbf FplAbf
		{
			get { return FplAbfValue; }
			set { FplAbfValue = value; }
		}

		/// <summary>Should not be used. Use implemeted <c>FplRichtungswechsel</c> instead for serialization support.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[XmlElement("FplRichtungswechsel")]
		public object FplRichtungswechselIntern { get; set; }

		/// <summary>Under documented in<c>https://www.fs-ts.de/docs/3/06-fahrplan.htm#4</c>. This indicates that the train vehicle in the simulation should switch its driving direction at this entry.</summary>
		[XmlIgnore]
		public bool FplRichtungswechsel
		{
			// The element is present exactly when a direction change is flagged. Its content is
			// ignored.
			get { return FplRichtungswechselIntern != null; }
			set
			{
				if (value)
					FplRichtungswechselIntern = new object();
				else
					FplRichtungswechselIntern = null;
			}
		}
		#endregion

		#region Sub Classes

		/// <summary>
		/// Kapselt die Eigenschaften für den Tag <c>FplvMax</c>
		/// </summary>
		public class EntryvMax
		{
			private float vMaxValue;
			private int vMaxTypValue;

			/// <summary>Neuer <c>vMax</c>-Wert, gültig vom erreichen des Punktes bis zum erreichen des nächsten <c>vMax</c>-Punktes</summary>
			[XmlAttribute]
			public float vMax
			{
				get { return vMaxValue; }
				set { vMaxValue = value; }
			}
			/// <summary>
			/// Hervorgehobener Geschwindigkeitsbereich der im Fahrplan ganrastert gedruckt wird:
			///  * 1 = Oben (Gstalt normal oder invertiert abhängig von Slowtype)
			///  * 2 = Unten (doppelter G-Strich normal oder invertiert abhängig von Slowtype)
			///  * 3 = Oben und Unten (normal oder invertiert abhängig von Slowtype)
			///  * Jeder andere Wert wird wie 1 behandelt.
			/// Kann evtl. zur Anzeige von LZB-Geschwindigkeiten verwendet werden.
			/// </summary>
			[XmlAttribute]
			public int vMaxTyp
			{
				get { return vMaxTypValue;}
				set { vMaxTypValue = value;}
			}

		}

		/// <summary>
		/// Kapselt die Eigenschaften für den Tag <c>Fplkm</c>
		/// <remarks>http://www.zusi.de/downloads/projekte/fs-downloads/filter:fahrplanaufsteller</remarks>
		/// </summary>
		public class Entrykm
		{
			#region km
			private float kmValue;
			/// <summary>Fahrstrassenkilometer (gemäss der in der Strecke wegen Balisenpositionen verwendeten "Vorlaufzeit von Zeitbalisen" verkürzten Entfernungsmessung)</summary>
			[XmlAttribute]
			public float km
			{
				get { return kmValue; }
				set { kmValue = value; }
			}
			#endregion
			#region FplSprung
			/// <summary>Not documentated in<c>https://www.fs-ts.de/docs/3/06-fahrplan.htm#4</c>. Export <c>"0"</c> or <c>"1"</c>. See <c>HasKmSprung</c></summary>
			[XmlAttribute]
			[EditorBrowsable(EditorBrowsableState.Never)]
			public int FplSprung
			{
				get { return HasKmSprung ? 1 : 0; }
				set { HasKmSprung = value != 0; }
			}

			private bool HasKmSprungValue;
			/// <summary>Not documentated in<c>https://www.fs-ts.de/docs/3/06-fahrplan.htm#4</c>. In the file format this is <c>"0"</c> or <c>"1"</c>. Used by the editor <c>http://www.zusi.de/downloads/projekte/fs-downloads/filter:fahrplanaufsteller</c></summary>
			[XmlIgnore]
			public bool HasKmSprung
			{
				get { return HasKmSprungValue; }
				set { HasKmSprungValue = value; }
			}
			#endregion
			#region FplkmNeu
			private float FplkmNeuValue;
			/// <summary>Not documentated in<c>https://www.fs-ts.de/docs/3/06-fahrplan.htm#4</c>. In the file format this is a <c>float</c> value (Example: <c>"9230.2725390625"</c>). Used by the editor <c>http://www.zusi.de/downloads/projekte/fs-downloads/filter:fahrplanaufsteller</c></summary>
			[XmlAttribute]
			public float FplkmNeu
			{
				get { return FplkmNeuValue; }
				set { FplkmNeuValue = value; }
			}
			#endregion
		}

		/// <summary>
		/// Kapselt die Eigenschaften für den Tag <c>FplIcon</c>
		/// <remarks>http://www.zusi.de/downloads/projekte/fs-downloads/filter:fahrplanaufsteller</remarks>
		/// </summary>
		public class EntryIcon
		{
			#region FplIconNr
			private int FplIconNrValue;
			/// <summary>Die Nummer des Piktogramms. Export um bis zu drei verschiedene Piktogramme an einem Fahrplaneintrag anzugeben.</summary>
			[XmlAttribute]
			public int FplIconNr
			{
				get { return FplIconNrValue; }
				set { FplIconNrValue = value; }
			}
			#endregion
		}

		/// <summary>
		/// Kapselt die Eigenschaften für den Tag <c>FplName</c>
		/// </summary>
		public class EntryName
		{
			#region FplNameText
			private string FplNameTextValue;
			/// <summary>Der Text von dem Fahrstr. Punkt (<c>FplName</c>).</summary>
			[XmlAttribute]
			public string FplNameText
			{
				get { return FplNameTextValue; }
				set { FplNameTextValue = value;}
			}

			private int FplTunnelAnfangValue;
			/// <summary>Gibt den Beginn (<c>1</c>) oder das Ende (<c>0</c>) eines Tunnels bekannt (<c>FplTunnel</c>).</summary>
			[XmlAttribute]
			public int FplTunnelAnfang
			{
				get { return FplTunnelAnfangValue; }
				set { FplTunnelAnfangValue = value;}
			}

			private int FplWichtigkeitValue;
			/// <summary>
			/// Gibt die Wichtigkeit eines Halts an. Halte mit gleicher Wichtigkeit fassen nach links. Zulässige Werte sind:
			///
			/// * 1 = Mittelwichtige Haltestelle (feste Schrift)
			/// * 2 = Unwichtige Haltestelle (kursive Schrift)
			/// * 3 = Bedeutende Haltestelle (große feste Schrift)
			/// * 4 = Weniger Bedeutender Punkt mit eht kleiner Schrift (nicht genug Platz für den Zeilenabstand wie 2, aber schon zu groß für Punkt 5)
			/// * 5 = Weniger Bedeutender Punkt, kleine kursive Schrift
			///
			/// Im Fahrplaneditor gibt es zwei Möglichkeiten abhängig vom gesetzten Text. Ist der Name frei, dann ist die Wichtigkeit 5. Ist im Namen der Text "hält" enthalten, dann ist die Wichtigkeit 4. Andere Texte sind nicht bekannt.
			/// </summary>
			[XmlAttribute]
			public int FplWichtigkeit
			{
				get { return FplWichtigkeitValue; }
				set { FplWichtigkeitValue = value;}
			}
			#endregion
		}

		/// <summary>
		/// Kapselt die Eigenschaften für den Tag <c>FplSignaltyp</c>
		/// </summary>
		public class EntrySignaltyp
		{
			private int FplSignaltypNrValue;
			/// <summary>
			/// Der Typ eines Signals im Buchfahrplan.
			/// * 0: ?Veraltet
			/// * 1: ?Tafel
			/// * 2: ?Weiche
			/// * 3: ?NwA
			/// * 4: ?BÜ
			/// * 5: ?WärterBk
			/// * 6: SignalVs
			/// * 7: SignalEs
			/// * 8: SignalZs
			/// * 9: SignalAs
			/// * 10: Bk GgGl
			/// * 11: ?SignalDs
			/// * 12: Bk LZB
			/// * 13: ?
			/// * 14: Nicht genutzt im Editor?
			/// </summary>
			[XmlAttribute]
			public int FplSignaltypNr
			{
				get { return FplSignaltypNrValue; }
				set { FplSignaltypNrValue = value; }
			}
		}

		/// <summary>
		/// Kapselt die Eigenschaften für den Tag <c>FplSaegelinien</c>
		/// </summary>
		public class EntrySaegelinien
		{
			private int FplZeilenWechselValue;
			/// <summary>numerischer Wert, Anzahl der Zeilen, die umbrochen werden sollen</summary>
			[XmlAttribute]
			public int FplAnzahl
			{
				get { return FplZeilenWechselValue; }
				set { FplZeilenWechselValue = value; }
			}
		}

		/// <summary>
		/// Kapselt die Eigenschaften für den Tag <c>FplAnk</c>.
		/// </summary>
		public class EntryAnk
		{
			#region Ank
			private DateTime AnkValue;
			/// <summary>Ankunftszeit.</summary>
			/// <remarks>
			/// Hash-Algorithmus prüft nur Uhrzeit. Der Tag ist wichtig, vor allem wenn der Zug sich in den Folgetag
			/// verspätet, was in der Vergangenheit Probleme machte, da es wohl Simulationsstände gab, aber auch
			/// Triebfahrzeugführer, die für 23:59 12.12.09 losfahren wollten, aber sich einfach ans alte Datum
			/// gehalten hatten und faktisch morgens um 1:30 12.12.09 losfuhren. Dadurch war der Zug dann auf
			/// seinem Weg 50 h verspätet.
			/// </remarks>
			[XmlAttribute("Ank")]
			[EditorBrowsable(EditorBrowsableState.Never)]
			public string AnkInternal
			{
				// Parse uses the current culture, while writing uses a fixed pattern. Invalid text
				// throws during deserialization.
				get { return Ank.ToString("yyyy-MM-dd HH:mm:ss"); }
				set { Ank = DateTime.Parse(value); }
			}

			/// <summary>Arrival time.</summary>
			/// <remarks>
			/// Hash-Algorithmus prüft nur Uhrzeit. Der Tag ist wichtig, vor allem wenn der Zug sich in den Folgetag
			/// verspätet, was in der Vergangenheit Probleme machte, da es wohl Simulationsstände gab, aber auch
			/// Triebfahrzeugführer, die für 23:59 12.12.09 losfahren wollten, aber sich einfach ans alte Datum
			/// gehalten hatten und faktisch morgens um 1:30 12.12.09 losfuhren. Dadurch war der Zug dann auf
			/// seinem Weg 50 h verspätet.
			/// </remarks>
			[XmlIgnore]
			public DateTime Ank
			{
				get { return AnkValue; }
				set { AnkValue = value; }
			}
			#endregion

			#region Type
			/// <summary>Not documentated in<c>https://www.fs-ts.de/docs/3/06-fahrplan.htm#4</c>.</summary>
			[XmlAttribute("FplEintrag")]
			[EditorBrowsable(EditorBrowsableState.Never)]
			public int FplEintragInternal
			{
				get { return (int)FplEintrag; }
				// Undefined numbers are kept as they are, unnamed, in the enum.
				set { FplEintrag = (EnumFplEintrag)value; }
			}

			private EnumFplEintrag FplEintragValue;
			/// <summary>Not documentated in<c>https://www.fs-ts.de/docs/3/06-fahrplan.htm#4</c>.</summary>
			[XmlIgnore]
			public EnumFplEintrag FplEintrag
			{
				get { return FplEintragValue; }
				set { FplEintragValue = value; }
			}

			/// <summary>Not documentated in<c>https://www.fs-ts.de/docs/3/06-fahrplan.htm#4</c>.</summary>
			public enum EnumFplEintrag
			{
				Standard = 0,
				Hilfseintrag = 1,
				Bedarfshalt = 2,
				Betriebshalt = 3,
			}
			#endregion
		}

		/// <summary>
		/// Kapselt die Eigenschaften für den Tag <c>FplAbf</c>.
		/// </summary>
		public class EntryAbf
		{
			#region Abf
			private DateTime AbfValue;
			/// <summary>Departure time.</summary>
			/// <remarks>
			/// Hash-Algorithmus prüft nur Uhrzeit. Der Tag ist wichtig, vor allem wenn der Zug sich in den Folgetag
			/// verspätet, was in der Vergangenheit Probleme machte, da es wohl Simulationsstände gab, aber auch
			/// Triebfahrzeugführer, die für 23:59 12.12.09 losfahren wollten, aber sich einfach ans alte Datum
			/// gehalten hatten und faktisch morgens um 1:30 12.12.09 losfuhren. Dadurch war der Zug dann auf
			/// seinem Weg 50 h verspätet.
			/// </remarks>
			[EditorBrowsable(EditorBrowsableState.Never)]
			[XmlAttribute("Abf")]
			public string AbfInternal
			{
				get { return Abf.ToString("yyyy-MM-dd HH:mm:ss"); }
				set { Abf = DateTime.Parse(value); }
			}

			/// <summary>Departure time.</summary>
			/// <remarks>
			/// Hash-Algorithmus prüft nur Uhrzeit. Der Tag ist wichtig, vor allem wenn der Zug sich in den Folgetag
			/// verspätet, was in der Vergangenheit Probleme machte, da es wohl Simulationsstände gab, aber auch
			/// Triebfahrzeugführer, die für 23:59 12.12.09 losfahren wollten, aber sich einfach ans alte Datum
			/// gehalten hatten und faktisch morgens um 1:30 12.12.09 losfuhren. Dadurch war der Zug dann auf
			/// seinem Weg 50 h verspätet.
			/// </remarks>
			[XmlIgnore]
			public DateTime Abf
			{
				get { return AbfValue; }
				set { AbfValue = value; }
			}
			#endregion
		}

		private struct ThirdColData
		{
			public string FplNameText;
			public string FplTunnelText;
			public string FplSignaltypText;
			public string FplIconTextPre;
			public string FplIconTextSufKomma;
			public string FplIconTextSufDirekt;

			/// <summary>
			/// Joins two parts with ", " and skips empty ones. Two empty parts return the second,
			/// which may be null.
			/// </summary>
			static Func<string, string, string> CombineSubStrings = (s1, s2) =>
			{
				if (string.IsNullOrEmpty(s1))
					return s2;
				if (string.IsNullOrEmpty(s2))
					return s1;
				return s1 + ", " + s2;
			};

			public void Add(ThirdColData other)
			{
				FplNameText = CombineSubStrings(FplNameText, other.FplNameText);
				FplTunnelText = CombineSubStrings(FplTunnelText, other.FplTunnelText);
				FplSignaltypText = CombineSubStrings(FplSignaltypText, other.FplSignaltypText);
				FplIconTextPre = CombineSubStrings(FplIconTextPre, other.FplIconTextPre);
				FplIconTextSufKomma = CombineSubStrings(FplIconTextSufKomma, other.FplIconTextSufKomma);
				FplIconTextSufDirekt = CombineSubStrings(FplIconTextSufDirekt, other.FplIconTextSufDirekt);
			}

			public bool HasContent
			{
				get
				{
					return !string.IsNullOrEmpty(FplNameText)
					|| !string.IsNullOrEmpty(FplTunnelText)
					|| !string.IsNullOrEmpty(FplSignaltypText)
					|| !string.IsNullOrEmpty(FplIconTextPre)
					|| !string.IsNullOrEmpty(FplIconTextSufKomma)
					|| !string.IsNullOrEmpty(FplIconTextSufDirekt);
				}
			}
		}
		#endregion

		#region LineString

		private static string trB(string german)
		{
			return Buchfahrplan.TranslatorConditionalReplace(german, "Buchfahrplan.Body", trBData);
		}

		private static string[] trBData = { "Kopf machen" };

		/// <summary>
		/// prohibitGglSymbols suppresses LZB, ETCS, ZS and GNT symbols for the opposite track.
		/// Names are cleared on an opposite-track entry that carries icon 18 or 19, unless
		/// debugging is on.
		/// </summary>
		private ThirdColData ToThirdColData(Buchfahrplan.LineStringConversionSettings settings, bool prohibitGglSymbols)
		{
			ThirdColData ret = new ThirdColData();

			bool isGgl = FplRglGgl == 3;

			if (FplName != null)
				ret.FplNameText = FplName.FplNameText;

			if (!settings.ShowTunnel) {}
			else if (FplTunnel != null && (!isGgl || settings.UseDebugGgl))
				ret.FplTunnelText = FplTunnel.FplNameText;

			if (!settings.ResolveSignalPos)
			{
				if (FplSignaltyp != null && FplName != null && FplSignaltyp.FplSignaltypNr == 10)
					ret.FplSignaltypText = "";
				if (FplSignaltyp != null && FplName != null && FplSignaltyp.FplSignaltypNr == 12)
					ret.FplSignaltypText = "";
			}
			else
			{
				if (FplSignaltyp != null)
				{
					String[] fplSignaltypNrToText = {"?0", "?Tafel", "?Weiche", "?Gs", "?Bü", "Ls", "?Vsig", "Esig", "Zsig", "Asig", "Bksig", "?Dsig", "LZB-Bk", null, "?So"};
					// Numbers without a name become "?" followed by the number. Index 13 maps to
					// null, which leaves no text. A negative number would throw.
					if (FplSignaltyp.FplSignaltypNr < fplSignaltypNrToText.Length)
						ret.FplSignaltypText = fplSignaltypNrToText[FplSignaltyp.FplSignaltypNr];
					else
						ret.FplSignaltypText = "?" + FplSignaltyp.FplSignaltypNr;
					if (FplName != null && FplSignaltyp.FplSignaltypNr == 10)
						ret.FplSignaltypText = ""; //Remove Gstalt if name is present
					if (FplName != null && FplSignaltyp.FplSignaltypNr == 12)
						ret.FplSignaltypText = ""; //Remove Gstalt if name is present
					// The name is dropped when it would just repeat the signal text.
					if (FplName != null && ret.FplNameText == ret.FplSignaltypText)
						ret.FplNameText = null;
				}
			}

			if (FplIcon != null)
			{
				String[] fplIconNrToText = {
					"?0",
					"?",
					"?",
					settings.ResolveGNTLong ? "@[@[GNT-Anfang]@]@" : "@[@[GNT]@]@",
					settings.ResolveGNTLong ? "@[@[GNT-Ende]@]@" : "@[@[GNT]-Ende@]@",
					"@[@[LZB]@]@",
					"@[@[LZB]-Ende@]@",
					"▽",
					"ⱶ",
					"Ne 2",
					"Ne 4",
					"El 1v",
					"El 1",
					"El 2",
					"El 3",
					"El 4",
					"El 5",
					"¥",
					"@!(@(I)@)@",
					"@!(@(I)-Ende@)@",
					"@[@[ZS]-Ende@]@",
					"@[@[ZS]@]@",
					"GPA",
					"?",
					"⌒",
					"?25",
					"←",
					" @[@[←]@]@",
					"@[@[ETCS]@]@",
					"@[@[ETCS]-Ende@]@",
					"@[@◆@]@",
					"→",
				};

				// /!\ "_" (Underscore) = Monospace-Font; Sonderbedingungen haben Vorrang vor Symbolen
				if (!settings.ShowStyleInformation)
					for (int i = 0; i < fplIconNrToText.Length; i++)
					{
						// Text between '@' pairs is style markup. Blanking every odd part removes
						// it, for example "@[@[LZB]@]@" becomes "LZB".
						var tmpParts = fplIconNrToText[i].Split('@');
						for (int j = 1; j < tmpParts.Length; j+=2)
							tmpParts[j] = "";
						fplIconNrToText[i] = string.Join("", tmpParts);
					}

				var fplIconsPreText = new List<int>(new int[] { 18, 19 });
				var fplIconsDirektSufText = new List<int>(new int[] { 26, 31 });
				// A value of -1 disables an icon. Only icons listed here are shown, and 7 and 8
				// are always shown.
				var fplIconsText = new List<int>(new int[]
				{
					settings.ResolveEndAWB ? 17 : -1,
					settings.ResolveLZB && !prohibitGglSymbols ? 5 : -1,
					settings.ResolveLZBEnde && !prohibitGglSymbols ? 6 : -1,
					settings.ResolveETCS ? 27 : -1,
					settings.ResolveETCS && !prohibitGglSymbols ? 28 : -1,
					settings.ResolveETCS && !prohibitGglSymbols ? 29 : -1,
					settings.ResolveETCS ? 30 : -1,
					settings.ResolveZS && !prohibitGglSymbols ? 20 : -1,
					settings.ResolveZS && !prohibitGglSymbols ? 21 : -1,
					settings.ResolvePfeilsymbole ? 26 : -1,
					settings.ResolvePfeilsymbole ? 31 : -1,
					settings.ResolveOberstrom && (!isGgl || settings.UseDebugGgl) ? 18 : -1,
					settings.ResolveOberstrom && (!isGgl || settings.UseDebugGgl) ? 19 : -1,
					settings.ResolveGNTAlways && !prohibitGglSymbols ? 3 : -1,
					settings.ResolveGNTAlways && !prohibitGglSymbols ? 4 : -1,
					settings.ResolveEl1v3 ? 11 : -1,
					settings.ResolveEl1v3 ? 14 : -1,
					settings.ResolveEl14 ? 12 : -1,
					settings.ResolveEl14 ? 15 : -1,
					settings.ResolveEl25 ? 13 : -1,
					settings.ResolveEl25 ? 16 : -1,
					settings.ResolveNe24 ? 9 : -1,
					settings.ResolveNe24 ? 10 : -1,
					7,
					8
				});

				bool hasKOrD = false;
				foreach (EntryIcon entryIcon in FplIcon)
					if (fplIconsText.Contains(entryIcon.FplIconNr))
					{
						if (fplIconsPreText.Contains(entryIcon.FplIconNr))
						{
							if (string.IsNullOrEmpty(ret.FplIconTextPre))
								ret.FplIconTextPre = fplIconNrToText[entryIcon.FplIconNr];
							else
								ret.FplIconTextPre += " " + fplIconNrToText[entryIcon.FplIconNr];
						}
						else if (fplIconsDirektSufText.Contains(entryIcon.FplIconNr) && !hasKOrD)
						{
							if (string.IsNullOrEmpty(ret.FplIconTextSufDirekt))
								ret.FplIconTextSufDirekt = fplIconNrToText[entryIcon.FplIconNr];
							else
								ret.FplIconTextSufDirekt += " " + fplIconNrToText[entryIcon.FplIconNr];
						}
						else
						{
							hasKOrD = true;
							if (string.IsNullOrEmpty(ret.FplIconTextSufKomma))
								ret.FplIconTextSufKomma = fplIconNrToText[entryIcon.FplIconNr];
							else
								ret.FplIconTextSufKomma += " " + fplIconNrToText[entryIcon.FplIconNr];
						}
					}
			}

			if (isGgl && !settings.UseDebugGgl && (ContainsIcon(18) || ContainsIcon(19)))
			{
				ret.FplNameText = null;
			}

			return ret;
		}

		private static string ToThirdColString(Buchfahrplan.LineStringConversionSettings settings, bool hasGgl, ThirdColData rgl, ThirdColData ggl)
		{
			// The structs are copies, so the changes below only affect this call's output.
			if (hasGgl && settings.UseGgl)
			{
				if (settings.UseDebugGgl)
				{
					string rst = ToThirdColString(settings, false, rgl, ggl);
					string ggt = ToThirdColString(settings, false, ggl, rgl);
					if (!string.IsNullOrEmpty(rst) && !string.IsNullOrEmpty(ggt)) return rst + ", 〈" + ggt + "〉";
					if (!string.IsNullOrEmpty(ggt)) return "〈" + ggt + "〉";
					return rst;
				}

				if (!string.IsNullOrEmpty(rgl.FplNameText) && !string.IsNullOrEmpty(ggl.FplNameText))
				{
					if (rgl.FplSignaltypText != null && ggl.FplSignaltypText != null) // remove all up to laststanding Gstalt
					{
						// Drops the leading words the two names share. If both names still have
						// words left, the opposite-track text keeps only its differing tail.
						var rglList = new List<string>(rgl.FplNameText.Split(' '));
						var gglList = new List<string>(ggl.FplNameText.Split(' '));
						while (rglList.Count > 0 && gglList.Count > 0)
						{
							if (rglList[0] == gglList[0])
							{
								rglList.RemoveAt(0);
								gglList.RemoveAt(0);
							}
							else
								break;
						}
						if (rglList.Count > 0 && gglList.Count > 0)
						{
							string rstt = rgl.FplNameText;
							if (!string.IsNullOrEmpty(rgl.FplIconTextSufDirekt)) rstt += " " + rgl.FplIconTextSufDirekt;
							rgl.FplIconTextSufDirekt = null;
							string ggtt = string.Join(" ", gglList.ToArray());
							if (!string.IsNullOrEmpty(ggl.FplIconTextSufDirekt)) ggtt += " " + ggl.FplIconTextSufDirekt;
							ggl.FplIconTextSufDirekt = null;
							rgl.FplNameText = rstt + ", 〈" + ggtt + "〉";
							ggl.FplNameText = null;
						}

						if (rgl.FplNameText != null && ggl.FplNameText != null)
						{
							string rstt = rgl.FplNameText;
							if (!string.IsNullOrEmpty(rgl.FplIconTextSufDirekt)) rstt += " " + rgl.FplIconTextSufDirekt;
							rgl.FplIconTextSufDirekt = null;
							string ggtt = ggl.FplNameText;
							if (!string.IsNullOrEmpty(ggl.FplIconTextSufDirekt)) ggtt += " " + ggl.FplIconTextSufDirekt;
							ggl.FplIconTextSufDirekt = null;
							rgl.FplNameText = rstt + ", 〈" + ggtt + "〉";
							ggl.FplNameText = null;
						}
					}

					if (rgl.FplNameText != null && ggl.FplNameText != null)
					{
						if (rgl.FplNameText != ggl.FplNameText)
						{
							string rstt = rgl.FplNameText;
							if (!string.IsNullOrEmpty(rgl.FplIconTextSufDirekt)) rstt += " " + rgl.FplIconTextSufDirekt;
							rgl.FplIconTextSufDirekt = null;
							string ggtt = ggl.FplNameText;
							if (!string.IsNullOrEmpty(ggl.FplIconTextSufDirekt)) ggtt += " " + ggl.FplIconTextSufDirekt;
							ggl.FplIconTextSufDirekt = null;
							rgl.FplNameText = rstt + ", 〈" + ggtt + "〉";
							ggl.FplNameText = null;
						}
					}
				}
				else if (!string.IsNullOrEmpty(ggl.FplNameText))
				{
					if (!string.IsNullOrEmpty(ggl.FplIconTextSufDirekt)) ggl.FplNameText += " " + ggl.FplIconTextSufDirekt;
					ggl.FplIconTextSufDirekt = null;
					rgl.FplNameText = "〈" + ggl.FplNameText + "〉";
					ggl.FplNameText = null;
				}
				else if (!string.IsNullOrEmpty(rgl.FplNameText))
				{
					if (!string.IsNullOrEmpty(rgl.FplIconTextSufDirekt)) rgl.FplNameText += " " + rgl.FplIconTextSufDirekt;
					rgl.FplIconTextSufDirekt = null;
				}

				if (!string.IsNullOrEmpty(rgl.FplSignaltypText) && !string.IsNullOrEmpty(rgl.FplIconTextSufDirekt))
				{
					rgl.FplSignaltypText += " " + rgl.FplIconTextSufDirekt;
					rgl.FplIconTextSufDirekt = null;
				}

				if (!string.IsNullOrEmpty(ggl.FplSignaltypText) && !string.IsNullOrEmpty(ggl.FplIconTextSufDirekt))
				{
					ggl.FplSignaltypText += " " + ggl.FplIconTextSufDirekt;
					ggl.FplIconTextSufDirekt = null;
				}

				if (!string.IsNullOrEmpty(rgl.FplSignaltypText) && !string.IsNullOrEmpty(ggl.FplSignaltypText))
				{
					rgl.FplSignaltypText += ", 〈" + ggl.FplSignaltypText + "〉";
					ggl.FplSignaltypText = null;
				}
				else if (!string.IsNullOrEmpty(ggl.FplSignaltypText))
				{
					rgl.FplSignaltypText = "〈" + ggl.FplSignaltypText + "〉";
					ggl.FplSignaltypText = null;
				}

				if (!string.IsNullOrEmpty(rgl.FplIconTextPre) && !string.IsNullOrEmpty(ggl.FplIconTextPre))
				{
					rgl.FplIconTextPre += ", 〈" + ggl.FplIconTextPre + "〉";
					ggl.FplIconTextPre = null;
				}
				else if (!string.IsNullOrEmpty(ggl.FplIconTextPre))
				{
					rgl.FplIconTextPre = "〈" + ggl.FplIconTextPre + "〉";
					ggl.FplIconTextPre = null;
				}

				if (!string.IsNullOrEmpty(rgl.FplIconTextSufKomma) && !string.IsNullOrEmpty(ggl.FplIconTextSufKomma))
				{
					rgl.FplIconTextSufKomma += ", 〈" + ggl.FplIconTextSufKomma + "〉";
					ggl.FplIconTextSufKomma = null;
				}
				else if (!string.IsNullOrEmpty(ggl.FplIconTextSufKomma))
				{
					rgl.FplIconTextSufKomma = "〈" + ggl.FplIconTextSufKomma + "〉";
					ggl.FplIconTextSufKomma = null;
				}

				if (!string.IsNullOrEmpty(rgl.FplIconTextSufDirekt) && !string.IsNullOrEmpty(ggl.FplIconTextSufDirekt))
				{
					rgl.FplIconTextSufDirekt += ", 〈" + ggl.FplIconTextSufDirekt + "〉";
					ggl.FplIconTextSufDirekt = null;
				}
				else if (!string.IsNullOrEmpty(ggl.FplIconTextSufDirekt))
				{
					rgl.FplIconTextSufDirekt = "〈" + ggl.FplIconTextSufDirekt + "〉";
					ggl.FplIconTextSufDirekt = null;
				}
			} // /!\ else nothing

			// Final order: prefix icons, then signal, name, tunnel and comma icons joined by ", ",
			// then direct suffix icons joined by spaces.
			var combineList = new List<string>();
			if (!string.IsNullOrEmpty(rgl.FplSignaltypText))
				combineList.Add(rgl.FplSignaltypText);
			if (!string.IsNullOrEmpty(rgl.FplNameText))
				combineList.Add(rgl.FplNameText);
			if (!string.IsNullOrEmpty(rgl.FplTunnelText))
				combineList.Add(rgl.FplTunnelText);
			if (!string.IsNullOrEmpty(rgl.FplIconTextSufKomma))
				combineList.Add(rgl.FplIconTextSufKomma);

			string combineListJoined = string.Join(", ", combineList.ToArray());
			combineList.Clear();

			if (!string.IsNullOrEmpty(rgl.FplIconTextPre))
				combineList.Add(rgl.FplIconTextPre);
			if (!string.IsNullOrEmpty(combineListJoined))
				combineList.Add(combineListJoined);
			if (!string.IsNullOrEmpty(rgl.FplIconTextSufDirekt))
				combineList.Add(rgl.FplIconTextSufDirekt);

			return string.Join(" ",  combineList.ToArray());
		}

		private string ToThirdColRechtsString(Buchfahrplan.LineStringConversionSettings settings, bool prohibitGglSymbols, string fplNameText)
		{
			if (!settings.ShowNameRechts)
				return fplNameText;

			// "@r@" marks text to be set right-aligned.
			if (FplNameRechts != null && string.IsNullOrEmpty(fplNameText))
				fplNameText = "@r@" + FplNameRechts.FplNameText;
			else if (FplNameRechts != null)
				fplNameText += " @r@ " + FplNameRechts.FplNameText;
			return fplNameText;
		}

		/// <summary>
		/// Überschreibt die Aufgefundene Geschwindigkeit im Fahrplan mit Geschwindigkeiten, die im Zug für diesen Eintrag am gesetzt sind.
		/// </summary>
		/// <param name="speedLimit">Neue Geschwindigkeit in <c>m/s</c>.</param>
		/// <param name="gglEntry">Eintrag in der Gegenrichtung um diesen ebenso mit den Infos zu locken. (<c>null</c> falls nicht vorhanden)</param>
		/// <param name="nextR">Als <c>ref</c> gelisteter Wert der im Regelgleis hinterlegten (neuen/berechneten/gspeicherten) Geschwindigkeit.</param>
		/// <param name="nextG">Als <c>ref</c> gelisteter Wert der im Gegengleis hinterlegten (neuen/berechneten/gspeicherten) Geschwindigkeit.</param>
		/// <param name="debug">Falls die Debug-Anzeige im Fahrplan aktiv ist (zeigt auch km-Angaben, wenn keine GV/Fvm vorhanden ist).</param>
		/// <param name="gnt">Falls speziell GNT-GV/Fvm vorhanden ist, wird diese ebenso überschrieben.</param>
		public void ApplySpeedLimit(float speedLimit, FplZeile gglEntry, ref float nextR, ref float nextG, bool debug, bool gnt)
		{
			// An opposite-track entry only updates nextG. Other entries update nextR, and nextG is
			// updated from gglEntry or, unless the entry is type 2, from the entry itself.
			bool isGglNextGGglCopy = FplRglGgl == 3;
			bool is2GCopy = FplRglGgl == 2;
			if (isGglNextGGglCopy)
			{
				// A value of -1 means no limit has been set yet, so the first vMax is taken even
				// without kilometres. Each result is capped at speedLimit.
				if (FplvMaxGNT != null && (Fplkm != null || debug || nextG == -1) && gnt)
					nextG = Math.Min(FplvMaxGNT.vMax, speedLimit);
				else if (FplvMax != null && (Fplkm != null || debug || nextG == -1))
					nextG = Math.Min(FplvMax.vMax, speedLimit);
			}
			else
			{
				if (FplvMaxGNT != null && (Fplkm != null || debug || nextR == -1) && gnt)
					nextR = Math.Min(FplvMaxGNT.vMax, speedLimit);
				else if (FplvMax != null && (Fplkm != null || debug || nextR == -1))
					nextR = Math.Min(FplvMax.vMax, speedLimit);
				if (gglEntry != null)
				{
					if (gglEntry.FplvMaxGNT != null && (gglEntry.Fplkm != null || debug || nextG == -1) && gnt)
						nextG = Math.Min(gglEntry.FplvMaxGNT.vMax, speedLimit);
					else if (gglEntry.FplvMax != null && (gglEntry.Fplkm != null || debug || nextG == -1))
						nextG = Math.Min(gglEntry.FplvMax.vMax, speedLimit);
				}
				else if (!is2GCopy)
				{
					if (FplvMaxGNT != null && (Fplkm != null || debug || nextG == -1) && gnt)
						nextG = Math.Min(FplvMaxGNT.vMax, speedLimit);
					else if (FplvMax != null && (Fplkm != null || debug || nextG == -1))
						nextG = Math.Min(FplvMax.vMax, speedLimit);
				}
			}
		}

		/// <summary>
		/// Output entry in the format of a line inside the given Txt-Format for a <c>Buchfahrplan</c>.
		///
		/// For reading time ranges, use the value under indeex 3 (or 5).
		/// The style information is meant to be used paired in a 2D-System and are to be interpreted as followed:
		/// * Empty Entry (0 Characters): Indentation
		/// * Dot (1 Character): End Backgound, Start Overline, End Overline
		/// * Exclamation Mark (1 Character): End Overline, Start OneColored, End Both Lines and OneColored
		/// * Vertical Bar (1 Character): Fill Entry
		/// * Comma (1 Character) of two values: Apply both styles on 2nd layer
		/// </summary>
		/// <param name="line">String for all 5 parts of a style-line excluding the trailing <c>\t</c> that adds the following 6th part.</param>
		/// <param name="style">Specialized string showing style information:
		/// <list>
		/// <item>0. Spütenummer links (vor dem Pfeil)</item>
		/// <item>1. Geschwindigkeitsanzeige im normalen Gleis</item>
		/// <item>2. Geschwindigkeitsanzeige im Gegengleis</item>
		/// <item>3. Kilometrieranzeige, <c>null</c> unless permormanceSettingsUse</item>
		/// <item>4. Lokfahrplananzeige: Laufzeit in Sekunden, nicht Text</item>
		/// <item>5. Lokfahrplananzeige: Bremsindikator (leer), Fahrtstufe (leer), Fahrtzeit (leer), Parallelzeit (Leertext), Richtungswechselkommentar (′)</item>
		/// <item>6. Ankunft</item>
		/// <item>7. Abfahrt</item>
		/// <item>8. Spütenummer rechts (nach der Pfeil)</item>
		/// </list>
		/// </param>
		/// <param name="settings">Settings controling the display of the given Txt content.</param>
		/// <param name="gglEntry">Element located in GgGl, <c>null</c> if not available.</param>
		/// <param name="saegeOrNull">List of line-wrap per entry, <c>null</c> if Settings disables Saegezähne at end or scrip not supports Saegezähne.</param>
		/// <param name="speedLimits">List for the following speed values: <c>[4]</c> u/v Glis im R-Modus in <c>[m/s]</c>; <c>[3]</c> u/v Glis im D-Modus in <c>[m/s]</c>; <c>[2]</c> u/v Glis im G-Modus in <c>[m/s]</c>; <c>[1]</c> u/v Glis im RR-Modus in <c>[m/s]</c>;</param>
		/// <param name="speedLimitsG">List for the following speed values: <c>[4]</c> u/v Gegengleis im R-Modus in <c>[m/s]</c>; <c>[3]</c> u/v Gegengleis im D-Modus in <c>[m/s]</c>; <c>[2]</c> u/v Gegengleis im G-Modus in <c>[m/s]</c>; <c>[1]</c> u/v Gegengleis im GG-Modus in <c>[m/s]</c>;</param>
		/// <param name="speedLimitsGNT">List for the following speed values: <c>[4]</c> u/v Glis nur auf der GNT-Ansicht im R-Modus in <c>[m/s]</c>; <c>[3]</c> u/v Glis nur auf der GNT-Ansicht im D-Modus in <c>[m/s]</c>; <c>[2]</c> u/v Glis nur auf der GNT-Ansicht im G-Modus in <c>[m/s]</c>; <c>[1]</c> u/v Glis nur auf der GNT-Ansicht im RR-Modus in <c>[m/s]</c>;</param>
		/// <param name="speedLimitsGGNT">List for the following speed values: <c>[4]</c> u/v Gegenglis nur auf der GNT-Ansicht im R-Modus in <c>[m/s]</c>; <c>[3]</c> u/v Gegenglis nur auf der GNT-Ansicht im D-Modus in <c>[m/s]</c>; <c>[2]</c> u/v Gegenglis nur auf der GNT-Ansicht im G-Modus in <c>[m/s]</c>; <c>[1]</c> u/v Gegenglis nur auf der GNT-Ansicht im GG-Modus in <c>[m/s]</c>;</param>
		/// <param name="speedLimitIndexBefore">On what speed value index from the lists the value of the last station lies</param>
		/// <param name="kmsprungOrGglSigCollision">If a km-jump or a ggl-signal-type collission happened. At least one cell content is invalid. This needs to be carried on to the cell after the content of the GGL column.</param>
		public void NoTimePartToString(ref string line, ref string style, Buchfahrplan.LineStringConversionSettings settings, FplZeile previousEntry, FplZeile previousEntryGgl, FplZeile previous2Entry, FplZeile previous2EntryGgl, FplZeile gglEntry, int[] saegeOrNull, float[] speedLimits, float[] speedLimitsG, float[] speedLimitsGNT, float[] speedLimitsGGNT, int speedLimitIndexBefore, out bool kmsprungOrGglSigCollision, FplZeile rechtsEntry, List<string> fussnoten)
		{
			var usePreviousData = settings.RelocateMultiliners;
			// With RelocateMultiliners the speed values are taken one index later, so a value is
			// shown on the line after its point. speedLimitIndexBefore must be at least 2, because
			// index - 2 is read below. The default ToString passes 2 for four-element arrays.
			var currentLimit2G = speedLimitsG[usePreviousData ? speedLimitIndexBefore : speedLimitIndexBefore - 1];
			var currentLimit2 = speedLimits[usePreviousData ? speedLimitIndexBefore : speedLimitIndexBefore - 1];
			var currentLimit2GGNT = speedLimitsGGNT[usePreviousData ? speedLimitIndexBefore : speedLimitIndexBefore - 1];
			var currentLimit2GNT = speedLimitsGNT[usePreviousData ? speedLimitIndexBefore : speedLimitIndexBefore - 1];
			var currentLimitG3 = speedLimitsG[usePreviousData ? speedLimitIndexBefore - 1 : speedLimitIndexBefore - 1];
			var currentLimit3 = speedLimits[usePreviousData ? speedLimitIndexBefore - 1 : speedLimitIndexBefore - 1];
			var currentLimitG3GNT = speedLimitsGGNT[usePreviousData ? speedLimitIndexBefore - 1 : speedLimitIndexBefore - 1];
			var currentLimit3GNT =  speedLimitsGNT[usePreviousData ? speedLimitIndexBefore - 1 : speedLimitIndexBefore - 1];

			bool mitGgl = false;
			string bufferdColumnTwo = null;
			string bufferdColumnTwoGNT = null;
			bool bufferdColumnTwoIsInvers = false;
			bool bufferdColumnTwoIsInversGNT = false;
			bool bufferdColumnTwoIsRc = false; // gespeichert für GNT-Logik
			bool bufferdColumnTwoIsRcA = false;
			bool bufferdColumnTwoIsRcGNT = false;
			bool bufferdColumnTwoIsRcAGNT = false;
			Action berechnetColumnTwoTemp = () =>
				{ // Setzt Werlte abhängig von `usePreviousData` und `speedLimits/speedLimitsG`

					bool fplvMaxIsNotNull = (!usePreviousData && FplvMax != null) || (usePreviousData && previousEntry != null && previousEntry.FplvMax != null);
					bool fplvMax2IsNotNull = (!usePreviousData && FplvMax != null) || (usePreviousData && previous2Entry != null && previous2Entry.FplvMax != null);
					bool fplvMax2GglIsNotNull = (!usePreviousData && gglEntry != null && gglEntry.FplvMax != null) || (usePreviousData && previousEntryGgl != null && previousEntryGgl.FplvMax != null);
					bool fplvMax2Ggl2IsNotNull = (!usePreviousData && gglEntry != null && gglEntry.FplvMax != null) || (usePreviousData && previous2EntryGgl != null && previous2EntryGgl.FplvMax != null);

					if (fplvMaxIsNotNull || fplvMax2GglIsNotNull)
					{
						// Compares against the value one step earlier. If both tracks round to the
						// same km/h as before, the cell stays empty so an unchanged limit is not
						// printed twice.
						var tmpVMaxRig = speedLimits[usePreviousData ? speedLimitIndexBefore -1 : speedLimitIndexBefore - 2];
						var tmpVMaxGgl = speedLimitsG[usePreviousData ? speedLimitIndexBefore -1 : speedLimitIndexBefore - 2];
						if (Math.Round(currentLimit2) == Math.Round(tmpVMaxRig) && Math.Round(currentLimit2G) == Math.Round(tmpVMaxGgl)) // equal refer same as previous in both directions
							bufferdColumnTwo = "";
						else
						{
							// Converts m/s to km/h. For example, 22.2222 m/s * 3.6 = 80.
							bufferdColumnTwo = (currentLimit2 * 3.6).ToString("0");
							if (usePreviousData) bufferdColumnTwoIsInvers = (fplvMaxIsNotNull && (previousEntry.FplvMax.vMaxTyp == 1 || previousEntry.FplvMax.vMaxTyp == 3)) || (fplvMax2GglIsNotNull && (previousEntryGgl.FplvMax.vMaxTyp == 1 || previousEntryGgl.FplvMax.vMaxTyp == 3));
							else bufferdColumnTwoIsInvers = (fplvMaxIsNotNull && (FplvMax.vMaxTyp == 1 || FplvMax.vMaxTyp == 3)) || (fplvMax2GglIsNotNull && (gglEntry.FplvMax.vMaxTyp == 1 || gglEntry.FplvMax.vMaxTyp == 3));
							bufferdColumnTwoIsRcA = true;
						}
					}
					else
						bufferdColumnTwo = "";

					if (fplvMax2IsNotNull || fplvMax2Ggl2IsNotNull)
					{
						var tmpVMaxGgl = speedLimitsG[usePreviousData ? speedLimitIndexBefore - 2 : speedLimitIndexBefore - 2];
						var tmpVMaxRig = speedLimits[usePreviousData ? speedLimitIndexBefore - 2 : speedLimitIndexBefore - 2];
						// The opposite-track speed is only added in angle brackets when it changed
						// and also differs from the normal-track speed. For example, 80 on the
						// normal track and 60 on the opposite track gives "80, 〈60〉".
						if (Math.Round(currentLimitG3) != Math.Round(tmpVMaxGgl) || Math.Round(currentLimit3) != Math.Round(tmpVMaxRig))
							if (Math.Round(currentLimit3) != Math.Round(currentLimitG3))
							{
								if (string.IsNullOrEmpty(bufferdColumnTwo))
									bufferdColumnTwo = "〈" + (currentLimitG3 * 3.6).ToString("0") + "〉";
								else
									bufferdColumnTwo += ", 〈" + (currentLimitG3 * 3.6).ToString("0") + "〉";

								bufferdColumnTwoIsRc = true;
							}
					} // else, no missign Icon, fvm2 was not set by purpuse for example in case of LZB-Entry
				};
			Action berechnetColumnTwoTempGNT = () =>
				{ // Setzt Werlte abhängig von `usePreviousData` und `speedLimits/speedLimitsG`
					if (settings.Use1ab2abAlways)
					{
						var tmpSpeedLimitsG = speedLimitsG;
						var tmpSpeedLimits = speedLimits;
						var tmpFplvMax = FplvMax;
						var tmpFplvMaxG = gglEntry != null ? gglEntry.FplvMax : null;
						var tmpPrevFplvMax = previousEntry != null ? previousEntry.FplvMax : null;
						var tmpPrevFplvMaxG = previousEntryGgl != null ? previousEntryGgl.FplvMax : null;
						var tmpPrev2FplvMax = previous2Entry != null ? previous2Entry.FplvMax : null;
						var tmpPrev2FplvMaxG = previous2EntryGgl != null ? previous2EntryGgl.FplvMax : null;
						var tmpcurrentLimit2 = currentLimit2;
						var tmpcurrentLimit2G = currentLimit2G;
						var tmpcurrentLimit3 = currentLimit3;
						var tmpcurrentLimitG3 = currentLimitG3;
						var tmpbufferdColumnTwoIsRc = bufferdColumnTwoIsRc;
						var tmpbufferdColumnTwoIsRcA = bufferdColumnTwoIsRcA;
						var tmpbufferdColumnTwoIsInvers = bufferdColumnTwoIsInvers;
						// Swaps every input of berechnetColumnTwoTemp to its GNT counterpart, runs
						// it once, copies the results into the GNT buffers and then restores every
						// field. Any new input that berechnetColumnTwoTemp reads must be swapped
						// and restored here as well, or the GNT column will silently use
						// normal-track data.
						speedLimitsG = speedLimitsGGNT;
						speedLimits = speedLimitsGNT;
						// This temporarily overwrites FplvMax on this entry and on the
						// neighbouring entries, which are shared objects. The restore block below
						// must always run before anything else reads FplvMax.
						if (FplvMaxGNT != null) FplvMax = FplvMaxGNT;
						if (gglEntry != null && gglEntry.FplvMaxGNT != null) gglEntry.FplvMax = gglEntry.FplvMaxGNT;
						if (previousEntry != null && previousEntry.FplvMaxGNT != null) previousEntry.FplvMax = previousEntry.FplvMaxGNT;
						if (previousEntryGgl != null && previousEntryGgl.FplvMaxGNT != null) previousEntryGgl.FplvMax = previousEntryGgl.FplvMaxGNT;
						if (previous2Entry != null && previous2Entry.FplvMaxGNT != null) previous2Entry.FplvMax = previous2Entry.FplvMaxGNT;
						if (previous2EntryGgl != null && previous2EntryGgl.FplvMaxGNT != null) previous2EntryGgl.FplvMax = previous2EntryGgl.FplvMaxGNT;
						currentLimit2 = currentLimit2GNT;
						currentLimit2G = currentLimit2GGNT;
						currentLimit3 = currentLimit3GNT;
						currentLimitG3 = currentLimitG3GNT;
						bufferdColumnTwoIsRc = false;
						bufferdColumnTwoIsRcA = false;
						berechnetColumnTwoTemp();
						bufferdColumnTwoGNT = bufferdColumnTwo;
						bufferdColumnTwoIsInversGNT = bufferdColumnTwoIsInvers;
						bufferdColumnTwoIsRcGNT = bufferdColumnTwoIsRc;
						bufferdColumnTwoIsRcAGNT = bufferdColumnTwoIsRcA;
						bufferdColumnTwoIsRc = tmpbufferdColumnTwoIsRc;
						bufferdColumnTwoIsRcA = tmpbufferdColumnTwoIsRcA;
						bufferdColumnTwoIsInvers = tmpbufferdColumnTwoIsInvers;
						speedLimitsG = tmpSpeedLimitsG;
						speedLimits = tmpSpeedLimits;
						FplvMax = tmpFplvMax;
						if (gglEntry != null) gglEntry.FplvMax = tmpFplvMaxG;
						if (previousEntry != null) previousEntry.FplvMax = tmpPrevFplvMax;
						if (previousEntryGgl != null) previousEntryGgl.FplvMax = tmpPrevFplvMaxG;
						if (previous2Entry != null) previous2Entry.FplvMax = tmpPrev2FplvMax;
						if (previous2EntryGgl != null) previous2EntryGgl.FplvMax = tmpPrev2FplvMaxG;
						currentLimit2 = tmpcurrentLimit2;
						currentLimit2G = tmpcurrentLimit2G;
						currentLimit3 = tmpcurrentLimit3;
						currentLimitG3 = tmpcurrentLimitG3;
					}
					else
						bufferdColumnTwoGNT = null;
					// Runs again with the restored inputs, so bufferdColumnTwo and its flags hold
					// the normal-track result after the GNT pass. The normal-track call must
					// therefore come last.
					berechnetColumnTwoTemp();
				};
			// With RelocateMultiliners the speed column is computed before the kilometre text.
			// Otherwise it is computed after the kilometre-jump handling, at the two calls further
			// down.
			if (usePreviousData) berechnetColumnTwoTempGNT();

			var cols = new List<string>();

			bool isGglNextGglCopy = FplRglGgl == 3;
			bool is2GCopy = FplRglGgl == 2 && gglEntry == null;
			bool isGNotNull = FplvMax != null && (Fplkm != null || settings.UseDebugGgl)
								&& (Math.Round(currentLimit2) != Math.Round(speedLimits[usePreviousData ? speedLimitIndexBefore + 1 : speedLimitIndexBefore]) || Math.Round(currentLimit2G) != Math.Round(speedLimitsG[usePreviousData ? speedLimitIndexBefore + 1 : speedLimitIndexBefore]));
			bool is2GNotNull = gglEntry != null && gglEntry.FplvMax != null && (gglEntry.Fplkm != null || settings.UseDebugGgl)
								&& Math.Round(currentLimit2G) != Math.Round(speedLimitsG[usePreviousData ? speedLimitIndexBefore + 1 : speedLimitIndexBefore]);
			bool isGNotNullGNT = FplvMaxGNT != null && (Fplkm != null || settings.UseDebugGgl)
								&& (Math.Round(currentLimit2GNT) != Math.Round(speedLimitsGNT[usePreviousData ? speedLimitIndexBefore + 1 : speedLimitIndexBefore]) || Math.Round(currentLimit2GGNT) != Math.Round(speedLimitsGGNT[usePreviousData ? speedLimitIndexBefore + 1 : speedLimitIndexBefore]));
			bool is2GNotNullGNT = gglEntry != null && gglEntry.FplvMaxGNT != null && (gglEntry.Fplkm != null || settings.UseDebugGgl)
								&& Math.Round(currentLimit2GGNT) != Math.Round(speedLimitsGGNT[usePreviousData ? speedLimitIndexBefore + 1 : speedLimitIndexBefore]);
			isGNotNullGNT = isGNotNullGNT || isGNotNull;
			is2GNotNullGNT = is2GNotNullGNT || is2GNotNull;
			bool isGglNotTheSame = (isGNotNull || is2GNotNull) && ((FplvMax != null && (FplvMax.vMaxTyp == 1 || FplvMax.vMaxTyp == 3)) || (gglEntry != null && gglEntry.FplvMax != null && (gglEntry.FplvMax.vMaxTyp == 1 || gglEntry.FplvMax.vMaxTyp == 3)));
			bool hasCollission = (isGNotNullGNT || is2GNotNullGNT) && ((FplvMaxGNT != null && (FplvMaxGNT.vMaxTyp == 1 || FplvMaxGNT.vMaxTyp == 3)) || (gglEntry != null && gglEntry.FplvMaxGNT != null && (gglEntry.FplvMaxGNT.vMaxTyp == 1 || gglEntry.FplvMaxGNT.vMaxTyp == 3)));
			hasCollission = hasCollission || isGglNotTheSame;

			bool hasSaegezahn = false;
			if (settings.ShowSaegezahnEnde && saegeOrNull != null)
			{
				// Reads saegeOrNull at index - 1, so the index must be at least 1. The next value
				// falls back to the current one at the end of the array, so no wrap-down is
				// detected past the last entry.
				int nowSaege = saegeOrNull[speedLimitIndexBefore];
				int last = saegeOrNull[speedLimitIndexBefore - 1];
				int next = speedLimitIndexBefore + 1 < saegeOrNull.Length ? saegeOrNull[speedLimitIndexBefore + 1] : nowSaege;
				// A sawtooth end is flagged when the wrap count rises from the previous entry or
				// falls toward the next one.
				hasSaegezahn = (hasSaegezahn || last < nowSaege) || next < nowSaege;
			}

			ThirdColData speedRig = ToThirdColData(settings, false);
			ThirdColData speedGgl = new ThirdColData();
			if (gglEntry != null)
				speedGgl = gglEntry.ToThirdColData(settings, true);

			bool usedGlSigPrevious = false;
			bool kmSprungGgl = false;
			if (settings.UseGglMultiline)
			{
				if (gglEntry != null)
					if ((gglEntry.FplSignaltyp != null && gglEntry.FplSignaltyp.FplSignaltypNr == 10 || gglEntry.FplSignaltyp != null && gglEntry.FplSignaltyp.FplSignaltypNr == 12) // collission
					 && (FplSignaltyp != null && FplSignaltyp.FplSignaltypNr == 10 || FplSignaltyp != null && FplSignaltyp.FplSignaltypNr == 12)) // collission
						speedGgl = new ThirdColData(); // remove as original timetable
				if (previousEntryGgl != null && previousEntry != null)
					if ((previousEntryGgl.FplSignaltyp != null && previousEntryGgl.FplSignaltyp.FplSignaltypNr == 10 || previousEntryGgl.FplSignaltyp != null && previousEntryGgl.FplSignaltyp.FplSignaltypNr == 12) // collission
						&& (previousEntry.FplSignaltyp != null && previousEntry.FplSignaltyp.FplSignaltypNr == 10 || previousEntry.FplSignaltyp != null && previousEntry.FplSignaltyp.FplSignaltypNr == 12)) // collission
					{
						// The previous opposite-track entry's text is merged into this line, and
						// the caller is told through kmsprungOrGglSigCollision that a cell now
						// holds merged content.
						kmSprungGgl = speedRig.HasContent || speedGgl.HasContent;
						usedGlSigPrevious = true;
						speedGgl.Add(previousEntryGgl.ToThirdColData(settings, true));
					}
			}
			string fplname = ToThirdColString(settings, gglEntry != null || usedGlSigPrevious, speedRig, speedGgl);
			// For an entry that is itself on the opposite track (FplRglGgl 3), the roles are
			// swapped so that its own text is shown in angle brackets.
			if (isGglNextGglCopy)
				fplname = ToThirdColString(settings, true, speedGgl, speedRig);

			bool showKmAndFV = Fplkm != null && (!string.IsNullOrEmpty(fplname) || hasSaegezahn || Fplkm.HasKmSprung || (FplTunnel != null && (!isGglNextGglCopy || settings.UseDebugGgl) && settings.ShowTunnel));
			bool showKmAndFV2G = gglEntry != null && (!string.IsNullOrEmpty(fplname) || hasSaegezahn || (gglEntry.Fplkm != null && gglEntry.Fplkm.HasKmSprung) || (FplTunnel != null && (!isGglNextGglCopy || settings.UseDebugGgl) && settings.ShowTunnel));

			string speedRSWMain;
			// The first matching source wins. Kilometres from this entry take priority over those
			// from the opposite-track entry, and the value is formatted with one decimal, for
			// example 12.345 becomes "12.3".
			if (isGNotNull && Fplkm != null) speedRSWMain = Fplkm.km.ToString("0.0");
			else if (settings.ShowVsig1 && Fplkm != null && FplIcon != null && ContainsIcon(7)) speedRSWMain = Fplkm.km.ToString("0.0");
			else if (!settings.Use3b && Fplkm != null && showKmAndFV) speedRSWMain = Fplkm.km.ToString("0.0");
			else if (is2GNotNull && gglEntry.Fplkm != null) speedRSWMain = gglEntry.Fplkm.km.ToString("0.0");
			else if (settings.ShowVsig1 && gglEntry != null && gglEntry.Fplkm != null && gglEntry.FplIcon != null && gglEntry.ContainsIcon(7)) speedRSWMain = gglEntry.Fplkm.km.ToString("0.0");
			else if (!settings.Use3b && gglEntry != null && gglEntry.Fplkm != null && showKmAndFV2G) speedRSWMain = gglEntry.Fplkm.km.ToString("0.0");
			else speedRSWMain = ""; // not part of original timetable, avoided

			string speedRSWMainGNT;
			if (isGNotNullGNT && Fplkm != null) speedRSWMainGNT = Fplkm.km.ToString("0.0");
			else if (settings.ShowVsig1 && Fplkm != null && FplIcon != null && ContainsIcon(7)) speedRSWMainGNT = Fplkm.km.ToString("0.0");
			else if (!settings.Use3b && Fplkm != null && showKmAndFV) speedRSWMainGNT = Fplkm.km.ToString("0.0");
			else if (is2GNotNullGNT && gglEntry.Fplkm != null) speedRSWMainGNT = gglEntry.Fplkm.km.ToString("0.0");
			else if (settings.ShowVsig1 && gglEntry != null && gglEntry.Fplkm != null && gglEntry.FplIcon != null && gglEntry.ContainsIcon(7)) speedRSWMainGNT = gglEntry.Fplkm.km.ToString("0.0");
			else if (!settings.Use3b && gglEntry != null && gglEntry.Fplkm != null && showKmAndFV2G) speedRSWMainGNT = gglEntry.Fplkm.km.ToString("0.0");
			else speedRSWMainGNT = ""; // not part of original timetable, avoided

			string footnoteUses = null;
			Func<string, string> FootnoteMod = (fussnoteStr) =>
			{
				int mod = 0;
				if (fussnoten != null)
				{
					// A footnote text is added only once. Repeated texts reuse their first number,
					// which is the 1-based position in the list.
					if (!fussnoten.Contains(fussnoteStr))
						fussnoten.Add(fussnoteStr);
					mod = fussnoten.IndexOf(fussnoteStr) + 1;
				}
				// Renders the footnote number as superscript digits, for example 12 becomes "¹²)".
				// Without a list, mod stays 0 and every footnote reads "⁰)".
				String modStr = mod.ToString().Replace("0", "⁰").Replace("1", "¹").Replace("2", "²").Replace("3", "³").Replace("4", "⁴").Replace("5", "⁵").Replace("6", "⁶").Replace("7", "⁷").Replace("8", "⁸").Replace("9", "⁹");
				modStr += ")";
				if (settings.ShowStyleInformation)
				{
					if (string.IsNullOrEmpty(footnoteUses))
						footnoteUses = "footnote-uses-" + mod;
					else
						footnoteUses = "footnote-uses-" + mod + "," + footnoteUses;
				}
				// A narrow no-break space keeps the footnote mark attached to the number before
				// it.
				return "\u202F" + modStr;
			};
			if (!string.IsNullOrEmpty(speedRSWMain) && isGglNextGglCopy && Fplkm != null && Fplkm.HasKmSprung) speedRSWMain += FootnoteMod("Kilometersprung nur im Gegengleis");
			if (!string.IsNullOrEmpty(speedRSWMain) && is2GCopy && Fplkm != null && Fplkm.HasKmSprung) speedRSWMain += FootnoteMod("Kilometersprung nur im Regelgleis");
			if (!string.IsNullOrEmpty(speedRSWMainGNT) && isGglNextGglCopy && Fplkm != null && Fplkm.HasKmSprung) speedRSWMainGNT += FootnoteMod("Kilometersprung nur im Gegengleis");
			if (!string.IsNullOrEmpty(speedRSWMainGNT) && is2GCopy && Fplkm != null && Fplkm.HasKmSprung) speedRSWMainGNT += FootnoteMod("Kilometersprung nur im Regelgleis");
			if (settings.Use3b) {}
			else if (usePreviousData && previousEntry != null && previousEntry.Fplkm != null && previousEntry.Fplkm.HasKmSprung)
			{
				// A jump noted on the previous entry is shown here as that entry's new kilometre
				// (FplkmNeu) in front of any existing text. mitGgl records that the cell now holds
				// two values.
				bool gglKmFix = previousEntry.FplRglGgl == 3;
				bool is2GKmFix = previousEntry.FplRglGgl == 2 && previousEntryGgl == null;
				if (!string.IsNullOrEmpty(speedRSWMain) && gglKmFix)
					speedRSWMain = previousEntry.Fplkm.FplkmNeu.ToString("0.0") + FootnoteMod("Kilometersprung nur im Gegengleis");
				else if (!string.IsNullOrEmpty(speedRSWMain) && is2GKmFix)
					speedRSWMain = previousEntry.Fplkm.FplkmNeu.ToString("0.0") + FootnoteMod("Kilometersprung nur im Regelgleis");
				else if (string.IsNullOrEmpty(speedRSWMain))
					speedRSWMain = previousEntry.Fplkm.FplkmNeu.ToString("0.0");
				else
				{
					if (gglKmFix)
						speedRSWMain = previousEntry.Fplkm.FplkmNeu.ToString("0.0") + FootnoteMod("Kilometersprung nur im Gegengleis") + ", " + speedRSWMain;
					else if (is2GKmFix)
						speedRSWMain = previousEntry.Fplkm.FplkmNeu.ToString("0.0") + FootnoteMod("Kilometersprung nur im Regelgleis") + ", " + speedRSWMain;
					else
						speedRSWMain = previousEntry.Fplkm.FplkmNeu.ToString("0.0") + ", " + speedRSWMain;
					mitGgl = true;
				}
				if (!string.IsNullOrEmpty(speedRSWMainGNT) && gglKmFix)
					speedRSWMainGNT = previousEntry.Fplkm.FplkmNeu.ToString("0.0") + FootnoteMod("Kilometersprung nur im Gegengleis");
				else if (!string.IsNullOrEmpty(speedRSWMainGNT) && is2GKmFix)
					speedRSWMainGNT = previousEntry.Fplkm.FplkmNeu.ToString("0.0") + FootnoteMod("Kilometersprung nur im Regelgleis");
				else if (string.IsNullOrEmpty(speedRSWMainGNT))
					speedRSWMainGNT = previousEntry.Fplkm.FplkmNeu.ToString("0.0");
				else
				{
					if (gglKmFix)
						speedRSWMainGNT = previousEntry.Fplkm.FplkmNeu.ToString("0.0") + FootnoteMod("Kilometersprung nur im Gegengleis") + ", " + speedRSWMainGNT;
					else if (is2GKmFix)
						speedRSWMainGNT = previousEntry.Fplkm.FplkmNeu.ToString("0.0") + FootnoteMod("Kilometersprung nur im Regelgleis") + ", " + speedRSWMainGNT;
					else
						speedRSWMainGNT = previousEntry.Fplkm.FplkmNeu.ToString("0.0") + ", " + speedRSWMainGNT;
					mitGgl = true;
				}
			}

			if (!usePreviousData) berechnetColumnTwoTempGNT();
			if (settings.Use2ForSpeed) cols.Add(speedRSWMain);
			cols.Add(bufferdColumnTwo);
			if (!settings.Use2ForSpeed) cols.Add(speedRSWMain);
			if (settings.Use1ab2abAlways)
			{
				if (!usePreviousData) berechnetColumnTwoTempGNT();
				if (settings.Use2ForSpeed) cols.Add(speedRSWMainGNT);
				cols.Add(bufferdColumnTwoGNT);
				if (!settings.Use2ForSpeed) cols.Add(speedRSWMainGNT);
			}

			if (rechtsEntry != null)
				cols.Add(rechtsEntry.ToThirdColRechtsString(settings, false, fplname));
			else
				cols.Add(ToThirdColRechtsString(settings, false, fplname));

			// When Use3b is set, kilometres get their own column after the location text instead
			// of sharing the speed column.
			if (!settings.Use3b) {}
			else if (Fplkm != null && Fplkm.HasKmSprung && isGglNextGglCopy)
				cols.Add(Fplkm.km.ToString("0.0") + FootnoteMod("Kilometersprung nur im Gegengleis"));
			else if (Fplkm != null && Fplkm.HasKmSprung && is2GCopy)
				cols.Add(Fplkm.km.ToString("0.0") + FootnoteMod("Kilometersprung nur im Regelgleis"));
			else if (Fplkm != null && showKmAndFV)
				cols.Add(Fplkm.km.ToString("0.0"));
			else
				cols.Add(""); // not part of original timetable, avoided
			if (!settings.Use3b) {}
			else if (usePreviousData && previousEntry != null && previousEntry.Fplkm != null && previousEntry.Fplkm.HasKmSprung)
			{
				bool gglKmFix = previousEntry.FplRglGgl == 3;
				bool is2GKmFix = previousEntry.FplRglGgl == 2 && previousEntryGgl == null;
				// Same previous-entry kilometre-jump handling as above, applied to the separate
				// kilometre column.
				if (string.IsNullOrEmpty(cols.Last()) && gglKmFix)
					cols[cols.Count - 1] = previousEntry.Fplkm.FplkmNeu.ToString("0.0") + FootnoteMod("Kilometersprung nur im Gegengleis");
				else if (string.IsNullOrEmpty(cols.Last()) && is2GKmFix)
					cols[cols.Count - 1] = previousEntry.Fplkm.FplkmNeu.ToString("0.0") + FootnoteMod("Kilometersprung nur im Regelgleis");
				else if (string.IsNullOrEmpty(cols.Last()))
					cols[cols.Count - 1] = previousEntry.Fplkm.FplkmNeu.ToString("0.0");
				else
				{
					if (gglKmFix)
						cols[cols.Count - 1] = previousEntry.Fplkm.FplkmNeu.ToString("0.0") + FootnoteMod("Kilometersprung nur im Gegengleis") + ", " + cols.Last();
					else if (is2GKmFix)
						cols[cols.Count - 1] = previousEntry.Fplkm.FplkmNeu.ToString("0.0") + FootnoteMod("Kilometersprung nur im Regelgleis") + ", " + cols.Last();
					else
						cols[cols.Count - 1] = previousEntry.Fplkm.FplkmNeu.ToString("0.0") + ", " + cols.Last();
					mitGgl = true;
				}
			}

			// Every data cell, including the last one, ends in a tab, so the time part and the
			// style string can be appended directly.
			line += string.Join("\t", cols.ToArray()) + "\t";
			if (settings.ShowStyleInformation)
			{
				var stCols = new List<List<string>>();
				var use1ab2abAlways = settings.Use1ab2abAlways ? 2 : 0;
				stCols.Add(new List<string>());
				stCols.Add(new List<string>());
				if (settings.Use1ab2abAlways)
				{
					stCols.Add(new List<string>());
					stCols.Add(new List<string>());
				}
				stCols.Add(new List<string>());
				if (settings.Use3b) stCols.Add(new List<string>());
				if (isGNotNull)
				{
					string striche;
					if (FplvMax.vMaxTyp == 2 || FplvMax.vMaxTyp == 3) striche = " _ _";
					else striche = " __";
					if (settings.ShowSpeedHeighleit) striche = striche.Replace("_", "-");
					stCols[settings.Use2ForSpeed ? 1 : 0].Add(striche);
					if (settings.ShowSpeedHeighleit) stCols[settings.Use2ForSpeed ? 0 : 1].Add("b");
				}
				else if (is2GNotNull)
				{
					string striche;
					if (gglEntry.FplvMax.vMaxTyp == 2 || gglEntry.FplvMax.vMaxTyp == 3) striche = " _ _";
					else striche = " __";
					if (settings.ShowSpeedHeighleit) striche = striche.Replace("_", "-");
					stCols[settings.Use2ForSpeed ? 1 : 0].Add(striche);
					if (settings.ShowSpeedHeighleit) stCols[settings.Use2ForSpeed ? 0 : 1].Add("b");
				}
				if (bufferdColumnTwoIsRcA)
				{
					stCols[settings.Use2ForSpeed ? 1 : 0].Add("rcA");
					if (settings.ShowSpeedHeighleit) stCols[settings.Use2ForSpeed ? 1 : 0].Add("b");
				}
				if (bufferdColumnTwoIsRc) stCols[settings.Use2ForSpeed ? 1 : 0].Add("rc");
				if (bufferdColumnTwoIsInvers) stCols[settings.Use2ForSpeed ? 1 : 0].Add("invers");
				if (isGglNotTheSame) stCols[settings.Use2ForSpeed ? 0 : 1].Add("invers");
				if (settings.Use1ab2abAlways)
				{
					if (isGNotNullGNT)
					{
						string striche;
						if (FplvMaxGNT == null ? FplvMax.vMaxTyp == 2 || FplvMax.vMaxTyp == 3 : FplvMaxGNT.vMaxTyp == 2 || FplvMaxGNT.vMaxTyp == 3) striche = " _ _";
						else striche = " __";
						if (settings.ShowSpeedHeighleit) striche = striche.Replace("_", "-");
						stCols[settings.Use2ForSpeed ? 3 : 2].Add(striche);
						if (settings.ShowSpeedHeighleit) stCols[settings.Use2ForSpeed ? 2 : 3].Add("b");
					}
					else if (is2GNotNullGNT)
					{
						string striche;
						if (gglEntry.FplvMaxGNT == null ? gglEntry.FplvMax.vMaxTyp == 2 || gglEntry.FplvMax.vMaxTyp == 3 : gglEntry.FplvMaxGNT.vMaxTyp == 2 || gglEntry.FplvMaxGNT.vMaxTyp == 3) striche = " _ _";
						else striche = " __";
						if (settings.ShowSpeedHeighleit) striche = striche.Replace("_", "-");
						stCols[settings.Use2ForSpeed ? 3 : 2].Add(striche);
						if (settings.ShowSpeedHeighleit) stCols[settings.Use2ForSpeed ? 2 : 3].Add("b");
					}
				}
				if (settings.Use1ab2abAlways)
				{
					if (bufferdColumnTwoIsRcAGNT)
					{
						stCols[settings.Use2ForSpeed ? 3 : 2].Add("rcA");
						if (settings.ShowSpeedHeighleit) stCols[settings.Use2ForSpeed ? 3 : 2].Add("b");
					}
				}
				if (settings.Use1ab2abAlways)
				{
					if (bufferdColumnTwoIsRcGNT) stCols[settings.Use2ForSpeed ? 3 : 2].Add("rc");
				}
				if (settings.Use1ab2abAlways)
				{
					if (bufferdColumnTwoIsInversGNT) stCols[settings.Use2ForSpeed ? 3 : 2].Add("invers");
				}
				if (settings.Use1ab2abAlways)
				{
					if (hasCollission) stCols[settings.Use2ForSpeed ? 2 : 3].Add("invers");
				}
				if (Fplkm != null && Fplkm.HasKmSprung) //Kilometersprung
				{
					if (settings.Use3b) stCols[3 + use1ab2abAlways].Add("_");
					else
					{
						stCols[settings.Use2ForSpeed ? 0 : 1].Add("_");
						if (settings.Use1ab2abAlways) stCols[settings.Use2ForSpeed ? 2 : 3].Add("_");
					}
				}
				stCols[0].Add("r");
				stCols[1].Add("r");
				if (settings.Use1ab2abAlways)
				{
					stCols[2].Add("i");
					stCols[3].Add("i");
					stCols[2].Add("r");
					stCols[3].Add("r");
				}
				// Index 2 + use1ab2abAlways is the location column. This compares the whole cell
				// with the raw styled GNT markers.
				if (cols[2 + use1ab2abAlways] == "@[@[GNT-Anfang]@]@" || cols[2 + use1ab2abAlways] == "@[@[GNT-Ende]@]@") stCols[2 + use1ab2abAlways].Add("i");
				if (settings.ShowBfHeighleit && !(FplRglGgl != null && FplRglGgl != 0) && FplName != null && Fplkm != null && FplSignaltyp == null && FplIcon == null) stCols[2 + use1ab2abAlways].Add("b");
				if (settings.Use3b) stCols[3 + use1ab2abAlways].Add("r");
				if (settings.UseDotStyleFor3) stCols[2 + use1ab2abAlways].Add("dot-padding-right");
				if (FplIcon != null && ContainsIcon(1)) stCols[2 + use1ab2abAlways].Add("rcA");
				if (settings.ShowSaegezaehne && FplSaegelinien != null && FplSaegelinien.FplAnzahl != 0) stCols[2 + use1ab2abAlways].Add("saege=" + FplSaegelinien.FplAnzahl);
				if (settings.ShowTunnel && FplTunnel != null && FplTunnel.FplTunnelAnfang != 0 && (!isGglNextGglCopy || settings.UseDebugGgl)) stCols[2 + use1ab2abAlways].Add("t[");
				if (settings.ShowTunnel && FplTunnel != null && FplTunnel.FplTunnelAnfang == 0 && (!isGglNextGglCopy || settings.UseDebugGgl)) stCols[2 + use1ab2abAlways].Add("]t");

				if (settings.Show123Highleiting)
					foreach (var st in stCols)
						st.Add("colored");

				var strStCols = new List<string>();
				foreach (var st in stCols)
					if (st.Count == 0)
						strStCols.Add(" ");
					else
						strStCols.Add(string.Join(",", st.ToArray()));
				// Separators are inserted from the back toward the front, so the earlier indices
				// still refer to the unshifted positions. Changing this order misplaces the
				// separators.
				strStCols.Insert(strStCols.Count, settings.Use3b || settings.Show123Highleiting ? "!" : "|");
				if (settings.Use3b) strStCols.Insert(3 + use1ab2abAlways, "|");
				strStCols.Insert(2 + use1ab2abAlways, settings.Use3b ? "!" : "|");
				if (settings.Use1ab2abAlways)
				{
					strStCols.Insert(1 + use1ab2abAlways, "|");
					strStCols.Insert(use1ab2abAlways, "|");
				}
				strStCols.Insert(1, "|");
				strStCols.Insert(0 , settings.Show123Highleiting ? "!" : "|");

				string styleLine = string.Join("", strStCols.ToArray());
				// Joins to the style of the previous part. A trailing '.' or '|' on the existing
				// style is replaced; otherwise the new line's first character is dropped, so
				// adjacent parts share one separator.
				if (style.Length == 0)
					style = styleLine;
				else if (style[style.Length - 1] == '.')
					style = style.Remove(style.Length - 1) + styleLine;
				else if (styleLine[0] == '.')
					style = style + styleLine.Remove(0, 1);
				else if (style[style.Length - 1] == '|')
					style = style.Remove(style.Length - 1) + styleLine;
				else
					style = style + styleLine.Remove(0, 1);
			}
			if (settings.ShowStyleInformation)
			{
				if (FplLaufweg != 0)
				{
					// Uses the invariant culture so the decimal point is always '.', which is then
					// turned into '-'. For example, 12.5 gives "laufweg-12-5".
					string startouts = "laufweg-" + FplLaufweg.ToString(System.Globalization.NumberFormatInfo.InvariantInfo).Replace(".", "-");
					if (string.IsNullOrEmpty(style)) style = startouts;
					else if (style.StartsWith("|") || style.StartsWith("!") || style.StartsWith(".")) style = startouts + style;
					else style = startouts + "," + style;
				}
				if (!string.IsNullOrEmpty(footnoteUses))
				{
					if (string.IsNullOrEmpty(style)) style = footnoteUses;
					else if (style.StartsWith("|") || style.StartsWith("!") || style.StartsWith(".")) style = footnoteUses + style;
					else style = footnoteUses + "," + style;
				}
			}

			kmsprungOrGglSigCollision = kmSprungGgl || mitGgl;
		}

		/// <summary>
		/// Output entry in the format of a line inside the given Txt-Format for a <c>Buchfahrplan</c>.
		///
		/// To apply styling, the length of the progress between stops combined with used text and displayed time fractions have to be relatively small.
		/// </summary>
		/// <param name="line">String for all 5 parts of a style-line excluding the trailing <c>\t</c> that adds the following 6th part.</param>
		/// <param name="style">Specialized string showing style information:
		/// <list>
		/// <item>0. Spütenummer links (vor dem Pfeil)</item>
		/// <item>1. Geschwindigkeitsanzeige im normalen Gleis</item>
		/// <item>2. Geschwindigkeitsanzeige im Gegengleis</item>
		/// <item>3. Kilometrieranzeige, <c>null</c> unless permormanceSettingsUse</item>
		/// <item>4. Lokfahrplananzeige: Laufzeit in Sekunden, nicht Text</item>
		/// <item>5. Lokfahrplananzeige: Bremsindikator (leer), Fahrtstufe (leer), Fahrtzeit (leer), Parallelzeit (Leertext), Richtungswechselkommentar (′)</item>
		/// <item>6. Ankunft</item>
		/// <item>7. Abfahrt</item>
		/// <item>8. Spütenummer rechts (nach der Pfeil)</item>
		/// </list>
		/// </param>
		/// <param name="settings">Settings controling the display of the given Txt content.</param>
		/// <param name="previousEntry">Element before this element located in GgGl, <c>null</c> if not available. Used to read data of <c>Ank</c> for <c>current5Hour</c> and <c>Abf</c> for <c>current5Hour</c>.</param>
		/// <param name="gglEntry">Element located in GgGl, <c>null</c> if not available.</param>
		/// <param name="current4Hour">Current hours-value written. Should be <c></c> on first run. After completion it will hold the new <c>Ank.Hours</c> state. If this value does not change between entries the hours will be skipped. <c>return</c> is the hour used to render the result. Intended for underlying <c>TimePartToString4</c> and <c>TimePartToString5</c>.</param>
		/// <param name="current5Hour">Current hours-value written. Should be <c></c> on first run. After completion it will hold the new <c>Abf.Hours</c> state. If this value does not change between entries the hours will be skipped. <c>return</c> is the hour used to render the result. Intended for underlying <c>TimePartToString4</c> and <c>TimePartToString5</c>.</param>
		public void TimePartToString(ref string line, ref string style, Buchfahrplan.LineStringConversionSettings settings, FplZeile previousEntry, FplZeile gglEntry, ref int current4Hour, ref int current5Hour, List<string> fussnoten)
		{
			bool isGglNextGglCopy = FplRglGgl == 3;
			bool is2GCopy = FplRglGgl == 2;

			List<string> cols = new List<string>();
			string format = (settings.ShowHours) ? "HH:mm" : ":mm";
			if (settings.ShowSeconds && settings.ShowTimeFraction)
				format += ":";
			else if (settings.ShowSeconds)
				format += ":ss";
			// A leading hour is added only on the first time of each new hour, and only when hours
			// are otherwise hidden.
			string formatFirst = !settings.ShowHours && settings.ShowFirstHours ? "HH" : "";
			if (settings.ShowTimeFraction)
				format = format.Replace(":", ".");
			//Stopzeit
			string stopTimeFootnote;
			if (FplRichtungswechsel)
				if (settings.ResolveRichtungswechsel)
					if (fussnoten == null)
						stopTimeFootnote = "1)";
					else
					{
						var kopfms = trB("Kopf machen");
						if (!fussnoten.Contains(kopfms))
							fussnoten.Add(kopfms);
						int fno = fussnoten.IndexOf(kopfms) + 1;
						stopTimeFootnote = fno.ToString().Replace("0", "⁰").Replace("1", "¹").Replace("2", "²").Replace("3", "³").Replace("4", "⁴").Replace("5", "⁵").Replace("6", "⁶").Replace("7", "⁷").Replace("8", "⁸").Replace("9", "⁹");
						stopTimeFootnote = "\u202F" + stopTimeFootnote + ")";
						if (settings.ShowStyleInformation)
						{
							if (string.IsNullOrEmpty(style))
								style = "footnote-uses-" + fno;
							else if (style.StartsWith("|") || style.StartsWith("!") || style.StartsWith("."))
								style = "footnote-uses-" + fno + style;
							else
								style = "footnote-uses-" + fno + "," + style;
						}
					}
				else
					stopTimeFootnote ="";
			else
				stopTimeFootnote =  "";

			string point6;
			if (FplAnk == null)
				point6 = "";
			else if (FplAnk.FplEintrag == FplZeile.EntryAnk.EnumFplEintrag.Bedarfshalt)
				point6 = "x"; // Optional Stop - Semantisch richtig, da man bei "Haltwunsch" das Zeichen "x" sieht, aber immer anhalten muss
			else if (FplAnk.FplEintrag == FplZeile.EntryAnk.EnumFplEintrag.Betriebshalt)
				point6 = "+"; // Hard Stop
			else if (FplAnk.FplEintrag == FplZeile.EntryAnk.EnumFplEintrag.Hilfseintrag)
				point6 = ""; // Give Info, no stop required
			else
				point6 = "";
			string ankFormat = format;
			if (FplAnk != null && FplAnk.FplEintrag == FplZeile.EntryAnk.EnumFplEintrag.Hilfseintrag)
			{ // No formating required
			}
			else if (FplAnk != null && FplAnk.Ank.Hour != current4Hour)
			{
				ankFormat = formatFirst + format;
				current4Hour = FplAnk.Ank.Hour;
			}

			string prefix = settings.Use6 ? "" : point6;
			if (FplAnk != null && FplAnk.FplEintrag == FplZeile.EntryAnk.EnumFplEintrag.Hilfseintrag) cols.Add("");
			else if (isGglNextGglCopy && !settings.UseDebugGgl) cols.Add("");
			else if (FplAnk != null && !settings.ShowSeconds) cols.Add(prefix + FplAnk.Ank.ToString(ankFormat) + (!settings.Use6 ? stopTimeFootnote : ""));
			else if (FplAnk != null && settings.ShowTimeFraction) cols.Add(prefix + FplAnk.Ank.ToString(ankFormat) + (FplAnk.Ank.Second / 6).ToString("0") + (!settings.Use6 ? stopTimeFootnote : ""));
			else if (FplAnk != null) cols.Add(prefix + FplAnk.Ank.ToString(ankFormat).Remove(ankFormat.Length - 1) + (!settings.Use6 ? stopTimeFootnote : ""));
			else cols.Add(""); // "Standard" for start and end

			if (!settings.Use6) {}
			else cols.Add(point6 + stopTimeFootnote);

			string abfFormat = format;
			if (FplAnk != null && FplAnk.FplEintrag == FplZeile.EntryAnk.EnumFplEintrag.Hilfseintrag)
			{ // No formating required
			}
			else if (FplAbf != null && FplAbf.Abf.Hour != current5Hour)
			{
				abfFormat = formatFirst + format;
				current5Hour = FplAbf.Abf.Hour;
			}
			if (FplAnk != null && FplAnk.FplEintrag == FplZeile.EntryAnk.EnumFplEintrag.Hilfseintrag) cols.Add("");
			else if (isGglNextGglCopy && !settings.UseDebugGgl) cols.Add("");
			else if (FplAbf != null && !settings.ShowSeconds) cols.Add(FplAbf.Abf.ToString(abfFormat));
			else if (FplAbf != null && settings.ShowTimeFraction) cols.Add(FplAbf.Abf.ToString(abfFormat) + (FplAbf.Abf.Second / 6).ToString("0"));
			else if (FplAbf != null) cols.Add(FplAbf.Abf.ToString(abfFormat).Remove(abfFormat.Length - 1));
			else cols.Add(""); // "Standard" for end

			line += string.Join("\t", cols.ToArray()) + "\t";
			if (settings.ShowStyleInformation)
			{
				string styleAbfAnk = settings.ShowStopTimeHeighleit ? ",b" : "";
				string styleLine;
				if (settings.Use6)
					styleLine = "|r" + styleAbfAnk + "|c|r|";
				else
					styleLine = "|r" + styleAbfAnk + "|r|";
				if (style.Length == 0)
					style = styleLine;
				else if (style[style.Length - 1] == '.')
					style = style.Remove(style.Length - 1) + styleLine;
				else
					style = style + styleLine.Remove(0, 1);
			}
		}

		/// <summary>
		/// Output entry in the format of a line inside the given Txt-Format for a <c>Buchfahrplan</c>.
		/// The style information is meant to be used paired in a 2D-System and are to be interpreted as followed:
		/// * Empty Entry (0 Characters): Indentation
		/// * Dot (1 Character): End Backgound, Start Overline, End Overline
		/// * Exclamation Mark (1 Character): End Overline, Start OneColored, End Both Lines and OneColored
		/// * Vertical Bar (1 Character): Fill Entry
		/// * Comma (1 Character) of two values: Apply both styles on 2nd layer
		/// </summary>
		/// <param name="settings">Settings controling the display of the given Txt content.</param>
		/// <param name="previousEntry">Element before this element located in GgGl, <c>null</c> if not available. Used to read data of <c>Ank</c> for <c>current5Hour</c> and <c>Abf</c> for <c>current5Hour</c>.</param>
		/// <param name="gglEntry">Element located in GgGl, <c>null</c> if not available.</param>
		/// <param name="saegeOrNull">List of line-wrap per entry, <c>null</c> if Settings disables Saegezähne at end or scrip not supports Saegezähne.</param>
		/// <param name="speedLimits">List for the following speed values: <c>[4]</c> u/v Glis im R-Modus in <c>[m/s]</c>; <c>[3]</c> u/v Glis im D-Modus in <c>[m/s]</c>; <c>[2]</c> u/v Glis im G-Modus in <c>[m/s]</c>; <c>[1]</c> u/v Glis im GG-Modus in <c>[m/s]</c>;</param>
		/// <param name="speedLimitsG">List for the following speed values: <c>[4]</c> u/v Gegengleis im R-Modus in <c>[m/s]</c>; <c>[3]</c> u/v Gegengleis im D-Modus in <c>[m/s]</c>; <c>[2]</c> u/v Gegengleis im G-Modus in <c>[m/s]</c>; <c>[1]</c> u/v Gegengleis im GG-Modus in <c>[m/s]</c>;</param>
		/// <param name="speedLimitsGNT">List for the following speed values: <c>[4]</c> u/v Glis nur auf der GNT-Ansicht im R-Modus in <c>[m/s]</c>; <c>[3]</c> u/v Glis nur auf der GNT-Ansicht im D-Modus in <c>[m/s]</c>; <c>[2]</c> u/v Glis nur auf der GNT-Ansicht im G-Modus in <c>[m/s]</c>; <c>[1]</c> u/v Glis nur auf der GNT-Ansicht im GG-Modus in <c>[m/s]</c>;</param>
		/// <param name="speedLimitsGGNT">List for the following speed values: <c>[4]</c> u/v Gegenglis nur auf der GNT-Ansicht im R-Modus in <c>[m/s]</c>; <c>[3]</c> u/v Gegenglis nur auf der GNT-Ansicht im D-Modus in <c>[m/s]</c>; <c>[2]</c> u/v Gegenglis nur auf der GNT-Ansicht im G-Modus in <c>[m/s]</c>; <c>[1]</c> u/v Gegenglis nur auf der GNT-Ansicht im GG-Modus in <c>[m/s]</c>;</param>
		/// <param name="speedLimitIndexBefore">On what speed value index from the lists the value of the last station lies (only seems to be used)</param>
		/// <param name="current4Hour">Current hours-value written. Should be <c></c> on first run. After completion it will hold the new <c>Ank.Hours</c> state. If this value does not change between entries the hours will be skipped. <c>return</c> is the hour used to render the result. Intended for underlying <c>TimePartToString4</c> and <c>TimePartToString5</c>.</param>
		/// <param name="current5Hour">Current hours-value written. Should be <c></c> on first run. After completion it will hold the new <c>Abf.Hours</c> state. If this value does not change between entries the hours will be skipped. <c>return</c> is the hour used to render the result. Intended for underlying <c>TimePartToString4</c> and <c>TimePartToString5</c>.</param>
		public string ToString(Buchfahrplan.LineStringConversionSettings settings, FplZeile previousEntry, FplZeile previousEntryGgl, FplZeile previous2Entry, FplZeile previous2EntryGgl, FplZeile gglEntry, int[] saegeOrNull, float[] speedLimits, float[] speedLimitsG, float[] speedLimitsGNT, float[] speedLimitsGGNT, int speedLimitIndexBefore, ref int current4Hour, ref int current5Hour, FplZeile rechtsEntry, List<string> fussnoten)
		{
			string line = "";
			string style = "";

			bool hasCollission;

			// The order matters: the time part appends its cells and style after the speed,
			// kilometre and location part.
			NoTimePartToString(ref line, ref style, settings, previousEntry, previousEntryGgl, previous2Entry, previous2EntryGgl, gglEntry, saegeOrNull, speedLimits, speedLimitsG, speedLimitsGNT, speedLimitsGGNT, speedLimitIndexBefore, out hasCollission, rechtsEntry, fussnoten);
			TimePartToString(ref line, ref style, settings, previousEntry, gglEntry, ref current4Hour, ref current5Hour, fussnoten);

			if (!settings.ShowStyleInformation)
				return line;
			else
				return line + style;
		}

		/// <summary>
		/// Interface funktion to access <c>To(Buchfahrplan.LineStringConversionSettings...)</c> methods.
		/// </summary>
		/// <param name="format">Will use it as a year for a traditional output.</param>
		/// <param name="formatProvider">Not used.</param>
		/// <returns>String representing the <c>FplZeile</c> entry data in default format.</returns>
		public string ToString(string format, IFormatProvider formatProvider)
		{
			Buchfahrplan.LineStringConversionSettings settings = Buchfahrplan.CreateDefaultDebugConfig(false);
			int parseInt;
			if (int.TryParse(format, out parseInt))
			{
				// The numeric format is treated as a year to pick the default layout: below 1972,
				// below 1999, or later.
				if (parseInt < 1972)
					settings = Buchfahrplan.CreateDefaultDE1965Config(false);
				else if (parseInt < 1999)
					settings = Buchfahrplan.CreateDefaultDE1979Config(false);
				else
					settings = Buchfahrplan.CreateDefaultDE2006Config(false);
			}
			int hour4 = -1;
			int hour5 = -1;
			// With no context, the speed arrays hold -1 and the index is 2, so reads at 0 through
			// 3 stay within the four elements.
			return ToString(settings, null, null, null, null, null, null, new float[] { -1,-1,-1,-1 }, new float[] { -1,-1,-1,-1 }, new float[] { -1,-1,-1,-1 }, new float[] { -1,-1,-1,-1 }, 2, ref hour4, ref hour5, null, null);
		}

		/// <summary>
		/// Interface funktion to access <c>To(Buchfahrplan.LineStringConversionSettings...)</c> methods.
		/// </summary>
		/// <returns>String representing the <c>FplZeile</c> entry data in default format.</returns>
		public override string ToString()
		{
			Buchfahrplan.LineStringConversionSettings settings = Buchfahrplan.CreateDefaultDebugConfig(false);
			int hour4 = -1;
			int hour5 = -1;
			return ToString(settings, null, null, null, null, null, null, new float[] { -1, -1, -1, -1 }, new float[] { -1, -1, -1, -1 }, new float[] { -1, -1, -1, -1 }, new float[] { -1, -1, -1, -1 }, 2, ref hour4, ref hour5, null, null);
		}
		#endregion
	}
}
