/*
 * Holds the description of one setup UI step and shows modal dialogs so that consecutive dialogs
 * reuse one remembered screen position and size. A UIAction bundles a step name, which buttons it
 * offers, its arguments and a delegate that displays it. ShowUIDialogWithStdSize places a form
 * from static state left by the previous dialog and runs it modally. It then stores the form's
 * final location and size back into that state and turns the WinForms DialogResult into a
 * navigation result.
 */
using System.Windows.Forms;
using torneTec.SetupGen.Helpers;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    public class UIAction
    {
        /// <summary>
        /// Navigation outcome of a step; ShowUIDialogWithStdSize yields Next for OK, Back for
        /// Retry, Skip for Ignore and Cancel for Cancel and any other result.
        /// </summary>
        public enum UIActionResult
        {
            Next,
            Cancel,
            Back,
            Skip,
            SkippedFalseCondition
        } ;

        /// <summary>
        /// A step's show routine returns the navigation outcome, passes back a text result through
        /// uiResult and receives the step's Arguments as args.
        /// </summary>
        public delegate UIActionResult ShowUIDialogWithArgsMethod(out string uiResult, object[] args);

        private bool m_HasNextButton;
        private bool m_HasCancelButton;
        private bool m_HasBackButton;
        /// <summary>
        /// Empty by default, but the public constructor replaces it with whatever array is passed,
        /// null included.
        /// </summary>
        private object[] m_Arguments = new object[0];

        //the Dialogs show method

        private ShowUIDialogWithArgsMethod m_ShowWithArgs;
        private string m_Name = string.Empty;

        public object[] Arguments
        {
            get
            {
                return m_Arguments;
            }
            private set
            {
                m_Arguments = value;
            }
        }

        public string Name
        {
            get
            {
                return m_Name;
            }
            private set
            {
                m_Name = value;
            }
        }

        public bool HasNextButton
        {
            get
            {
                return m_HasNextButton;
            }
            private set
            {
                m_HasNextButton = value;
            }
        }

        public bool HasCancelButton
        {
            get
            {
                return m_HasCancelButton;
            }
            private set
            {
                m_HasCancelButton = value;
            }
        }

        public bool HasBackButton
        {
            get
            {
                return m_HasBackButton;
            }
            private set
            {
                m_HasBackButton = value;
            }
        }

        public ShowUIDialogWithArgsMethod ShowWithArgs
        {
            get
            {
                return m_ShowWithArgs;
            }
            private set
            {
                m_ShowWithArgs = value;
            }
        }

        /// <summary>
        /// Stores each value as given, with no checks; since every setter is private, the step is
        /// fixed once built.
        /// </summary>
        public UIAction(string name, bool hasNextButton, bool hasCancelButton, bool hasBackButton, object[] arguments, ShowUIDialogWithArgsMethod showMethod)
        {
            Name = name;
            HasNextButton = hasNextButton;
            HasCancelButton = hasCancelButton;
            HasBackButton = hasBackButton;
            ShowWithArgs = showMethod;
            Arguments = arguments;
        }

        /// <summary>
        /// Keeps outside code from creating a step without supplying all values.
        /// </summary>
        private UIAction() { }

        /// <summary>
        /// These statics are shared by every dialog shown through ShowUIDialogWithStdSize, so each
        /// dialog opens where the last one closed; fixed and sizable dialogs keep separate sizes.
        /// </summary>
        static private bool globalDialogLocationInitialized = false;
        static private System.Drawing.Point globalDialogLocation;
        static private System.Drawing.Size globalDialogSize;
        static private System.Drawing.Size globalDialogResizableSize;

        public static UIActionResult ShowUIDialogWithStdSize(Form dialog)
        {
            // Manual placement is needed for Location to take effect; on the very first call it is
            // switched to CenterParent below.
            dialog.StartPosition = FormStartPosition.Manual;

            // center on parent if not yet initialized otherwise set to last saved location + size:
            if (globalDialogLocationInitialized)
            {
                dialog.Location = globalDialogLocation;

                if (dialog.FormBorderStyle == FormBorderStyle.Sizable)
                {
                    dialog.Size = globalDialogResizableSize;
                }
                else
                {
                    dialog.Size = globalDialogSize;
                }
            }
            else
            {
                dialog.StartPosition = FormStartPosition.CenterParent;
            }

            // workaround to show relevant dialogs again from current position when the help dialog is closed:
            bool bRepeatDialog;

            do
            {
                bRepeatDialog = false;
                // Blocks until the user closes the form; the location and size read afterwards are
                // where the user left it.
                DialogResult dialogResult = dialog.ShowDialog();

                // save current dialog size:
                if (dialog.FormBorderStyle == FormBorderStyle.Sizable)
                {
                    globalDialogResizableSize = dialog.Size;
                }
                else
                {
                    globalDialogSize = dialog.Size;
                }

                // save current dialog location or initialize it if not yet initialized:
                if (globalDialogLocationInitialized)
                {
                    globalDialogLocation = dialog.Location;
                    dialog.Location = globalDialogLocation;

                    // save dialog size:
                    if (dialog.FormBorderStyle == FormBorderStyle.Sizable)
                    {
                        globalDialogResizableSize = dialog.Size;
                    }
                    else
                    {
                        globalDialogSize = dialog.Size;
                    }
                }
                else
                {
                    // First close: remember where the centred dialog ended up and seed both sizes
                    // from it, so a fixed 500x400 first dialog makes a later sizable dialog also
                    // open at 500x400.
                    dialog.StartPosition = FormStartPosition.Manual;
                    globalDialogLocation = dialog.Location;
                    globalDialogSize = dialog.Size;
                    globalDialogResizableSize = globalDialogSize;
                    globalDialogLocationInitialized = true;
                }

                switch (dialogResult)
                {
                    // Only an explicit Cancel logs and records _BsSkipSetupByUser as "1" in the
                    // global properties.
                    case DialogResult.Cancel:
                        Logger.Instance.LogTraceMessage("Cancel confirmed.");
                        Globals.Properties.AddProperty("_BsSkipSetupByUser", "1");
                        return UIActionResult.Cancel;
                    case DialogResult.Ignore:
                        return UIActionResult.Skip;
                    case DialogResult.OK:
                        return UIActionResult.Next;
                    case DialogResult.Retry:
                        return UIActionResult.Back;
                    // Results such as Abort, Yes or No also count as Cancel, but without the log
                    // entry or the property.
                    default:
                        return UIActionResult.Cancel;
                }
            } while (bRepeatDialog);
            // workaround End
        }

    }
}
