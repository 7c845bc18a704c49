/*
 * Text source for LineFeed: hands the whole text from a given index to the WPF TextFormatter as one
 * run in the held font settings, and an end-of-paragraph mark past its end.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;

namespace torneTec.SetupGen.MasterSetup.Helper.StringOperations
{
    /// <summary>
    /// Text and FontRendering must be set before the formatter asks for runs, because GetTextRun
    /// reads Text.Length and builds run properties from FontRendering.
    /// </summary>
    public class CustomTextSource : TextSource
    {
        public string Text { get; set; }

        public FontRendering FontRendering { get; set; }

        public override TextRun GetTextRun(int textSourceCharacterIndex)
        {
            // Any index at or past the end gets a one-character end-of-paragraph mark. With an
            // empty Text, the mark comes at index 0.
            if (textSourceCharacterIndex >= Text.Length)
            {
                return new TextEndOfParagraph(1);
            }

            // Returns a single run from the index to the end. With Text "abcdef" and index 2, the
            // run is "cdef", four characters long. Each call creates new run properties.
            return new TextCharacters(Text, textSourceCharacterIndex, Text.Length - textSourceCharacterIndex,
                new GenericTextRunProperties(FontRendering));
        }

        public override TextSpan<CultureSpecificCharacterBufferRange> GetPrecedingText(int textSourceCharacterIndexLimit)
        {
            // Covers characters 0 to limit-1, and the returned span's length equals the limit.
            var range = new CharacterBufferRange(Text, 0, textSourceCharacterIndexLimit);
            return new TextSpan<CultureSpecificCharacterBufferRange>(textSourceCharacterIndexLimit,
                new CultureSpecificCharacterBufferRange(CultureInfo.CurrentUICulture, range));
        }

        public override int GetTextEffectCharacterIndexFromTextSourceCharacterIndex(int textSourceCharacterLimit)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Run properties taken from a FontRendering.
    /// </summary>
    public class GenericTextRunProperties : TextRunProperties
    {
        private readonly FontRendering _rendering;

        public GenericTextRunProperties(FontRendering rendering)
        {
            _rendering = rendering;
        }

        public override Typeface Typeface => _rendering.Typeface;
        /// <summary>
        /// Rendering size and hinting size both come from FontSize, so glyphs are hinted at the
        /// size they are drawn.
        /// </summary>
        public override double FontRenderingEmSize => _rendering.FontSize;
        public override double FontHintingEmSize => _rendering.FontSize;
        public override TextDecorationCollection TextDecorations => _rendering.TextDecorations;
        public override Brush ForegroundBrush => _rendering.TextColor;
        /// <summary>
        /// With no background brush, the run draws no background.
        /// </summary>
        public override Brush BackgroundBrush => null;
        public override CultureInfo CultureInfo => CultureInfo.CurrentCulture;
        public override TextEffectCollection TextEffects => null;
    }
}
