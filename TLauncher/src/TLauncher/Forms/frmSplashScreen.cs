/*
 * Shows a borderless, screen-centered splash form whose panel hosts a picture box loaded with the
 * splash image from CImageManager, then applies the shared form style.
 */
using System;
using System.Windows.Forms;
using TLauncher.Varie;
using TLauncher.varie;
using Telerik.WinControls;
using Telerik.WinControls.Data;
using Telerik.WinControls.Primitives;
using Telerik.WinControls.UI;

namespace TLauncher.forms {
    public class frmSplashScreen : frmBase {

        private System.ComponentModel.IContainer components = null;
        private Telerik.WinControls.UI.RadPictureBox pictureBox;
        private Telerik.WinControls.UI.RadPanel pnlSfondo;

        public frmSplashScreen() {
            InitializeComponent();
            // Hides the panel border and zeroes its thickness so only the image shows.
            pnlSfondo.PanelElement.PanelBorder.Visibility = ElementVisibility.Hidden;
            pnlSfondo.PanelElement.BorderThickness = new System.Windows.Forms.Padding(0);
            this.Shown += FrmSplashScreen_Shown;

            var tmpRisultato = CImageManager.CaricaImmagine(ChiaveImmagineEnum.SplashScreen);

            if (tmpRisultato.Success) {
                pictureBox.Image = tmpRisultato.Data;
            }
            else {
                // A failed load leaves the picture empty, showing only the panel background.
                pictureBox.Image = null;
            }
            this.ApplicaStile();
        }

        private static void AggiornaSplash(int pValore, string pMessaggio) {

        }

        private void FrmSplashScreen_Shown(object sender, EventArgs e) {
        }
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The panel fills the form and the picture fills the panel within 10-pixel padding; layout
        /// stays suspended until all properties are set.
        /// </summary>
        private void InitializeComponent() {
            pictureBox = new Telerik.WinControls.UI.RadPictureBox();
            pnlSfondo = new Telerik.WinControls.UI.RadPanel();
            ((System.ComponentModel.ISupportInitialize)_errorProvider).BeginInit();
            ((System.ComponentModel.ISupportInitialize)pictureBox).BeginInit();
            ((System.ComponentModel.ISupportInitialize)pnlSfondo).BeginInit();
            pnlSfondo.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)this).BeginInit();
            SuspendLayout();
            // 
            // pictureBox
            // 
            pictureBox.Dock = DockStyle.Fill;
            pictureBox.Location = new System.Drawing.Point(10, 10);
            pictureBox.Name = "pictureBox";
            pictureBox.Size = new System.Drawing.Size(305, 140);
            pictureBox.TabIndex = 2;
            // 
            // pnlSfondo
            // 
            pnlSfondo.Controls.Add(pictureBox);
            pnlSfondo.Dock = DockStyle.Fill;
            pnlSfondo.Location = new System.Drawing.Point(0, 0);
            pnlSfondo.Margin = new System.Windows.Forms.Padding(10);
            pnlSfondo.Name = "pnlSfondo";
            pnlSfondo.Padding = new System.Windows.Forms.Padding(10);
            pnlSfondo.RootElement.EnableFocusBorderAnimation = false;
            pnlSfondo.RootElement.FocusBorderWidth = 0;
            pnlSfondo.Size = new System.Drawing.Size(325, 160);
            pnlSfondo.TabIndex = 3;
            ((Telerik.WinControls.UI.RadPanelElement)pnlSfondo.GetChildAt(0)).Padding = new System.Windows.Forms.Padding(10);
            ((Telerik.WinControls.Primitives.BorderPrimitive)pnlSfondo.GetChildAt(0).GetChildAt(1)).SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            ((Telerik.WinControls.Primitives.BorderPrimitive)pnlSfondo.GetChildAt(0).GetChildAt(1)).Visibility = ElementVisibility.Hidden;
            // 
            // frmSplashScreen
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            BackColor = System.Drawing.SystemColors.ControlLightLight;
            ClientSize = new System.Drawing.Size(325, 160);
            ControlBox = false;
            Controls.Add(pnlSfondo);
            FormBorderStyle = FormBorderStyle.None;
            Name = "frmSplashScreen";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "";
            ((System.ComponentModel.ISupportInitialize)_errorProvider).EndInit();
            ((System.ComponentModel.ISupportInitialize)pictureBox).EndInit();
            ((System.ComponentModel.ISupportInitialize)pnlSfondo).EndInit();
            pnlSfondo.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)this).EndInit();
            ResumeLayout(false);
        }

    }
}
