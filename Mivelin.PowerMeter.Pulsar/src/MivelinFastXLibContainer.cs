using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Mivelin.PowerMeter.Pulsar
{
    /// <summary>
    /// Hosts the ActiveX control. MivelinFastX creates it on its STA thread and never shows it.
    /// </summary>
    public class MivelinFastXLibContainer : Form
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// MivelinFastX uses this only through tasks invoked on the form's thread.
        /// </summary>
        public AxBeamGageFastXLib.AxMivelinFastX axMivelinFastX;

        public MivelinFastXLibContainer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// This method is required for Windows Form Designer support - do not modify the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MivelinFastXLibContainer));
            this.axMivelinFastX = new AxBeamGageFastXLib.AxMivelinFastX();
            ((System.ComponentModel.ISupportInitialize)(this.axMivelinFastX)).BeginInit();
            this.SuspendLayout();
            // 
            // axMivelinFastX
            // 
            this.axMivelinFastX.Enabled = true;
            this.axMivelinFastX.Location = new System.Drawing.Point(94, 97);
            this.axMivelinFastX.Name = "axMivelinFastX";
            this.axMivelinFastX.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axMivelinFastX.OcxState")));
            this.axMivelinFastX.Size = new System.Drawing.Size(100, 50);
            this.axMivelinFastX.TabIndex = 0;
            // 
            // MivelinFastXLibContainer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 262);
            this.Controls.Add(this.axMivelinFastX);
            this.Name = "MivelinFastXLibContainer";
            this.ShowInTaskbar = false;
            this.Text = "MivelinFastXLibContainer";
            ((System.ComponentModel.ISupportInitialize)(this.axMivelinFastX)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
