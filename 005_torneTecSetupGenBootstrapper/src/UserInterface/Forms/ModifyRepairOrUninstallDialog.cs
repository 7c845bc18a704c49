/*
 * Maps the next, back and cancel buttons onto DialogResult, which closes the modal dialog with OK,
 * Retry or Cancel; the radio buttons are public so outside code can read the choice, and Modify
 * starts checked.
 */
using System;
using System.Windows.Forms;

namespace torneTec.SetupGen.Bootstrapper.UserInterface.Forms {
    /// <summary>
    /// The form for selecting whether an installed product is modified, repaired or uninstalled.
    /// </summary>
    public partial class ModifyRepairOrUninstallDialog : Form {
        public ModifyRepairOrUninstallDialog () {
            InitializeComponent ();
        }

        private void btnNext_Click ( object sender, EventArgs e ) {
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void btnBack_Click ( object sender, EventArgs e ) {
            // Back is reported as Retry, since there is no dedicated back value.
            DialogResult = System.Windows.Forms.DialogResult.Retry;
        }

        private void btnCancel_Click ( object sender, EventArgs e ) {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }
    }
}
