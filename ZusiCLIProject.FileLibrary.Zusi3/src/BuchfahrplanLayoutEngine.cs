/*
 * Lays out and renders tab-separated table text. Each line is one row of cells. Unless noStyle is
 * set, the last tab field is a style string: its first segment holds row styles, and later
 * segments, delimited by the border characters '|', '!' and '.', hold per-column styles. CalcSize
 * measures every column and the whole image; CreateBitmap and CreateMetafile call it and then
 * Draw, which paints backgrounds and rules, sawtooth marks, tunnel arcs and finally text, so text
 * lands on top. Static helpers parse single style features, and CrateMultipage splits long content
 * into page strings, repeating marked rows and footnote definitions on each new page.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ZusiCLIProject.FileLibrary.Zusi3 {
	/// <summary>
	/// Settings are plain properties read on every call, so changing them between CalcSize and Draw
	/// makes the measured widths disagree with what is drawn.
	/// </summary>
	public class BuchfahrplanLayoutEngine {
		/// <summary>
		/// Holds the recorded metafile together with the bytes copied from its backing stream; Save
		/// writes only those bytes, so the file does not depend on the Metafile object.
		/// </summary>
		public struct MetafileToSave {
			public Metafile Meta { get; set; }
			public byte[] WmfData { get; set; }

			public void Save(string path) {
				File.WriteAllBytes(path, WmfData);
			}
		}
		/// <summary>
		/// Same as a fixed 96 dpi, which gives the base sizes: an 8-unit font, 2-pixel column
		/// padding, a 3-pixel row gap and 1-pixel lines (2 for thick ones).
		/// </summary>
		public BuchfahrplanLayoutEngine() : this(false, 96) { }
		/// <summary>
		/// With autoDpi the screen resolution is read through a Graphics for the desktop window and
		/// the dpi argument is ignored; otherwise null is passed on and dpi is used as given.
		/// </summary>
		public BuchfahrplanLayoutEngine(bool autoDpi, int dpi) : this(autoDpi ? Graphics.FromHwnd(IntPtr.Zero) : null, dpi) { }
		/// <summary>
		/// Uses the larger of the two axis resolutions, so a 120 by 144 screen is treated as 144
		/// dpi.
		/// </summary>
		public BuchfahrplanLayoutEngine(Graphics autoDpiGraphicsOrNull, int dpi) : this(autoDpiGraphicsOrNull == null ? dpi : (int)Math.Max(autoDpiGraphicsOrNull.DpiX, autoDpiGraphicsOrNull.DpiY)) { }
		/// <summary>
		/// Every size scales by dpi/96 with integer division, so fractions are cut off: at 144 dpi
		/// the font is 12, WidthSpacing 3, HeightSpacing 4 (from 4.5), SmallLines 1 and LargeLines
		/// 3.
		/// </summary>
		public BuchfahrplanLayoutEngine(int dpi) {
			FontData = new Font("sans-serif", 8 * dpi / 96);
			KlammerSpacingWorkaround = true;
			// Only above 144 dpi, and only if the condensed family named below is installed, does
			// it replace the default font, at 10*dpi/96 (20 at 192 dpi); the bracket spacing
			// adjustment is then switched off.
			if (dpi > 144)
				foreach (var k in FontFamily.Families)
					if (k.Name == "Bahnschrift Condensed") {
						FontData = new Font("Bahnschrift Condensed", 10 * dpi / 96);
						KlammerSpacingWorkaround = false;
						break;
					}
			WidthSpacing = 2 * dpi / 96;
			HeightSpacing = 3 * dpi / 96;
			TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;
			SmallLines = dpi / 96;
			LargeLines = 2 * dpi / 96;
			DrawingLines = dpi / 96;
			InverseOverFullWidth = false;
			DoppelteSaegezaehne = false;
		}

		public Font FontData { get; set; }
		/// <summary>
		/// Horizontal padding counted once per column plus once more at the right edge; half of it
		/// is the margin before the first column.
		/// </summary>
		public int WidthSpacing { get; set; }
		/// <summary>
		/// Vertical gap per row; every row occupies FontData.Height + HeightSpacing pixels, the row
		/// pitch used by all drawing methods.
		/// </summary>
		public int HeightSpacing { get; set; }
		/// <summary>
		/// Pen width for '|' borders and thin horizontal rules; half of a cell's border widths is
		/// also added to its measured width.
		/// </summary>
		public int SmallLines { get; set; }
		/// <summary>
		/// Pen width for '!' borders and thick horizontal rules.
		/// </summary>
		public int LargeLines { get; set; }
		/// <summary>
		/// Pen width for sawtooth marks, tunnel arcs and bracket frames, and the unit for their
		/// spacing.
		/// </summary>
		public int DrawingLines { get; set; }
		/// <summary>
		/// When true, an "invers" cell is filled black over its whole padded area; otherwise only a
		/// strip behind the text is filled.
		/// </summary>
		public bool InverseOverFullWidth { get; set; }
		/// <summary>
		/// Switches sawtooth marks from two zigzag periods per row to four.
		/// </summary>
		public bool DoppelteSaegezaehne { get; set; }
		/// <summary>
		/// When set, CalcSize and Draw insert a space after a digit or '¥' that directly precedes
		/// '〉', and MeasureStringLength treats '〉' specially.
		/// </summary>
		public bool KlammerSpacingWorkaround { get; set; }
		/// <summary>
		/// Applied to the measuring Graphics in CalcSize and to the target in Draw; the single-bit
		/// hints also make CreateBitmap convert its result to an indexed format.
		/// </summary>
		public TextRenderingHint TextRenderingHint { get; set; }

		/// <summary>
		/// Measures in two passes over all rows and returns the image size, with each column's
		/// content width in tableSize; Draw must later get the same content, noStyle value and this
		/// tableSize so its positions match.
		/// </summary>
		public Size CalcSize(string content, bool noStyle, out int[] tableSize) {
			// Splitting on '〉' and rejoining adds a space to each segment that ends in a digit or
			// '¥' and is followed by the bracket, so "12〉" becomes "12 〉"; the last segment has no
			// bracket after it and is left alone.
			if (KlammerSpacingWorkaround) {
				var ss = content.Split(new[] { "〉" }, StringSplitOptions.None);
				for (int j = 0; j < ss.Length - 1; j++) {
					// Skipped so that an empty segment, from a leading bracket or two adjacent
					// ones, is not indexed at position -1.
					if (string.IsNullOrEmpty(ss[j]))
						continue;
					if (char.IsNumber(ss[j], ss[j].Length - 1))
						ss[j] += " ";
					else if (ss[j][ss[j].Length - 1] == '¥')
						ss[j] += " ";
				}
				content = string.Join("〉", ss);
			}
			// The small bitmap only supplies a Graphics for text measurement; nothing is drawn on
			// it.
			using (var bmp1 = new Bitmap(10, 10))
			using (var gr = Graphics.FromImage(bmp1)) {
				gr.TextRenderingHint = TextRenderingHint;
				var lines = new List<string>(content.Split(new[] { Environment.NewLine }, StringSplitOptions.None));

				// Top margin; each visible row then adds one pitch.
				int heightSum = HeightSpacing;
				List<int> tableWidths = new List<int>();
				int[] sagezahn1 = null;
				bool[] tunnel = null;
				int columnCount = 0;
				// The column count is the largest number of cells in any row, with the style field
				// subtracted when styles are on: "a\tb\tc\t|x|" counts 3. Rows with
				// "no-width-calculation" in any tab, comma or border-delimited token are ignored
				// here.
				foreach (var line in lines) {
					if (new List<string>(line.Split(new[] { "\t", ",", "|", "!", "." }, StringSplitOptions.None)).Contains("no-width-calculation"))
						continue;
					columnCount = Math.Max(columnCount, line.Split(new[] { "\t" }, StringSplitOptions.None).Length - (noStyle ? 0 : 1));
				}
				int largestInvisibleWidth = 0;
				// First pass: merges sawtooth counts and tunnel flags across rows, adds one pitch
				// per visible row, records the widest whole row and measures single cells.
				foreach (var line in lines) {
					var oneLine = new List<string>(line.Split(new[] { "\t" }, StringSplitOptions.None));
					string style;
					// A line without a tab has no style field even when styles are on, so its only
					// field is content.
					if (noStyle || oneLine.Count <= 1)
						style = "";
					else {
						style = oneLine[oneLine.Count - 1];
						oneLine.RemoveAt(oneLine.Count - 1);
					}
					// The first row's array becomes the accumulator and is raised in place to the
					// per-column maximum of later rows, so a column reserves room for the largest
					// sawtooth count any row asks for.
					var sagezahn2 = ExtractSaegezahnCountStyle(style, columnCount);
					if (sagezahn1 == null)
						sagezahn1 = sagezahn2;
					else {
						for (int j = 0; j < sagezahn1.Length; j++)
							sagezahn1[j] = Math.Max(sagezahn1[j], sagezahn2[j]);
					}
					bool[] start, end;
					ExtractTunnelStyle(style, columnCount, out start, out end);
					// The first row's start array is reused the same way; a column ends up flagged
					// when any row starts or ends a tunnel in it.
					if (tunnel == null) {
						tunnel = start;
						for (int j = 0; j < tunnel.Length; j++)
							if (end[j])
								tunnel[j] = true;
					} else {
						for (int j = 0; j < tunnel.Length; j++) {
							if (start[j])
								tunnel[j] = true;
							if (end[j])
								tunnel[j] = true;
						}
					}
					// Splitting on the border characters turns "b|c!" into the row segment "b" and
					// the column segments "c" and "", so styles[i] belongs to column i.
					var styles = new List<string>(style.Split(new[] { "|", "!", "." }, StringSplitOptions.None));
					var prestyles = new List<string>(styles[0].Split(new[] { "," }, StringSplitOptions.None));
					styles.RemoveAt(0);
					if (!prestyles.Contains("invisible"))
						heightSum += FontData.Height + HeightSpacing;
					if (!prestyles.Contains("invisible")) {
						// The whole visible row, joined with spaces and measured with row styles,
						// bounds the final image width from below; this covers rows whose text is
						// not spread over the column grid.
						int lineWidth = MeasureStringLength(gr, string.Join(" ", oneLine.ToArray()), prestyles);
						largestInvisibleWidth = Math.Max(largestInvisibleWidth, lineWidth + WidthSpacing);
					}
					// Rows with a different cell count still add height and the row-width bound,
					// but never widen a single column.
					if (oneLine.Count != columnCount)
						continue;
					// Entry i is the left border of column i and entry i+1 its right border;
					// missing entries are padded with '.', which means no line.
					char[] gridLng = ExtractBorderStyles(style, oneLine.Count + 1);
					for (int i = 0; i < oneLine.Count; i++) {
						if (tableWidths.Count <= i)
							tableWidths.Add(0);
						var str = oneLine[i];
						var styl = i < styles.Count ? styles[i] : "";
						var cstyles = new List<string>(styl.Split(new[] { "," }, StringSplitOptions.None));
						// Row styles are appended to the column's own, so a row-level "b" affects
						// every cell and a row-level "no-width-calculation" excludes all of them.
						cstyles.AddRange(prestyles);
						if (cstyles.Contains("no-width-calculation"))
							continue;
						// The @-markup is stripped first so marker text does not count toward the
						// width.
						if (!noStyle)
							str = StreamlineContent(str);
						int len = MeasureStringLength(gr, str, cstyles);
						int borders = GetBothBoarders(i, gridLng);
						// Half of both border widths, rounded up, is added: with '|' and '!' at 96
						// dpi that is (1+2+1)/2 = 2.
						len += (borders + 1) / 2;
						tableWidths[i] = Math.Max(tableWidths[i], len);
					}
				}
				// Second pass, run after the single-column widths are final: cells styled
				// "advanced-width-calculation-N-M", in rows of any length, spread text that does
				// not fit over the columns they span.
				foreach (var line in lines) {
					var oneLine = new List<string>(line.Split(new[] { "\t" }, StringSplitOptions.None));
					string style;
					if (noStyle || oneLine.Count <= 1)
						style = "";
					else {
						style = oneLine[oneLine.Count - 1];
						oneLine.RemoveAt(oneLine.Count - 1);
					}

					var styles = new List<string>(style.Split(new[] { "|", "!", "." }, StringSplitOptions.None));
					var prestyles = new List<string>(styles[0].Split(new[] { "," }, StringSplitOptions.None));
					styles.RemoveAt(0);
					char[] gridLng = ExtractBorderStyles(style, oneLine.Count + 1);
					for (int i = 0; i < oneLine.Count; i++) {
						if (tableWidths.Count <= i)
							tableWidths.Add(0);
						var str = oneLine[i];
						var styl = i < styles.Count ? styles[i] : "";
						var cstyles = new List<string>(styl.Split(new[] { "," }, StringSplitOptions.None));
						cstyles.AddRange(prestyles);
						bool advancedWidthCalculation = false;
						string[] advancedWidthInfo = null;
						foreach (var cs in cstyles) {
							if (cs.StartsWith("advanced-width-calculation-")) {
								advancedWidthCalculation = true;
								advancedWidthInfo = cs.Split(new[] { "-" }, StringSplitOptions.None);
								break;
							}
						}
						if (!advancedWidthCalculation)
							continue;
						if (!noStyle)
							str = StreamlineContent(str);
						int len = MeasureStringLength(gr, str, cstyles);
						// Splitting "advanced-width-calculation-2-1" on '-' puts N=2 at index 3
						// and M=1 at index 4.
						int advancedWidthColumns = int.Parse(advancedWidthInfo[3]);
						int advancedWidthColumnsShift = int.Parse(advancedWidthInfo[4]);
						// Only the borders at the outer edges of the span count: the left border
						// of its first column and border index i+M.
						int borders = GetOneBoarder(i + 1 - advancedWidthColumns, gridLng) + GetOneBoarder(i + 1 - 1 + advancedWidthColumnsShift, gridLng);
						len += (borders + 1) / 2;
						int lenUsed = 0;
						// The span covers columns i+1-N up to i+M-1, that is N+M-1 columns: for
						// i=3, N=2, M=1 it is columns 2 and 3.
						for (int j = i + 1 - advancedWidthColumns; j < i + 1 - 1 + advancedWidthColumnsShift; j++)
							lenUsed += tableWidths[j];
						lenUsed = len - lenUsed;
						if (lenUsed <= 0)
							continue;
						// Ceiling division over the N+M-1 columns: a shortfall of 10 over 3
						// columns gives (10+2)/3 = 4 each.
						int lenPerRow = (lenUsed + (advancedWidthColumns + advancedWidthColumnsShift - 2)) / (advancedWidthColumns + advancedWidthColumnsShift - 1);
						for (int j = i + 1 - advancedWidthColumns; j < i + 1 - 1 + advancedWidthColumnsShift; j++)
							tableWidths[j] = tableWidths[j] + lenPerRow;
					}
				}
				// Sawtooth and tunnel room is added after all text widths, so it lies beyond the
				// text at the right of the column; DrawText subtracts the same amounts when
				// aligning.
				if (sagezahn1 != null)
					for (int i = 0; i < sagezahn1.Length; i++)
						if (sagezahn1[i] > 0)
							tableWidths[i] += GetWidthForSaegezahnzahl(sagezahn1[i]);
				if (tunnel != null)
					for (int i = 0; i < tunnel.Length; i++)
						tableWidths[i] += GetWidthForTunnel(tunnel[i]);
				tableSize = tableWidths.ToArray();
				// Each column adds its width plus WidthSpacing, and one more WidthSpacing closes
				// the right edge: widths 40 and 60 at 96 dpi give 42+62+2 = 106, unless the widest
				// whole row plus padding is larger.
				int widthSum = 0;
				foreach (int wi in tableWidths) {
					int w = (int)wi;
					widthSum += w + WidthSpacing;
				}
				widthSum += WidthSpacing;
				widthSum = Math.Max(largestInvisibleWidth + WidthSpacing, widthSum);
				return new Size(widthSum, heightSum);
			}
		}
		/// <summary>
		/// Maps one border character to a pen width: '|' thin, '!' thick, anything else zero;
		/// columnId must lie within gridLng, which callers size to column count plus one.
		/// </summary>
		private int GetOneBoarder(int columnId, char[] gridLng) {
			if (gridLng[columnId] == '|')
				return SmallLines;
			else if (gridLng[columnId] == '!')
				return LargeLines;
			return 0;
		}
		/// <summary>
		/// Sum of the left border (index columnId) and the right border (columnId+1) of one column.
		/// </summary>
		private int GetBothBoarders(int columnId, char[] gridLng) {
			return GetOneBoarder(columnId, gridLng) + GetOneBoarder(columnId + 1, gridLng);
		}
		/// <summary>
		/// Each mark takes 3*DrawingLines, plus a zigzag amplitude of a quarter pitch and a
		/// 2*DrawingLines margin; with DrawingLines 1, FontData.Height 13 and HeightSpacing 3, two
		/// marks need 6+4+2 = 12 pixels.
		/// </summary>
		private int GetWidthForSaegezahnzahl(int nbr) {
			if (nbr == 0)
				return 0;
			else
				return nbr * DrawingLines * 3 + (FontData.Height + HeightSpacing) / 4 + DrawingLines * 2;
		}
		/// <summary>
		/// The same value is the arc radius in DrawTunnel: with FontData.Height 13 and DrawingLines
		/// 1 it is 12/4/2+1 = 2.
		/// </summary>
		private int GetWidthForTunnel(bool has) {
			if (!has)
				return 0;
			else
				return (FontData.Height - 1) / 4 / 2 + DrawingLines;
		}
		public Bitmap CreateBitmap(string content, bool noStyle) {
			int[] tableSize;
			var size = CalcSize(content, noStyle, out tableSize);
			return CreateBitmap(content, noStyle, size, tableSize);
		}
		/// <summary>
		/// Records the drawing as an EMF referenced to the screen device, with an imageSize frame
		/// in pixels. The drawing Graphics is disposed before the stream is copied, so the
		/// recording is complete in WmfData; the returned Metafile belongs to the caller.
		/// </summary>
		public MetafileToSave CreateMetafile(string content, bool noStyle, Size imageSize, int[] tableSize) {
			using (var ms = new MemoryStream()) {
				// The device handle from this screen Graphics is only needed to create the
				// metafile and is released before the Graphics is disposed.
				using (Graphics g = Graphics.FromHwndInternal(IntPtr.Zero)) {
					IntPtr hdc = g.GetHdc();
					Metafile m = new Metafile(ms, hdc, new RectangleF(0, 0, imageSize.Width, imageSize.Height), MetafileFrameUnit.Pixel, EmfType.EmfOnly);
					MetafileHeader header = m.GetMetafileHeader();
					using (var gr = Graphics.FromImage(m)) {
						gr.PageUnit = GraphicsUnit.Pixel;
						// Clipping to the frame keeps strokes that overhang the computed size out
						// of the recording.
						gr.SetClip(new Rectangle(0, 0, imageSize.Width, imageSize.Height));
						Draw(content, noStyle, tableSize, imageSize.Width, gr);
					}
					g.ReleaseHdc();
					return new MetafileToSave() { Meta = m, WmfData = ms.ToArray() };
				}
			}
		}
		public MetafileToSave CreateMetafile(string content, bool noStyle) {
			int[] tableSize;
			var size = CalcSize(content, noStyle, out tableSize);
			return CreateMetafile(content, noStyle, size, tableSize);
		}
		/// <summary>
		/// Draws on a white 32-bit canvas. With a single-bit text hint the result is cloned into an
		/// indexed format and the 32-bit original is disposed; is32 is always true here, so that
		/// format uses 4 bits per pixel.
		/// </summary>
		public Bitmap CreateBitmap(string content, bool noStyle, Size imageSize, int[] tableSize) {
			var ret = new Bitmap(imageSize.Width, imageSize.Height, PixelFormat.Format32bppArgb);
			bool is32 = true;
			using (var gr = Graphics.FromImage(ret)) {
				gr.Clear(Color.White);
				Draw(content, noStyle, tableSize, imageSize.Width, gr);
			}
			if (TextRenderingHint == TextRenderingHint.SingleBitPerPixelGridFit || TextRenderingHint == TextRenderingHint.SingleBitPerPixel)
				using (Bitmap full = ret) ret = full.Clone(new Rectangle(new Point(0, 0), imageSize), is32 ? PixelFormat.Format4bppIndexed : PixelFormat.Format1bppIndexed);
			return ret;
		}
		/// <summary>
		/// Draws the table frame in three passes over the visible rows: gray backgrounds,
		/// horizontal rules, vertical borders. Rows are numbered by visible position, so visible
		/// row k starts at k times the pitch plus HeightSpacing/2.
		/// </summary>
		private void DrawGrid(List<string> lines, bool noStyle, int[] tableSize, Graphics gr, int tableTotalWidth) {
			int heightSum = HeightSpacing;
			var gridLngs = new List<char[]>();
			var backlightBlocks = new List<bool[]>();
			foreach (var line in lines) {
				var oneLine = new List<string>(line.Split(new[] { "\t" }, StringSplitOptions.None));
				string style;
				if (noStyle || oneLine.Count <= 1)
					style = "";
				else {
					style = oneLine[oneLine.Count - 1];
					oneLine.RemoveAt(oneLine.Count - 1);
				}
				var styles = new List<string>(style.Split(new[] { "|", "!", "." }, StringSplitOptions.None));
				var prestyles = new List<string>(styles[0].Split(new[] { "," }, StringSplitOptions.None));
				styles.RemoveAt(0);
				if (prestyles.Contains("invisible"))
					continue;
				// Both arrays are stretched to column count plus one so every column and the
				// rightmost border have an entry.
				gridLngs.Add(ExtractBorderStyles(style, tableSize.Length + 1));
				backlightBlocks.Add(ExtractBackcolorStyles(style, tableSize.Length + 1));
				heightSum += FontData.Height + HeightSpacing;
			}

			int widthSumCol = WidthSpacing / 2;
			for (int i = 0; i < tableSize.Length; i++) {
				int start = 0;
				int end = 0;
				bool bgc = false;
				// Run-length pass per column: start and end track a run of rows with the same
				// "colored" flag, and each colored run becomes one rectangle. For flags off, on,
				// on, off, rows 1 and 2 are filled with a height of 2 pitches.
				for (int j = 0; j < gridLngs.Count; j++) {
					bool bgo = backlightBlocks[j][i];
					if (bgc == bgo) {
						end++;
						continue;
					}
					if (bgc)
						gr.FillRectangle(new SolidBrush(Color.LightGray), widthSumCol, start * (FontData.Height + HeightSpacing) + HeightSpacing / 2, tableSize[i] + WidthSpacing, (end - start) * (FontData.Height + HeightSpacing));
					start = j;
					end = j + 1;
					bgc = bgo;
				}
				// A colored run that reaches the last row is still open here and is flushed.
				if (bgc)
					gr.FillRectangle(new SolidBrush(Color.LightGray), widthSumCol, start * (FontData.Height + HeightSpacing) + HeightSpacing / 2, tableSize[i] + WidthSpacing, (end - start) * (FontData.Height + HeightSpacing));
				widthSumCol += tableSize[i] + WidthSpacing;
			}

			// "above" rules lie halfway into the gap above the row and "below" rules halfway into
			// the gap below it, across the full table width; a row may have both.
			heightSum = HeightSpacing;
			foreach (var line in lines) {
				var oneLine = new List<string>(line.Split(new[] { "\t" }, StringSplitOptions.None));
				string style;
				if (noStyle || oneLine.Count <= 1)
					style = "";
				else {
					style = oneLine[oneLine.Count - 1];
					oneLine.RemoveAt(oneLine.Count - 1);
				}
				var styles = new List<string>(style.Split(new[] { "|", "!", "." }, StringSplitOptions.None));
				var prestyles = new List<string>(styles[0].Split(new[] { "," }, StringSplitOptions.None));
				styles.RemoveAt(0);
				if (prestyles.Contains("invisible"))
					continue;
				int yb = heightSum + HeightSpacing / 2 + FontData.Height;

				if (prestyles.Contains("big-above"))
					gr.DrawLine(new Pen(Color.Black, LargeLines), WidthSpacing / 2, heightSum - HeightSpacing + HeightSpacing / 2, tableTotalWidth + WidthSpacing / 2, heightSum - HeightSpacing + HeightSpacing / 2);
				if (prestyles.Contains("small-above"))
					gr.DrawLine(new Pen(Color.Black, SmallLines), WidthSpacing / 2, heightSum - HeightSpacing + HeightSpacing / 2, tableTotalWidth + WidthSpacing / 2, heightSum - HeightSpacing + HeightSpacing / 2);
				if (prestyles.Contains("big-below"))
					gr.DrawLine(new Pen(Color.Black, LargeLines), WidthSpacing / 2, yb, tableTotalWidth + WidthSpacing / 2, yb);
				if (prestyles.Contains("small-below"))
					gr.DrawLine(new Pen(Color.Black, SmallLines), WidthSpacing / 2, yb, tableTotalWidth + WidthSpacing / 2, yb);

				heightSum += FontData.Height + HeightSpacing;
			}

			widthSumCol = WidthSpacing / 2;
			// Runs of equal border characters at border index i become one vertical line; '.' and
			// any other character draw nothing, and the start value '.' keeps a leading gap from
			// being drawn.
			for (int i = 0; i < tableSize.Length + 1; i++) {
				int start = 0;
				int end = 0;
				char bgc = '.';
				for (int j = 0; j < gridLngs.Count; j++) {
					char bgo = gridLngs[j][i];
					if (bgc == bgo) {
						end++;
						continue;
					}
					if (bgc == '|')
						gr.DrawLine(new Pen(Color.Black, SmallLines), widthSumCol, start * (FontData.Height + HeightSpacing) + HeightSpacing / 2, widthSumCol, end * (FontData.Height + HeightSpacing) + HeightSpacing / 2);
					else if (bgc == '!')
						gr.DrawLine(new Pen(Color.Black, LargeLines), widthSumCol, start * (FontData.Height + HeightSpacing) + HeightSpacing / 2, widthSumCol, end * (FontData.Height + HeightSpacing) + HeightSpacing / 2);
					start = j;
					end = j + 1;
					bgc = bgo;
				}
				if (bgc == '|')
					gr.DrawLine(new Pen(Color.Black, SmallLines), widthSumCol, start * (FontData.Height + HeightSpacing) + HeightSpacing / 2, widthSumCol, end * (FontData.Height + HeightSpacing) + HeightSpacing / 2);
				else if (bgc == '!')
					gr.DrawLine(new Pen(Color.Black, LargeLines), widthSumCol, start * (FontData.Height + HeightSpacing) + HeightSpacing / 2, widthSumCol, end * (FontData.Height + HeightSpacing) + HeightSpacing / 2);

				// The last border has no column to its right, so x does not advance after it.
				if (i < tableSize.Length)
					widthSumCol += tableSize[i] + WidthSpacing;
			}
		}
		/// <summary>
		/// Draws, per visible row, the sawtooth count that the row itself declares for each column,
		/// not the merged maximum, so only marked rows show teeth while every row of the column
		/// keeps the reserved width.
		/// </summary>
		private void DrawSagz(List<string> lines, bool noStyle, int[] tableSize, Graphics gr, int paperTotalWidth, int[] saegezaehne) {
			int heightSum = HeightSpacing;
			Pen sagePen = new Pen(Color.Black, DrawingLines);

			foreach (var line in lines) {
				var oneLine = new List<string>(line.Split(new[] { "\t" }, StringSplitOptions.None));
				string style;
				if (noStyle || oneLine.Count <= 1)
					style = "";
				else {
					style = oneLine[oneLine.Count - 1];
					oneLine.RemoveAt(oneLine.Count - 1);
				}
				var sagezahn = ExtractSaegezahnCountStyle(style, tableSize.Length);
				var styles = new List<string>(style.Split(new[] { "|", "!", "." }, StringSplitOptions.None));
				var prestyles = new List<string>(styles[0].Split(new[] { "," }, StringSplitOptions.None));
				styles.RemoveAt(0);
				if (prestyles.Contains("invisible"))
					continue;
				int yb = heightSum + HeightSpacing / 2 + FontData.Height;
				int xb = WidthSpacing / 2;
				for (int i = 0; i < tableSize.Length; i++) {
					int count = sagezahn[i];
					var bgc = i < styles.Count ? styles[i] : "";
					// xb advances first, so it is the right edge of column i including its
					// padding.
					xb += tableSize[i] + WidthSpacing;
					for (int j = 0; j < count; j++) {
						// The first mark sits 2*DrawingLines left of the edge and each further one
						// 3*DrawingLines further left: with xb 100 and DrawingLines 1 the marks
						// are at 98 and 95.
						int xp = xb - DrawingLines * 2 - j * DrawingLines * 3;
						int hop = (int)Math.Round((FontData.Height + HeightSpacing) / 4.0);
						sagePen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
						sagePen.EndCap = sagePen.StartCap;
						// The doubled form draws eight segments of an eighth of a pitch starting
						// from the left point; the plain form draws four quarter-pitch segments
						// starting from the right point, each reaching hop pixels left.
						if (DoppelteSaegezaehne) {
							for (int k = 0; k < 4; k++) {
								gr.DrawLine(sagePen, xp - hop, heightSum + (FontData.Height + HeightSpacing) * (k * 2) / 8, xp, heightSum + (FontData.Height + HeightSpacing) * (k * 2 + 1) / 8);
								gr.DrawLine(sagePen, xp, heightSum + (FontData.Height + HeightSpacing) * (k * 2 + 1) / 8, xp - hop, heightSum + (FontData.Height + HeightSpacing) * (k * 2 + 2) / 8);
							}
						} else {
							for (int k = 0; k < 2; k++) {
								gr.DrawLine(sagePen, xp, heightSum + (FontData.Height + HeightSpacing) * (k * 2) / 4, xp - hop, heightSum + (FontData.Height + HeightSpacing) * (k * 2 + 1) / 4);
								gr.DrawLine(sagePen, xp - hop, heightSum + (FontData.Height + HeightSpacing) * (k * 2 + 1) / 4, xp, heightSum + (FontData.Height + HeightSpacing) * (k * 2 + 2) / 4);
							}
						}
					}
				}

				heightSum += FontData.Height + HeightSpacing;
			}
		}
		/// <summary>
		/// Draws tunnel arcs using the merged sawtooth counts, so a tunnel sits left of the
		/// reserved sawtooth room on every row of the column. baseline keeps, per column, the y
		/// where the vertical line of the next tunnel end starts.
		/// </summary>
		private void DrawTunnel(List<string> lines, bool noStyle, int[] tableSize, Graphics gr, int paperTotalWidth, int[] saegezaehne) {
			int[] baseline = new int[tableSize.Length];
			int heightSum = HeightSpacing;
			Pen sagePen = new Pen(Color.Black, DrawingLines);

			foreach (var line in lines) {
				var oneLine = new List<string>(line.Split(new[] { "\t" }, StringSplitOptions.None));
				string style;
				if (noStyle || oneLine.Count <= 1)
					style = "";
				else {
					style = oneLine[oneLine.Count - 1];
					oneLine.RemoveAt(oneLine.Count - 1);
				}
				bool[] start, end;
				ExtractTunnelStyle(style, tableSize.Length, out start, out end);
				var styles = new List<string>(style.Split(new[] { "|", "!", "." }, StringSplitOptions.None));
				var prestyles = new List<string>(styles[0].Split(new[] { "," }, StringSplitOptions.None));
				styles.RemoveAt(0);
				if (prestyles.Contains("invisible"))
					continue;
				int yb = heightSum + HeightSpacing / 2 + FontData.Height;

				// A thick rule above or below the row resets every column's baseline to the row
				// top or to the gap below it; when both are present the below value wins.
				if (prestyles.Contains("big-above")) {
					for (int i = 0; i < baseline.Length; i++) {
						baseline[i] = heightSum;
					}
				}
				if (prestyles.Contains("big-below")) {
					for (int i = 0; i < baseline.Length; i++) {
						baseline[i] = yb;
					}
				}

				int xb = WidthSpacing / 2;
				for (int i = 0; i < tableSize.Length; i++) {
					int count = saegezaehne[i];
					var bgc = i < styles.Count ? styles[i] : "";
					xb += tableSize[i] + WidthSpacing;
					// With xb 100, two teeth and DrawingLines 1, xp is 92 and the tunnel edge xe
					// becomes 88; without teeth it is 98.
					int xp = xb - DrawingLines * 2 - count * DrawingLines * 3;
					int hop = (int)Math.Round((FontData.Height + HeightSpacing) / 4.0);
					int xe = xb;
					int radius = GetWidthForTunnel(true);
					if (count > 0)
						xe = xp - DrawingLines * 2;
					xe -= DrawingLines * 2;

					// A start draws the lower half of a circle centred on the row top (angles run
					// clockwise with y downward, so 0 to 180 degrees is the lower half) and moves
					// the baseline to its bottom.
					if (start[i]) {
						var ze = new Rectangle(new Point(xe - 2 * radius, heightSum - radius), new Size(2 * radius, 2 * radius));
						gr.DrawArc(sagePen, ze, 0, 180);
						baseline[i] = ze.Bottom;
					}
					// An end draws the upper half of a circle centred in the gap below the row and
					// joins it to the baseline with a vertical line through the circle's centre.
					if (end[i]) {
						var ze = new Rectangle(new Point(xe - 2 * radius, yb - radius), new Size(2 * radius, 2 * radius));
						gr.DrawArc(sagePen, ze, 180, 180);
						gr.DrawLine(sagePen, xe - radius, baseline[i], xe - radius, ze.Top);
					}
				}

				heightSum += FontData.Height + HeightSpacing;
			}
		}
		/// <summary>
		/// Draws text and per-cell decorations; saegezaehne and tunnel must be the merged values
		/// CalcSize used, since alignment subtracts the same reserved widths CalcSize added.
		/// </summary>
		private void DrawText(List<string> lines, bool noStyle, int[] tableSize, Graphics gr, int paperTotalWidth, int[] saegezaehne, bool[] tunnel) {
			int heightSum = HeightSpacing;
			foreach (var line in lines) {
				var oneLine = new List<string>(line.Split(new[] { "\t" }, StringSplitOptions.None));
				string style;
				if (noStyle || oneLine.Count <= 1)
					style = "";
				else {
					style = oneLine[oneLine.Count - 1];
					oneLine.RemoveAt(oneLine.Count - 1);
				}
				var styles = new List<string>(style.Split(new[] { "|", "!", "." }, StringSplitOptions.None));
				var prestyles = new List<string>(styles[0].Split(new[] { "," }, StringSplitOptions.None));
				styles.RemoveAt(0);
				if (prestyles.Contains("invisible"))
					continue;
				int yb = heightSum + HeightSpacing / 2 + FontData.Height;

				// Measured width of all cells together, used only by "header" rows to share out
				// the leftover paper width.
				int widthSums = 0;
				for (int i = 0; i < oneLine.Count; i++) {
					var styl = i < styles.Count ? styles[i] : "";
					var cstyles = new List<string>(styl.Split(new[] { "," }, StringSplitOptions.None));
					cstyles.AddRange(prestyles);
					var str = oneLine[i];
					widthSums += MeasureStringLength(gr, StreamlineContent(str), cstyles);
				}
				char[] gridLng = ExtractBorderStyles(style, oneLine.Count + 1);

				int widthSumCol = WidthSpacing / 2;
				for (int i = 0; i < oneLine.Count; i++) {
					var str = oneLine[i];
					int widthHop = GetWidthForSaegezahnzahl(saegezaehne[i]);
					int widthHopT = GetWidthForTunnel(tunnel[i]);
					var styl = i < styles.Count ? styles[i] : "";
					var cstyles = new List<string>(styl.Split(new[] { "," }, StringSplitOptions.None));
					cstyles.AddRange(prestyles);
					var strO = str;
					if (!noStyle)
						str = StreamlineContent(str);
					int len = MeasureStringLength(gr, str, cstyles);
					int lenRaw = len;
					string bigb = "";
					// Text before the first "@r@" is drawn at the left edge of the cell and the
					// rest is right-aligned: "km@r@12,3" puts "km" left and "12,3" right. lenRaw
					// keeps the width of the whole cell for dot padding.
					if (!noStyle) {
						var rawsplit = strO.Split(new[] { "@r@" }, StringSplitOptions.None);
						if (rawsplit.Length > 1) {
							bigb = rawsplit[0];
							rawsplit[0] = "";
							str = string.Join("", rawsplit);
							str = StreamlineContent(str);
							len = MeasureStringLength(gr, str, cstyles);
							cstyles.Add("r");
						}
					}
					int offset = 0;
					// Free space is the column width minus the sawtooth, tunnel and half-border
					// reserves and the text; a negative offset moves text right. With width 50, no
					// reserves and text 20, "c" moves it 15 and "r" 30; "r" wins when both are
					// given.
					if (cstyles.Contains("c"))
						offset = -(tableSize[i] - widthHop - widthHopT - (GetBothBoarders(i, gridLng) + 1) / 2 - len) / 2;
					if (cstyles.Contains("r"))
						offset = -(tableSize[i] - widthHop - widthHopT - (GetBothBoarders(i, gridLng) + 1) / 2 - len);
					// Moves the text right by half the left border so it clears a thick line.
					offset -= GetOneBoarder(i, gridLng) / 2;
					// Inverse cells get a black fill and white text: over the whole padded cell,
					// or without InverseOverFullWidth only a strip as wide as the text plus
					// padding at the right of the cell.
					if (cstyles.Contains("invers") && InverseOverFullWidth) {
						gr.FillRectangle(new SolidBrush(Color.Black), widthSumCol, heightSum - HeightSpacing + HeightSpacing / 2, tableSize[i] + WidthSpacing, HeightSpacing + FontData.Height);
					} else if (cstyles.Contains("invers") && !InverseOverFullWidth)
						gr.FillRectangle(new SolidBrush(Color.Black), widthSumCol + tableSize[i] - len, heightSum, len + WidthSpacing, FontData.Height);

					Font font = GetFontWithStyle(cstyles);

					// The leading gap that GDI+ places before the first glyph is cancelled and
					// WidthSpacing/2 added, so glyphs start half a padding inside the cell.
					int lenStartMargin = MeasureStringStartupLength(gr, str, cstyles);
					offset += lenStartMargin - WidthSpacing / 2;
					if (!cstyles.Contains("invers"))
						gr.DrawString(str, font, Brushes.Black, widthSumCol - offset, heightSum);
					else
						gr.DrawString(str, font, Brushes.White, widthSumCol - offset, heightSum);

					if (!string.IsNullOrEmpty(bigb)) {
						if (!cstyles.Contains("invers"))
							gr.DrawString(bigb, font, Brushes.Black, widthSumCol, heightSum);
						else
							gr.DrawString(bigb, font, Brushes.White, widthSumCol, heightSum);
					}
					// Frames are computed from the raw text with its markup, at the same x as the
					// text.
					if (!noStyle)
						DrawLineDecoration(gr, oneLine[i], widthSumCol - offset, heightSum);

					// Dots are spaced by the measured difference between ". ." and "." and fill
					// the cell's free space; at least two must fit. The string ends at the cell's
					// right edge, or before the text when it is right-aligned. With 40 free pixels
					// and a pitch of 4, ten dots are drawn.
					if (cstyles.Contains("dot-padding-right") && !string.IsNullOrEmpty(str)) {
						var dotCenteries = gr.MeasureString(". .", FontData);
						var dot = gr.MeasureString(".", FontData);
						int padding = tableSize[i] + WidthSpacing - lenRaw;
						int maxDots = (int)(padding / (dotCenteries.Width - dot.Width));
						if (maxDots >= 2) {
							string dotstr = ".";
							for (int l1 = 0; l1 < maxDots - 1; l1++) {
								dotstr += " .";
							}
							int fixx = 0;
							if (cstyles.Contains("r"))
								fixx = len;
							var sfn = gr.MeasureString(dotstr, FontData);
							padding = -(tableSize[i] + WidthSpacing - (int)Math.Round(sfn.Width, MidpointRounding.AwayFromZero) - fixx);
							gr.DrawString(dotstr, FontData, Brushes.Black, (float)(widthSumCol - padding), heightSum);
						}
					}

					// "_" draws a solid rule in the gap below the row and "_ _" a dashed one;
					// variants with a leading space start 2*SmallLines inside the cell.
					if (cstyles.Contains("_") || cstyles.Contains("_ _") || cstyles.Contains(" __") || cstyles.Contains(" _ _")) {
						Pen p = new Pen(Color.Black, SmallLines);
						int o = (cstyles.Contains(" __") || cstyles.Contains(" _ _")) ? (2 * SmallLines) : 0;
						if (cstyles.Contains("_ _") || cstyles.Contains(" _ _")) {
							p.DashStyle = System.Drawing.Drawing2D.DashStyle.Custom;
							p.DashPattern = new float[] { 6 * SmallLines, 6 * SmallLines };
						}
						gr.DrawLine(p, widthSumCol + o, yb, widthSumCol + tableSize[i] + WidthSpacing, yb);
					}
					// The "-" tokens follow the same rules as the underline tokens but draw at the
					// row's vertical middle.
					if (cstyles.Contains("-") || cstyles.Contains("- -") || cstyles.Contains(" --") || cstyles.Contains(" - -")) {
						Pen p = new Pen(Color.Black, SmallLines);
						int o = (cstyles.Contains(" --") || cstyles.Contains(" - -")) ? (2 * SmallLines) : 0;
						if (cstyles.Contains("- -") || cstyles.Contains(" - -")) {
							p.DashStyle = System.Drawing.Drawing2D.DashStyle.Custom;
							p.DashPattern = new float[] { 6 * SmallLines, 6 * SmallLines };
						}
						gr.DrawLine(p, widthSumCol + o, (heightSum + yb) / 2, widthSumCol + tableSize[i] + WidthSpacing, (heightSum + yb) / 2);
					}

					// Header cells ignore the column grid and advance by their own width plus an
					// equal share of leftover paper width: paper 300, cells totalling 200,
					// WidthSpacing 2 and three cells give (300-200-2)/2 = 49 per gap; the advance
					// is clamped at zero.
					if (cstyles.Contains("header"))
						widthSumCol += Math.Max(0, (paperTotalWidth - widthSums - WidthSpacing) / Math.Max(oneLine.Count - 1, 1) + len);
					else
						widthSumCol += tableSize[i] + WidthSpacing;
				}

				heightSum += FontData.Height + HeightSpacing;
			}
		}
		/// <summary>
		/// Draws into any Graphics; tableSize and paperTotalWidth normally come from CalcSize, and
		/// the Graphics state is saved and restored so the caller's settings survive.
		/// </summary>
		public void Draw(string content, bool noStyle, int[] tableSize, int paperTotalWidth, Graphics gr) {
			// An empty tableSize becomes one zero-width column so every per-column array has an
			// entry.
			if (tableSize.Length == 0)
				tableSize = new int[1];
			var s = gr.Save();
			try {
				gr.TextRenderingHint = TextRenderingHint;
				// Repeats the bracket spacing change from CalcSize so the drawn text equals the
				// measured text.
				if (KlammerSpacingWorkaround) {
					var ss = content.Split(new[] { "〉" }, StringSplitOptions.None);
					for (int j = 0; j < ss.Length - 1; j++) {
						if (string.IsNullOrEmpty(ss[j]))
							continue;
						if (char.IsNumber(ss[j], ss[j].Length - 1))
							ss[j] += " ";
						else if (ss[j][ss[j].Length - 1] == '¥')
							ss[j] += " ";
					}
					content = string.Join("〉", ss);
				}
				var lines = new List<string>(content.Split(new[] { Environment.NewLine }, StringSplitOptions.None));
				// Sawtooth counts and tunnel flags are merged as in CalcSize, but stretched to
				// tableSize.Length, so DrawText subtracts the same reserves CalcSize added.
				int[] sagezahn1 = null;
				bool[] tunnel = null;
				foreach (var line in lines) {
					var oneLine = new List<string>(line.Split(new[] { "\t" }, StringSplitOptions.None));
					string style;
					if (noStyle || oneLine.Count <= 1)
						style = "";
					else {
						style = oneLine[oneLine.Count - 1];
						oneLine.RemoveAt(oneLine.Count - 1);
					}
					var sagezahn2 = ExtractSaegezahnCountStyle(style, tableSize.Length);
					if (sagezahn1 == null)
						sagezahn1 = sagezahn2;
					else {
						for (int j = 0; j < sagezahn1.Length; j++)
							sagezahn1[j] = Math.Max(sagezahn1[j], sagezahn2[j]);
					}
					bool[] start, end;
					ExtractTunnelStyle(style, tableSize.Length, out start, out end);
					if (tunnel == null) {
						tunnel = start;
						for (int j = 0; j < tunnel.Length; j++)
							if (end[j])
								tunnel[j] = true;
					} else {
						for (int j = 0; j < tunnel.Length; j++) {
							if (start[j])
								tunnel[j] = true;
							if (end[j])
								tunnel[j] = true;
						}
					}
				}

				// Table width without the closing padding; it is the length of horizontal rules.
				int widthSum1 = 0;
				foreach (int value1 in tableSize) {
					int ww = (int)value1;
					widthSum1 += ww + WidthSpacing;
				}

				// Backgrounds and rules come first, then marks and arcs, then text, so nothing
				// paints over the text.
				DrawGrid(lines, noStyle, tableSize, gr, widthSum1);
				DrawSagz(lines, noStyle, tableSize, gr, paperTotalWidth, sagezahn1);
				DrawTunnel(lines, noStyle, tableSize, gr, paperTotalWidth, sagezahn1);
				DrawText(lines, noStyle, tableSize, gr, paperTotalWidth, sagezahn1, tunnel);
			} finally {
				gr.Restore(s);
			}
		}
		public static string StreamlineContent(string s1) {
			var s2 = s1.Split(new[] { "@" }, StringSplitOptions.None);
			for (int j = 1; j < s2.Length; j += 2) {
				if ((s2[j] == "[" && j + 2 < s2.Length && s2[j + 2] == "]")
					|| (s2[j] == "(" && j + 2 < s2.Length && s2[j + 2] == ")")
					|| (s2[j] == "!(" && j + 2 < s2.Length && s2[j + 2] == ")")) {
					string str = s2[j + 1];
					// "[←]" is replaced before the brackets are removed, and the "-Ende" suffixes
					// before their brackets, so neither leaves fragments behind.
					str = str.Replace("[←]", "[\u00a0 \u00a0]");
					str = str.Replace("]-Ende", "");
					str = str.Replace("[", "");
					str = str.Replace("]", "");
					str = str.Replace(")-Ende", "");
					str = str.Replace("(", "");
					str = str.Replace(")", " ");
					str = "\u00a0" + str + "\u00a0";
					s2[j + 1] = str;
				}
				s2[j] = "";
			}
			return string.Join("", s2);
		}
		/// <summary>
		/// Walks the markup like StreamlineContent and, for each enclosed part, finds where its
		/// cleaned text lands when drawn at (width, height), then draws its frame: rectangle for
		/// "[", ellipse for "(", filled circle for "!(", a diagonal slash for "-Ende" and an arrow
		/// for "[←]".
		/// </summary>
		private void DrawLineDecoration(Graphics gr, string s1, int width, int height) {
			var s2 = s1.Split(new[] { "@" }, StringSplitOptions.None);
			string prePlainText = "";
			for (int i = 1; i < s2.Length; i += 2) {
				// prePlainText is the displayed text before the current part; writing the cleaned
				// text back into s2 below keeps later positions in line with what
				// StreamlineContent produces.
				prePlainText += s2[i - 1];
				if ((s2[i] == "[" && i + 2 < s2.Length && s2[i + 2] == "]")
					|| (s2[i] == "(" && i + 2 < s2.Length && s2[i + 2] == ")")
					|| (s2[i] == "!(" && i + 2 < s2.Length && s2[i + 2] == ")")) {
					string str = s2[i + 1];
					bool round = s2[i] == "(" || s2[i] == "!(";
					bool squareRound = s2[i] == "!(";
					bool end = str.Contains("]-Ende") || str.Contains(")-Ende");
					bool followInteruption = str.Contains("[←]");
					str = str.Replace("[←]", "[\u00a0 \u00a0]");
					str = str.Replace("]-Ende", "");
					str = str.Replace("[", "");
					str = str.Replace("]", "");
					str = str.Replace(")-Ende", "");
					str = str.Replace("(", "");
					str = str.Replace(")", " ");
					str = "\u00a0" + str + "\u00a0";
					// The layout rectangle is taken from a longer sample string so the measured
					// range stays on one line.
					var sf = gr.MeasureString("a←ab" + prePlainText + str + prePlainText + "\u00a0", FontData);
					var sf2 = StringFormat.GenericDefault;
					sf2.SetMeasurableCharacterRanges(new[] { new CharacterRange(prePlainText.Length, str.Length) });
					RectangleF layoutRect = new RectangleF(width, height, sf.Width, sf.Height);
					var mrs = gr.MeasureCharacterRanges(prePlainText + str, FontData, layoutRect, sf2);
					var me = mrs[0].GetBounds(gr);
					// The bounds are narrowed by one pixel on each side and raised by one.
					var rect = new Rectangle((int)me.X + 1, (int)me.Y - 1, (int)me.Width - 2, (int)me.Height);
					// For "[←]" the frame becomes a square of the smaller side, kept at the
					// bottom, with its side rounded down to a multiple of 6: 20 by 15 becomes 12
					// by 12.
					if (followInteruption) {
						rect = new Rectangle(rect.Location + new Size(0, rect.Height - Math.Min(rect.Width, rect.Height)), new Size(Math.Min(rect.Width, rect.Height), Math.Min(rect.Width, rect.Height)));
						rect = new Rectangle(rect.Location, new Size(rect.Width / 3 / 2 * 3 * 2, rect.Width / 3 / 2 * 3 * 2));
					}
					if (squareRound) {
						Rectangle n = rect;
						// The circle's diameter is the mean of width and height, shifted down by a
						// quarter of their difference: 10 by 14 gives a 12-pixel circle one pixel
						// lower.
						rect = new Rectangle(new Point(rect.X, rect.Y + (rect.Height - rect.Width) / 4), new Size((rect.Height + rect.Width) / 2, (rect.Height + rect.Width) / 2));
						gr.DrawEllipse(new Pen(Color.Black, DrawingLines), rect);
						gr.FillEllipse(new SolidBrush(Color.Black), rect);
						// Content "I" draws a white vertical bar with short serifs inside the
						// black circle.
						if (str == "\u00a0I \u00a0" || str == "\u00a0I\u00a0") {
							Point np = rect.Location + new Size(rect.Width / 2, rect.Height / 2);
							gr.DrawLine(new Pen(Color.White, DrawingLines), np + new Size(0, -rect.Height / 3), np + new Size(0, rect.Height / 3));
							gr.DrawLine(new Pen(Color.White, DrawingLines), np + new Size(-DrawingLines, rect.Height / 3), np + new Size(DrawingLines, rect.Height / 3));
							gr.DrawLine(new Pen(Color.White, DrawingLines), np + new Size(-DrawingLines, -rect.Height / 3), np + new Size(DrawingLines, -rect.Height / 3));
						}
						s2[i + 1] = str;
						if (end)
							gr.DrawLine(new Pen(Color.Black, DrawingLines), n.Location + new Size(rect.Width, 0), n.Location + new Size(0, n.Height));
						// The filled circle is complete here, so the outline branches below are
						// skipped.
						continue;
					}
					if (round)
						gr.DrawEllipse(new Pen(Color.Black, DrawingLines), rect);
					else
						gr.DrawRectangle(new Pen(Color.Black, DrawingLines), rect);
					if (end)
						gr.DrawLine(new Pen(Color.Black, DrawingLines), rect.Location + new Size(rect.Width, 0), rect.Location + new Size(0, rect.Height));
					if (followInteruption) {
						// A left-pointing arrow inside the square; x offsets use Height and y
						// offsets Width, which are equal after the squaring above.
						Point[] pt = new[] {
							new Point(rect.X,rect.Y+rect.Width/2),
							new Point(rect.X+rect.Height/2,rect.Y),
							new Point(rect.X+rect.Height/2,rect.Y+rect.Width/3),
							new Point(rect.X+rect.Height,rect.Y+rect.Width/3),
							new Point(rect.X+rect.Height,rect.Y+rect.Width*2/3+1),
							new Point(rect.X+rect.Height/2,rect.Y+rect.Width*2/3+1),
							new Point(rect.X+rect.Height/2,rect.Y+rect.Width),
							new Point(rect.X,rect.Y+rect.Width/2),
						};
						gr.FillPolygon(new SolidBrush(Color.Black), pt);
					}
					s2[i + 1] = str;
				}
				s2[i] = "";
			}
		}
		/// <summary>
		/// Collects every '|', '!' and '.' of the style string in order and pads with '.' to
		/// stretchup entries: "b|c!x" with stretchup 4 gives '|', '!', '.', '.'. These characters
		/// inside a style token count too.
		/// </summary>
		public static char[] ExtractBorderStyles(string s1, int stretchup) {
			var l = new List<char>();
			foreach (var c in s1) {
				switch (c) {
					case '|':
					case '!':
					case '.':
						l.Add(c);
						break;
				}
			}
			for (int i = l.Count; i < stretchup; i++)
				l.Add('.');
			return l.ToArray();
		}
		/// <summary>
		/// One sawtooth count per column segment from "saege=N" tokens. Row tokens come after the
		/// column's own and the last match wins, so a row-level count overrides column ones:
		/// "saege=1|x|saege=3" yields 1 and 1. Further columns up to stretchup take the row value
		/// or 0. A tab in the input throws.
		/// </summary>
		public static int[] ExtractSaegezahnCountStyle(string s1, int stretchup) {
			if (s1.Contains("\t"))
				throw new ArgumentOutOfRangeException(s1);
			var ss = s1.Split(new[] { "|", "!", "." }, StringSplitOptions.None);
			var l = new List<int>();
			var styles = new List<string>(ss[0].Split(new[] { "," }, StringSplitOptions.None));
			ss = new List<string>(ss).GetRange(1, ss.Length - 1).ToArray();
			foreach (var t in ss) {
				var prestyles = new List<string>(t.Split(new[] { "," }, StringSplitOptions.None));
				prestyles.AddRange(styles);
				int ss1 = 0;
				foreach (var t1 in prestyles) {
					var ss2 = t1.Split(new[] { "=" }, StringSplitOptions.None);
					// N is read with int.Parse, so a non-numeric value throws.
					if (ss2[0] == "saege")
						ss1 = int.Parse(ss2[ss2.Length - 1]);
				}
				l.Add(ss1);
			}
			int ss3 = 0;
			foreach (var t in styles) {
				var ss2 = t.Split(new[] { "=" }, StringSplitOptions.None);
				if (ss2[0] == "saege")
					ss3 = int.Parse(ss2[ss2.Length - 1]);
			}
			for (int i = l.Count; i < stretchup; i++)
				l.Add(ss3);
			return l.ToArray();
		}
		/// <summary>
		/// Same segment and padding rules as the sawtooth parser: "t[" marks a tunnel start and
		/// "]t" an end, per column or for the whole row.
		/// </summary>
		public static void ExtractTunnelStyle(string s1, int stretchup, out bool[] start, out bool[] end) {
			if (s1.Contains("\t"))
				throw new ArgumentOutOfRangeException(s1);
			var ss = s1.Split(new[] { "|", "!", "." }, StringSplitOptions.None);
			var l = new List<bool>();
			var l2 = new List<bool>();
			var styles = new List<string>(ss[0].Split(new[] { "," }, StringSplitOptions.None));
			ss = new List<string>(ss).GetRange(1, ss.Length - 1).ToArray();
			foreach (var t in ss) {
				var prestyles = new List<string>(t.Split(new[] { "," }, StringSplitOptions.None));
				prestyles.AddRange(styles);
				l.Add(prestyles.Contains("t["));
				l2.Add(prestyles.Contains("]t"));
			}
			bool ss1 = styles.Contains("t[");
			bool ss3 = styles.Contains("]t");
			for (int i = l.Count; i < stretchup; i++) {
				l.Add(ss1);
				l2.Add(ss3);
			}
			start = l.ToArray();
			end = l2.ToArray();
		}
		/// <summary>
		/// Flags columns whose own or row-level styles contain "colored"; padded entries take the
		/// row-level flag.
		/// </summary>
		public static bool[] ExtractBackcolorStyles(string s1, int stretchup) {
			var ss = s1.Split(new[] { "|", "!", "." }, StringSplitOptions.None);
			var l = new List<bool>();
			var styles = new List<string>(ss[0].Split(new[] { "," }, StringSplitOptions.None));
			ss = new List<string>(ss).GetRange(1, ss.Length - 1).ToArray();
			foreach (var t in ss) {
				var prestyles = new List<string>(t.Split(new[] { "," }, StringSplitOptions.None));
				prestyles.AddRange(styles);
				l.Add(prestyles.Contains("colored"));
			}
			for (int i = l.Count; i < stretchup; i++)
				l.Add(styles.Contains("colored"));
			return l.ToArray();
		}
		/// <summary>
		/// Returns FontData itself unless a style changes it, else a new Font.
		/// "font-height-lines-N-D" sizes the font to N rows plus N-1 gaps and adds D as a decimal
		/// fraction of the base size: size 8, HeightSpacing 3 and "font-height-lines-2-5" give
		/// 16+3+4 = 23. "i", "b", "s" and "ul" add italic, bold, strikeout and underline.
		/// </summary>
		private Font GetFontWithStyle(List<string> style) {
			Font font = FontData;
			float fsize = font.Size;
			if (style != null)
				foreach (var fs in style)
					if (fs.StartsWith("font-height-lines-")) {
						int zahl = 0;
						var split = fs.Split(new[] { "-" }, StringSplitOptions.None);
						if (int.TryParse(split[3], out zahl)) {
							fsize = font.Size * zahl + HeightSpacing * (zahl - 1);
							if (split.Length > 4 && int.TryParse(split[4], out zahl))
								fsize += font.Size * zahl / (float)Math.Pow(10, split[4].Length);
						}
					}
			if (style != null && (style.Contains("i") || style.Contains("b") || style.Contains("s") || style.Contains("ul") || fsize != font.Size)) {
				FontStyle style1 = font.Style;
				if (style.Contains("i")) style1 |= FontStyle.Italic;
				if (style.Contains("b")) style1 |= FontStyle.Bold;
				if (style.Contains("s")) style1 |= FontStyle.Strikeout;
				if (style.Contains("ul")) style1 |= FontStyle.Underline;
				font = new Font(font.FontFamily, fsize, style1, font.Unit, font.GdiCharSet, font.GdiVerticalFont);
			}
			return font;
		}
		/// <summary>
		/// Returns the x at which GDI+ places the first character when drawing at 0, truncated to
		/// an integer; DrawText uses it to cancel that leading gap.
		/// </summary>
		private int MeasureStringStartupLength(Graphics gr, string s1, List<string> style) {
			var font = GetFontWithStyle(style);
			var sf = StringFormat.GenericDefault;
			var sh2 = gr.MeasureString(s1, font);
			sf.SetMeasurableCharacterRanges(new[] { new CharacterRange(0, s1.Length) });
			RectangleF layoutRect = new RectangleF(0, 0, sh2.Width, sh2.Height);
			var ml = gr.MeasureCharacterRanges(s1 + " ", font, layoutRect, sf);
			var me = ml[0].GetBounds(gr);
			return (int)me.X;
		}
		/// <summary>
		/// Measures the text as a character range between fixed sample text, so leading and
		/// trailing spaces count and the padding around whole strings is left out; the width is
		/// rounded half away from zero.
		/// </summary>
		private int MeasureStringLength(Graphics gr, string s1, List<string> style) {
			Font font = GetFontWithStyle(style);

			// With the bracket workaround, a string starting with '〈' is measured with '〉'
			// replaced by a no-break space.
			if (KlammerSpacingWorkaround && s1.Contains("〉")) {
				if (s1.StartsWith("〈"))
					s1 = s1.Replace("〉", "\u00a0");
			}

			var sf = StringFormat.GenericDefault;
			var sh1 = gr.MeasureString("a←ab " + s1 + " a←ab", font);
			sf.SetMeasurableCharacterRanges(new[] { new CharacterRange("a←ab ".Length, s1.Length) });
			RectangleF layoutRect = new RectangleF(0, 0, sh1.Width, sh1.Height);
			var ml = gr.MeasureCharacterRanges("a←ab " + s1 + " a←ab", font, layoutRect, sf);
			var me = ml[0].GetBounds(gr);
			return (int)Math.Round(me.Width, MidpointRounding.AwayFromZero);
		}
		/// <summary>
		/// One value per line, invisible ones included: the first "laufweg-A-B" token in the style
		/// read as A.B with invariant culture, so "laufweg-3-25" gives 3.25, or NaN when there is
		/// none.
		/// </summary>
		public static float[] ExtractLaufwege(string contentWithStyle) {
			var lines = new List<string>(contentWithStyle.Split(new[] { Environment.NewLine }, StringSplitOptions.None));
			var r = new List<float>();
			foreach (var l in lines) {
				var l1 = new List<string>(l.Split(new[] { "\t" }, StringSplitOptions.None));
				string style;
				if (l1.Count <= 1)
					style = "";
				else {
					style = l1[l1.Count - 1];
					l1.RemoveAt(l1.Count - 1);
				}
				var styles = new List<string>(style.Split(new[] { ",", "|", "!", "." }, StringSplitOptions.None));
				float l2 = float.NaN;
				foreach (var s in styles)
					if (s.StartsWith("laufweg-")) {
						// The appended dashes make indexes 1 and 2 exist even when the token has
						// fewer parts.
						string[] s2 = (s + "--").Split(new[] { "-" }, StringSplitOptions.None);
						l2 = float.Parse(s2[1] + "." + s2[2], NumberFormatInfo.InvariantInfo);
						break;
					}
				r.Add(l2);
			}
			return r.ToArray();
		}
		/// <summary>
		/// Breaks a page when its counted lines would exceed maxLines; invisible rows are not
		/// counted.
		/// </summary>
		public static string[] CrateMultipage(string content, bool noStyle, int maxLines) {
			return CrateMultipage(content, noStyle, (currentPage) => {
				return currentPage.Count > maxLines;
			}, false);
		}
		public static string[] CrateMultipage(string content, bool noStyle, Func<List<string>, bool> mustWrapBefore, bool delegateSupportsSpacelines) {
			var timetables = new List<string>();
			CrateMultipage(content, noStyle, mustWrapBefore, delegateSupportsSpacelines, (timetable1) => {
				timetables.Add(timetable1);
			});
			return timetables.ToArray();
		}
		/// <summary>
		/// Builds pages row by row and passes each finished page to addTimetable. multipage holds
		/// the current page; repeat holds the lines handed to mustWrapBefore, without invisible
		/// rows unless delegateSupportsSpacelines is set. When the test reports overflow for a new
		/// row, the page is emitted and the next one starts with the "multipage-repeat" rows,
		/// continuation rows built from "rcA"/"rcB" columns, the row itself and its footnote
		/// definitions.
		/// </summary>
		public static void CrateMultipage(string content, bool noStyle, Func<List<string>, bool> mustWrapBefore, bool delegateSupportsSpacelines, Action<string> addTimetable) {
			var repeat = new List<string>();
			var paragraphs = content.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
			var multipage = new List<string>();
			var singlepage = new List<string>();
			// rci and pgli are insertion points in front of the footnote definitions appended at
			// the end of repeat and multipage, so later rows go above them and definitions stay at
			// the bottom of the page.
			int rci = 0;
			int pgli = 0;
			// Rows placed on the current page so far; a page is never emitted empty.
			int toFront = 0;
			// Per column, the cell texts and styles of rows since the last "rcA" in that column;
			// they become continuation rows on a new page.
			List<List<string>> accumulateLines1 = new List<List<string>>();
			List<List<string>> accumulateLines2 = new List<List<string>>();
			// Footnote ids whose definitions are already on the current page.
			List<string> arrowsTrainsList = new List<string>();
			int paragraphi = -1;
			foreach (var paragraph in paragraphs) {
				paragraphi++;
				var parti = new List<string>(paragraph.Split(new[] { "\t" }, StringSplitOptions.None));
				string style = "";
				// Unlike CalcSize, the last field is taken as the style even when the line has no
				// tab.
				if (!noStyle)
					style = parti[parti.Count - 1];
				var styles = new List<string>(style.Split(new[] { "|", "!", "." }, StringSplitOptions.None));
				var prestyleText = styles[0];
				var prestyles = new List<string>(styles[0].Split(new[] { "," }, StringSplitOptions.None));
				styles.RemoveAt(0);

				List<string> footnoteDefs = new List<string>();
				List<string> footnoteDefsOut = new List<string>();
				List<string> footnoteDefsNotOut = new List<string>();
				bool footnoteDef = false;
				// A row that defines a footnote is not placed where it stands but pulled in by a
				// row that uses it. For "footnote-uses-X" the search starts at this row and takes
				// the first row carrying "footnote-defines-X"; it is added to the page only when
				// not already there.
				foreach (var prestyle in prestyles) {
					if (prestyle.StartsWith("footnote-defines-")) {
						footnoteDef = true;
						break;
					}
					if (!prestyle.StartsWith("footnote-uses-"))
						continue;
					var footnoteUse = prestyle.Replace("footnote-uses-", "footnote-defines-");
					int i = -1;
					foreach (var f in paragraphs) {
						i++;
						if (i < paragraphi)
							continue;
						var fparti = new List<string>(f.Split(new[] { "\t" }, StringSplitOptions.None));
						var fstyle = fparti[fparti.Count - 1];
						var fstyles = new List<string>(fstyle.Split(new[] { "|", "!", "." }, StringSplitOptions.None));
						var fprestyles = new List<string>(fstyles[0].Split(new[] { "," }, StringSplitOptions.None));
						fstyles.RemoveAt(0);
						if (!fprestyles.Contains(footnoteUse))
							continue;
						footnoteDefs.Add(f);
						if (!arrowsTrainsList.Contains(footnoteUse))
							footnoteDefsNotOut.Add(f);
						footnoteDefsOut.Add(footnoteUse);
						arrowsTrainsList.Add(footnoteUse);
						break;
					}
				}
				if (footnoteDef)
					continue;

				bool addSpaceline = false;
				// An underline anywhere in the row makes the page test count one extra empty line
				// after it.
				addSpaceline = addSpaceline || prestyles.Contains("_") || prestyles.Contains("_ _") || prestyles.Contains(" __") || prestyles.Contains(" _ _");
				int istyli = -1;
				foreach (var styli in styles) {
					istyli++;
					var cstyles = new List<string>(styli.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries));
					addSpaceline = addSpaceline || cstyles.Contains("_") || cstyles.Contains("_ _") || cstyles.Contains(" __") || cstyles.Contains(" _ _");
					// "rcA" starts a new list for the column and "rcB" extends it; each stores the
					// cell text, or "" when the row has fewer cells, and the row style joined to
					// the column style by a comma.
					if (!(cstyles.Contains("rcA") || cstyles.Contains("rcB")))
						continue;
					while (accumulateLines1.Count <= istyli)
						accumulateLines1.Add(new List<string>());
					while (accumulateLines2.Count <= istyli)
						accumulateLines2.Add(new List<string>());
					if (cstyles.Contains("rcA")) {
						accumulateLines1[istyli].Clear();
						accumulateLines2[istyli].Clear();
					}
					accumulateLines1[istyli].Add(parti.Count - 1 <= istyli ? "" : parti[istyli]);
					accumulateLines2[istyli].Add(prestyleText + (string.IsNullOrEmpty(prestyleText) || string.IsNullOrEmpty(styli) ? "" : ",") + styli);
				}

				// The row, its new footnote definitions and the optional spacer are added before
				// the test, so the test asks whether the page still fits with them.
				if (delegateSupportsSpacelines || !prestyles.Contains("invisible")) {
					repeat.Insert(rci, paragraph);
					rci++;
					repeat.AddRange(footnoteDefsNotOut);
					if (addSpaceline)
						repeat.Insert(rci, "");

					// A break needs a row already on the page. Afterwards only this row's footnote
					// ids count as present, so its definitions are repeated on the new page.
					if (toFront > 0 && mustWrapBefore(repeat) && multipage.Count > 0) {
						addTimetable(string.Join(Environment.NewLine, multipage.ToArray()));
						multipage.Clear();
						repeat.Clear();
						toFront = 0;
						arrowsTrainsList = footnoteDefsOut;
						footnoteDefsOut = new List<string>();
						footnoteDefsNotOut.Clear();
						footnoteDefsNotOut.AddRange(footnoteDefs);
						multipage.AddRange(singlepage);
						// Repeated rows are counted for the test, invisible ones only when the
						// delegate supports them or styles are off.
						if (delegateSupportsSpacelines || noStyle)
							repeat.AddRange(singlepage);
						else {
							foreach (var sp in singlepage) {
								var part = new List<string>(sp.Split(new[] { "\t" }, StringSplitOptions.None));
								var style1 = part[part.Count - 1];
								var styles1 = new List<string>(style1.Split(new[] { "|", "!", "." }, StringSplitOptions.None));
								var prestyles1 = new List<string>(styles1[0].Split(new[] { "," }, StringSplitOptions.None));
								styles1.RemoveAt(0);
								if (!prestyles1.Contains("invisible"))
									repeat.Add(sp);
							}
						}
						// Insertion points move past the repeated rows; in multipage the
						// continuation rows come next and this row after them.
						pgli = multipage.Count;
						rci = repeat.Count;
						repeat.Insert(rci, paragraph);
						rci++;
						repeat.AddRange(footnoteDefsNotOut);
						// One continuation row is built per depth, up to the longest column list.
						int maxJ = 0;
						foreach (var list in accumulateLines1)
							maxJ = Math.Max(maxJ, list.Count);
						var arrowsTrains = new List<string>();
						// The current row's border characters are reused for the continuation
						// rows.
						foreach (var c in style)
							switch (c) {
								case '|':
								case '!':
								case '.':
									arrowsTrains.Add(new string(new[] { c }));
									break;
							}
						// Continuation row j takes the j-th stored text of each column, or "" when
						// its list is shorter. Its style interleaves the border characters with
						// the stored styles; a missing one is rebuilt from the current row and
						// column style, or " " when both are empty. Underline tokens are removed,
						// and positions past the stored columns get empty cells and " " styles.
						for (int j = 0; j < maxJ; j++) {
							var add2 = new List<string>();
							foreach (var ss in accumulateLines1) {
								if (ss.Count > j)
									add2.Add(ss[j]);
								else
									add2.Add("");
							}
							int k = 0;
							var a1 = new List<string>();
							if (arrowsTrains.Count > 0) {
								a1.Add(arrowsTrains[0]);
								foreach (var ss in accumulateLines2) {
									k++;
									string a2;
									if (ss.Count > j) {
										a2 = ss[j];
									} else if (string.IsNullOrEmpty(prestyleText) && string.IsNullOrEmpty(styles[k - 1])) {
										a2 = " ";
									} else if (string.IsNullOrEmpty(prestyleText) || string.IsNullOrEmpty(styles[k - 1])) {
										a2 = prestyleText + styles[k - 1];
									} else {
										a2 = prestyleText + "," + styles[k - 1];
									}
									var ac = new List<string>(a2.Split(new[] { "," }, StringSplitOptions.None));
									ac.Remove("_");
									ac.Remove(" __");
									ac.Remove("_ _");
									ac.Remove(" _ _");
									a2 = string.Join(",", ac.ToArray());
									a1.Add(a2);
									a1.Add(arrowsTrains[k]);
								}
								k++;
								for (; k < arrowsTrains.Count; k++) {
									add2.Add("");
									a1.Add(" ");
									a1.Add(arrowsTrains[k]);
								}
							}
							add2.Add(string.Join("", a1.ToArray()));
							multipage.Add(string.Join("\t", add2.ToArray()));
							repeat.Insert(rci, string.Join("\t", add2.ToArray()));
							pgli++;
							rci++;
						}
						// The rebuilt repeat list holds no spacer, so nothing may be removed
						// below.
						addSpaceline = false;
					}
					// Without a break the spacer is taken out again; it only served the test.
					if (addSpaceline)
						repeat.RemoveAt(rci);
				}

				// Every row, visible or not, goes on the page at the insertion point, and its new
				// footnote definitions go to the end.
				multipage.Insert(pgli, paragraph); pgli++;
				multipage.AddRange(footnoteDefsNotOut);
				toFront++;

				// "multipage-repeat-clear" empties the repeated set before this row may join it,
				// so the row can replace earlier repeated rows.
				if (prestyles.Contains("multipage-repeat-clear"))
					singlepage.Clear();
				// The repeated copy may differ: "multipage-visible" drops "invisible" and
				// "multipage-do-width-calculation" drops "no-width-calculation" from its row
				// styles, and the column segments are kept. A row styled
				// "invisible,multipage-repeat,multipage-visible|x" is hidden where it stands but
				// shown at the top of later pages.
				if (prestyles.Contains("multipage-repeat")) {
					var styls = new List<string>(prestyles);
					if (prestyles.Contains("multipage-visible"))
						styls.Remove("invisible");
					if (prestyles.Contains("multipage-do-width-calculation"))
						styls.Remove("no-width-calculation");
					var styl = string.Join(",", styls.ToArray()) + style.Remove(0, prestyleText.Length);
					var singlepart = new List<string>(paragraph.Split(new[] { "\t" }, StringSplitOptions.None));
					if (!noStyle) {
						singlepart.RemoveAt(singlepart.Count - 1);
						singlepart.Add(styl);
					}
					singlepage.Add(string.Join("\t", singlepart.ToArray()));
				}
			}
			// The last page is emitted if it holds any row.
			if (toFront > 0)
				addTimetable(string.Join(Environment.NewLine, multipage.ToArray()));
		}
	}
}
