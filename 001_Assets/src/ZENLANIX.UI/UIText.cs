/*
 * Callers set the static fields, call Update to derive the scaled glyph height, horizontal spacing
 * and line height, and then wrap, measure or print. All four steps use the same glyph advances, so
 * a wrapped line measures no wider than rectWidth and prints at that width. With encoding on,
 * [rrggbb], [rrggbbaa] and [-] tags take no width and change only the print colour. Because every
 * setting and derived value is static, two layouts can't be interleaved.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace ZENLANIX.UI
{
    // Text layout behind UILabel, set up through static settings for one label at a time: glyph widths from the
    // dynamic font, wrapping to rectWidth, clipping to rectHeight / maxLines, printed size and glyph quads.
    public static class UIText
    {
        public enum Alignment
        {
            TopLeft,
            TopCenter,
            TopRight,
            MiddleLeft,
            MiddleCenter,
            MiddleRight,
            BottomLeft,
            BottomCenter,
            BottomRight,
        }

        public enum SymbolStyle
        {
            None,
            Uncolored,
            Colored,
        }

        public static Font dynamicFont;
        public static int fontSize = 16;
        public static float fontScale = 1f;
        public static FontStyle fontStyle = FontStyle.Normal;
        public static Alignment alignment = Alignment.TopLeft;
        public static SymbolStyle symbolStyle = SymbolStyle.None;
        /// <summary>
        /// 1000000 works as "no limit". Print then aligns within the printed size instead of the
        /// rect.
        /// </summary>
        public static int rectWidth = 1000000;
        public static int rectHeight = 1000000;
        /// <summary>
        /// 0 means no line limit.
        /// </summary>
        public static int maxLines = 0;
        public static int spacingX = 0;
        public static int spacingY = 0;
        public static bool encoding = false;
        public static bool premultiply = false;
        public static bool gradient = false;
        public static Color gradientTop = Color.white;
        public static Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);
        public static Color tint = Color.white;
        public static int pixelDensity = 1;

        /// <summary>
        /// Stale until Update runs, so Update must follow any change to fontSize, fontScale,
        /// spacingX or spacingY. For example, size 16, scale 1.5 and spacingY 4 give finalSize 24
        /// and finalLineHeight 30.
        /// </summary>
        static float finalSize;
        static float finalSpacingX;
        static float finalLineHeight;

        public static void Update()
        {
            Update(true);
        }

        public static void Update(bool request)
        {
            finalSize = fontSize * fontScale;
            finalSpacingX = spacingX * fontScale;
            finalLineHeight = (fontSize + spacingY) * fontScale;
        }

        static bool GetGlyph(char ch, out CharacterInfo info)
        {
            info = new CharacterInfo();
            // A missing font, or a character the font can't report, gives false, and callers treat
            // that glyph as zero-width.
            return dynamicFont != null && dynamicFont.GetCharacterInfo(ch, out info, fontSize, fontStyle);
        }

        static float GlyphAdvance(char ch)
        {
            CharacterInfo info;
            // The advance includes the spacing after the glyph. For example, width 10, scale 1.5
            // and spacingX 2 give 15 + 3 = 18.
            return GetGlyph(ch, out info) ? info.width * fontScale + finalSpacingX : 0f;
        }

        static bool IsHex(string text, int start, int count)
        {
            for (int i = start; i < start + count; ++i)
            {
                if (!System.Uri.IsHexDigit(text[i])) return false;
            }
            return true;
        }

        // Length of the colour tag ([rrggbb], [rrggbbaa] or [-]) at index, 0 when there is none.
        static int ParseSymbol(string text, int index)
        {
            if (!encoding || text[index] != '[') return 0;
            // The bounds checks make sure the closing bracket exists before any index is read.
            // "[-]" is tested first, and an 8-digit tag fails the 6-digit test because its eighth
            // character is a digit rather than ']'.
            if (index + 2 < text.Length && text[index + 1] == '-' && text[index + 2] == ']') return 3;
            if (index + 7 < text.Length && text[index + 7] == ']' && IsHex(text, index + 1, 6)) return 8;
            if (index + 9 < text.Length && text[index + 9] == ']' && IsHex(text, index + 1, 8)) return 10;
            return 0;
        }

        static Color ParseColor(string text, int index, int length)
        {
            Color c = new Color(0f, 0f, 0f, 1f);
            // Each hex pair becomes 0..1, so "ff8000" gives r 1, g about 0.5, b 0. Alpha stays 1
            // unless the tag has 8 digits.
            c.r = System.Convert.ToInt32(text.Substring(index + 1, 2), 16) / 255f;
            c.g = System.Convert.ToInt32(text.Substring(index + 3, 2), 16) / 255f;
            c.b = System.Convert.ToInt32(text.Substring(index + 5, 2), 16) / 255f;
            if (length == 10) c.a = System.Convert.ToInt32(text.Substring(index + 7, 2), 16) / 255f;
            return c;
        }

        static bool IsWide(char ch)
        {
            // Code points from 0x2E80 up count as wide, and lines may break before or after them
            // without a space.
            return ch >= 0x2E80;
        }

        static float Measure(string line)
        {
            float w = 0f;
            for (int i = 0; i < line.Length; ++i)
            {
                int tag = ParseSymbol(line, i);
                if (tag > 0) { i += tag - 1; continue; }
                w += GlyphAdvance(line[i]);
            }
            // One spacing is taken off because spacing only falls between glyphs. For example,
            // "ab" with advances of 18 that include a spacing of 3 measures 36 - 3 = 33.
            return line.Length > 0 && w > 0f ? w - finalSpacingX : w;
        }

        public static bool WrapText(string text, out string finalText)
        {
            return WrapText(text, out finalText, false);
        }

        // Breaks text into lines no wider than rectWidth (at spaces, around wide characters, else anywhere) and
        // keeps only the lines that fit in rectHeight and maxLines. Answers whether all of the text fits.
        public static bool WrapText(string text, out string finalText, bool keepCharCount)
        {
            finalText = string.Empty;
            // An empty rect or a line height under one pixel fits nothing.
            if (rectWidth < 1 || rectHeight < 1 || finalLineHeight < 1f) return false;
            float height = maxLines > 0 ? Mathf.Min(rectHeight, finalLineHeight * maxLines) : rectHeight;
            int maxLineCount = maxLines > 0 ? maxLines : 1000000;
            // The 0.01 keeps rounding error from losing a line, so 90 / 30 computed as 2.9999
            // still gives 3. With rectHeight 100, line height 30 and no maxLines, floor(3.33 +
            // 0.01) = 3 lines.
            maxLineCount = Mathf.FloorToInt(Mathf.Min(maxLineCount, height / finalLineHeight) + 0.01f);
            // Empty text always fits. Non-empty text fits nowhere when no line is available.
            if (maxLineCount == 0 || string.IsNullOrEmpty(text)) return string.IsNullOrEmpty(text);

            List<string> lines = new List<string>();
            StringBuilder line = new StringBuilder();
            float width = 0f;
            int breakAt = -1;
            bool fits = true;
            for (int i = 0; i < text.Length && fits; ++i)
            {
                char ch = text[i];
                int tag = ParseSymbol(text, i);
                if (tag > 0)
                {
                    // Tags are copied into the line but add no width.
                    line.Append(text, i, tag);
                    i += tag - 1;
                    continue;
                }
                if (ch == '\n')
                {
                    if (!AddLine(lines, line.ToString(), maxLineCount)) { fits = false; break; }
                    line.Length = 0;
                    width = 0f;
                    breakAt = -1;
                    continue;
                }
                float w = GlyphAdvance(ch);
                // width holds full advances, trailing spacing included, so the last glyph's
                // spacing is taken off before comparing with rectWidth.
                if (line.Length > 0 && width + w - finalSpacingX > rectWidth)
                {
                    string s = line.ToString();
                    string rest = string.Empty;
                    // A break point after the first character moves the tail into the next line. A
                    // space or wide character at the overflow, or no break point, breaks right at
                    // the overflowing character. For example, with advances of 20, no spacing and
                    // rectWidth 100, "abc de" overflows at 'e', so "abc" stays and "d" carries on
                    // with "de".
                    if (ch != ' ' && !IsWide(ch) && breakAt > 0 && breakAt < s.Length)
                    {
                        rest = s.Substring(breakAt).TrimStart(' ');
                        s = s.Substring(0, breakAt);
                    }
                    if (!AddLine(lines, s.TrimEnd(' '), maxLineCount)) { fits = false; break; }
                    line.Length = 0;
                    line.Append(rest);
                    // The spacing Measure dropped is added back, so width again holds full
                    // advances.
                    width = Measure(rest) + (rest.Length > 0 ? finalSpacingX : 0f);
                    breakAt = -1;
                    // A space that caused the break is not carried to the start of the new line.
                    if (ch == ' ' && line.Length == 0) continue;
                }
                // breakAt is set before a wide character and after a space or wide character. It
                // counts positions in line, tags included.
                if (IsWide(ch)) breakAt = line.Length;
                line.Append(ch);
                width += w;
                if (ch == ' ' || IsWide(ch)) breakAt = line.Length;
            }
            // When some lines did not fit, finalText still holds the ones that did and the result
            // is false.
            if (fits && line.Length > 0) fits = AddLine(lines, line.ToString(), maxLineCount);
            finalText = string.Join("\n", lines.ToArray());
            return fits;
        }

        static bool AddLine(List<string> lines, string line, int maxLineCount)
        {
            if (lines.Count >= maxLineCount) return false;
            lines.Add(line);
            return true;
        }

        public static Vector2 CalculatePrintedSize(string text)
        {
            if (string.IsNullOrEmpty(text)) return Vector2.zero;
            string[] lines = text.Split('\n');
            float w = 0f;
            foreach (string l in lines) w = Mathf.Max(w, Measure(l));
            // The gap below the last line is not counted. For example, two lines with line height
            // 30 and spacingY 4 at scale 1 give 56.
            float h = lines.Length * finalLineHeight - spacingY * fontScale;
            return new Vector2(Mathf.Ceil(w), Mathf.Ceil(h));
        }

        // How many leading characters to skip so that the end of text fits in rectWidth.
        public static int CalculateOffsetToFit(string text)
        {
            if (string.IsNullOrEmpty(text) || rectWidth < 1) return 0;
            // The last glyph's trailing spacing doesn't count toward the width. Tags are not
            // skipped here and are measured as characters.
            float remaining = rectWidth + finalSpacingX;
            int i = text.Length;
            while (i > 0)
            {
                float w = GlyphAdvance(text[i - 1]);
                if (remaining < w) break;
                remaining -= w;
                --i;
            }
            // For example, with rectWidth 50, advances of 20 and no spacing, "abcd" returns 2, so
            // "cd" is shown. A return of 0 means the whole text fits.
            return i;
        }

        // One quad per glyph, lines downward from y = 0 (y negative), each line aligned within the text block.
        public static void Print(string text, BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
        {
            if (string.IsNullOrEmpty(text)) return;
            string[] lines = text.Split('\n');
            Vector2 printed = CalculatePrintedSize(text);
            float blockWidth = rectWidth < 1000000 ? rectWidth : printed.x;
            int a = (int)alignment;
            // The alignment's column (a % 3) gives 0, 0.5 or 1 of the spare width. Its row (a / 3)
            // gives 0, half or all of the spare height. For example, MiddleCenter (4) in a rect
            // 100 high with text 56 high starts at y = 22.
            float alignX = (a % 3) * 0.5f;
            float y = rectHeight < 1000000 ? (rectHeight - printed.y) * (a / 3) * 0.5f : 0f;
            // The colour stack carries across lines, so a colour tag stays in force until its
            // matching [-].
            Stack<Color> colors = new Stack<Color>();
            Color color = tint;
            foreach (string line in lines)
            {
                float x = Mathf.Round((blockWidth - Measure(line)) * alignX);
                for (int i = 0; i < line.Length; ++i)
                {
                    int tag = ParseSymbol(line, i);
                    if (tag == 3)
                    {
                        // A [-] with nothing pushed leaves the current colour as it is.
                        if (colors.Count > 0) color = colors.Pop();
                        i += 2;
                        continue;
                    }
                    if (tag > 0)
                    {
                        colors.Push(color);
                        // Tag colours are multiplied by tint, the same as untagged text, so they
                        // don't bypass it.
                        color = ParseColor(line, i, tag) * tint;
                        i += tag - 1;
                        continue;
                    }
                    CharacterInfo info;
                    // Glyphs the font can't report are skipped without moving x.
                    if (!GetGlyph(line[i], out info)) continue;
                    float w = info.width * fontScale;
                    // Each quad is finalSize tall whatever the glyph's own height, and its corners
                    // go bottom-left, top-left, top-right, bottom-right with the uvs and colours
                    // in the same order.
                    verts.Add(new Vector3(x, -y - finalSize, 0f));
                    verts.Add(new Vector3(x, -y, 0f));
                    verts.Add(new Vector3(x + w, -y, 0f));
                    verts.Add(new Vector3(x + w, -y - finalSize, 0f));
                    uvs.Add(new Vector2(info.uv.xMin, info.uv.yMin));
                    uvs.Add(new Vector2(info.uv.xMin, info.uv.yMax));
                    uvs.Add(new Vector2(info.uv.xMax, info.uv.yMax));
                    uvs.Add(new Vector2(info.uv.xMax, info.uv.yMin));
                    // With gradient on, the two top corners take gradientTop and the two bottom
                    // corners gradientBottom, each multiplied by the current colour.
                    Color top = gradient ? gradientTop * color : color;
                    Color bottom = gradient ? gradientBottom * color : color;
                    cols.Add(bottom);
                    cols.Add(top);
                    cols.Add(top);
                    cols.Add(bottom);
                    x += w + finalSpacingX;
                }
                y += finalLineHeight;
            }
        }
    }
}
