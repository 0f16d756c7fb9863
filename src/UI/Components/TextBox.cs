/*
 * Lays out and draws a block of outlined text. A source string is split on newlines, wrapped to a
 * pixel width or a character count, and cut into coloured segments at caret codes. Each segment
 * becomes a child TextOutlined placed row by row. UpdateText does two jobs: with redraw it
 * rebuilds every child, and without it it only re-applies alpha to the children held in Text. When
 * MaxLines is set, wrapped lines build up in a private history, StartIndex counts rows back from
 * the newest, and the scroll methods move that window and rebuild. A per-line life list, counted
 * down in Update, fades old lines and hides them at zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SFML;
using SFML.Graphics;
using SFML.Window;
using SFML.System;
using System.Runtime.InteropServices;
using Microsoft.CSharp.RuntimeBinder;

namespace TALBETRA.UI.Components
{
    /// <summary>
    /// Its visible content is only the TextOutlined children added in UpdateText. Width and Height
    /// are the layout box used for wrapping, centring and bottom alignment, while ActualWidth and
    /// ActualHeight report what was laid out.
    /// </summary>
    class TextBox : UserInterfaceComponent
    {
        /// <summary>
        /// Only Bottom changes placement in UpdateText; every other value starts rows at y 0.
        /// </summary>
        public enum Align { Top, Middle, Bottom, Left, Right }

        /// <summary>
        /// When set, each measured or drawn piece gets its font from Fonts.GetBestFitFont for that
        /// text instead of the Font passed in. Best-fit font number 1 can also switch wrapping to
        /// the per-character mode.
        /// </summary>
        public bool UseBestFitFonts = false;
        /// <summary>
        /// Holds one inner list per shown row, with that row's coloured segments in order. A hidden
        /// row still gets an empty inner list, so indexes stay in step with the shown window.
        /// </summary>
        public List<List<TextOutlined>> Text;
        public Vector2f OutlineOffset = new Vector2f();

        /// <summary>
        /// Counts the wrapped lines stored (the history when MaxLines is set), not the rows drawn.
        /// Scroll limits and ActualHeight use it.
        /// </summary>
        public int LineCount = 0;
        /// <summary>
        /// True keeps each segment's own outline colour and changes only its alpha. False makes the
        /// outline a darker copy at 20% of the text colour's channels.
        /// </summary>
        public bool OutLineColourPlain = true;
        public Color DefaultColour = Color.White;

        /// <summary>
        /// When false, every caret and the character after it are removed before wrapping, so codes
        /// are neither measured nor drawn.
        /// </summary>
        public bool AllowCodes = true;
        /// <summary>
        /// Switches code digits from the GetTextColour palette to a two-state style. Code 1
        /// enlarges the text by 2 and dims the default colour to 75%; any other digit restores size
        /// and colour.
        /// </summary>
        public bool AltCodes = false;

        /// <summary>
        /// Zero shows every line of DisplayedString. Above zero, added lines are kept in Lines and
        /// only a window of this many rows is drawn.
        /// </summary>
        public int MaxLines = 0;

        /// <summary>
        /// Seconds a new line lives before it is hidden; zero turns fading off. In its last second
        /// a line's alpha falls with its remaining life.
        /// </summary>
        public int FadeLinesAfter = 0;
        /// <summary>
        /// While true, Update stops counting lives down and a rebuild draws every row at full
        /// alpha.
        /// </summary>
        private bool ShowFadedLines = false;
        /// <summary>
        /// Remaining life of each stored line, indexed like Lines. Entries are only added or reset,
        /// never removed, even when the text is cleared.
        /// </summary>
        private List<float> LineLife = new List<float>();

        /// <summary>
        /// Caps characters per line when LimitToWidth is off. Long lines are split at spaces and
        /// long words are cut.
        /// </summary>
        public int MaxLineLength = 50; //-1 to disable
        /// <summary>
        /// Wraps by measured pixel width against Width instead of by character count.
        /// </summary>
        public bool LimitToWidth = false;
        /// <summary>
        /// In word-wrap mode, lets a line's last word overflow Width instead of moving it to a line
        /// of its own.
        /// </summary>
        public bool LimitToWidthFlexible = false;
        /// <summary>
        /// Forces space-based word wrap even when the language or font would choose per-character
        /// wrap.
        /// </summary>
        public bool WordWrapForEnglish = false;

        /// <summary>
        /// Row spacing in pixels; -1 uses CharacterSize.
        /// </summary>
        public float LineHeight = -1;

        public bool AddHyphenToSplitWords = true;

        /// <summary>
        /// Rows scrolled back from the newest line; 0 shows the last MaxLines lines.
        /// </summary>
        public int StartIndex = 0;

        /// <summary>
        /// Wrapped-line history, used only when MaxLines is non-zero; the shown window is cut from
        /// it.
        /// </summary>
        private List<string> Lines;
        private string _DisplayedString;

        private float _Width = 0;
        private float _Height = 0;

        public override float Width
        {
            get { return _Width; }
            set { _Width = value; }
        }
        public override float Height
        {
            get { return _Height; }
            set { _Height = value; }
        }

        /// <summary>
        /// Height covers all stored lines (LineCount times row height), so with a window it can be
        /// more than what is drawn. Width is the widest drawn row, summed over its segments.
        /// </summary>
        public float ActualHeight = 0;
        public float ActualWidth = 0;

        public Align VerticalAlign = Align.Top;
        /// <summary>
        /// CenterLines centres each segment within Width. With CenterLinesIgnoreWidth, each segment
        /// is centred on x 0 instead.
        /// </summary>
        public bool CenterLines = false;
        public bool CenterLinesIgnoreWidth = false;

        private Font Font;
        public uint CharacterSize;
        private uint Outline;

        /// <summary>
        /// DisplayedString is set last so that font, size and box are in place when the setter
        /// starts the first full build.
        /// </summary>
        public TextBox(UserInterface ui, string str, Font font, uint characterSize, uint outline = 2, float width = 0, float height = 0, bool useBestFitFonts = false) : base(ui)
        {
            Text = new List<List<TextOutlined>>();
            Lines = new List<string>();

            Font = font;

            CharacterSize = characterSize;
            Outline = outline;
            UseBestFitFonts = useBestFitFonts;

            this.Width = width;
            this.Height = height;
            DisplayedString = str;
        }
        /// <summary>
        /// Rebuilds once the component is attached. With MaxLines set, this only re-renders the
        /// current window from Lines, because no rewrite or append is passed.
        /// </summary>
        public override void OnAdded()
        {
            base.OnAdded();
            UpdateText();
        }

        /// <summary>
        /// Counts each non-zero life down by dt. A line reaching zero triggers an alpha-only
        /// refresh. Under one second left, the refresh runs every frame, so alpha falls from 255 to
        /// 0 across that second: life 0.5 with dt 0.1 becomes 0.4, alpha 102.
        /// </summary>
        public override void Update(float dt)
        {
            base.Update(dt);

            if (!ShowFadedLines)
            {
                for (int l = 0; l < LineLife.Count; l++)
                {
                    if (LineLife[l] == 0)
                        continue;
                    else if (LineLife[l] <= dt)
                    {
                        LineLife[l] = 0;
                        UpdateText(false);
                    }
                    else
                    {
                        LineLife[l] -= dt; if (LineLife[l] <= 1) UpdateText(false);
                    }
                }
            }
        }

        public void ScrollUp()
        {
            if (StartIndex < LineCount - MaxLines)
            {
                StartIndex++;
                UpdateText();
            }
        }
        /// <summary>
        /// Moves one row toward the newest lines and stops at 0.
        /// </summary>
        public void ScrollDown()
        {
            if (StartIndex > 0)
            {
                StartIndex--;
                UpdateText();
            }
        }
        public void Home()
        {
            StartIndex = Math.Max(LineCount - MaxLines, 0);
            UpdateText();
        }
        /// <summary>
        /// Returns to the newest rows.
        /// </summary>
        public void End()
        {
            StartIndex = 0;
            UpdateText();
        }

        /// <summary>
        /// Stops the countdown and raises any life at or under a quarter of FadeLinesAfter to that
        /// quarter. With FadeLinesAfter 8, every line has at least 2 seconds left once the
        /// countdown resumes. While the flag is set, a rebuild draws all rows at full alpha; the
        /// optional refresh only re-applies alpha from the raised lives.
        /// </summary>
        public void UnFadeLines(bool updateText = false)
        {
            ShowFadedLines = true;
            for (int l = 0; l < LineLife.Count; l++)
            {
                if (LineLife[l] <= FadeLinesAfter * 0.25f)
                    LineLife[l] = FadeLinesAfter * 0.25f;
            }

            if (updateText)
                UpdateText(false);
        }
        /// <summary>
        /// Only clears the flag. The next refresh from Update, or a rebuild, applies fading again.
        /// </summary>
        public void FadeLines()
        {
            ShowFadedLines = false;
        }

        /// <summary>
        /// Without redraw, only the alpha of existing segments is updated from LineLife. With
        /// redraw, all children are removed and rebuilt: lines are gathered, wrapped, added to
        /// history, windowed and cut into segments at carets. The rewrite and append arguments only
        /// matter with redraw.
        /// </summary>
        public void UpdateText(bool redraw = true, bool rewrite = false, string append = "")
        {
            byte outlineAlpha = 255;

            if (!redraw)
            {
                for (int l = 0; l < Text.Count; l++)
                {
                    // Maps a shown row to its LineLife index from the scroll position. With 30
                    // lines, MaxLines 10 and StartIndex 0, row 0 reads
                    // LineLife[20].
                    var l_temp = l + (MaxLines != 0 ? Math.Max(LineCount - StartIndex - MaxLines, 0) : 0);
                    outlineAlpha = 255;
                    // The range check covers rows with no life entry; those stay at full alpha.
                    if (FadeLinesAfter != 0 && l_temp > -1 && l_temp < LineLife.Count && LineLife[l_temp] < 1.0f)
                        outlineAlpha = (byte)(255 * LineLife[l_temp]);
                    for (int s = 0; s < Text[l].Count; s++)
                    {
                        TextOutlined text = Text[l][s];
                        // Each segment keeps its RGB; only alpha is replaced.
                        text.Color = new Color(text.Color.R, text.Color.G, text.Color.B, outlineAlpha);

                        if (OutLineColourPlain)
                            text.OutlineColour = new Color(text.OutlineColour.R, text.OutlineColour.G, text.OutlineColour.B, outlineAlpha);
                        else
                            text.OutlineColour = new Color((byte)(text.Color.R * 0.2f), (byte)(text.Color.G * 0.2f), (byte)(text.Color.B * 0.2f), outlineAlpha);
                    }
                }
            }
            else
            {
                // Old segments are removed first so a rebuild never stacks new children on top of
                // them.
                for (int l = 0; l < Text.Count; l++)
                {
                    for (int s = 0; s < Text[l].Count; s++)
                        RemoveChild(Text[l][s], false, true);
                }
                Text.Clear();

                // Empty text clears the history and sizes and leaves no children. LineLife and
                // LineCount are left as they were.
                if (_DisplayedString == "")
                {
                    ActualWidth = 0;
                    ActualHeight = 0;
                    Lines.Clear();
                    return;
                }

                // Marks whether lines holds new text that needs wrapping and will be added to the
                // history.
                bool updated_lines = rewrite;
                List<string> lines = new List<string>();

                // With a window and no rewrite, only append is new. An empty append leaves lines
                // empty, so the history is only re-cut, not extended. Without a window, or on
                // rewrite, the whole string is split on newlines.
                if (!rewrite && MaxLines != 0)
                {
                    if (append != "")
                    {
                        lines = new List<string>() { append };
                        updated_lines = true;
                    }
                }
                else
                    lines = _DisplayedString.Split('\n').ToList();

                // Wrapping runs for new text, and always when no window is set, since lines is
                // then rebuilt from the full string every time.
                if (updated_lines || !(MaxLines > 0))
                {
                    if (LimitToWidth)
                    {
                        string last_line = "";
                        // An unseen measuring object with no outline. Its string grows piece by
                        // piece and its bounds width is compared with Width.
                        var temp_text = new TextOutlined("", UseBestFitFonts ? Fonts.GetBestFitFont(_DisplayedString) : Font, CharacterSize, 0);
                        float temp_width = 0;

                        // Holds the last caret code seen before a break, so carried-over text
                        // keeps its colour. It is not reset between lines, so a code carries to
                        // later breaks until another is found.
                        var lastCodedString = "";

                        // Per-character wrap is chosen by the Language settings or by best-fit
                        // font number 1, unless WordWrapForEnglish forces word wrap.
                        if ((Language.CHAR_WORD_WRAP == 1 || Language.LANGUAGE_NAME == "日本語" || (UseBestFitFonts && Fonts.GetBestFitFontNo(_DisplayedString) == 1)) && !WordWrapForEnglish)
                        {
                            // The first array lists characters that may not start a new line, and
                            // the second those that may not end one. A break before or after them
                            // is put off to a later character.
                            char[] line_gap_exception_char = new char[] { '。', '.', '・', '、', ':', ';', ',', ')', ']', '?', '!', '‐', '゠', '–', '〜', '%', '％', '．', '：', '；', '）', '］', '？', '！', '＝', '–', '～', 'ヽ', 'ヾ', 'ー', 'ァ', 'ィ', 'ゥ', 'ェ', 'ォ', 'ッ', 'ャ', 'ュ', 'ョ', 'ヮ', 'ヵ', 'ヶ', 'ぁ', 'ぃ', 'ぅ', 'ぇ', 'ぉ', 'っ', 'ゃ', 'ゅ', 'ょ', 'ゎ', 'ゕ', 'ゖ', 'ㇰ', 'ㇱ', 'ㇲ', 'ㇳ', 'ㇴ', 'ㇵ', 'ㇶ', 'ㇷ', 'ㇸ', 'ㇹ', 'ㇺ', 'ㇻ', 'ㇼ', 'ㇽ', 'ㇾ', 'ㇿ', '々', '〻' };
                            char[] prev_char_test = new char[] { '(', '[', '．', '（', '［', '—', '…', '‥', '〳', '〴', '〵' };

                            for (int l = 0; l < lines.Count; l++)
                            {
                                temp_text.DisplayedString = "";
                                if (!AllowCodes && lines[l].Length > 1)
                                {
                                    int pos = lines[l].IndexOf('^');
                                    // Each pass removes a caret and the character after it. A
                                    // caret that is the last character is left in place.
                                    while (pos != -1 && pos < lines[l].Length - 1) { lines[l] = lines[l].Remove(pos, 2); pos = lines[l].IndexOf('^'); }
                                }

                                // Adds one character at a time. At the first allowed point where
                                // the measured width exceeds Width, the text from that character
                                // on becomes a new line right after this one, which the outer loop
                                // then wraps in turn.
                                for (int c = 0; c < lines[l].Length; c++)
                                {

                                    temp_text.DisplayedString += lines[l][c].ToString();
                                    temp_width = temp_text.GetLocalBounds().Width;

                                    // A break needs: not the first or last character, more than 3
                                    // characters left counting this one, neither array blocking,
                                    // and not between two digits. For example, a 10-character line
                                    // that overflows at index 7 has 3 left, so it is not broken
                                    // and the rest stays on this line.
                                    if (temp_width > Width && c < lines[l].Length - 1 && c != 0 && lines[l].Length - last_line.Length > 3 && !line_gap_exception_char.Contains(lines[l][c]) && !prev_char_test.Contains(lines[l][c - 1]) && !(int.TryParse(lines[l][c].ToString(), out _) && int.TryParse(lines[l][c - 1].ToString(), out _)) /*not 2 strings directly after each other that could be a number that is being split into lines*/)
                                    {
                                        if (AllowCodes)
                                        {
                                            var index = last_line.LastIndexOf('^');
                                            if (index != -1 && last_line.Length > index + 1)
                                                lastCodedString = last_line.Substring(index, 2);
                                        }

                                        temp_text.DisplayedString = lines[l][c].ToString();

                                        // The remainder starts with the carried code and has its
                                        // leading spaces trimmed.
                                        if (l == lines.Count - 1)
                                            lines.Add(lastCodedString + lines[l].Substring(last_line.Length).TrimStart());
                                        else
                                            lines.Insert(l + 1, lastCodedString + lines[l].Substring(last_line.Length).TrimStart());
                                        break;
                                    }
                                    else
                                        last_line += lines[l][c].ToString();
                                }
                                // The line keeps only the characters before the break.
                                lines[l] = last_line;
                                last_line = "";
                            }
                        }
                        else

                            for (int l = 0; l < lines.Count; l++)
                            {
                                temp_text.DisplayedString = "";
                                // Trimming first means the split on single spaces rebuilds the
                                // line's leading text exactly, so Substring(last_line.Length)
                                // lines up with the break point.
                                lines[l] = lines[l].Trim();

                                if (!AllowCodes && lines[l].Length > 1)
                                {
                                    int pos = lines[l].IndexOf('^');
                                    while (pos != -1 && pos < lines[l].Length - 1) { lines[l] = lines[l].Remove(pos, 2); pos = lines[l].IndexOf('^'); }
                                }

                                // Blank lines stay as empty lines and are not measured.
                                if (lines[l] == "")
                                    continue;

                                var tempstring = new List<string>(lines[l].Split(' '));

                                for (int s = 0; s < tempstring.Count; s++)
                                {
                                    // Each word is measured with a leading space, so the tested
                                    // width is slightly more than the joined line.
                                    temp_text.DisplayedString += " " + tempstring[s];
                                    temp_width = temp_text.GetLocalBounds().Width;

                                    // The first word always stays on the line, even if it alone
                                    // exceeds Width.
                                    if (s == 0)
                                        last_line = tempstring[s];

                                    // Breaks at the first word that pushes past Width, except the
                                    // first word, and with LimitToWidthFlexible not at the last
                                    // word. If "one two" fits but "one two three" does not, the
                                    // result is "one two" plus a new line "three".
                                    if (temp_width > Width && s != 0 && (!LimitToWidthFlexible || s < tempstring.Count - 1))
                                    {
                                        if (AllowCodes)
                                        {
                                            var index = last_line.LastIndexOf('^');
                                            if (index != -1 && last_line.Length > index + 1)
                                                lastCodedString = last_line.Substring(index, 2);
                                        }

                                        temp_text.DisplayedString = tempstring[s];

                                        if (l == lines.Count - 1)
                                            lines.Add(lastCodedString + lines[l].Substring(last_line.Length).TrimStart());
                                        else
                                            lines.Insert(l + 1, lastCodedString + lines[l].Substring(last_line.Length).TrimStart());
                                        break;
                                    }

                                    if (s != 0)
                                        last_line += " " + tempstring[s];
                                }
                                lines[l] = last_line;
                                last_line = "";
                            }

                    }
                    else if (MaxLineLength != -1)
                    {
                        //split up long lines
                        for (int l = 0; l < lines.Count; l++)
                        {
                            // Only lines longer than MaxLineLength are split. The pieces are
                            // inserted after the line and checked again when the loop reaches
                            // them.
                            if (lines[l].Length <= MaxLineLength)
                                continue;

                            int line_num = l;

                            // The line is rebuilt in place as chunks joined by newlines, which are
                            // unpacked below.
                            var longLineString = new List<string>(lines[l].Split(' '));
                            var tempString = "";
                            lines[l] = "";

                            for (int i = 0; i < longLineString.Count; i++)
                            {
                                // A word over the limit is cut after MaxLineLength - 1 characters,
                                // so with the hyphen the first part is exactly the limit. The rest
                                // is inserted as the next word and cut again if still too long.
                                // With a limit of 5, "abcdefgh" gives "abcd-" and "efgh".
                                if (longLineString[i].Length > MaxLineLength)
                                {
                                    var strTempA = longLineString[i].Substring(0, MaxLineLength - 1);
                                    var strTempB = longLineString[i].Substring(MaxLineLength - 1);
                                    if (AddHyphenToSplitWords)
                                        strTempA += "-";
                                    longLineString[i] = strTempA;
                                    longLineString.Insert(i + 1, strTempB);
                                }

                                tempString += longLineString[i];
                                // A chunk closes at the last word, or when its length plus the
                                // next word reaches the limit; the trailing space is not counted.
                                // With a limit of 10, "aaaa bbbb cccc" gives "aaaa bbbb" and
                                // "cccc".
                                if (i == longLineString.Count - 1 || tempString.Length + longLineString[i + 1].Length >= MaxLineLength)
                                {
                                    lines[line_num] += tempString;
                                    if (i < longLineString.Count - 1)
                                        lines[line_num] += "\n";

                                    tempString = "";
                                }
                                else
                                    tempString += " ";
                            }

                            // The first chunk replaces the line, and the others are inserted
                            // directly after it.
                            var linesInOneLine = lines[line_num].Split('\n');

                            lines[line_num] = linesInOneLine[0];

                            var lastCode = "";
                            // The code carried onto continuation lines is the last caret code in
                            // the whole displayed string, not in this line.
                            var codeIndex = _DisplayedString.LastIndexOf('^');
                            if (codeIndex != -1 && _DisplayedString.Length > codeIndex + 1)
                                lastCode = _DisplayedString.Substring(codeIndex, 2);

                            for (int line = 1; line < linesInOneLine.Length; line++)
                            {
                                // Inserts never change which branch is taken, so either branch
                                // puts piece n at position l + n, keeping the pieces in order.
                                if (line + 1 >= lines.Count)
                                {
                                    lines.Insert(line_num + 1, lastCode + linesInOneLine[line]); line_num++;
                                }
                                else
                                    lines.Insert(l + line, lastCode + linesInOneLine[line]);
                            }
                        }
                    }
                }

                if (MaxLines != 0)
                {

                    // New wrapped lines are added to the end of the history, or become the history
                    // when it is empty.
                    if (Lines.Count != 0)
                        Lines.AddRange(lines);
                    else
                        Lines = lines;

                    LineCount = Lines.Count;

                    lines = Lines.GetRange(Math.Max(Lines.Count - StartIndex - MaxLines, 0), Math.Min(MaxLines, Lines.Count));
                }
                else
                    LineCount = lines.Count;

                // With CharacterSize 20 and 12 stored lines this gives 240, even if only 10 rows
                // are drawn.
                ActualHeight = LineCount * (LineHeight == -1 ? CharacterSize : LineHeight);
                ActualWidth = 0;

                if (FadeLinesAfter != 0)
                {
                    // With several lines, only newly added lines get a full life, so older ones
                    // keep counting down. A single line instead has its life reset to full on
                    // every rebuild.
                    if (LineCount > 1)
                    {
                        while (LineLife.Count < LineCount)
                            LineLife.Add(FadeLinesAfter);
                    }
                    else
                    {
                        //new line added!
                        if (LineLife.Count == 0)
                            LineLife.Add(FadeLinesAfter);
                        else
                            LineLife[0] = FadeLinesAfter;
                    }
                }

                float y_top = 0;
                // Bottom alignment places the last shown row against Height. With 3 rows of 20 and
                // Height 100, the first row starts at y 40.
                if (VerticalAlign == Align.Bottom)
                    y_top = Height - lines.Count * (LineHeight == -1 ? CharacterSize : LineHeight);

                for (int l = 0; l < lines.Count; l++)
                {
                    float xwidth = 0;
                    float ypos = y_top + l * (LineHeight == -1 ? CharacterSize : LineHeight);
                    outlineAlpha = 255;

                    Text.Add(new List<TextOutlined>());

                    if (FadeLinesAfter != 0 && !ShowFadedLines)
                    {
                        // Here LineLife is indexed by the stored line of the shown row, with the
                        // same offset as the alpha refresh above.
                        var lifeIndex = l + (MaxLines != 0 ? Math.Max(LineCount - StartIndex - MaxLines, 0) : 0);
                        // A row with life 0 is skipped after its empty list is added, so it stays
                        // hidden but keeps its slot in Text.
                        if (LineLife[lifeIndex] == 0)
                            continue;
                        else if (LineLife[lifeIndex] < 1.0f)
                            outlineAlpha = (byte)(255 * LineLife[lifeIndex]);
                    }

                    // Colour and size reset at the start of each row; a code changes them for the
                    // rest of that row.
                    var strCol = DefaultColour;
                    var chSize = CharacterSize;

                    // Splitting on carets makes each piece after the first start with its code
                    // character. A row that begins with a caret gives an empty first piece, which
                    // sets firstInLine.
                    var lineText = lines[l].Split('^');
                    bool firstInLine = false;
                    float line_pos_x = 0;

                    for (int l2 = 0; l2 < lineText.Length; l2++)
                    {
                        if (lineText[l2] == "")
                        {
                            firstInLine = true;
                        }
                        else
                        {
                            var tempLine = lineText[l2];
                            // Only text that followed a caret is checked for a code, so a digit at
                            // the start of a row without a caret is drawn as text.
                            if (firstInLine || l2 > 0)
                            {
                                // A non-digit after a caret is drawn as it is, without the caret
                                // and without a colour change.
                                if (Int32.TryParse(tempLine.Substring(0, 1), out var colourSwitch))
                                {
                                    if (AltCodes)
                                    {
                                        if (colourSwitch == 1)
                                        {
                                            chSize = CharacterSize + 2;
                                            strCol = new Color((byte)(DefaultColour.R * 0.75f), (byte)(DefaultColour.G * 0.75f), (byte)(DefaultColour.B * 0.75f));
                                        }
                                        else
                                        {
                                            chSize = CharacterSize;
                                            strCol = DefaultColour;
                                        }
                                    }
                                    else
                                        strCol = GetTextColour(colourSwitch);

                                    // Drops the code digit; a piece that held only a code still
                                    // produces an empty segment.
                                    tempLine = tempLine.Substring(1, tempLine.Length - 1);
                                }
                            }

                            var nText = new TextOutlined(tempLine, (UseBestFitFonts ? Fonts.GetBestFitFont(tempLine) : Font), chSize, Outline, OutlineOffset);

                            nText.SetOffsetY(0);

                            if (OutLineColourPlain)
                                nText.OutlineColour = new Color(nText.OutlineColour.R, nText.OutlineColour.G, nText.OutlineColour.B, outlineAlpha);
                            else
                                nText.OutlineColour = new Color((byte)(nText.Color.R * 0.2f), (byte)(nText.Color.G * 0.2f), (byte)(nText.Color.B * 0.2f), outlineAlpha);

                            nText.Color = new Color(strCol.R, strCol.G, strCol.B, outlineAlpha);

                            // Bounds are taken after text and font are set and are used for
                            // placement and for the row width.
                            FloatRect b = nText.GetLocalBounds();

                            // Without centring, segments sit end to end after a 6-pixel left
                            // margin.
                            if (CenterLines)
                                nText.Position = new Vector2f(CenterLinesIgnoreWidth ? -b.Width / 2f : line_pos_x + (Width - b.Width) / 2f, ypos);
                            else
                                nText.Position = new Vector2f(line_pos_x + 6, ypos);

                            AddChild(nText);
                            Text[Text.Count - 1].Add(nText);

                            if (l2 < lineText.Length)
                                line_pos_x += b.Width;

                            // The row width is the sum of its segment widths and feeds
                            // ActualWidth.
                            xwidth += b.Width;
                        }
                    }
                    if (xwidth > ActualWidth)
                        ActualWidth = xwidth;
                }
            }
        }
        /// <summary>
        /// Maps a code digit to a fixed colour; 7 and any other value fall back to white.
        /// </summary>
        public Color GetTextColour(int colourNo)
        {
            switch (colourNo)
            {
                case 0:
                    return Color.Black;
                case 1:
                    return new Color(255, 30, 45);
                case 2:
                    return new Color(64, 255, 43);
                case 3:
                    return Color.Yellow;
                case 4:
                    return new Color(76, 198, 255);
                case 5:
                    return Color.Cyan;
                case 6:
                    return Color.Magenta;
                case 8:
                    return new Color(255, 199, 17);
                case 9:
                    return new Color(180, 180, 180);
                default:
                    return Color.White;
            }
        }

        /// <summary>
        /// Applies alpha to every segment after the base call, recomputing a non-plain outline as
        /// 20% of the text colour. A later alpha refresh or rebuild replaces this alpha with values
        /// from LineLife.
        /// </summary>
        public override void SetAlpha(byte alpha, bool colorChildren = true)
        {
            base.SetAlpha(alpha, colorChildren);

            for (int l = 0; l < Text.Count; l++)
            {
                for (int c = 0; c < Text[l].Count; c++)
                {
                    var tc = Text[l][c];
                    tc.Color = new Color(tc.Color.R, tc.Color.G, tc.Color.B, alpha);
                    if (OutLineColourPlain)
                        tc.OutlineColour = new Color(tc.OutlineColour.R, tc.OutlineColour.G, tc.OutlineColour.B, alpha);
                    else
                        tc.OutlineColour = new Color((byte)(tc.Color.R * 0.2f), (byte)(tc.Color.G * 0.2f), (byte)(tc.Color.B * 0.2f), alpha);
                }
            }
        }
        /// <summary>
        /// Gives every segment the same colour, overriding code colours, while keeping each
        /// segment's alpha. Plain outlines are left alone, and a rebuild brings the code colours
        /// back.
        /// </summary>
        public override void SetColor(Color color, bool colorChildren = true, bool ignoreAlpha = false)
        {
            base.SetColor(color, colorChildren, ignoreAlpha);

            for (int l = 0; l < Text.Count; l++)
            {
                for (int c = 0; c < Text[l].Count; c++)
                {
                    var tc = Text[l][c];
                    tc.Color = new Color(color.R, color.G, color.B, tc.Color.A);
                    if (!OutLineColourPlain)
                        tc.OutlineColour = new Color((byte)(color.R * 0.2f), (byte)(color.G * 0.2f), (byte)(color.B * 0.2f), tc.OutlineColour.A);
                }
            }
        }

        public string DisplayedString
        {
            get
            {
                return _DisplayedString;
            }
            set
            {
                // Setting the same string only re-applies alpha. A new string triggers a full
                // rewrite, which with MaxLines set adds all its lines to the history.
                bool update_width = (_DisplayedString != value);
                _DisplayedString = value;

                UpdateText(update_width, true);
            }
        }
        /// <summary>
        /// With existing text, the stored string is replaced by the new text and passed as append.
        /// With MaxLines set, only that text is wrapped and added to the history, and it shows as
        /// the newest row. Without a window, the new text is all that is shown. When the current
        /// string is empty, the setter does a full rewrite instead.
        /// </summary>
        public void AddNewLineOfText(string text)
        {
            if (_DisplayedString != "")
            {
                _DisplayedString = text;
                UpdateText(true, false, text);
            }
            else
                DisplayedString = text;
        }
    }
}
