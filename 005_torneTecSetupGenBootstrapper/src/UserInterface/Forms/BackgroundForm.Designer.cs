using System;
using System.ComponentModel;
using System.Windows.Forms;
using Tornetec.SetupGen.Logging;
using DevExpress.XtraTreeList.Nodes;

namespace torneTec.SetupGen.Bootstrapper.UserInterface.Forms {
    public partial class BackgroundForm : System.Windows.Forms.Form {
        private System.ComponentModel.IContainer components;

        public BackgroundForm () {
            InitializeComponent ();

            Visible = false;
            ShowInTaskbar = false;
        }

        protected override void Dispose (bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose ();
            }
            base.Dispose (disposing);
        }
        
        #region Windows-Form Designer
        private void InitializeComponent () {

            // start SuspendLayout
            Logger.Instance.LogTraceMessage ("start SuspendLayout ({0})", DateTime.Now.ToString ("HH:mm:ss.ffffff"));
            this.SuspendLayout ();

            // start AccessibleRole
            Logger.Instance.LogTraceMessage ("start AccessibleRole ({0})", DateTime.Now.ToString ("HH:mm:ss.ffffff"));
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.Application;

            // start FormWindowState
            Logger.Instance.LogTraceMessage ("start FormWindowState.Minimized ({0})", DateTime.Now.ToString ("HH:mm:ss.ffffff"));
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;

            // start AutoScaleMode
            Logger.Instance.LogTraceMessage ("start AutoScaleMode ({0})", DateTime.Now.ToString ("HH:mm:ss.ffffff"));
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;

            // start name
            Logger.Instance.LogTraceMessage ("start name ({0})", DateTime.Now.ToString ("HH:mm:ss.ffffff"));
            this.Name = "BackgroundForm";

            // start ShowIcon
            Logger.Instance.LogTraceMessage ("start ShowIcon ({0})", DateTime.Now.ToString ("HH:mm:ss.ffffff"));
            this.ShowIcon = false;

            // start ShowInTaskbar
            Logger.Instance.LogTraceMessage ("start ShowInTaskbar ({0})", DateTime.Now.ToString ("HH:mm:ss.ffffff"));
            this.ShowInTaskbar = false;

            // start ResumeLayout
            Logger.Instance.LogTraceMessage ("start ResumeLayout ({0})", DateTime.Now.ToString ("HH:mm:ss.ffffff"));
            this.ResumeLayout (false);

            // start PerformLayout
            Logger.Instance.LogTraceMessage ("start PerformLayout ({0})", DateTime.Now.ToString ("HH:mm:ss.ffffff"));
            this.PerformLayout ();

            Logger.Instance.LogTraceMessage ("InitializeComponent done ({0})", DateTime.Now.ToString ("HH:mm:ss.ffffff"));
        }

        #endregion
    }


}
