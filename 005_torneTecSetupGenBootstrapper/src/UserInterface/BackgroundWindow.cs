/*
 * Owns the one invisible BackgroundForm of a run: the owner window of every dialog, kept hidden.
 */
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms;

namespace torneTec.SetupGen.Bootstrapper.UserInterface
{
    internal static class BackgroundWindow
    {
        internal static BackgroundForm Form { get; private set; }

        internal static void InitBackgroundWindow()
        {
            if (Form == null)
            {
                Form = new BackgroundForm();
            }
        }

        internal static void HideForm()
        {
            Form.Hide();
        }
    }
}
