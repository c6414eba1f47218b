/*
 * Turns a sign label text into a textured flat mesh and writes it out as a binary mesh plus XML
 * description files. FromString parses a string marked up with '^', '_' and parentheses, and calls
 * FromChar for each glyph to find its cell in a 10-column texture atlas.
 * GuessStringFromSignalbeschr can add that markup to plain text beforehand. UpdateVertices splits
 * the glyphs into lines, and UpdateVerticesLine lays each line out as quads centered around zero,
 * all sharing one deduplicated vertex list; Triangulate then turns the quads into triangle
 * indices. WriteToStandardFile runs these steps in that order, names the output with
 * GetFileNameBeschriftung and fills copied templates with the mesh counts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;

namespace ZusiCLIProject.FileLibrary.Zusi3.ZusiEditorExtensions
{
    /// <summary>
    /// One glyph of a label: its cell in the texture atlas and flags for how it is drawn. FromChar
    /// sets at most one of IsLineWrap, IsBlank, IsSpecialChar and IsSpecialLower; FromString sets
    /// IsUpper or IsLower afterwards.
    /// </summary>
    public struct SignalBeschriftungsData
    {
        /// <summary>
        /// Texture-space rectangle of the glyph's atlas cell; stays at its default empty value for
        /// line wraps, blanks and special chars.
        /// </summary>
        public RectangleF OriginRect { get; set; }

        /// <summary>
        /// Set by FromString for a glyph marked with '^'; UpdateVerticesLine draws it in the upper
        /// half with a 0.04 advance.
        /// </summary>
        public bool IsUpper { get; set; }

        public bool IsLower { get; set; }

        /// <summary>
        /// Set for chars in neither lookup table; UpdateVerticesLine gives '-', '/' and '\\' fixed
        /// texture corners and leaves every other special char at (0,0).
        /// </summary>
        public bool IsSpecialChar { get; set; }

        /// <summary>
        /// Set for a lowercase glyph found only in the second table, such as 'c';
        /// UpdateVerticesLine draws it smaller inside the normal slot.
        /// </summary>
        public bool IsSpecialLower { get; set; }

        public char DataChar { get; set; }

        public bool IsBlank { get; set; }

        /// <summary>
        /// Set for '\n'; UpdateVertices cuts lines at these glyphs.
        /// </summary>
        public bool IsLineWrap { get; set; }

        /// <summary>
        /// Adds superscript markup that FromString understands to plain text. Once a superscript is
        /// opened, every later char goes inside it, and the closing ')' is added after the loop.
        /// Example: "12ab" gives "12^(ab)", "IV2" gives "IV^(2)", and "A2" stays "A2".
        /// </summary>
        public static string GuessStringFromSignalbeschr(string s)
        {
            var res = new List<char>();

            bool foundDigit = false;
            bool foundLetter = false;
            bool foundSuperscript = false;

            foreach (var c in s)
            {
                // The first letter that follows digits opens the superscript, as with the 'a' in
                // "12a".
                if ((char.IsLetter(c) && foundDigit && !foundSuperscript && !foundLetter))
                {
                    res.Add('^');
                    res.Add('(');
                    res.Add(c);
                    foundSuperscript = true;
                }
                else
                if ((char.IsNumber(c) && !foundDigit && !foundSuperscript) && foundLetter)
                {
                    // The first digit after letters opens a superscript only when the text starts
                    // with 'I', 'V' or 'X'; otherwise it stays inline. res is never empty here,
                    // because a letter was already added.
                    if (res.Count > 0)
                    {
                        if (res[0] == 'I' || res[0] == 'V' || res[0] == 'X')
                        {
                            res.Add('^');
                            res.Add('(');
                            res.Add(c);
                            foundSuperscript = true;
                        }
                        else
                        {
                            res.Add(c);
                        }
                    }
                    else
                    {
                        res.Add(c);
                    }
                }
                else
                {
                    res.Add(c);
                }

                // The flags are updated after the branch, so a char only affects the chars that
                // come after it.
                foundDigit |= char.IsDigit(c);
                foundLetter |= char.IsLetter(c);
            }

            // At most one group is ever open, because foundSuperscript blocks both opening
            // branches, so one ')' closes it.
            if (foundSuperscript)
            {
                res.Add(')');
                foundSuperscript = false;
            }

            return new string(res.ToArray());
        }

        /// <summary>
        /// Parses marked-up text into glyphs. '^' marks the next glyph as superscript and '_' marks
        /// it as subscript; when followed by '(', the mark holds until ')'. The markup chars are
        /// consumed, so a literal '^', '_', '(' or ')' can't come out of this method. Example:
        /// "X^(ab)Y" gives four glyphs, and only the middle two are marked IsUpper.
        /// </summary>
        public static List<SignalBeschriftungsData> FromString(string s)
        {
            var res = new List<SignalBeschriftungsData>();

            //zusi-specific
            s = s.Replace("\r\n", "\n").Replace("\r", "\n");

            // isStart tells whether a '(' group is open; while it is, the marks carry from one
            // glyph to the next.
            bool isUp = false;
            bool isStart = false;
            bool isLow = false;
            foreach (char c in s)
            {
                if (c == '^')
                {
                    isUp = true; continue;
                }
                if (c == '_')
                {
                    isLow = true; continue;
                }
                if (c == '(')
                {
                    isStart = true; continue;
                }
                if (c == ')')
                {
                    // ')' clears every flag, so in "^(ab)c" the 'c' is plain; a ')' without a '('
                    // clears them the same way.
                    isStart = false; isUp = false; isLow = false; continue;
                }
                try
                {
                    var sbData = FromChar(c);
                    // When both '^' and '_' are pending, neither flag is set and the glyph is
                    // drawn at normal size.
                    if (isUp && !isLow)
                    {
                        sbData.IsUpper = true;
                    }
                    else if (isLow && !isUp)
                    {
                        sbData.IsLower = true;
                    }
                    res.Add(sbData);
                }
                finally
                {
                    // Clears single-glyph marks after each glyph, so "^ab" raises only the 'a'.
                    // Being in a finally, it also runs when FromChar throws.
                    if (!isStart)
                    {
                        isUp = false;
                        isLow = false;
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Classifies one char and finds its atlas cell. Each table holds 40 cells in 4 rows of 10:
        /// index / 10 gives the row and index % 10 the column. Each cell is 0.1 wide and 0.2 high,
        /// with a 0.08 by 0.14 glyph inset at (0.01, 0.03). Example: 'C' has index 2, so its rect
        /// starts at (0.21, 0.03); '1' has index 30, which is row 3 column 0, so its rect starts at
        /// (0.01, 0.63).
        /// </summary>
        public static SignalBeschriftungsData FromChar(char c)
        {
            string bigLetters = "ABCDEFGHIJKLMNOPQRSTUVWXYZna  1234567890";
            string smallLetters = "ABcDEFGHIJKLMNoPQRsTuvwxYzna  1234567890";

            var indexInBig = bigLetters.IndexOf(c);
            var indexInSmall = smallLetters.IndexOf(c);

            var res = new SignalBeschriftungsData
            {
                DataChar = c
            };

            // Line breaks and blanks return before the tables are used, so their OriginRect stays
            // empty; the spaces inside the tables are never reached.
            if (c == '\n' || c == '\r')
            {
                res.IsLineWrap = true;
                return res;
            }

            if (c == ' ')
            {
                res.IsBlank = true;
                return res;
            }

            // Anything in neither table becomes a special char with no rect. This covers most
            // lowercase letters and all punctuation.
            if (indexInBig < 0 && indexInSmall < 0)
            {
                res.IsSpecialChar = true;

                return res;
            }

            // Reached only for a char that is in the second table but not the first. The first
            // table wins when both contain the char, as for 'n', 'a' and the digits.
            if (indexInBig < 0)
            {
                res.IsSpecialLower = true;
                var vert = indexInSmall / 10;
                var horiz = indexInSmall % 10;
                res.OriginRect = new RectangleF(
                    0.1f * horiz + 0.01f, 0.2f * vert + 0.03f,
                    0.08f, 0.14f
                );
            }
            else
            {
                var vert = indexInBig / 10;
                var horiz = indexInBig % 10;
                res.OriginRect = new RectangleF(
                    0.1f * horiz + 0.01f, 0.2f * vert + 0.03f,
                    0.08f, 0.14f
                );
            }

            return res;
        }

        /// <summary>
        /// Returns the width of a line as a negative number, because glyphs advance toward -Y. Each
        /// superscript or subscript counts 0.04 and every other glyph 0.08, blanks included.
        /// Example: "12^(a)" measures -0.08 - 0.08 - 0.04 = -0.20. Only the advance is counted, not
        /// the wider quads drawn in UpdateVerticesLine.
        /// </summary>
        public static float MeasureBeschriftungsDatas(IEnumerable<SignalBeschriftungsData> beschriftungsDatas)
        {
            var result = 0.0f;

            foreach (var item in beschriftungsDatas)
            {
                if (item.IsUpper)
                {
                    result -= 0.04f;
                }
                else
                if (item.IsLower)
                {
                    result -= 0.04f;
                }
                else
                {
                    result -= 0.08f;
                }
            }

            return result;

        }

        /// <summary>
        /// Lays out multi-line text by cutting it at line wraps and calling UpdateVerticesLine for
        /// each line with its own Z offset, 0.28 apart. Every line appends to the same vertices
        /// list, so indices stay valid across lines, and polygonIndices collects the quads of all
        /// lines in order. A trailing line wrap produces an empty last line with no quads.
        /// </summary>
        public static void UpdateVertices(
            out List<IEnumerable<int>> polygonIndices,
            ref List<Vertex> vertices, IEnumerable<SignalBeschriftungsData> beschriftungsDatas
            )
        {
            // The input is enumerated here and again below, so it must yield the same glyphs both
            // times.
            int numLines = beschriftungsDatas.Count(d => d.IsLineWrap) + 1;
            if (numLines <= 1)
            {
                UpdateVerticesLine(out polygonIndices, ref vertices, beschriftungsDatas, 0);
                return;
            }
            
            // Z offset of the top line that centers the block on Z = 0, which works out to
            // (numLines - 1) * 0.14. Three lines get offsets 0.28, 0 and -0.28; two lines get 0.14
            // and -0.14.
            float fHoffset = (numLines - 1) * 0.14f * 2 * 0.5f;

            polygonIndices = new List<IEnumerable<int>>();
            
            List<SignalBeschriftungsData> buffer = new List<SignalBeschriftungsData>();

            foreach (var beschriftungsData in beschriftungsDatas)
            {
                // The wrap glyph itself is never passed on, so it adds no width to the line it
                // ends.
                if (beschriftungsData.IsLineWrap)
                {
                    List<IEnumerable<int>> innerPolygonIndices;
                    UpdateVerticesLine(out innerPolygonIndices, ref vertices, buffer, fHoffset);
                    polygonIndices.AddRange(innerPolygonIndices);
                    fHoffset -= 0.14f * 2;
                    buffer.Clear();
                    continue;
                }
                buffer.Add(beschriftungsData);
            }
            
            // Emits the text after the last wrap, which the loop never flushes.
            List<IEnumerable<int>> polygonIndicesLast;
            UpdateVerticesLine(out polygonIndicesLast, ref vertices, buffer, fHoffset);
            polygonIndices.AddRange(polygonIndicesLast);
        }

        /// <summary>
        /// Builds one quad per non-blank glyph in the plane X = 0 with normal (-1, 0, 0). It starts
        /// at +width/2 and walks toward -Y, so the line is centered on Y = 0, and a full glyph
        /// spans Z from hoffset - 0.14 to hoffset + 0.14. A new corner is appended to vertices
        /// unless an equal vertex already exists, and polygonIndices gets four indices per quad. If
        /// vertices is null, a new list is created.
        /// </summary>
        public static void UpdateVerticesLine(
            out List<IEnumerable<int>> polygonIndices,
            ref List<Vertex> vertices, IEnumerable<SignalBeschriftungsData> beschriftungsDatas,
            float hoffset
            )
        {
            polygonIndices = new List<IEnumerable<int>>();

            if (vertices == null)
            {
                vertices = new List<Vertex>();
            }

            PointF[] innertexture;
            Location[] innerpositions;
            Location[] innernormals;

            // Every vertex gets this zero point as its Texture2.
            var planeNormal = new PointF(0, 0);

            // The measured width is negative, so x starts positive; for "12^(a)" it starts at
            // 0.10.
            var x = -MeasureBeschriftungsDatas(beschriftungsDatas) / 2;

            foreach (var beschriftungsData in beschriftungsDatas)
            {
                innertexture = new PointF[4];
                // Special chars other than '-', '/' and '\\' keep four (0,0) texture corners, but
                // their quad is still emitted.
                if (beschriftungsData.IsSpecialChar)
                {
                    if (beschriftungsData.DataChar == '-')
                    {
                        innertexture[0] = new PointF(0.9f, 0.055f);
                        innertexture[1] = new PointF(0.9f, 0.155f);
                        innertexture[2] = new PointF(0.8f, 0.155f);
                        innertexture[3] = new PointF(0.8f, 0.055f);
                    }

                    // The slash corners form a sheared quad in texture space; '\\' uses the same
                    // corner values as '/' in mirrored order.
                    if (beschriftungsData.DataChar == '/')
                    {
                        innertexture[0] = new PointF(0.76500005f, 0.029999999f);
                        innertexture[1] = new PointF(0.86500001f, 0.029999999f);
                        innertexture[2] = new PointF(0.93499994f, 0.17f);
                        innertexture[3] = new PointF(0.83500004f, 0.17f);
                    }

                    if (beschriftungsData.DataChar == '\\')
                    {
                        innertexture[0] = new PointF(0.83500004f, 0.029999999f);
                        innertexture[1] = new PointF(0.93499994f, 0.029999999f);
                        innertexture[2] = new PointF(0.86500001f, 0.17f);
                        innertexture[3] = new PointF(0.76500005f, 0.17f);
                    }
                }
                else
                {
                    // Corners run top-left, top-right, bottom-right, bottom-left of the atlas
                    // rect. The position corners below use the same order, so the texture's left
                    // edge lands at the larger Y.
                    innertexture[0] = new PointF(beschriftungsData.OriginRect.Left, beschriftungsData.OriginRect.Top);
                    innertexture[1] = new PointF(beschriftungsData.OriginRect.Right, beschriftungsData.OriginRect.Top);
                    innertexture[2] = new PointF(beschriftungsData.OriginRect.Right, beschriftungsData.OriginRect.Bottom);
                    innertexture[3] = new PointF(beschriftungsData.OriginRect.Left, beschriftungsData.OriginRect.Bottom);
                }
                innerpositions = new Location[4];
                innernormals = new Location[4];

                // Every corner sits at X = 0 and faces -X; Y and Z are set per glyph type below.
                for (int i = 0; i < innertexture.Length; i++)
                {
                    innerpositions[i] = new Location();
                    innerpositions[i].X = 0.0f;
                    innernormals[i] = new Location();
                    innernormals[i].X = -1.0f;
                    innernormals[i].Y = 0.0f;
                    innernormals[i].Z = 0.0f;
                }

                // Glyphs from the second table are inset within the same slot, while the advance
                // stays the same.
                int lowerOffs = beschriftungsData.IsSpecialLower ? 1 : 0;

                // Superscripts fill the upper half, Z 0..0.14, and are 0.05 wide with a 0.04
                // advance. That advance must match the 0.04 in MeasureBeschriftungsDatas or the
                // centering drifts.
                if (beschriftungsData.IsUpper)
                {
                    innerpositions[0].Y = x - 0.01f * lowerOffs;
                    innerpositions[1].Y = x - 0.05f + 0.01f * lowerOffs;
                    innerpositions[2].Y = x - 0.05f + 0.01f * lowerOffs;
                    innerpositions[3].Y = x - 0.01f * lowerOffs;

                    innerpositions[0].Z = hoffset + 0.14f - 0.05f * lowerOffs;
                    innerpositions[1].Z = hoffset + 0.14f - 0.05f * lowerOffs;
                    innerpositions[2].Z = hoffset + 0.00f;
                    innerpositions[3].Z = hoffset + 0.00f;


                    x -= 0.04f;
                }
                else if (beschriftungsData.IsLower)
                {
                    // Subscripts fill the lower half, Z from -0.14 to 0, with the same 0.05 width
                    // and 0.04 advance as superscripts.
                    innerpositions[0].Y = x - 0.01f * lowerOffs;
                    innerpositions[1].Y = x - 0.05f + 0.01f * lowerOffs;
                    innerpositions[2].Y = x - 0.05f + 0.01f * lowerOffs;
                    innerpositions[3].Y = x - 0.01f * lowerOffs;

                    innerpositions[0].Z = hoffset + 0.00f - 0.05f * lowerOffs;
                    innerpositions[1].Z = hoffset + 0.00f - 0.05f * lowerOffs;
                    innerpositions[2].Z = hoffset + -0.14f;
                    innerpositions[3].Z = hoffset + -0.14f;

                    x -= 0.04f;
                }
                else
                {
                    // A full glyph is 0.10 wide but advances only 0.08, so neighbouring glyphs
                    // overlap by 0.02. For a second-table lowercase glyph, the quad shrinks to
                    // 0.06 wide and to Z from -0.13 to 0.02.
                    innerpositions[0].Y = x - 0.02f * lowerOffs;
                    innerpositions[1].Y = x - 0.10f + 0.02f * lowerOffs;
                    innerpositions[2].Y = x - 0.10f + 0.02f * lowerOffs;
                    innerpositions[3].Y = x - 0.02f * lowerOffs;

                    innerpositions[0].Z = hoffset + 0.14f - 0.12f * lowerOffs;
                    innerpositions[1].Z = hoffset + 0.14f - 0.12f * lowerOffs;
                    innerpositions[2].Z = hoffset + -0.14f + 0.01f * lowerOffs;
                    innerpositions[3].Z = hoffset + -0.14f + 0.01f * lowerOffs;

                    x -= 0.08f;
                }

                // Blanks only move x forward and add no quad.
                if (!beschriftungsData.IsBlank)
                {
                    Vertex[] innervertices = new Vertex[4];
                    for (int i = 0; i < innertexture.Length; i++)
                    {
                        innervertices[i] = new Vertex();
                        innervertices[i].Location = innerpositions[i];
                        innervertices[i].Normal = innernormals[i];
                        innervertices[i].Texture1 = innertexture[i];
                        innervertices[i].Texture2 = planeNormal;
                    }

                    var innerpolygonindices = new int[4];
                    for (int i = 0; i < innertexture.Length; i++)
                    {
                        // IndexOf compares with Vertex.Equals, so a corner equal to any earlier
                        // vertex, on this line or a previous one, reuses that index. The search is
                        // linear over the whole list.
                        int index = vertices.IndexOf(innervertices[i]);
                        if (index < 0)
                        {
                            index = vertices.Count;
                            vertices.Add(innervertices[i]);
                        }
                        innerpolygonindices[i] = index;
                    }

                    polygonIndices.Add(innerpolygonindices);
                }
            }
        }

        /// <summary>
        /// Splits each polygon into triangles by taking alternately from its front and its back. A
        /// quad a,b,c,d gives (a,b,d) and (b,c,d); a pentagon a,b,c,d,e gives (a,b,e), (b,d,e) and
        /// (b,c,d). Polygons with fewer than three indices add nothing. Each polygon is copied
        /// first, so the input is not changed.
        /// </summary>
        public static List<int> Triangulate(IEnumerable<IEnumerable<int>> polygonIndices)
        {
            var result = new List<int>();

            foreach (var polygon in polygonIndices)
            {
                var polyindices = new List<int>(polygon);

                while (polyindices.Count > 2)
                {
                    result.Add(polyindices[0]);
                    result.Add(polyindices[1]);
                    result.Add(polyindices[polyindices.Count - 1]);
                    polyindices.RemoveAt(0);
                    if (polyindices.Count > 2)
                    {
                        result.Add(polyindices[0]);
                        result.Add(polyindices[polyindices.Count - 2]);
                        result.Add(polyindices[polyindices.Count - 1]);
                        polyindices.RemoveAt(polyindices.Count - 1);
                    }

                }
            }

            return result;
        }

        /// <summary>
        /// Builds a file name from glyphs. Uppercase ASCII letters and digits have an empty type; a
        /// lowercase ASCII letter adds "Lower", and a superscript or subscript puts "Sup" or "Sub"
        /// in front of it. A type token, set off by '_', is written only when the type differs from
        /// the previous glyph's, followed by the char itself. Example: "12^(a)" gives
        /// "12_SupLower_a".
        /// </summary>
        public static string GetFileNameBeschriftung(List<SignalBeschriftungsData> inp)
        {
            string name = "";

            string lastType = "";

            foreach (var sbd in inp)
            {
                string type = "";
                if (sbd.IsUpper)
                {
                    type += "Sup";
                }
                
                if (sbd.IsLower)
                {
                    type += "Sub";
                }

                // These two branches leave type unchanged; they only keep uppercase letters and
                // digits out of the lowercase and special branches.
                if ("ABCDEFGHIJKLMNOPQRSTUVWXYZ".Contains(sbd.DataChar))
                {
                    type = type ?? "";
                }
                else if ("1234567890".Contains(sbd.DataChar))
                {
                    type = type ?? "";
                }
                else if ("ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToLower().Contains(sbd.DataChar))
                {
                    type += "Lower";
                }
                else
                {
                    // Any other char becomes its own "_"-delimited token. Only ASCII letters and
                    // digits appear as they are. Everything else, non-ASCII letters included,
                    // becomes a word or "Char" plus the UTF-32 code in hex, so '.' becomes
                    // "Char2E". lastType is cleared here, so the next glyph names its type
                    // again: "A-B" gives "A_Minus_B" and "^A-^B" gives "Sup_A_Minus_Sup_B".
                    if(!string.IsNullOrEmpty(name) && !name.EndsWith("_"))
                    {
                        name += "_";
                    }

                    name += type;

                    if (sbd.IsLineWrap)
                    {
                        name += "NewLine";
                    }
                    else if (sbd.DataChar == '_')
                    {
                        name += "Underscore";
                    }
                    else if (sbd.DataChar == '-')
                    {
                        name += "Minus";
                    }
                    else if (sbd.DataChar == '/')
                    {
                        name += "Slash";
                    }
                    else if (sbd.DataChar == '\\')
                    {
                        name += "Backslash";
                    }
                    else if (sbd.DataChar == ' ')
                    {
                        name += "Space";
                    }
                    else
                    {
                        name += "Char" + BitConverter.ToUInt32(Encoding.UTF32.GetBytes(new char[] { sbd.DataChar }), 0).ToString("X");
                    }

                    name += "_";
                    lastType = "";

                    continue;

                }

                // Going back to a plain glyph writes only the separator, so "^aB" gives
                // "SupLower_a_B".
                if (type != lastType)
                {
                    if (!string.IsNullOrEmpty(name) && !name.EndsWith("_"))
                    {
                        name += "_";
                    }

                    name += type;

                    if (!string.IsNullOrEmpty(type))
                    {
                        name += "_";
                    }

                    lastType = type;
                }

                name += sbd.DataChar;
            }

            // Removes the '_' that a special-char token leaves when it is the last glyph.
            if (name.EndsWith("_"))
            {
                name = name.Remove(name.Length - 1);
            }

            return name;
        }

        /// <summary>
        /// Paths of the three LOD description files, relative to the data folder and without a
        /// leading separator.
        /// </summary>
        public struct WriteToStandardFileResult
        {
            public string GrossRelativFileName { get; set; }

            public string MittelRelativFileName { get; set; }

            public string KleinRelativFileName { get; set; }
        }

        /// <summary>
        /// Builds the mesh and writes all output under the first entry of Datei.GetZusiDataDirs()
        /// plus saveDirWithStartingSlash. That argument must start with one separator char, because
        /// Remove(0, 1) strips it for the relative paths; an empty value makes Remove throw.
        /// File.Create and File.WriteAllText overwrite existing files. TextBasis gets the binary
        /// .lod1.lsb and its .lod1.ls3, while TextGross, TextMittel and TextKlein each get a
        /// .lod.ls3 built from a template.
        /// </summary>
        public static WriteToStandardFileResult WriteToStandardFile(List<SignalBeschriftungsData> data, string saveDirWithStartingSlash)
        {
            List<Vertex> vertices = null;

            var polyind = new List<IEnumerable<int>>();

            // vertices stays null until this call fills it; MultiDataToStream and vertices.Count
            // further down depend on that.
            UpdateVertices(out polyind, ref vertices, data);

            var indices = Triangulate(polyind);

            var filenamebeschriftung = GetFileNameBeschriftung(
                            data
                        );

            var zusiDataDirs = Datei.GetZusiDataDirs();

            Directory.CreateDirectory(zusiDataDirs[0] + saveDirWithStartingSlash + "\\TextBasis");
            Directory.CreateDirectory(zusiDataDirs[0] + saveDirWithStartingSlash + "\\TextGross");
            Directory.CreateDirectory(zusiDataDirs[0] + saveDirWithStartingSlash + "\\TextMittel");
            Directory.CreateDirectory(zusiDataDirs[0] + saveDirWithStartingSlash + "\\TextKlein");

            // The .lsb holds the vertex records followed directly by the ushort indices, with no
            // header or counts; the counts go into the MeshV and MeshI attributes below.
            using (var stream = File.Create(zusiDataDirs[0] + saveDirWithStartingSlash + "\\TextBasis\\" + filenamebeschriftung + ".lod1.lsb"))
            {
                //write vertex buffer
                SignalBeschriftungsData.Vertex.MultiDataToStream(stream, vertices);

                //write index buffer
                SignalBeschriftungsData.Vertex.IndicesToStream(stream, indices);
            }

            // copy and modify the xml description files ...

            string infoEnd_Replacement = 
                "<AutorEintrag AutorID=\"-1\" AutorName=\"Tool-generiert\"/>\r\n</Info>";
            string aend;
            // Templates are looked up across all data dirs through Datei.TryFindFirstExistingFile,
            // while output always goes to the first dir.
            aend = File.ReadAllText(
                Datei.TryFindFirstExistingFile(
                zusiDataDirs,
                @"\Signals\Deutschland\Signalbeschriftung\Beschriftungen\Gross\Sigbeschr_0.lod1.ls3"
                ), Encoding.UTF8);

            // This .lod1.ls3 sits next to the .lsb in TextBasis, so the bare name is enough.
            aend = aend.Replace("Sigbeschr_0", filenamebeschriftung);

            // These replacements match only the literal text MeshV="4" and MeshI="6"; a template
            // with other values keeps its counts unchanged.
            aend = aend.Replace("MeshV=\"4\"", "MeshV =\"" + vertices.Count.ToString() + "\"");
            aend = aend.Replace("MeshI=\"6\"", "MeshI =\"" + indices.Count.ToString() + "\"");

            // Replace inserts the author entry before every closing </Info> in the text.
            aend = aend.Replace("</Info>", infoEnd_Replacement);

            File.WriteAllText(zusiDataDirs[0] + saveDirWithStartingSlash + "\\TextBasis\\" + filenamebeschriftung + ".lod1.ls3",
                aend, Encoding.UTF8);

            //lod         

            aend = File.ReadAllText(
                Datei.TryFindFirstExistingFile(
                zusiDataDirs,
                @"\Signals\Deutschland\Signalbeschriftung\Beschriftungen\Gross\Sigbeschr_0.lod.ls3"
                ), Encoding.UTF8);

            // This LOD file lives in TextGross, so it points at the TextBasis mesh through a path
            // relative to the data folder.
            aend = aend.Replace("Sigbeschr_0", 
                saveDirWithStartingSlash.Remove(0, 1) + "\\TextBasis\\" + filenamebeschriftung);


            aend = aend.Replace("MeshV=\"4\"", "MeshV =\"" + vertices.Count.ToString() + "\"");
            aend = aend.Replace("MeshI=\"6\"", "MeshI =\"" + indices.Count.ToString() + "\"");

            aend = aend.Replace("</Info>", infoEnd_Replacement);

            File.WriteAllText(zusiDataDirs[0] + saveDirWithStartingSlash + "\\TextGross\\" + filenamebeschriftung + ".lod.ls3",
                aend, Encoding.UTF8);

            //lodmittel
            aend = File.ReadAllText(
                Datei.TryFindFirstExistingFile(
                zusiDataDirs,
                @"\Signals\Deutschland\Signalbeschriftung\Beschriftungen\Mittel\Sigbeschr_0-mittel.lod.ls3"
                ), Encoding.UTF8);

            // The mittel template refers to the Gross base mesh by its full relative path, so that
            // whole path is swapped for the new TextBasis one; the klein template below is handled
            // the same way.
            aend = aend.Replace(@"Signals\Deutschland\Signalbeschriftung\Beschriftungen\Gross\Sigbeschr_0",
                saveDirWithStartingSlash.Remove(0, 1) + "\\TextBasis\\" + filenamebeschriftung);


            aend = aend.Replace("MeshV=\"4\"", "MeshV =\"" + vertices.Count.ToString() + "\"");
            aend = aend.Replace("MeshI=\"6\"", "MeshI =\"" + indices.Count.ToString() + "\"");

            aend = aend.Replace("</Info>", infoEnd_Replacement);

            File.WriteAllText(zusiDataDirs[0] + saveDirWithStartingSlash + "\\TextMittel\\" + filenamebeschriftung + ".lod.ls3",
                aend, Encoding.UTF8);

            //lodklein
            aend = File.ReadAllText(
                Datei.TryFindFirstExistingFile(
                zusiDataDirs,
                @"\Signals\Deutschland\Signalbeschriftung\Beschriftungen\Klein\Sigbeschr_0-klein.lod.ls3"
                ), Encoding.UTF8);

            aend = aend.Replace(@"Signals\Deutschland\Signalbeschriftung\Beschriftungen\Gross\Sigbeschr_0",
                saveDirWithStartingSlash.Remove(0, 1) + "\\TextBasis\\" + filenamebeschriftung);


            aend = aend.Replace("MeshV=\"4\"", "MeshV =\"" + vertices.Count.ToString() + "\"");
            aend = aend.Replace("MeshI=\"6\"", "MeshI =\"" + indices.Count.ToString() + "\"");

            aend = aend.Replace("</Info>", infoEnd_Replacement);

            File.WriteAllText(zusiDataDirs[0] + saveDirWithStartingSlash + "\\TextKlein\\" + filenamebeschriftung + ".lod.ls3",
                aend, Encoding.UTF8);

            return new WriteToStandardFileResult()
            {
                GrossRelativFileName = saveDirWithStartingSlash.Remove(0, 1) + "\\TextGross\\" + filenamebeschriftung + ".lod.ls3",
                MittelRelativFileName = saveDirWithStartingSlash.Remove(0, 1) + "\\TextMittel\\" + filenamebeschriftung + ".lod.ls3",
                KleinRelativFileName = saveDirWithStartingSlash.Remove(0, 1) + "\\TextKlein\\" + filenamebeschriftung + ".lod.ls3"
            };
        }

        /// <summary>
        /// One mesh vertex with a position, a normal and two texture coordinate pairs. It compares
        /// by value so that UpdateVerticesLine can share equal corners.
        /// </summary>
        public struct Vertex
        {
            public Location Location { get; set; }
            public Location Normal { get; set; }
            public PointF Texture1 { get; set; }
            public PointF Texture2 { get; set; }

            public static bool operator ==(Vertex v1, Vertex v2)
            {
                return v1.Equals(v2);
            }

            public static bool operator !=(Vertex v1, Vertex v2)
            {
                return !v1.Equals(v2);
            }

            /// <summary>
            /// Positions and normals are compared component by component with exact float equality.
            /// One null and one non-null Location or Normal count as different; two nulls count as
            /// equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null || GetType() != obj.GetType())
                {
                    return false;
                }

                Vertex o = (Vertex)obj;

                if ((Location == null) != (o.Location == null) || (Normal == null) != (o.Normal == null))
                {
                    return false;
                }

                if (Location != null)
                {
                    if (Location.X != o.Location.X || Location.Y != o.Location.Y || Location.Z != o.Location.Z)
                    {
                        return false;
                    }
                }

                if (Normal != null)
                {
                    if (Normal.X != o.Normal.X || Normal.Y != o.Normal.Y || Normal.Z != o.Normal.Z)
                    {
                        return false;
                    }
                }

                return Texture1 == o.Texture1 && Texture2 == o.Texture2;

            }

            /// <summary>
            /// XORs the same fields that Equals compares, so equal vertices get equal hashes.
            /// </summary>
            public override int GetHashCode()
            {
                int res = Texture1.GetHashCode() ^ Texture2.GetHashCode();
                if (Location != null)
                {
                    res = res ^ Location.X.GetHashCode() ^ Location.Y.GetHashCode() ^ Location.Z.GetHashCode();
                }
                if (Normal != null)
                {
                    res = res ^ Normal.X.GetHashCode() ^ Normal.Y.GetHashCode() ^ Normal.Z.GetHashCode();
                }
                return res;
            }

            /// <summary>
            /// Writes 40 bytes: position XYZ, normal XYZ, Texture1 XY and Texture2 XY, each a
            /// 4-byte float in BitConverter's machine byte order. A null Location or Normal is
            /// written as three zeros.
            /// </summary>
            public void ToStream(Stream stream)
            {
                stream.Write(BitConverter.GetBytes(Location != null ? this.Location.X : 0.0f), 0, 4);
                stream.Write(BitConverter.GetBytes(Location != null ? this.Location.Y : 0.0f), 0, 4);
                stream.Write(BitConverter.GetBytes(Location != null ? this.Location.Z : 0.0f), 0, 4);

                stream.Write(BitConverter.GetBytes(Normal != null ? Normal.X : 0.0f), 0, 4);
                stream.Write(BitConverter.GetBytes(Normal != null ? Normal.Y : 0.0f), 0, 4);
                stream.Write(BitConverter.GetBytes(Normal != null ? Normal.Z : 0.0f), 0, 4);

                stream.Write(BitConverter.GetBytes(Texture1.X), 0, 4);
                stream.Write(BitConverter.GetBytes(Texture1.Y), 0, 4);

                stream.Write(BitConverter.GetBytes(Texture2.X), 0, 4);
                stream.Write(BitConverter.GetBytes(Texture2.Y), 0, 4);
            }

            public static void MultiDataToStream(Stream stream, IEnumerable<Vertex> vertices)
            {
                foreach (var vert in vertices)
                {
                    vert.ToStream(stream);
                }
            }

            /// <summary>
            /// Each index becomes 2 bytes. The cast keeps only the low 16 bits, so index 65536 is
            /// written as 0 unless checked arithmetic is enabled.
            /// </summary>
            public static void IndicesToStream(Stream stream, IEnumerable<int> vertexIndices)
            {
                foreach (var ind in vertexIndices)
                {
                    stream.Write(BitConverter.GetBytes((ushort)ind), 0, 2);
                }
            }
        }
    }
}
