/*
 * Modal wizard step whose Next, Back and Cancel buttons close it with OK, Retry or Cancel; the
 * caller fills the public labels and reads checkBoxStartPrgram afterwards.
 */
using System;
using System.Windows.Forms;

namespace torneTec.SetupGen.Bootstrapper.UserInterface.Forms
{
    public partial class AskRunExternalProgamDialog : Form
    {
        public AskRunExternalProgamDialog()
        {
            InitializeComponent();
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            // Enter also reaches here, because btnNext is the form's AcceptButton.
            this.DialogResult = DialogResult.OK;
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Retry;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }
    }
}
