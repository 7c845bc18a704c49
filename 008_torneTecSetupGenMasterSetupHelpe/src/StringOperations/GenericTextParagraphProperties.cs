/*
 * Paragraph properties for LineFeed: wrapping lines, left to right, with the alignment and font of
 * the given FontRendering.
 */
using System.Windows;
using System.Windows.Media.TextFormatting;

namespace torneTec.SetupGen.MasterSetup.Helper.StringOperations
{
    public class GenericTextParagraphProperties : TextParagraphProperties
    {
        private readonly FontRendering _rendering;
        private readonly TextRunProperties _defaultRunProperties;

        public GenericTextParagraphProperties(FontRendering rendering)
        {
            _rendering = rendering;
            // Built once here and reused, from the same FontRendering that CustomTextSource uses
            // for its runs.
            _defaultRunProperties = new GenericTextRunProperties(rendering);
        }

        public override FlowDirection FlowDirection => FlowDirection.LeftToRight;
        public override TextAlignment TextAlignment => _rendering.TextAlignment;
        public override double LineHeight => 0;
        public override bool FirstLineInParagraph => false;
        public override TextRunProperties DefaultTextRunProperties => _defaultRunProperties;
        /// <summary>
        /// Lines break when the text exceeds the width the formatter is given.
        /// </summary>
        public override TextWrapping TextWrapping => TextWrapping.Wrap;
        public override TextMarkerProperties TextMarkerProperties => null;
        public override double Indent => 0;
    }
}
