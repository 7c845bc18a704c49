/*
 * Inserts line breaks into a string where WPF text formatting would wrap it inside a given
 * TextBlock. Calculate copies the block's font settings into a FontRendering, hands the text and
 * settings to a CustomTextSource, and asks a TextFormatter for successive lines at the block's
 * Width. The pieces are then joined with Environment.NewLine.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using System.Windows.Controls;

namespace torneTec.SetupGen.MasterSetup.Helper.StringOperations
{
    public static class LineFeed
    {
        public static string Calculate(string candidate, TextBlock textblock)
        {
            var textSource = new CustomTextSource();

            textSource.Text = candidate;
            textSource.FontRendering = new FontRendering(textblock.FontSize, textblock.TextAlignment, null, textblock.Foreground, new Typeface(textblock.FontFamily, textblock.FontStyle,
                textblock.FontWeight, textblock.FontStretch));

            var lines = new List<string>();
            int offset = 0;

            using (var formatter = TextFormatter.Create())
            {
                // Each pass formats one line starting at offset and advances by that line's
                // length, so the loop ends once every character is consumed. An empty candidate
                // yields no lines and an empty result.
                while (offset < candidate.Length)
                {
                    using (var line = formatter.FormatLine(textSource, offset, textblock.Width,
                        new GenericTextParagraphProperties(textSource.FontRendering), null))
                    {
                        // The stored piece leaves out the last character the formatter counted for
                        // the line, while offset still moves past it. For example, a reported
                        // length of 6 for "Hello " stores "Hello" and moves offset to 6.
                        lines.Add(candidate.Substring(offset, line.Length - 1));
                        offset += line.Length;
                    }
                }
            }

            var completeString = string.Empty;
            foreach (var line in lines)
            {
                completeString += line + System.Environment.NewLine;
            }
            // Removes the newline appended after the final piece, so the result does not end with
            // a break.
            int lastNewLine = completeString.LastIndexOf(System.Environment.NewLine, System.StringComparison.CurrentCulture);
            if (lastNewLine >= 0)
            {
                completeString = completeString.Remove(lastNewLine);
            }
            return completeString;
        }
   }

    /// <summary>
    /// Font settings held by the text source and passed to the paragraph properties. The size is
    /// fixed at construction; the other settings can be changed afterwards.
    /// </summary>
    public class FontRendering
    {
        readonly double _fontSize;

        public FontRendering(double emSize, TextAlignment alignment, TextDecorationCollection decorations, Brush textColor, Typeface face)
        {
            this._fontSize = emSize;

            this.TextAlignment = alignment;
            this.TextDecorations = decorations;



            this.TextColor = textColor;
            this.Typeface = face;
        }


        public double FontSize
        {
            get { return _fontSize; }
        }
        public TextAlignment TextAlignment { get; set; }
        public TextDecorationCollection TextDecorations { get; set; }
        public Brush TextColor { get; set; }
        public Typeface Typeface { get; set; }
    }
}
