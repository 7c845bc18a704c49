/*
 * Prints the text of a Windows Forms RichTextBox: a print dialog chooses the printer, then the text
 * is laid out page by page inside the page margins in the box's font.
 */
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace torneTec.SetupGen.MasterSetup.Helper.Extensions
{
    public class RichTextBoxPrintHelper
    {
        private readonly RichTextBox _richTextBox;
        private int _firstChar;

        public RichTextBoxPrintHelper(RichTextBox richTextBox)
        {
            _richTextBox = richTextBox;
        }

        public void PrintRTF()
        {
            using (var document = new PrintDocument())
            using (var dialog = new PrintDialog { Document = document, UseEXDialog = true })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return;

                document.BeginPrint += (sender, args) => _firstChar = 0;
                document.PrintPage += PrintPage;
                document.Print();
            }
        }

        private void PrintPage(object sender, PrintPageEventArgs e)
        {
            // Fills one page with as much of the remaining text as fits, and asks for another page
            // while text is left.
            var rest = _richTextBox.Text.Substring(_firstChar);
            e.Graphics.MeasureString(rest, _richTextBox.Font, e.MarginBounds.Size, StringFormat.GenericTypographic,
                out int charsFitted, out int linesFilled);
            e.Graphics.DrawString(rest.Substring(0, charsFitted), _richTextBox.Font, Brushes.Black, e.MarginBounds,
                StringFormat.GenericTypographic);
            _firstChar += charsFitted;
            e.HasMorePages = charsFitted > 0 && _firstChar < _richTextBox.Text.Length;
        }
    }
}
