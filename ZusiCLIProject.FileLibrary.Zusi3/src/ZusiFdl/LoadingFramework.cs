/*
 * Loads timetable, route, train and vehicle files and then builds the signalling model in Fdl2,
 * while reporting progress to a display type T chosen by the caller. InitItems must run before
 * StartLoading, because it creates the per-line display items that StartLoading updates through
 * itemUpdater and hands to itemFinished as each stage ends. Buffer maps file paths to deserialized
 * files, case-insensitively, and is passed into every load step. ofValue and currentValue hold a
 * total and a counter for each status line, indexed like bareStrings.
 */
using ZusiCLIProject.FileLibrary.Common.Ingredients;
using ZusiCLIProject.FileLibrary.Zusi3.fahrplan;
namespace ZusiCLIProject.FileLibrary.Zusi3.ZusiFdl;
public class LoadingFramework<T>
{
	public LoadingFramework()
	{
		DataDirs = Datei.GetZusiDataDirs();
		Buffer = new Dictionary<string, Zusi>(StringComparer.InvariantCultureIgnoreCase);
		// Positions here are fixed line indices used below: 0 total load time, 1 routes, 2 trains,
		// 3 vehicles, 4 initialization time, 5 file links, 6 data links, 7 to 10 the later build
		// stages.
		bareStrings = new string[]
		{
			"Laden:",
			"Strecke...",
			"Züge...",
			"Fahrzeuge...",
			"Initialisieren:",
			"Datei-Verknüpfungen...",
			"Daten-Verknüpfungen...",
			"Streckenelemente...",
			"Fahrstraßen...",
			"Betriebsstellen...",
			"Zusi-Fdl2..."
		};
		ofValue = new int[bareStrings.Length];
		currentValue = new int[bareStrings.Length];
	}

	public string[] DataDirs { get; set; }

	public Dictionary<string, Zusi> Buffer { get; set; }

	public string[] FahrplanPfade { get; set; }

	public Zusi[] Fahrplaene { get; set; }

	public Zug[] Zuege { get; set; }

	public int Rekursionstiefe { get; set; }

	public ZusiFdl2 Fdl2 { get; set; }

	public void InitItems(Func<string, T> itemAdder)
	{
		// Fill the work items with blank strings
		recentString ??= new List<string>(bareStrings).ToArray();
		List<T> workItems = new List<T>();
		foreach (string bareString in recentString) workItems.Add(itemAdder(bareString));
		itemBuffer = workItems.ToArray();
	}

	private T[] itemBuffer;
	private string[] recentString;
	private string[] bareStrings;
	private int[] ofValue;
	private int[] currentValue;

	private void UpdateLine(Func<string, string, T, T> itemUpdater, int i, string s)
	{
		string old = recentString[i];
		recentString[i] = s;
		// The updater gets the new text, the previous text and the current item, and returns the
		// item to keep, so it may replace the item.
		itemBuffer[i] = itemUpdater(recentString[i], old, itemBuffer[i]);
	}

	private void UpdateLineSimple(Func<string, string, T, T> itemUpdater, string prefix, int i, string inbetween, string suffix)
		=> UpdateLine(itemUpdater, i, prefix + bareStrings[i] + " (" + currentValue[i] + "/" + ofValue[i] + inbetween + ")" + suffix);

	private void UpdateLineSimple(Func<string, string, T, T> itemUpdater, int i)
		=> UpdateLineSimple(itemUpdater, "", i, "", "");

	public void StartLoading(Func<string, string, T, T> itemUpdater, Action<string, T> itemFinished)
	{
		// Set initial thrue to check duration of process
		DateTime start = DateTime.Now;

		// Load fahrplaene
		if (Fahrplaene == null)
		{
			// FahrplanPfade must be set whenever Fahrplaene has not been assigned beforehand; each
			// path is opened from the first data directory that contains it.
			Fahrplaene = new Zusi[FahrplanPfade.Length];
			for (int i = 0; i < FahrplanPfade.Length; i++)
			{
				using FileStream fs = File.OpenRead(Datei.TryFindFirstExistingFile(DataDirs!, FahrplanPfade[i]));
				Fahrplaene[i] = Zusi.Deserialize(fs);
				// A path listed twice keeps the entry stored first.
				if (!Buffer.ContainsKey(FahrplanPfade[i])) Buffer.Add(FahrplanPfade[i], Fahrplaene[i]);
			}
		}

		// Read count of fahrplaene
		ofValue[1] = 0;
		foreach (Zusi zusi1 in Fahrplaene)
		{
			foreach (Fahrplan fp1 in zusi1.Fahrplaene)
			{
				ofValue[1] += fp1.Streckendateien!.Length;
			}
		}

		UpdateLineSimple(itemUpdater, 1);

		ofValue[2] = 0;
		foreach (Zusi zusi2 in Fahrplaene)
		{
			foreach (Fahrplan fp2 in zusi2.Fahrplaene)
			{
				ofValue[2] += fp2.Zugdateien!.Length + fp2.ZugdateienDirekt!.Length;
				// Direct trains are counted as done straight away; only the file-based trains
				// advance the counter during LoadZug.
				currentValue[2] += fp2.ZugdateienDirekt!.Length;
			}
		}

		if (Zuege != null)
		{
			// Preset trains show as complete (n/n), and the LoadZug pass below is skipped for
			// them.
			ofValue[2] = Zuege.Length;
			currentValue[2] = Zuege.Length;
		}

		UpdateLineSimple(itemUpdater, 2);

		// Load all fahrplaene
		foreach (Zusi zusi in Fahrplaene)
		{
			foreach (Fahrplan fp in zusi.Fahrplaene)
			{
				fp.LoadStr(DataDirs!, Buffer, d => { currentValue[1]++; UpdateLineSimple(itemUpdater, 1); });
			}
		}

		itemFinished(recentString[1], itemBuffer[1]);

		// Load all züge
		if (Zuege == null)
		{
			List<Zug> listZuege = new List<Zug>();
			foreach (Zusi zusi in Fahrplaene)
			{
				foreach (Fahrplan fp in zusi.Fahrplaene)
				{
					fp.LoadZug(DataDirs!, Buffer, d => { currentValue[2]++; UpdateLineSimple(itemUpdater, 2); });
					listZuege.AddRange(fp.ZugdateienAll!);
				}
			}

			Zuege = listZuege.ToArray();
		}

		// Find out the Rekursionstiefe
		foreach (Zusi fp in Fahrplaene!)
			foreach (Fahrplan fm in fp.Fahrplaene!)
				Rekursionstiefe = Math.Max(Rekursionstiefe, fm.MaxRekursionstiefe);
		// Adds the deepest recursion of all timetables to the trains line, e.g. "Züge... (5/5,
		// Rekursionstiefe 3)".
		UpdateLineSimple(itemUpdater, "", 2, $", Rekursionstiefe {Rekursionstiefe}", "");
		itemFinished(recentString[2], itemBuffer[2]);

		// Load all streckenelemente
		List<Datei> loaded = new List<Datei>();
		List<Datei> current = new List<Datei>();

		int bufferCount = Buffer.Count;

		// - depend on züge, not on fahrplan, cause züge may combine several fahrplan
		foreach (Zug z in Zuege)
		{
			// Seeds the worklist with each train's vehicle files.
			List<Datei> subsets = z.CollectFzgDateiSubmember();
			current.AddRange(subsets);
		}

		// ofValue[3] serves as an iteration counter here rather than a total. Only nodes whose
		// Content was null before Load add their vehicles' files, so a file that is already loaded
		// is not expanded a second time. The text reports files newly added to Buffer, refreshed
		// every 500 iterations.
		while (current.Count > 0)
		{
			// Update textbox every few iterations
			ofValue[3]++;
			if (ofValue[3] % 500 == 0)
			{
				UpdateLine(itemUpdater, 3, bareStrings[3] + $" ({Buffer.Count - bufferCount} in {ofValue[3]}/{loaded.Count + current.Count}+)");
			}

			// New items will be appended to "current", so this while loop will take care of everything.
			Datei node = current[0];
			bool isNew = node.Content == null;
			node.Load(DataDirs!, Buffer);
			loaded.Add(node);
			current.Remove(node);
			if (isNew && node.Content != null)
			{
				foreach (Fahrzeug v in node.Content.Fahrzeuge)
				{
					current.AddRange(v.CollectFzgDateiSubmember());
				}
			}
		}

		UpdateLine(itemUpdater, 3, bareStrings[3] + $" ({Buffer.Count - bufferCount} in {ofValue[3]}/{loaded.Count + current.Count})");
		itemFinished(recentString[3], itemBuffer[3]);

		DateTime filesLoadedTime = DateTime.Now;
		UpdateLine(itemUpdater, 0, bareStrings[0] + $" in {filesLoadedTime.Subtract(start)}");
		itemFinished(recentString[0], itemBuffer[0]);

		// Fill parent buffer
		foreach (Zusi z in Buffer.Values)
		{
			// ofValue[5] counts each submember file and currentValue[5] those for which Peek
			// returns true.
			z.FillParentBuffer();
			List<Datei> subsets = z.CollectDateiSubmemberExceptHauptlandschaft();
			foreach (Datei subset in subsets)
			{
				ofValue[5]++;
				if (subset.Peek(Buffer)) currentValue[5]++;
			}
		}

		UpdateLineSimple(itemUpdater, 5);
		itemFinished(recentString[5], itemBuffer[5]);

		// Route names are compared case-insensitively; the first route with a name is kept and
		// later names are listed in dupDict.
		Dictionary<string, Strecke.Fahrstrasse> fstDict = new Dictionary<string, Strecke.Fahrstrasse>(StringComparer.InvariantCultureIgnoreCase);
		List<string> dupDict = new List<string>();

		// Load all references
		foreach (Zusi z in Buffer.Values)
		{
			if (z.Strecken != null)
			{
				foreach (Strecke strecke in z.Strecken)
				{
					strecke.UpdateBufferIfInvalidated();
					strecke.LoadReferenzenDestinationBuffer();
					List<Strecke.Referenz.Eintrag> subsets = z.CollectReferenzSubmember();
					foreach (Strecke.Referenz.Eintrag subset in subsets)
					{
						ofValue[6]++;
						if (subset.TryLoad(strecke)) currentValue[6]++;
					}

					foreach (Strecke.Fahrstrasse fst in strecke.Fahrstrassen)
					{
						if (!fstDict.ContainsKey(fst.FahrstrName)) fstDict.Add(fst.FahrstrName, fst);
						else dupDict.Add(fst.FahrstrName);
					}
				}
			}
		}

		UpdateLineSimple(itemUpdater, 6);
		itemFinished(recentString[6], itemBuffer[6]);

		// Load all streckenelementcaches
		foreach (Zusi z in Buffer.Values)
		{
			if (z.Strecken != null)
			{
				foreach (Strecke strecke in z.Strecken)
				{
					strecke.RefreshStreckenelementNachfolgerBuffer((src, d1, target) =>
					{
					});
				}
			}
		}

		// Stage 7 is marked finished without a count.
		itemFinished(recentString[7], itemBuffer[7]);

		Dictionary<Strecke.Referenz, List<Strecke.Fahrstrasse>> destinationToFst = new Dictionary<Strecke.Referenz, List<Strecke.Fahrstrasse>>();
		Dictionary<Strecke.Referenz, List<Strecke.Fahrstrasse>> destination2ToFst = new Dictionary<Strecke.Referenz, List<Strecke.Fahrstrasse>>();
		// Fills both destination maps from every buffered file.
		Strecke.Fahrstrasse.CollectFahrwege(destinationToFst, destination2ToFst, Buffer.Values);

		itemFinished(recentString[8], itemBuffer[8]);

		// Rekursionstiefe from the timetables is passed here.
		Dictionary<Strecke.Fahrstrasse.Signalziel, List<Strecke.Fahrstrasse>> signalzielToFst = Strecke.Fahrstrasse.CollectTargetSignal(destination2ToFst, Rekursionstiefe);
		Console.Write("({0} destinations)", signalzielToFst.Count);
		itemFinished(recentString[9], itemBuffer[9]);

		Fdl2 = new ZusiFdl2();
		Fdl2.Init(destinationToFst, destination2ToFst, signalzielToFst, fstDict, Buffer.Values);
		itemFinished(recentString[10], itemBuffer[10]);

		// Calculate Load Duration
		DateTime filesBufferedTime = DateTime.Now;
		UpdateLine(itemUpdater, 4, bareStrings[4] + $" in {filesBufferedTime.Subtract(filesLoadedTime)}");
		itemFinished(recentString[4], itemBuffer[4]);
	}
}
