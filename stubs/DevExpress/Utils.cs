/*
 * Stand-in for DevExpress.Utils and DevExpress.LookAndFeel (commercial DevExpress WinForms library,
 * not served): appearance settings, text trimming, look-and-feel settings and the ToolTipController
 * with its GetActiveObjectInfo event, on plain Windows Forms (System.Windows.Forms.ToolTip).
 * Only the members the Bootstrapper's forms use.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    /// <summary>How text that does not fit is cut.</summary>
    public enum Trimming
    {
        Default,
        None,
        Character,
        Word,
        EllipsisCharacter,
        EllipsisWord,
        EllipsisPath
    }

    /// <summary>Which settings of an appearance are in force.</summary>
    public class AppearanceOptions
    {
        public bool UseBackColor { get; set; }
        public bool UseForeColor { get; set; }
        public bool UseTextOptions { get; set; }
    }

    /// <summary>Text layout settings of an appearance.</summary>
    public class TextOptions
    {
        public Trimming Trimming { get; set; }

        /// <summary>The string format for drawing with these options.</summary>
        internal StringFormat ToStringFormat()
        {
            StringFormat format = new StringFormat(StringFormatFlags.NoWrap);
            format.LineAlignment = StringAlignment.Center;
            switch (Trimming)
            {
                case Trimming.Character: format.Trimming = StringTrimming.Character; break;
                case Trimming.Word: format.Trimming = StringTrimming.Word; break;
                case Trimming.EllipsisCharacter: format.Trimming = StringTrimming.EllipsisCharacter; break;
                case Trimming.EllipsisWord: format.Trimming = StringTrimming.EllipsisWord; break;
                case Trimming.EllipsisPath: format.Trimming = StringTrimming.EllipsisPath; break;
                default: format.Trimming = StringTrimming.None; break;
            }
            return format;
        }
    }

    /// <summary>Colors, font and text options of one visual element.</summary>
    public class AppearanceObject
    {
        private readonly AppearanceOptions options = new AppearanceOptions();
        private readonly TextOptions textOptions = new TextOptions();

        public Color BackColor { get; set; }
        public Color BackColor2 { get; set; }
        public Color ForeColor { get; set; }
        public Font Font { get; set; }
        public AppearanceOptions Options { get { return options; } }
        public TextOptions TextOptions { get { return textOptions; } }
    }

    /// <summary>Data for the tooltip of the object under the mouse.</summary>
    public class ToolTipControlInfo
    {
        public ToolTipControlInfo(object obj, string text)
        {
            Object = obj;
            Text = text;
        }

        public object Object { get; set; }
        public string Text { get; set; }
    }

    public class ToolTipControllerGetActiveObjectInfoEventArgs : EventArgs
    {
        public ToolTipControllerGetActiveObjectInfoEventArgs(Control control, Point controlMousePosition)
        {
            SelectedControl = control;
            ControlMousePosition = controlMousePosition;
        }

        public Control SelectedControl { get; private set; }
        public Point ControlMousePosition { get; private set; }
        public ToolTipControlInfo Info { get; set; }
    }

    public delegate void ToolTipControllerGetActiveObjectInfoEventHandler(object sender, ToolTipControllerGetActiveObjectInfoEventArgs e);

    /// <summary>
    /// Shows tooltips for controls that hand it their mouse moves: it asks its GetActiveObjectInfo
    /// handlers what is under the mouse and shows the text they give, once per object.
    /// </summary>
    public class ToolTipController : Component
    {
        private readonly ToolTip toolTip = new ToolTip();
        private object shownObject;

        public ToolTipController()
        {
        }

        public ToolTipController(IContainer container) : this()
        {
            if (container != null)
            {
                container.Add(this);
            }
        }

        public event ToolTipControllerGetActiveObjectInfoEventHandler GetActiveObjectInfo;

        /// <summary>Called by a control when the mouse moves over it.</summary>
        internal void ProcessMouseMove(Control control, Point position)
        {
            ToolTipControllerGetActiveObjectInfoEventArgs e = new ToolTipControllerGetActiveObjectInfoEventArgs(control, position);
            if (GetActiveObjectInfo != null)
            {
                GetActiveObjectInfo(this, e);
            }

            if (e.Info == null || string.IsNullOrEmpty(e.Info.Text))
            {
                Hide(control);
            }
            else if (!Equals(e.Info.Object, shownObject))
            {
                shownObject = e.Info.Object;
                toolTip.Show(e.Info.Text, control, position.X + 12, position.Y + 18);
            }
        }

        /// <summary>Called by a control when the mouse leaves it.</summary>
        internal void Hide(Control control)
        {
            shownObject = null;
            toolTip.Hide(control);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                toolTip.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

namespace DevExpress.LookAndFeel
{
    public enum LookAndFeelStyle
    {
        Flat
    }

    /// <summary>Look-and-feel settings; the stand-in draws one plain flat style.</summary>
    public class UserLookAndFeel
    {
        public string SkinName { get; set; }
        public LookAndFeelStyle Style { get; set; }
        public bool UseDefaultLookAndFeel { get; set; }
    }
}
