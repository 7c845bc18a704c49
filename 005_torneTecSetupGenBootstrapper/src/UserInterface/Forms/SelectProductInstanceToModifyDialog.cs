/*
 * Closes the modal dialog with OK, Retry or Cancel from next, back and cancel, and lets
 * checkBoxNext switch next on and off; the list, radio group and labels are public so code outside
 * the form can reach them.
 */
using System;
using System.Windows.Forms;

namespace torneTec.SetupGen.Bootstrapper.UserInterface.Forms {
    /// <summary>
    /// The form for selecting if already an instance of the product is installed and 
    /// created to select the last instance.
    /// </summary>
    public partial class SelectProductInstanceToModifyDialog : Form {
        public SelectProductInstanceToModifyDialog () {
            InitializeComponent ();
        }

        private void btnNext_Click ( object sender, EventArgs e ) {
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void btnBack_Click ( object sender, EventArgs e ) {
            DialogResult = System.Windows.Forms.DialogResult.Retry;
        }

        private void btnCancel_Click ( object sender, EventArgs e ) {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

        private void checkBoxNext_CheckedChanged ( object sender, EventArgs e ) {
            // Unchecking the box disables next again; before the box first changes, next keeps its
            // designer state.
            btnNext.Enabled = checkBoxNext.Checked;
        }
    }
}
