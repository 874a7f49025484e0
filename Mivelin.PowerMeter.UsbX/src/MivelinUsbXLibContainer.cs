using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Mivelin.PowerMeter.UsbX
{
    // Container of MivelinUsbX library (MivelinUsbX.ocx)
    // The OCX control must be hosted in a Form in order
    // to use the OCX class.
    public class MivelinUsbXLibContainer : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Public so the driver can call the OCX directly. Use it only from the thread that created
        /// this form.
        /// </summary>
        public AxMivelinUsbXLib.AxMivelinUsbX axMivelinUsbX;

        /// <summary>
        /// Creating the form creates the ActiveX control, so this must run on an STA thread, as
        /// MivelinUsbX.STAThread does.
        /// </summary>
        public MivelinUsbXLibContainer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MivelinUsbXLibContainer));
            this.axMivelinUsbX = new AxMivelinUsbXLib.AxMivelinUsbX();
            ((System.ComponentModel.ISupportInitialize)(this.axMivelinUsbX)).BeginInit();
            this.SuspendLayout();
            // 
            // axMivelinUsbX
            // 
            this.axMivelinUsbX.Enabled = true;
            this.axMivelinUsbX.Location = new System.Drawing.Point(87, 99);
            this.axMivelinUsbX.Name = "axMivelinUsbX";
            this.axMivelinUsbX.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axMivelinUsbX.OcxState")));
            this.axMivelinUsbX.Size = new System.Drawing.Size(100, 50);
            this.axMivelinUsbX.TabIndex = 0;
            // 
            // MivelinUsbXLibContainer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 260);
            this.Controls.Add(this.axMivelinUsbX);
            this.Name = "MivelinUsbXLibContainer";
            this.Text = "MivelinUsbXLibContainter";
            ((System.ComponentModel.ISupportInitialize)(this.axMivelinUsbX)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
