/*
 * Base wizard step with the same button results but an empty middle panel; its header labels are
 * private, so their text comes from the form's resources.
 */
using System;
using System.Windows.Forms;

namespace torneTec.SetupGen.Bootstrapper.UserInterface.Forms
{
    public partial class TornetecDialogTemplateDialog : Form
    {
        public TornetecDialogTemplateDialog()
        {
            InitializeComponent();
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Retry;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Escape also ends here, because btnCancel is the form's CancelButton.
            this.DialogResult = DialogResult.Cancel;
        }
    }
}
